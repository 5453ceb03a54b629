using System;
using System.Runtime.InteropServices;
using Elbevan.Zion;

namespace Elbevan.Native
{
	/// <summary>
	/// A UTF-8 string allocated by the native plugin. The pointer is the first field, so the struct
	/// can be passed by ref to a plugin call that writes a char* into it (JMGetApplicationDataDir).
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct NativeString
	{
		public IntPtr pointer;
		/// <summary>
		/// Length in bytes, without a terminator; 0 when unknown, then the string ends at its NUL.
		/// </summary>
		public int length;

		/// <summary>
		/// Takes the next message off the plugin's queue; the queue stays locked while its length
		/// and pointer are read.
		/// </summary>
		public static NativeString ReceiveFromPlugin()
		{
			NativeString nativeString = new NativeString();
			ZionComm.ZionCommLockMessageQueue();
			nativeString.length = ZionComm.ZionCommReceiveMessageLengthFromPlugin();
			ZionComm.ZionCommReceiveMessageFromPlugin(ref nativeString.pointer);
			ZionComm.ZionCommUnlockMessageQueue();
			return nativeString;
		}

		/// <summary>
		/// Returns the text and frees the native memory (the plugin allocates it with malloc).
		/// </summary>
		public string GetStringAndRelease()
		{
			if (pointer == IntPtr.Zero)
				return string.Empty;
			string text = length > 0 ? Marshal.PtrToStringUTF8(pointer, length) : Marshal.PtrToStringUTF8(pointer);
			Marshal.FreeHGlobal(pointer);
			pointer = IntPtr.Zero;
			return text;
		}
	}
}
