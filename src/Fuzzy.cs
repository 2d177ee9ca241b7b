/*
 * Scores a query against a text as a case-insensitive, greedy subsequence. Each query character
 * takes the first matching text character after the previous match, not the best alignment, and a
 * higher score ranks higher. Spaces in the query are skipped while matching. The prefix and
 * substring bonuses, however, compare the whole lowered query, spaces included.
 */
using System;

namespace FlOverlay
{
    /// <summary>
    /// fzf-style fuzzy scorer: every query char must appear in the text, in order (spaces in
    /// the query are skipped, not matched). Rewards consecutive chars and word-boundary
    /// hits, docks score for gaps, and returns -1 for anything that isn't a subsequence.
    /// </summary>
    public static class Fuzzy
    {
        public static int Score(string text, string query)
        {
            if (string.IsNullOrEmpty(query)) return 0;
            if (string.IsNullOrEmpty(text)) return -1;

            string t = text.ToLowerInvariant();
            string q = query.ToLowerInvariant();
            int score = 0, ti = 0, qi = 0, first = -1;
            bool prevMatch = false;
            while (ti < t.Length && qi < q.Length)
            {
                if (q[qi] == ' ') { qi++; continue; }
                if (t[ti] == q[qi])
                {
                    if (first < 0) first = ti;
                    score += prevMatch ? 7 : 2;                                    // consecutive run bonus
                    if (ti == 0 || IsBoundary(t[ti - 1])) score += 5;              // word start bonus
                    prevMatch = true;
                    qi++;
                }
                else { prevMatch = false; score -= 1; }                            // gap penalty
                ti++;
            }
            while (qi < q.Length && q[qi] == ' ') qi++;
            if (qi < q.Length) return -1;                                          // not a subsequence
            // Example: "beat" in "my_beat.flp" gives three misses for -3, then b after '_' for
            // 2+5, then e, a and t for 7 each, which makes 25. Contains adds 20 and first=3 takes
            // off 1, so the final score is 44.
            if (t.StartsWith(q)) score += 40;                                      // "it's a prefix" beats scattered hits
            else if (t.Contains(q)) score += 20;
            if (first > 0) score -= Math.Min(15, first / 3);                       // earlier matches rank higher
            return score;
        }

        static bool IsBoundary(char c) => c == ' ' || c == '_' || c == '-' || c == '.' || c == '(' || c == '[';
    }
}
