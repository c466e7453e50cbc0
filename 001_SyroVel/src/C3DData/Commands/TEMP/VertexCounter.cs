/*
 * Tallies how often each vertex index is incremented and returns the indices whose tally equals a
 * given count, such as 1 for open outline ends.
 */
using System.Linq;
using System.Collections.Generic;

namespace SyroVel.C3DData.Commands.TEMP
{
    internal class VertexCounter
    {
        Dictionary<int, int> counter = new Dictionary<int, int>();

        public void Increment(int v)
        {
            if (!counter.ContainsKey(v)) counter.Add(v, 0);
            counter[v]++;
        }

        public int[] FindClosedVertices(int count) => (from kvp in counter where kvp.Value == count select kvp.Key).ToArray();
    }
}
