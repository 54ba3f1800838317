using System;

namespace Veltebex.AddIn.Utils
{
    public static class StringExtensions
    {
        /// <summary>
        /// Calculates the Levenshtein Distance between two strings.
        /// </summary>
        /// <param name="input">The input string</param>
        /// <param name="comparedTo">The string to compare against.</param>
        /// <param name="caseSensitive">Indicates whether to pay attention to capital letters or not. Default is false
        /// which is more generous to string alterations.</param>
        /// <returns>A non-negative number indicating the distance between the two strings. Lower scores
        /// imply the strings are closer in a direct correlation. A score of 0 means the strings are
        /// identical. A value of -1 indicates that the algorithm failed.</returns>
        /// <remarks> 
        /// This uses the Damerau-Levenshtein algorithm to calculate the distance between the two
        /// strings. This algorithm measures how many individual character changes need to be made
        /// to change the input string into the comparedTo string. Simple changes such as deletion,
        /// insertion, reversal and replacement are considered into the final score.
        /// </remarks>
        public static int LevenshteinDistance(this string input, string comparedTo, bool caseSensitive = false)
        {
            // Null, empty or whitespace-only input on either side returns -1, not the length of
            // the other string.
            if (string.IsNullOrWhiteSpace(input) || string.IsNullOrWhiteSpace(comparedTo))
                return -1;

            // Determine case
            if (!caseSensitive)
            {
                // ToLower uses the current culture, so case folding can differ between machines.
                input = input.ToLower();
                comparedTo = comparedTo.ToLower();
            }

            // The matrix is (n+1) x (m+1). Row 0 and column 0 hold the cost from an empty prefix,
            // which is i or t edits.
            int[,] dist = new int[input.Length + 1, comparedTo.Length + 1];

            // source substrings
            for (int i = 0; i <= dist.GetUpperBound(0); i++)
                dist[i, 0] = i;

            // match target substrings
            for (int t = 0; t <= dist.GetUpperBound(1); t++)
                dist[0, t] = t;

            // Weigh each difference accordingly.
            for (int i = 1; i <= dist.GetUpperBound(0); i++)
                for (int t = 1; t <= dist.GetUpperBound(1); t++)
                {
                    char inputChar = input[i - 1];
                    char targetChar = comparedTo[t - 1];

                    int cost = (inputChar == targetChar) ? 0 : 1;
                    int deletion = dist[i - 1, t];
                    int insertion = dist[i, t - 1];
                    int substitution = dist[i - 1, t - 1];
                    // For "cat" vs "cut" only 'a' and 'u' differ, so the substitution path gives
                    // 1.
                    int value = FindMinimum(deletion + 1, insertion + 1, substitution + cost);

                    // Checks the last two characters for a swap. Cost is 1, plus 1 for each
                    // crossed pair that differs. For "ab" vs "ba", both crossed pairs match, so
                    // the result is 1 instead of 2.
                    if (i > 1 && t > 1)
                    {
                        int reverse = dist[i - 2, t - 2] + 1;
                        if (input[i - 2] != comparedTo[t - 1]) reverse++;
                        if (input[i - 1] != comparedTo[t - 2]) reverse++;

                        if (value > reverse) value = reverse;
                    }

                    dist[i, t] = value;
                }

            // The distance now resides within the "corner" of the matrix.
            return dist[dist.GetUpperBound(0), dist.GetUpperBound(1)];
        }

        /// <summary>
        /// Returns the minimum number of a series of numbers.
        /// </summary>
        /// <param name="p">A series of numbers.</param>
        /// <returns>The minimum number of the set.</returns>
        private static int FindMinimum(params int[] p)
        {
            if (p == null) return int.MinValue;

            // With no arguments the result is int.MaxValue. Callers here always pass three values.
            int minimum = int.MaxValue;
            for (int i = 0; i < p.Length; i++)
                if (minimum > p[i])
                    minimum = p[i];

            return minimum;
        }
    }
}
