using System;

namespace TELLERIO.Library.Serialization
{
    /// <summary>
    /// Class for parsing of data stings - from one string quotes to another. Strings can contain other escaped string quote symbols.
    /// </summary>
    internal class DataString
    {
        private int OpeningQuotePosition;
        private int FinalQuotePosition;

        /// <summary>
        /// Detection of data string. If data string reference is null, then it is no data string.
        /// </summary>
        public DataString Next(string str)
        {
            // Searching resumes just past this string's closing quote, so each quote pair is
            // returned once.
            return ParseDataString(str, FinalQuotePosition + 1);
        }

        /// <summary>
        /// Parse data string starting at given position. If there is no further data string, null is returned.
        /// </summary>
        public static DataString ParseDataString(string str, int beginPosition)
        {
            var begin = FindNextQuotePosition(str, beginPosition);
            if (begin < 0)
            {
                return null;
            }

            var ret = new DataString();
            ret.OpeningQuotePosition = begin;

            ret.FinalQuotePosition = FindNextQuotePosition(str, begin + 1);
            // A missing closing quote comes back as -1, which this check catches. Any position
            // that is found always lies after the opening quote.
            if (ret.FinalQuotePosition <= ret.OpeningQuotePosition)
            {
                throw new DataStringParsingException("Provided data string is not in correct format, unclosed string quotes found.");
            }

            return ret;
        }

        private static int FindNextQuotePosition(string str, int beginPosition)
        {
            // A start at or past the end means there is no quote. This check also keeps IndexOf
            // from getting a start index beyond the string.
            if (beginPosition >= str.Length)
            {
                return -1;
            }

            int i = beginPosition;

            do
            {
                i = str.IndexOf('"', i);
                if (i < 0)
                {
                    // There is no other quote, economically stop searching
                    return i;
                }

                // Quote found

                // First or last quote must not be considered as escaping one
                if (i == 0 || (i == (str.Length - 1) && !IsQuoteEscaped(str, i)))
                {
                    return i;
                }

                // Escaping is tested first, so a quote after a backslash is skipped even when
                // another quote follows it.
                if (IsQuoteEscaped(str, i))
                {
                    // This quote is escaped and next should be checked
                    i += 1;
                }
                else if (IsDoubleQuote(str, i))
                {
                    // This is double double-quote
                    // Next not-quote char can not be opening data string - skip both.
                    i += 2;
                }
                else
                {
                    // Obvious open or close quote found
                    return i;
                }
            } while (i < str.Length);

            // We are at the end of str and quote is not found
            // since previous 'if block' returns.
            return -1;
        }

        /// <summary>
        /// Is quote this in range of begin position  and end of data string?
        /// </summary>
        public bool IsPositionInRange(int p)
        {
            // Both quote positions count as inside the range.
            return OpeningQuotePosition <= p && p <= FinalQuotePosition;
        }

        public bool IsPositionOutsideEnd(int p)
        {
            return FinalQuotePosition < p;
        }

        private static bool IsDoubleQuote(string str, int position)
        {
            var nextPosition = position + 1;
            return (nextPosition < str.Length && str[nextPosition] == '"');
        }

        private static bool IsQuoteEscaped(string str, int position)
        {
            var prevPosition = position - 1;
            return prevPosition >= 0 && str[prevPosition] == '\\';
        }
    }
}
