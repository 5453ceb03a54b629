/*
 * Static P/Invoke bindings to the ZionPlugin message queue, through which script and native plugin
 * exchange string messages. An incoming message is read as a length plus a native pointer that the
 * caller must marshal itself.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

namespace Elbevan.Zion
{
    public class ZionComm
    {
		const string PLUGIN_DLL = "ZionPlugin";

		[DllImport(PLUGIN_DLL)]
		public static extern int ZionCommNumAvailableMessagesFromPlugin();

		[DllImport(PLUGIN_DLL)]
		public static extern void ZionCommLockMessageQueue();

		[DllImport(PLUGIN_DLL)]
		public static extern void ZionCommUnlockMessageQueue();

		[DllImport(PLUGIN_DLL)]
		public static extern int ZionCommReceiveMessageLengthFromPlugin();

		[DllImport(PLUGIN_DLL)]
		public static extern void ZionCommReceiveMessageFromPlugin(ref IntPtr nativeString);

		[DllImport(PLUGIN_DLL)]
		public static extern int ZionCommSendMessageFromScript(string message);

		[DllImport(PLUGIN_DLL)]
		public static extern void ZionFinishThread();
    }
}
