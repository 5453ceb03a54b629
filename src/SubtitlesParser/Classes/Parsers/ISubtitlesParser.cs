using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SubtitlesParser.Classes.Parsers
{
    /// <summary>
    /// Interface for subtitles files parsers.
    /// </summary>
    public interface ISubtitlesParser
    {
        /// <summary>
        /// Parse the subtitle file and output a list of subtitle items.
        /// </summary>
        /// <param name="stream"> Stream with the content of the subtitle file </param>
        /// <param name="encoding"> Encoding of the subtitle file </param>
        /// <returns> List of subtitle items </returns>
        List<SubtitleItem> ParseStream(Stream stream, Encoding encoding);
    }
}
