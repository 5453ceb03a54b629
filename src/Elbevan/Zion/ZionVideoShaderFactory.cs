/*
 * Looks up the Unity shader for each JM flag by name with Shader.Find and caches it. Only
 * successful lookups are stored. A missing shader is therefore searched for and warned about again
 * on each call, and GetShader returns null for it, as it does for any flag without a case.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Elbevan.Zion
{
    public static class ZionVideoShaderFactory
    {
        /// <summary>
        /// One entry per flag. RGB and RGBA each get their own key, pointing to the same Cubemap
        /// Panel shader.
        /// </summary>
        private static Dictionary<ZionRender.JMFlag, Shader> _shaderMap = new Dictionary<ZionRender.JMFlag, Shader>();

        public static Shader GetShader(ZionRender.JMFlag flag)
        {
            if (_shaderMap.ContainsKey(flag))
            {
                return _shaderMap[flag];
            }

            switch (flag)
            {
                case ZionRender.JMFlag.JM_FLAG_NEED_RGB_TEXTURE:
                case ZionRender.JMFlag.JM_FLAG_NEED_RGBA_TEXTURE:
                    Shader rgbShader = Shader.Find("Zion/Cubemap Panel");
                    if (rgbShader != null)
                    {
                        _shaderMap.Add(flag, rgbShader);
                    }
					else
					{
						Debug.LogWarning ("Failed to find RGB video shader");
					}
                    break;
                case ZionRender.JMFlag.JM_FLAG_NEED_GLSL_IMAGE_EXTERNAL_TEXTURE:
                    Shader glslShader;
                    // The GLES3 choice is made on the first successful lookup and then cached, so
                    // a later change of the current device does not switch shaders.
                    if (ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().isUseGLES3)
                    {
                        glslShader = Shader.Find("Zion/VideoShaderImageExternal_GLES3");
                    }
                    else
                    {
                        glslShader = Shader.Find("Zion/VideoShaderImageExternal");
                    }
                    if (glslShader != null)
                    {
                        _shaderMap.Add(flag, glslShader);
                    }
					else
					{
						Debug.LogWarning ("Failed to find Zion/VideoShaderImageExternal video shader");
					}
                    break;
                case ZionRender.JMFlag.JM_FLAG_NEED_I420_TEXTURE:
                    Shader i420Shader = Shader.Find("Zion/VideoShaderI420");
                    if (i420Shader != null)
                    {
                        _shaderMap.Add(flag, i420Shader);
                    }
					else
					{
						Debug.LogWarning ("Failed to find I420 video shader");
					}
                    break;
                case ZionRender.JMFlag.JM_FLAG_NEED_NV12_TEXTURE:
                    Shader nv12Shader = Shader.Find("Zion/VideoShaderNV12_DXVA");
                    if (nv12Shader != null)
                    {
                        _shaderMap.Add(flag, nv12Shader);
                    }
					else
					{
						Debug.LogWarning ("Failed to find NV12 video shader");
					}
                    break;
            }

            return _shaderMap.ContainsKey(flag) ? _shaderMap[flag] : null;
        }
    }
}
