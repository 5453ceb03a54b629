using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Elbevan.Zion
{
	/// <summary>
	/// Helpers for the JSON dictionaries MiniJSON gives (integers as long, decimals as double) and
	/// for layout strings, textures and game objects. A missing or null value gives the default.
	/// </summary>
	public static class ZionExtension
	{
		static bool TryGet(Dictionary<string, object> dict, string key, out object value)
		{
			return dict.TryGetValue(key, out value) && value != null;
		}

		public static string GetString(this Dictionary<string, object> dict, string key, string defaultValue = null)
		{
			object value;
			return TryGet(dict, key, out value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : defaultValue;
		}

		public static int GetInt(this Dictionary<string, object> dict, string key, int defaultValue = 0)
		{
			object value;
			return TryGet(dict, key, out value) ? Convert.ToInt32(value, CultureInfo.InvariantCulture) : defaultValue;
		}

		public static float GetFloat(this Dictionary<string, object> dict, string key, float defaultValue = 0f)
		{
			object value;
			return TryGet(dict, key, out value) ? Convert.ToSingle(value, CultureInfo.InvariantCulture) : defaultValue;
		}

		public static bool GetBoolean(this Dictionary<string, object> dict, string key, bool defaultValue = false)
		{
			object value;
			return TryGet(dict, key, out value) ? Convert.ToBoolean(value, CultureInfo.InvariantCulture) : defaultValue;
		}

		public static List<object> GetList(this Dictionary<string, object> dict, string key, List<object> defaultValue = null)
		{
			object value;
			return TryGet(dict, key, out value) ? value as List<object> : defaultValue;
		}

		public static Dictionary<string, object> GetDictionary(this Dictionary<string, object> dict, string key)
		{
			return dict.GetDictionary<string, object>(key);
		}

		public static Dictionary<K, V> GetDictionary<K, V>(this Dictionary<string, object> dict, string key, Dictionary<K, V> defaultValue = null)
		{
			object value;
			return TryGet(dict, key, out value) ? value as Dictionary<K, V> : defaultValue;
		}

		public static bool ContainsKeys(this Dictionary<string, object> dict, params string[] keys)
		{
			foreach (string key in keys) {
				if (!dict.ContainsKey(key))
					return false;
			}
			return true;
		}

		/// <summary>
		/// "x y z" (spaces or commas between) to a Vector3; missing parts are 0.
		/// </summary>
		public static Vector3 StringToVector3(this string text)
		{
			string[] parts = text.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
			float[] xyz = new float[3];
			for (int i = 0; i < parts.Length && i < 3; ++i) {
				xyz[i] = float.Parse(parts[i], CultureInfo.InvariantCulture);
			}
			return new Vector3(xyz[0], xyz[1], xyz[2]);
		}

		/// <summary>
		/// "rrggbb" or "rrggbbaa", with or without a leading #.
		/// </summary>
		public static Color HexToColor(this string hex)
		{
			hex = hex.TrimStart('#');
			byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
			byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
			byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
			byte a = hex.Length >= 8 ? byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber) : (byte)255;
			return new Color32(r, g, b, a);
		}

		/// <summary>
		/// Returns a copy of the texture with mipmaps; the original is left as it is.
		/// </summary>
		public static Texture GenerateMipmap(this Texture2D tex)
		{
			Texture2D mipmapped = new Texture2D(tex.width, tex.height, TextureFormat.RGBA32, true);
			mipmapped.SetPixels32(tex.GetPixels32());
			mipmapped.Apply(true);
			return mipmapped;
		}

		public static void SetLayerRecursively(this GameObject gameObject, int layer)
		{
			gameObject.layer = layer;
			foreach (Transform child in gameObject.transform) {
				child.gameObject.SetLayerRecursively(layer);
			}
		}
	}
}
