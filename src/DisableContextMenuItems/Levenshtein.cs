/*
 * Computes edit distance with a dynamic-programming table: each cell holds the fewest
 * single-character insertions, deletions or substitutions that turn a prefix of source into a
 * prefix of target.
 */
using System;

namespace DisableContextMenuItems
{
    public class Levenshtein
    {
        public int iLD(string source, string target)
        {
            int[,] distance = new int[source.Length + 1, target.Length + 1];
            for (int i = 0; i <= source.Length; i++)
            {
                distance[i, 0] = i;
            }
            for (int j = 0; j <= target.Length; j++)
            {
                distance[0, j] = j;
            }
            for (int i = 1; i <= source.Length; i++)
            {
                for (int j = 1; j <= target.Length; j++)
                {
                    int cost = source[i - 1] == target[j - 1] ? 0 : 1;
                    // Takes the cheapest of deletion, insertion, or match/substitution; for
                    // example "flaw" to "lawn" gives 2.
                    distance[i, j] = Math.Min(Math.Min(distance[i - 1, j] + 1, distance[i, j - 1] + 1), distance[i - 1, j - 1] + cost);
                }
            }
            return distance[source.Length, target.Length];
        }
    }
}
