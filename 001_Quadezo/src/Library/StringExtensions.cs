/*
 * Splits a string on separator characters while treating double-quoted stretches as unbroken and
 * dropping the quote marks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quadezo.Library
{
    public static class StringExtensions
    {
        /// <summary>
        /// Split while still keeping
        /// the strings between quotes
        /// </summary>
        /// <param name="text"></param>
        /// <param name="characters"></param>
        /// <returns></returns>
        public static string[] SplitWithQuotes(this string text, params char[] characters)
        {
            // Each quote mark toggles the enclosed state. Splitting 'a="b c" d' on ' ' gives 'a=b
            // c' and 'd'. Each separator outside quotes ends a piece, so two adjacent spaces leave
            // an empty piece, and an empty input gives one empty string. An unclosed quote keeps
            // the rest unsplit.
            var result = new List<string>();
            Queue<char> queue = new Queue<char>();

            bool enclosed = false;
            var chars = characters.ToList();
            foreach (var c in text)
            {
                if (c == '\"')
                {
                    if (enclosed)
                        enclosed = false;
                    else
                        enclosed = true;
                }
                else if (chars.Contains(c))
                {
                    if (!enclosed)
                    {
                        result.Add(new string(queue.ToArray()));
                        queue.Clear();
                    }
                    else
                        queue.Enqueue(c);
                }
                else queue.Enqueue(c);
            }
            result.Add(new string(queue.ToArray()));
            queue.Clear();
            return result.ToArray();
        }
    }
}
