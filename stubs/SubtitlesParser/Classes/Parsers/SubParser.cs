// Stand-in for the SubtitlesParser library's SubParser: reads a subtitle stream with the parsers
// it knows (here SubRip) and returns the cues of the first parser that understands it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SubtitlesParser.Classes.Parsers
{
    public class SubParser
    {
        readonly ISubtitlesParser[] _parsers = { new SrtParser() };

        // Encoding: a byte-order mark decides it, UTF-8 otherwise.
        public List<SubtitleItem> ParseStream(Stream stream)
        {
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            foreach (var parser in _parsers)
            {
                try
                {
                    copy.Position = 0;
                    return parser.ParseStream(copy, Encoding.UTF8);
                }
                catch (FormatException) { }
            }
            throw new ArgumentException("The stream is in no subtitle format that SubParser knows.");
        }
    }
}
