/*
 * Holds one subtitle cue as millisecond start and end times plus its text lines, and formats it as
 * text. A helper copies a readable stream into memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SubtitlesParser.Classes
{
    #region dependencies

    using System;
    using System.IO;

    #endregion

    internal static class StreamHelpers
    {
        /// <summary>
        /// Reads 1024-byte chunks until Read returns 0 or the stream can no longer be read. The
        /// returned MemoryStream is left positioned at its end, so a reader must seek to 0 first.
        /// </summary>
        public static Stream CopyStream(Stream inputStream)
        {
    
            var outputStream = new MemoryStream();
            int readBytes;
            do
            {
                var buffer = new byte[1024]; // buffer size is arbitrary
                readBytes = inputStream.Read(buffer, 0, 1024);
                outputStream.Write(buffer, 0, readBytes);
            }
            while (inputStream.CanRead && readBytes > 0);

            var bytes = outputStream.ToArray();
            return outputStream;
        }
    }

    public class SubtitleItem
    {
        public SubtitleItem()
        {
            // Lines starts empty, so ToString of a new item ends in nothing after the colon.
            Lines = new List<string>();
        }

        /// <summary>
        /// time in msec, so 1500 for 1 sec and 1.5 sec.
        /// </summary>
        public int StartTime { get; set; }

        /// <summary>
        /// time in msec, so 1500 for 1 sec and 1.5 sec.
        /// </summary>
        public int EndTime { get; set; }

        public List<string> Lines { get; set; }

        private string TimeSpanToString(TimeSpan t)
        {
            // Prints days, then two-digit hours, minutes and seconds, then the fractional second
            // as seven digits of 100-ns ticks.
            return String.Format("{0}:{1:00}:{2:00}:{3:00}.{4:0000000}", t.Days, t.Hours, t.Minutes, t.Seconds, t.Ticks % 10000000);
        }


        public override string ToString()
        {
            // For 1500 ms this gives 1.5 s, printed as 0:00:00:01.5000000 because 15,000,000 ticks
            // mod 10,000,000 is 5,000,000.
            var startSpan = new TimeSpan(0, 0, 0, 0, StartTime);
            var stopSpan = new TimeSpan(0, 0, 0, 0, EndTime);
            return String.Format("{0} --> {1}: {2}", TimeSpanToString(startSpan), TimeSpanToString(stopSpan), string.Join(Environment.NewLine, Lines.ToArray()));
        }


    }
}
