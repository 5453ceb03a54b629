using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Elbevan.Zion
{
	/// <summary>
	/// The texts the screens show, by ZionStrings id, read from Resources/Strings/&lt;locale&gt;.txt
	/// beside the binaries ("name=text" lines). A text the current locale lacks comes from English.
	/// </summary>
	public class StringsManager : ZionSingleton<StringsManager>
	{
		public const string DefaultLocale = "en";

		public Font font;
		public Material fontMaterial;

		private IDictionary<ZionStrings, string> englishStrings;
		private IDictionary<ZionStrings, string> localizedStrings;
		private Dictionary<int, Material> fontMaterials = new Dictionary<int, Material>();

		/// <summary>
		/// The user's locale, such as "en-US"; "en" when the system names none.
		/// </summary>
		public string GetCurrentLocale()
		{
			string name = CultureInfo.CurrentUICulture.Name;
			return string.IsNullOrEmpty(name) ? DefaultLocale : name;
		}

		public void LoadCurrentLocaleStrings()
		{
			englishStrings = null;
			LoadLocalizedStrings(ref englishStrings, DefaultLocale);
			localizedStrings = null;
			LoadLocalizedStrings(ref localizedStrings, GetCurrentLocale());
		}

		/// <summary>
		/// Adds the texts of lang ("fr-CA", else "fr") to strings, creating it when null. A language
		/// without a file adds nothing.
		/// </summary>
		public void LoadLocalizedStrings(ref IDictionary<ZionStrings, string> strings, string lang)
		{
			if (strings == null)
				strings = new Dictionary<ZionStrings, string>();
			string folder = Path.Combine(AppContext.BaseDirectory, "Resources", "Strings");
			string path = Path.Combine(folder, lang + ".txt");
			if (!File.Exists(path))
				path = Path.Combine(folder, lang.Split('-', '_')[0] + ".txt");
			if (!File.Exists(path))
				return;
			foreach (string line in File.ReadAllLines(path)) {
				int separator = line.IndexOf('=');
				ZionStrings id;
				if (line.StartsWith("#") || separator < 0 || !Enum.TryParse(line.Substring(0, separator).Trim(), out id))
					continue;
				strings[id] = line.Substring(separator + 1).Replace("\\n", "\n");
			}
		}

		/// <summary>
		/// The text in the current locale, or in English when localized is false (usage events).
		/// </summary>
		public string GetLocalizedString(ZionStrings id, bool localized = true)
		{
			if (englishStrings == null)
				LoadCurrentLocaleStrings();
			string text;
			if (localized && localizedStrings.TryGetValue(id, out text))
				return text;
			if (englishStrings.TryGetValue(id, out text))
				return text;
			return id == ZionStrings.none ? string.Empty : id.ToString();
		}

		public Font GetFont()
		{
			return font;
		}

		/// <summary>
		/// A copy of the font material drawn in the given render queue, one per queue.
		/// </summary>
		public Material GetFontMaterial(int renderQueue)
		{
			if (fontMaterial == null)
				return null;
			Material material;
			if (!fontMaterials.TryGetValue(renderQueue, out material)) {
				material = new Material(fontMaterial);
				material.renderQueue = renderQueue;
				fontMaterials[renderQueue] = material;
			}
			return material;
		}
	}
}
