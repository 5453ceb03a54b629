// Stand-in for the SubtitlesParser library's SubRip (.srt) parser: numbered cues, each with a
// "hh:mm:ss,mmm --> hh:mm:ss,mmm" line and the text lines up to the next blank line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SubtitlesParser.Classes.Parsers
{
    public class SrtParser : ISubtitlesParser
    {
        // Throws FormatException when the stream holds no SubRip cue.
        public List<SubtitleItem> ParseStream(Stream stream, Encoding encoding)
        {
            var items = new List<SubtitleItem>();
            SubtitleItem current = null;
            using (var reader = new StreamReader(stream, encoding, true, 1024, true))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0) { current = null; continue; }
                    int arrow = line.IndexOf("-->", StringComparison.Ordinal);
                    if (arrow >= 0 && TryParseTime(line.Substring(0, arrow), out int start)
                        && TryParseTime(line.Substring(arrow + 3), out int end))
                    {
                        current = new SubtitleItem { StartTime = start, EndTime = end };
                        items.Add(current);
                    }
                    else if (current != null)
                    {
                        current.Lines.Add(line);
                    }
                    // A line outside a cue is its number (or noise) and is skipped.
                }
            }
            if (items.Count == 0) throw new FormatException("The stream holds no SubRip cue.");
            return items;
        }

        // "hh:mm:ss,mmm" (a '.' is taken for the ',' too; text after the time, such as position
        // hints, is ignored) to milliseconds.
        static bool TryParseTime(string text, out int ms)
        {
            ms = 0;
            text = text.Trim();
            int space = text.IndexOf(' ');
            if (space >= 0) text = text.Substring(0, space);
            string[] parts = text.Replace('.', ',').Split(':', ',');
            if (parts.Length != 4) return false;
            int[] v = new int[4];
            for (int i = 0; i < 4; i++)
                if (!int.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out v[i])) return false;
            ms = ((v[0] * 60 + v[1]) * 60 + v[2]) * 1000 + v[3];
            return true;
        }
    }
}
