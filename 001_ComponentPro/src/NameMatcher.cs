/*
 * Matches names against wildcard patterns, where '*' stands for any run of characters and '?' for
 * any single character. IsMatch first matches literally up to the first '*'. It then keeps one
 * backtrack point, which lets the latest '*' absorb one more name character on each mismatch.
 * IsMatchWithPath does the same over paths: a single '*' may not cross a separator but '**' may,
 * separators match each other, and '^' acts as an escape.
 */
using ComponentPro.IO;
using System;

#pragma warning disable 1591, 436

internal static class NameMatcher
{
    private const char EscapeChar = '^';
    internal static readonly char[] WildcardChars = new char[2]{ '*', '?' };
    private static char[] NoSeparators = new char[1];

    public static bool IsMatch(string pattern, string name)
    {
      return NameMatcher.IsMatch(pattern, name, false);
    }

    public static bool IsMatch(string pattern, string name, bool ignoreCase)
    {
      // A null pattern, "*.*" and "*" match every name without looking at it, so "*.*" also
      // matches names that have no dot.
      if (pattern == null || pattern.Length == 3 && string.CompareOrdinal("*.*", pattern) == 0 || pattern.Length == 1 && '*'.Equals(pattern[0]))
        return true;
      if (pattern.IndexOfAny(NameMatcher.WildcardChars) == -1)
        return string.Compare(name, pattern, ignoreCase) == 0;
      if (ignoreCase)
      {
        pattern = pattern.ToLower();
        name = name.ToLower();
      }
      int nameIndex = 0;
      int patternIndex = 0;
      char ch;
      // Example: with pattern "a*c" and name "abc", this loop stops at the '*' with both indexes
      // at 1.
      while (nameIndex < name.Length && patternIndex < pattern.Length && (ch = pattern[patternIndex]) != '*')
      {
        if (ch != name[nameIndex] && ch != '?')
          return false;
        ++nameIndex;
        ++patternIndex;
      }
      if (patternIndex == pattern.Length)
        return name.Length == pattern.Length;
      // Continuing the example: the '*' saves retryPattern 2 and retryName 2. 'c' then fails
      // against 'b', so matching resumes at name index 2 with retryName 3. 'c' matches 'c' and the
      // pattern is used up, giving true.
      int retryName = 0;
      int retryPattern = 0;
      while (nameIndex < name.Length)
      {
        if (patternIndex < pattern.Length && pattern[patternIndex] == '*')
        {
          if (patternIndex++ >= pattern.Length)
            return true;
          retryPattern = patternIndex;
          retryName = nameIndex + 1;
        }
        else if (patternIndex < pattern.Length && (pattern[patternIndex] == name[nameIndex] || pattern[patternIndex] == '?'))
        {
          ++patternIndex;
          ++nameIndex;
        }
        else
        {
          patternIndex = retryPattern;
          nameIndex = retryName++;
        }
      }
      // Trailing stars match the empty rest of the name, so "ab*" matches "ab".
      for (; patternIndex < pattern.Length && pattern[patternIndex] == '*'; ++patternIndex)
        ;
      return patternIndex >= pattern.Length;
    }

    public static bool IsMatchWithPath(string pattern, string name, char[] separators, bool ignoreCase)
    {
      if (pattern == null)
        return true;
      if (name.Length == 0 && pattern.Length > 0)
        return false;
      if (ignoreCase)
      {
        pattern = pattern.ToLower();
        name = name.ToLower();
      }
      int nameIndex = 0;
      int patternIndex = 0;
      char[] currentSeparators = NameMatcher.NoSeparators;
      int segmentNameStart = 0;
      int segmentPatternStart = 0;
      char ch;
      while (true)
      {
        while (nameIndex < name.Length && patternIndex < pattern.Length && (ch = pattern[patternIndex]) != '*')
        {
          if (FileSystemPath.IsSeparator(ch, currentSeparators))
            currentSeparators = NameMatcher.NoSeparators;
          // Differing characters still match when both are separators and more than one separator
          // is given, so '/' and '\' are treated alike.
          if (ch != name[nameIndex] && ch != '?' && (separators.Length <= 1 || !FileSystemPath.IsSeparator(ch, separators) || !FileSystemPath.IsSeparator(name[nameIndex], separators)))
            return false;
          ++nameIndex;
          ++patternIndex;
        }
        if (patternIndex == pattern.Length)
          return name.Length - segmentNameStart == pattern.Length - segmentPatternStart;
        int retryName = 0;
        int retryPattern = 0;
        bool restart = false;
        while (nameIndex < name.Length)
        {
          if (patternIndex < pattern.Length && pattern[patternIndex] == '*')
          {
            // A double star clears the separator restriction and also consumes a separator that
            // directly follows it; a single star turns the restriction back on.
            if (patternIndex < pattern.Length - 1 && pattern[patternIndex + 1] == '*')
            {
              currentSeparators = NameMatcher.NoSeparators;
              ++patternIndex;
              if (patternIndex < pattern.Length - 1 && FileSystemPath.IsSeparator(pattern[patternIndex + 1], separators))
                patternIndex += 2;
            }
            else
              currentSeparators = separators;
            if (patternIndex++ >= pattern.Length)
              return true;
            retryPattern = patternIndex;
            retryName = nameIndex + 1;
            continue;
          }
          if (patternIndex < pattern.Length && (pattern[patternIndex] == name[nameIndex] || pattern[patternIndex] == '?' || FileSystemPath.IsSeparator(pattern[patternIndex], separators) && FileSystemPath.IsSeparator(name[nameIndex], separators)))
          {
            ++patternIndex;
            ++nameIndex;
            // After a matched character, '^^' is reduced to one '^' that is then matched
            // literally. A lone '^' is stepped over and turns the separator restriction back on,
            // unless the next character is a separator.
            if (patternIndex >= pattern.Length || pattern[patternIndex] != NameMatcher.EscapeChar)
              continue;
            if (patternIndex < pattern.Length - 1 && pattern[patternIndex + 1] == NameMatcher.EscapeChar)
            {
              ++patternIndex;
              continue;
            }
            if (patternIndex >= pattern.Length - 1)
              continue;
            currentSeparators = separators;
            ch = pattern[++patternIndex];
            if (FileSystemPath.IsSeparator(ch, currentSeparators))
              currentSeparators = NameMatcher.NoSeparators;
            continue;
          }
          patternIndex = retryPattern;
          nameIndex = retryName++;
          // When backtracking would make a single '*' swallow a separator, the match fails unless
          // the pattern also has a separator there. In that case literal matching restarts from
          // that separator as a new segment.
          if (nameIndex < name.Length && FileSystemPath.IsSeparator(name[nameIndex], currentSeparators))
          {
            if (patternIndex >= pattern.Length || !FileSystemPath.IsSeparator(pattern[patternIndex], currentSeparators))
              return false;
            segmentNameStart = nameIndex;
            segmentPatternStart = patternIndex;
            restart = true;
            break;
          }
        }
        if (!restart)
          break;
      }
      while (patternIndex < pattern.Length)
      {
        ch = pattern[patternIndex];
        if (patternIndex <= pattern.Length - 3 && FileSystemPath.IsSeparator(ch, separators) && pattern[patternIndex + 1] == '*' && pattern[patternIndex + 2] == '*')
        {
          patternIndex += 3;
        }
        else
        {
          if (ch != '*')
            break;
          if (patternIndex < pattern.Length - 1 && pattern[patternIndex + 1] == '*')
            ++patternIndex;
          ++patternIndex;
          break;
        }
      }
      if (patternIndex >= pattern.Length)
        return true;
      // A name that is used up still matches when the rest of the pattern starts with a single
      // '^', but not when it starts with '^^'.
      if (nameIndex >= name.Length && name.Length > 0 && pattern[patternIndex] == NameMatcher.EscapeChar)
      {
        if (patternIndex < pattern.Length - 1 && pattern[patternIndex + 1] == NameMatcher.EscapeChar)
          return false;
        return true;
      }
      return false;
    }
}
