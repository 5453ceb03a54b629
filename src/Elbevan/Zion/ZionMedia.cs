/*
 * Binds ZionPlugin's media calls: opening and closing a url, reading video properties, passing a
 * rotation quaternion, and registering native textures of several pixel formats. PanoramaLayout
 * holds the plugin's numeric layout codes. IssuePluginEvent forwards a render event id through
 * Unity's GL plugin-event call.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using System.Text;
using Elbevan.Native;

namespace Elbevan.Zion
{
	public class ZionMedia {
		const string PLUGIN_DLL = "ZionPlugin";

		public enum PanoramaLayout
		{
			UNSPECIFIED = -1,
			/// <summary>
			/// The default is ELBEVAN5_STEREO, which has the value 5.
			/// </summary>
			DEFAULT_LAYOUT = ELBEVAN5_STEREO,

			//b/w compat
			MERCATOR_MONO = 1,
			/// <summary>
			/// Values are the plugin's codes, not positions: MERCATOR_STEREO is 4, between ELBEVAN3
			/// and ELBEVAN5, so every member must keep its explicit number.
			/// </summary>
			MERCATOR_STEREO = 4,

			ELBEVAN2_STEREO = 2,
			ELBEVAN3_STEREO = 3,

			ELBEVAN5_STEREO = 5,
			ELBEVAN5_MONO = 6,
			ELBEVAN5_MONO_V2 = 7,
			ELBEVAN5_MONO_FLAG = 8,

			JAUNTX5_STEREO = 110,
			JAUNTX6_STEREO = 111,
			JAUNTX7_STEREO = 112,
			JAUNTX8_STEREO = 113,

			JAUNTX8_0      = 114,
			JAUNTX8_1      = 115,
			JAUNTX8_2      = 116,
			JAUNTX8_3      = 117,
			JAUNTX8_4      = 118,
			JAUNTX8_5      = 119,
			JAUNTX8_6      = 120,
			JAUNTX8_7      = 121,

			PYRAMID_MONO   = 150,
			PYRAMID_STEREO = 151,

            JAUNTD1_STEREO  = 152,
            JAUNTD1_MONO    = 153,

			SAMSUNG_STEREO = 210,
			/// <summary>
			/// LEFTRIGHT_STEREO shares 210 with SAMSUNG_STEREO, so the two compare equal, and
			/// turning 210 back into a name may yield either.
			/// </summary>
			LEFTRIGHT_STEREO = 210,
			TINY_WORLD_MONO = 211,
			CUBIC_MONO = 212,
			CUBIC_STEREO = 213
		};

		[DllImport (PLUGIN_DLL)]
		public static extern int JMOpen (string url);
		[DllImport (PLUGIN_DLL)]
		public static extern int JMClose();

		[DllImport (PLUGIN_DLL)]
		public static extern int JMQueryVideoProperties (int frameCount, ref int layout,
				ref int frameRate, ref int width, ref int height, ref float frameScale, ref float duration,
				ref int flags, ref float yaw, ref float pitch, ref float xscale, ref float yscale, ref int streaming);

		[DllImport (PLUGIN_DLL)]
		public static extern int JMSetQuaternion(float w, float x, float y, float z);

		[DllImport (PLUGIN_DLL)]
		public static extern int JMGetAudioLevel(ref float volume);
	    
		[DllImport (PLUGIN_DLL)]
		public static extern int JMGetVideoTime(ref float currentTime, ref float totalTime);

		[DllImport (PLUGIN_DLL)]
		public static extern int JMSetRGBTexture(IntPtr textureId, int width, int height);
		[DllImport (PLUGIN_DLL)]
		public static extern int JMSetRGBATexture(IntPtr textureId, int width, int height);
		[DllImport (PLUGIN_DLL)]
		public static extern int JMSetNV12Texture(IntPtr textureYPtr, IntPtr textureUVPtr, int width, int height);
		[DllImport (PLUGIN_DLL)]
		public static extern int JMSetI420Texture(IntPtr textureYPtr, IntPtr textureUPtr, IntPtr textureVPtr, int width, int height);

		[DllImport (PLUGIN_DLL)]
		public static extern int JMGetFrameWasUpdated (ref int wasUpdated);

		[DllImport (PLUGIN_DLL)]
		public static extern int JMGetApplicationDataDir(ref NativeString nativeString);

		[DllImport (PLUGIN_DLL)]
		public static extern int JMGetDeviceModel(StringBuilder buffer, int bufferCapacity);

		[DllImport (PLUGIN_DLL)]
		public static extern bool HasWritePermission();
		[DllImport (PLUGIN_DLL)]
		public static extern void RequestWritePermission();

		/// <summary>
		/// Render events the plugin handles on the render thread (see ZionRender's events).
		/// </summary>
		public enum PluginAPI
		{
			/// <summary>
			/// Reuses ZionRender's event number, so the id sent by IssuePluginEvent matches the
			/// render-side event.
			/// </summary>
			PrepareImageTexture = (int)ZionRender.ElbevanRendererEvents.ELBEVAN_EVENT_RENDER_IMAGE
		}

		static IntPtr zionRenderEventFunc = (IntPtr)0;

		public static void IssuePluginEvent(int eventId)
		{
			// The event is handled by the plugin on Unity's render thread, not during this call.
			GL.IssuePluginEvent(eventId);
		}
	}
}
