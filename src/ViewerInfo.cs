/*
 * Reads the viewer vendor and model names from a stored protocol-buffer-style parameter file. Get
 * returns empty names in the editor or when the read throws IsolatedStorageException; otherwise
 * the byte constructor walks the fields.
 */
using System.IO;
using System.Text;
using System.IO.IsolatedStorage;
using UnityEngine;
using Google.ProtocolBuffers;

public class ViewerInfo {
	public string VendorName = string.Empty;
	public string ViewerName = string.Empty;

	public ViewerInfo() {
	}

	public ViewerInfo(
		byte[] data,
		int cbData) {
		int i = (data[0] == '5' && data[1] == 'X') ? 8 : 0;  // Skip header bytes when the data starts with "5X"
		while (i < cbData) {
			// Each tag byte is the field number shifted left by 3 plus the wire type. Names use a
			// one-byte length, field 3 is skipped as 40 bytes, and an unknown tag advances only
			// past itself.
			byte tag = data[i++];
			switch (tag) {
			case (1 << 3) | (int) WireFormat.WireType.LengthDelimited:
				byte vendorNameLength = data[i++];
				VendorName = System.Text.Encoding.UTF8.GetString(data, i, vendorNameLength);
				i += vendorNameLength;
				break;
			case (2 << 3) | (int) WireFormat.WireType.LengthDelimited:
				byte viewerNameLength = data[i++];
				ViewerName = System.Text.Encoding.UTF8.GetString(data, i, viewerNameLength);
				i += viewerNameLength;
				break;
			case (3 << 3) | (int) WireFormat.WireType.Fixed32:
				i += 40;  // Skip this field
				break;
			default:
				// Unknown field - ignore
				break;
			}
		}
	}

	public static ViewerInfo Get() {
		if (UnityEngine.Application.isEditor) {
			return new ViewerInfo();
		}

		try {
			byte[] data = System.IO.File.ReadAllBytes(
				"/sdcard/Cardboard/current_device_params");
			return new ViewerInfo(data, data.Length);
		} catch (IsolatedStorageException) {
			// Default folder doesn't exist.  No viewer.
			return new ViewerInfo();
		}
	}
}
