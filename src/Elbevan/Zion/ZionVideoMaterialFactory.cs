/*
 * Prepares materials for decoded video frames and still images. GetTextureAndMaterial keeps a
 * static two-level cache, keyed by JM flag and then frame size, of the Texture2D planes each pixel
 * layout needs. It creates the planes on first request, assigns the shader from
 * ZionVideoShaderFactory and binds the planes to the material's texture slots. As a result, every
 * material asking for the same flag and size shares the same textures. GetImageTextureAndMaterial
 * instead wraps a caller-supplied texture without caching it. FillTexture writes a constant byte
 * into a texture's raw data, and ANDROIDHACK sets the crop scale used by the external-texture
 * shader.
 */
using System.Collections.Generic;
using System.Resources;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Elbevan.Zion
{
    /// <summary>
    /// Keep track of image/video materials based on the JM flag and size
    /// (we have to create a separate set of textures and materials for different sized videos)
    /// </summary>
    public static class ZionVideoMaterialFactory
    {
        /// <summary>
        /// Entries are added and never removed, so textures created for a flag and size stay
        /// referenced for as long as this static class lives.
        /// </summary>
        private static Dictionary<ZionRender.JMFlag, Dictionary<VideoFrameSize, FrameTextureAndMaterial>> _materialMap = new Dictionary<ZionRender.JMFlag, Dictionary<VideoFrameSize, FrameTextureAndMaterial>>();

        /// <summary>
        /// Used as a dictionary key through default struct equality, so two sizes with equal width
        /// and height find the same entry.
        /// </summary>
        private struct VideoFrameSize
        {
            public int width;
            public int height;
            public VideoFrameSize(int width, int height)
            {
                this.width = width;
                this.height = height;
            }
        }

        private struct DeviceInfo
        {
            public string deviceModel;
            public string deviceOS;
            public DeviceInfo(string deviceModel, string deviceOS)
            {
                this.deviceModel = deviceModel;
                this.deviceOS = deviceOS;
            }
        }

        private static List<DeviceInfo> _scaleHackDevices = new List<DeviceInfo>();
        private static bool deviceNeedsAndroidHack = false;

        /// <summary>
        /// Returned by value, but the textures array is a reference, so copies taken from the cache
        /// share the same Texture2D objects.
        /// </summary>
        public struct FrameTextureAndMaterial
        {
            /// <summary>
            /// One element per plane: RGB and RGBA have 1, I420 has 3, NV12 has 2. It is null for
            /// the external-texture flag.
            /// </summary>
            public Texture2D[] textures;
            public int width;
            public int height;
            public ZionRender.JMFlag flag;
        }

        public static FrameTextureAndMaterial GetImageTextureAndMaterial(Material mat, string url, Texture2D tex, ZionRender.JMFlag flag, int textureWidth, int textureHeight)
        {
            FrameTextureAndMaterial fTexMat = new FrameTextureAndMaterial();
            fTexMat.width = textureWidth;
            fTexMat.height = textureHeight;
            fTexMat.flag = flag;

            // The shader is set before the HasProperty check, so the check applies to the shader
            // for this flag.
            mat.shader = ZionVideoShaderFactory.GetShader(flag);

            fTexMat.textures = new Texture2D[1];
            fTexMat.textures[0] = tex;

            // When the shader has a second texture slot, the material's previous main texture
            // moves there and _Blend is set to 1. Only then does the new image replace the main
            // texture.
            if (mat.HasProperty("_Texture2"))
            {
                mat.SetTexture("_Texture2", mat.mainTexture);
                mat.SetFloat("_Blend", 1);
            }
            mat.mainTexture = fTexMat.textures[0];

            if (fTexMat.textures != null)
            {
                for (int i = 0; i < fTexMat.textures.Length; ++i)
                {
                    // Changes the caller's texture itself. Apply uploads its current pixels to the
                    // GPU.
                    fTexMat.textures[i].filterMode = FilterMode.Bilinear;
                    fTexMat.textures[i].wrapMode = TextureWrapMode.Clamp;
                    fTexMat.textures[i].Apply();
                }
            }

            return fTexMat;
        }

        public static void FillTexture(Texture2D tex, byte value)
        {
            // Bytes per pixel for each handled format, with RGBA4444 taking two bytes of 4-bit
            // channels. Any other format keeps 0 and yields an empty array. A 4x2 RGB24 texture
            // gets 24 bytes.
            int numComponents = 0;
            switch (tex.format)
            {
                case TextureFormat.Alpha8:
                    numComponents = 1;
                    break;
                case TextureFormat.RGBA4444:
                    numComponents = 2;
                    break;
                case TextureFormat.RGB24:
                    numComponents = 3;
                    break;
                case TextureFormat.ARGB32:
                    numComponents = 4;
                    break;
            }
            byte[] colors = new byte[tex.width * tex.height * numComponents];

            for (int i = 0; i < colors.Length; ++i)
            {
                colors[i] = value;
            }
      		// No Apply follows, so the texture must be applied afterwards before the new data is
      		// visible on the GPU.
      		tex.LoadRawTextureData(colors);
        }

        public static void ANDROIDHACK(Material mat, ZionRender.JMFlag flag, int textureWidth, int textureHeight)
        {
            // Only external-texture video gets a _Scale, taken from the current device for the
            // given frame size.
            if (flag == ZionRender.JMFlag.JM_FLAG_NEED_GLSL_IMAGE_EXTERNAL_TEXTURE)
            {
                float scale = ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().GetVideoCroppingFactor(textureWidth, textureHeight);
                mat.SetFloat("_Scale", scale);
            }
        }

        public static FrameTextureAndMaterial GetTextureAndMaterial(Material mat, ZionRender.JMFlag flag, int textureWidth, int textureHeight)
        {
            // Runs on every request, cache hit or not, so _Scale follows the size passed in each
            // time.
            ANDROIDHACK(mat, flag, textureWidth, textureHeight);

            // The first request for a flag creates its empty size map.
            if (!_materialMap.ContainsKey(flag))
            {
                _materialMap.Add(flag, new Dictionary<VideoFrameSize, FrameTextureAndMaterial>());
            }

            Dictionary<VideoFrameSize, FrameTextureAndMaterial> sizeMap = _materialMap[flag];
            FrameTextureAndMaterial fTexMat = new FrameTextureAndMaterial();

            VideoFrameSize frameSize = new VideoFrameSize(textureWidth, textureHeight);
            // A hit reuses the textures already shared with every earlier material of this flag
            // and size.
            if (sizeMap.ContainsKey(frameSize))
            {
                fTexMat = sizeMap[frameSize];
            }
            else
            {
                // create new textures and material

                fTexMat.width = textureWidth;
                fTexMat.height = textureHeight;
                fTexMat.flag = flag;

                switch (flag)
                {
                    case ZionRender.JMFlag.JM_FLAG_NEED_RGB_TEXTURE:
                        fTexMat.textures = new Texture2D[1];
                        fTexMat.textures[0] = new Texture2D(fTexMat.width, fTexMat.height, TextureFormat.RGB24, false);
                        break;
                    case ZionRender.JMFlag.JM_FLAG_NEED_RGBA_TEXTURE:
                        fTexMat.textures = new Texture2D[1];
                        fTexMat.textures[0] = new Texture2D(fTexMat.width, fTexMat.height, TextureFormat.ARGB32, false);
                        break;
                    case ZionRender.JMFlag.JM_FLAG_NEED_GLSL_IMAGE_EXTERNAL_TEXTURE:
                        // zero textures for this
                        break;
                    case ZionRender.JMFlag.JM_FLAG_NEED_I420_TEXTURE:
                        fTexMat.textures = new Texture2D[3];
                        // I420 stores a full-size Y plane and quarter-size U and V planes. A
                        // 1920x1080 frame gets 960x540 chroma planes, and integer division rounds
                        // an odd dimension down.
                        fTexMat.textures[0] = new Texture2D(fTexMat.width, fTexMat.height, TextureFormat.Alpha8, false);    // Y
                        int halfWidth = fTexMat.width / 2;
                        int halfHeight = fTexMat.height / 2;
                        fTexMat.textures[1] = new Texture2D(halfWidth, halfHeight, TextureFormat.Alpha8, false);//U
                        fTexMat.textures[2] = new Texture2D(halfWidth, halfHeight, TextureFormat.Alpha8, false);//V
                        break;
                    case ZionRender.JMFlag.JM_FLAG_NEED_NV12_TEXTURE:
                        fTexMat.textures = new Texture2D[2];
                        fTexMat.textures[0] = new Texture2D(fTexMat.width, fTexMat.height, TextureFormat.Alpha8, false);    // Y
                        // NV12 keeps interleaved UV in one plane of full width and half height,
                        // one byte per texel. For 1920x1080 that plane is 1920x540.
                        fTexMat.textures[1] = new Texture2D(fTexMat.width, fTexMat.height / 2, TextureFormat.Alpha8, false);//UV
                        break;
                }
                // The external-texture flag leaves textures null, so this loop is skipped and only
                // width, height and flag are cached.
                if (fTexMat.textures != null)
                {
                    for (int i = 0; i < fTexMat.textures.Length; ++i)
                    {
                        fTexMat.textures[i].filterMode = FilterMode.Bilinear;
                        fTexMat.textures[i].wrapMode = TextureWrapMode.Clamp;
                        // Video planes also get anisotropic filtering turned off, which the image
                        // path does not set.
                        fTexMat.textures[i].anisoLevel = 0;
                        fTexMat.textures[i].Apply();
                    }
                }

                sizeMap.Add(frameSize, fTexMat);
            }

            // update material with appropriate shader
            mat.shader = ZionVideoShaderFactory.GetShader(flag);

            // Binds planes to the slot names the flag's shader samples: the main texture for RGB,
            // RGBA or Y, plus _I420_U and _I420_V or _NV12_UV. The external-texture material gets
            // no texture here.
            switch (flag)
            {
                case ZionRender.JMFlag.JM_FLAG_NEED_RGB_TEXTURE:
                case ZionRender.JMFlag.JM_FLAG_NEED_RGBA_TEXTURE:
                    mat.mainTexture = fTexMat.textures[0];
                    break;
                case ZionRender.JMFlag.JM_FLAG_NEED_GLSL_IMAGE_EXTERNAL_TEXTURE:
                    break;
                case ZionRender.JMFlag.JM_FLAG_NEED_I420_TEXTURE:
                    mat.mainTexture = fTexMat.textures[0];      // Y
                    mat.SetTexture("_I420_U", fTexMat.textures[1]);
                    mat.SetTexture("_I420_V", fTexMat.textures[2]);
                    break;
                case ZionRender.JMFlag.JM_FLAG_NEED_NV12_TEXTURE:
                    mat.mainTexture = fTexMat.textures[0];      // Y
                    mat.SetTexture("_NV12_UV", fTexMat.textures[1]);
                    break;
            }
            return fTexMat;
        }

        public static void UpdateTextureAndMaterial(FrameTextureAndMaterial vm)
        {
        }
    }
}
