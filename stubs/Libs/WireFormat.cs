// Stand-in for Google.ProtocolBuffers.WireFormat: the protobuf wire types, whose values make the
// low three bits of a field tag (ViewerInfo.cs reads tags with them).
namespace Google.ProtocolBuffers
{
    public static class WireFormat
    {
        public enum WireType : uint
        {
            Varint = 0,
            Fixed64 = 1,
            LengthDelimited = 2,
            StartGroup = 3,
            EndGroup = 4,
            Fixed32 = 5
        }
    }
}
