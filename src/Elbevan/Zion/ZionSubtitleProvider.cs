/*
 * Loads a subtitle file on a background thread and answers which subtitle text to show at a
 * playback time in milliseconds. Parse clears the stored entries and starts a coroutine. That
 * coroutine spawns the parser thread, waits frame by frame until it finishes, and then reports
 * success. The thread stores the entries sorted by start time, plus a copy of the keys, so lookups
 * can work by position. Entries and cached positions are read and written under one lock, and
 * callbacks run while it is held.
 */
#define UNITY_ASSERTIONS

using UnityEngine;
using UnityEngine.Assertions;

using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using SubtitlesParser.Classes;
using SubtitlesParser.Classes.Parsers;

namespace Elbevan.Zion
{
    public class ZionSubtitleProvider : ZionSingleton<ZionSubtitleProvider>, ISubtitleProvider
    {
        private System.Threading.Thread _subtitleParserThread = null;
        /// <summary>
        /// Set by the parser thread, whether it succeeds or fails, to end the coroutine's wait.
        /// </summary>
        private bool _subtitleLoaded = false;

        /// <summary>
        /// These are positions in _subtitleItemsKeys, not times; -1 means no position is cached
        /// yet.
        /// </summary>
        private int _currentSubtitleIndex = -1;
        private int _nextSubtitleIndex = -1;

        /// <summary>
        /// Keyed by start time, so two entries with the same start time make the parse fail.
        /// </summary>
        private SortedList<int, SubtitlesParser.Classes.SubtitleItem> _subtitleItems = null;
        private List<int> _subtitleItemsKeys = null;

        private object _lock = new object();

        public void Parse(Uri uri, SubtitleReady parseCallback)
        {
            lock (_lock)
            {
                // Reset under the lock so a concurrent lookup sees either the old entries or none.
                _subtitleLoaded = false;
                _currentSubtitleIndex = -1;
                _nextSubtitleIndex = -1;

                if (_subtitleItems != null)
                {
                    _subtitleItems.Clear();
                    _subtitleItems = null;
                }
                if (_subtitleItemsKeys != null)
                {
                    _subtitleItemsKeys.Clear();
                    _subtitleItemsKeys = null;
                }
            }
            // A new parse starts only when no earlier parser thread is alive; otherwise the caller
            // is told false at once.
            if (_subtitleParserThread == null || (_subtitleParserThread != null && !_subtitleParserThread.IsAlive))
            {
                StartCoroutine(SubtitleParser(uri, parseCallback));
            }
            else
            {
                parseCallback(uri, false);
            }
        }

        /// <summary>
        /// The callback runs only once entries exist, and it receives an empty string when no entry
        /// covers the time.
        /// </summary>
        public void GetNextSubtitleText(int currentTimeMS, OnSubtitle subtitleCallback)
        {
            lock (_lock)
            {
                if (_subtitleItems != null)
                {
                    int currentSubtitleTime = GetNextSubtitleStartTime(currentTimeMS);
                    string subtitle = string.Empty;

                    if (currentSubtitleTime != -1)
                        subtitle = string.Join("\n", _subtitleItems[_subtitleItemsKeys[_currentSubtitleIndex]].Lines.ToArray());

                    subtitleCallback(currentTimeMS, subtitle);
                }
            }
        }

        private bool IsBefore(int timeMS, SubtitlesParser.Classes.SubtitleItem subtitle)
        {
            bool isBefore = false;

            if (timeMS < subtitle.StartTime)
                isBefore = true;

            return isBefore;
        }

        private bool IsAfter(int timeMS, SubtitlesParser.Classes.SubtitleItem subtitle)
        {
            bool isAfter = false;

            if (timeMS > subtitle.EndTime)
                isAfter = true;

            return isAfter;
        }

        private bool IsBetween(int timeMS, SubtitlesParser.Classes.SubtitleItem subtitle)
        {
            bool isBetween = false;

            if (timeMS <= subtitle.EndTime && timeMS >= subtitle.StartTime)
                isBetween = true;

            return isBetween;
        }

        /// <summary>
        /// Both bounds are strict, and the range includes the gap between the two entries.
        /// </summary>
        private bool IsBetween(int timeMS, SubtitlesParser.Classes.SubtitleItem currentSubtitle, SubtitlesParser.Classes.SubtitleItem nextSubtitle)
        {
            bool isBetween = false;

            if (timeMS < nextSubtitle.EndTime && timeMS > currentSubtitle.StartTime)
                isBetween = true;

            return isBetween;
        }

        /// <summary>
        /// Moves the cached positions to the entry for timeMS and returns its start time, or -1
        /// when the time lies outside that entry. For entries 1000–3000 and 5000–7000 with current
        /// position 0, time 4000 passes the two-entry check, so position 1 is chosen. Because 4000
        /// lies outside 5000–7000, the method returns -1.
        /// </summary>
        private int GetNextSubtitleStartTime(int timeMS)
        {
            int index = -1;

            if (_currentSubtitleIndex != -1)
            {
                SubtitleItem currentSubtitle = _subtitleItems[_subtitleItemsKeys[_currentSubtitleIndex]];

                if (IsBetween(timeMS, currentSubtitle))
                    index = _currentSubtitleIndex;

                // Before the first entry or after the last one, the position stays put instead of
                // falling through to the search.
                if (_currentSubtitleIndex == 0 && IsBefore(timeMS, currentSubtitle))
                    index = _currentSubtitleIndex;

                if (_currentSubtitleIndex == _subtitleItemsKeys.Count - 1 && IsAfter(timeMS, currentSubtitle))
                    index = _currentSubtitleIndex;
            }

            if (index == -1 && _currentSubtitleIndex != -1 && _nextSubtitleIndex != -1)
            {
                SubtitleItem currentSubtitle = _subtitleItems[_subtitleItemsKeys[_currentSubtitleIndex]];
                SubtitleItem nextSubtitle = _subtitleItems[_subtitleItemsKeys[_nextSubtitleIndex]];

                if (IsBetween(timeMS, nextSubtitle))
                    index = _nextSubtitleIndex;

                if (IsBetween(timeMS, currentSubtitle, nextSubtitle))
                    index = _nextSubtitleIndex;
            }

            if (index == -1)
            {
                int startIndex = _subtitleItemsKeys.BinarySearch(timeMS);
                if (startIndex < 0)
                {
                    // ~startIndex is the first key greater than timeMS, so one less is the entry
                    // that started last. For keys {1000, 5000} and time 3000, ~startIndex is 1 and
                    // previousIndex is 0.
                    int previousIndex = ~startIndex - 1;
                    // A time before the first key gives -1, which is clamped to position 0.
                    startIndex = (previousIndex >= 0) ? previousIndex : 0;
                }

                index = startIndex;
            }

            int startTime = -1;
            if (index >= 0)
            {
                _currentSubtitleIndex = index;
                if (index < _subtitleItems.Count - 1)
                {
                    _nextSubtitleIndex = index + 1;
                }

                // The chosen position is kept even when the time lies outside its entry, so the
                // next call starts from it.
                if (IsBetween(timeMS, _subtitleItems[_subtitleItemsKeys[index]]))
                {
                    startTime = _subtitleItemsKeys[index];
                }
            }

            return startTime;
        }

        /// <summary>
        /// Runs on the main thread and yields each frame instead of blocking while the file parses.
        /// </summary>
        IEnumerator SubtitleParser(Uri uri, SubtitleReady callback)
        {
            _subtitleParserThread = new System.Threading.Thread(() =>
            {
                try
                {
                    SubtitleParserThread(uri);
                }
                catch (Exception)
                {
                    // A missing or unreadable file, or one that does not parse, leaves no entries;
                    // the wait still ends and the callback reports the failure.
                    _subtitleLoaded = true;
                }
            });
            _subtitleParserThread.Name = "ZionSubtitleParser";
            _subtitleParserThread.Start();

            while (!_subtitleLoaded)
                yield return new WaitForEndOfFrame();

            if (callback != null)
            {
                lock (_lock)
                {
                    // Success means at least one entry was stored; a failed parse leaves the list
                    // null.
                    callback(uri, (_subtitleItems != null && _subtitleItems.Count > 0));
                }
            }
        }

        /// <summary>
        /// Reads the file at uri.LocalPath. The loaded flag is set last, inside the lock, so the
        /// coroutine reports only after the list and key copy both exist.
        /// </summary>
        void SubtitleParserThread(Uri uri)
        {
            SubParser parser = new SubParser();
            using (FileStream subtitlesFileStream = File.OpenRead(uri.LocalPath))
            {
                lock (_lock)
                {
                    _subtitleItems = new SortedList<int, SubtitlesParser.Classes.SubtitleItem>(parser.ParseStream(subtitlesFileStream).
                        ToDictionary(i => i.StartTime, i => i));
                    _subtitleItemsKeys = new List<int>(_subtitleItems.Keys);

                    _subtitleLoaded = true;
                }
            }
        }
    }
}
