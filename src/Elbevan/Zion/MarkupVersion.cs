/*
 * Parses a dotted version string such as "1.2.1" into a list of integers and orders two versions
 * by comparing those integers position by position, with the longer list winning a tie on the
 * shared prefix. The raw string is kept unchanged for display, while every comparison uses only
 * the parsed list, and a null argument ranks below any instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;
using System.Globalization;

namespace Elbevan.Zion
{
	public class MarkupVersion
	{
		/// <summary>
		/// Parsed components in order; set only by SetVersion, which both constructors call.
		/// </summary>
		protected List<int> markupVersion;
		protected string markupVersionString = "1.0";

		public MarkupVersion()
		{
			SetVersion("1.0");
		}

		public MarkupVersion(string version)
		{
			SetVersion(version);
		}

		/// <summary>
		/// Shared static instances; because SetVersion is public, calling it on one of these
		/// changes the value for every user.
		/// </summary>
		public static MarkupVersion v1d2 = new MarkupVersion("1.2");
		public static MarkupVersion BaseVersion = new MarkupVersion("1.0");

		public string GetVersionString() { return markupVersionString; }
		public override string ToString() { return markupVersionString; }

		public void SetVersion(string version)
		{
			markupVersionString = version;
			string[] pieces = version.Split('.');
			this.markupVersion = new List<int>();
			bool result = true;
			foreach (string piece in pieces)
			{			 
				int element;
				// Pieces that fail to parse are dropped rather than stored as zero, so "1.x.3"
				// yields [1, 3] and compares as "1.3", and an empty string yields an empty list,
				// which ranks below any non-empty version.
				result = Int32.TryParse(piece, System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture, out element);
				if (result)
					this.markupVersion.Add(element);
			}
		}

		/// <summary>
		/// Self-check that writes "good" or "bad" through Logger.DebugLog; each "bad" branch is
		/// reached only if Compare's ordering breaks.
		/// </summary>
		public void test()
		{
			MarkupVersion low = new MarkupVersion("1.2");
			MarkupVersion high = new MarkupVersion("1.3");
			MarkupVersion high2 = new MarkupVersion("1.3");

			MarkupVersion low1 = new MarkupVersion("1.2.1");
			MarkupVersion high1 = new MarkupVersion("1.3.1");


			if (low.IsLessThan(high))
			{
				Logger.DebugLog("good");
			}

			if (low.IsGreaterThan(high))
			{
				Logger.DebugLog("bad");
			}

			if (high.IsLessThan(low))
			{
				Logger.DebugLog("bad");
			}

			if (high.IsGreaterThan(low))
			{
				Logger.DebugLog("good");
			}

			if (high.IsEqual(low))
			{
				Logger.DebugLog("bad");
			}

			if (high.IsEqual(high2))
			{
				Logger.DebugLog("good");
			}

			if (low.IsLessThan(low1))
			{
				Logger.DebugLog("good");
			}

			if (low.IsLessThan(high1))
			{
				Logger.DebugLog("good");
			}

			if (high.IsLessThan(low1))
			{
				Logger.DebugLog("bad");
			}

			if (high.IsLessThan(high1))
			{
				Logger.DebugLog("good");
			}

			MarkupVersion other = null;

			if (low.IsLessThan(other))
			{
				Logger.DebugLog("bad");
			}

			if (low.IsEqual(other))
			{
				Logger.DebugLog("bad");
			}

			if (low.IsGreaterThan(other))
			{
				Logger.DebugLog("good");
			}
		}

		public int Compare(MarkupVersion version)
		{
			if (version == null)
				return 1;

			int ret = 0;
			// Only the shared prefix is compared element by element, so count is the shorter
			// length.
			int count = markupVersion.Count < version.markupVersion.Count ? markupVersion.Count : version.markupVersion.Count;

			for(int i = 0; i<count; i++)
			{
				if (markupVersion[i] < version.markupVersion[i])
				{
					ret = -1;
					break;
				}

				if (markupVersion[i] > version.markupVersion[i])
				{
					ret = 1;
					break;
				}
			}

			// A tie on the prefix goes to the longer list: "1.2" against "1.2.1" matches 1 and 2,
			// then 2 elements against 3 gives -1, and likewise "1.0" ranks above "1".
			if (ret == 0)
			{
				if (markupVersion.Count > version.markupVersion.Count)
					ret = 1;
				else if (markupVersion.Count < version.markupVersion.Count)
					ret = -1;
			}

			return ret;
		}

		public bool IsGreaterThan(MarkupVersion version)
		{
			return (Compare(version) > 0);
		}

		public bool IsLessThan(MarkupVersion version)
		{
			return (Compare(version) < 0);
		}

		public bool IsEqual(MarkupVersion version)
		{
			return (Compare(version) == 0);
		}
	}
}
