// Stand-in for the core library's helper, which can't be had: finds every occurrence of every added
// word in a range of text.
using System;
using System.Collections.Generic;

namespace XryCommon
{
    public class DictionarySearch
    {
        readonly StringComparison _comparison;
        readonly List<string> _words = new List<string>();
        readonly List<KeyValuePair<uint, string>> _hits = new List<KeyValuePair<uint, string>>();

        public DictionarySearch(bool caseSensitive)
        {
            _comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        }

        public void AddString(string word)
        {
            _words.Add(word);
        }

        public uint SearchString(string text, uint start, uint length)
        {
            return Search(text, start, length, false);
        }

        /// <summary>
        /// As SearchString, but a hit may have no letter or digit right before or after it.
        /// </summary>
        public uint SearchStringWholeWord(string text, uint start, uint length)
        {
            return Search(text, start, length, true);
        }

        /// <summary>
        /// The hit as it stands in the text.
        /// </summary>
        public string GetSearchHit(uint index)
        {
            return _hits[(int)index].Value;
        }

        public uint GetSearchHitOffset(uint index)
        {
            return _hits[(int)index].Key;
        }

        /// <summary>
        /// Hits lie wholly inside the range and come in offset order; it returns their count.
        /// </summary>
        uint Search(string text, uint start, uint length, bool wholeWord)
        {
            _hits.Clear();
            int end = (int)Math.Min(text.Length, (long)start + length);
            for (int i = (int)start; i < end; i++)
            {
                foreach (string word in _words)
                {
                    if (word.Length > 0 && i + word.Length <= end && string.Compare(text, i, word, 0, word.Length, _comparison) == 0
                        && !(wholeWord && (IsWordChar(text, i - 1) || IsWordChar(text, i + word.Length))))
                        _hits.Add(new KeyValuePair<uint, string>((uint)i, text.Substring(i, word.Length)));
                }
            }
            return (uint)_hits.Count;
        }

        static bool IsWordChar(string text, int index)
        {
            return index >= 0 && index < text.Length && char.IsLetterOrDigit(text[index]);
        }
    }
}
