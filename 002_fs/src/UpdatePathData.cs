/*
 * Pairs a bounds region with a walkability flag as one path update.
 */
using UnityEngine;

namespace fs
{
    public struct UpdatePathData
    {
        public Bounds bounds;
        public bool walkability;

        public UpdatePathData(Bounds bounds, bool walkability)
        {
            this.bounds = bounds;
            this.walkability = walkability;
        }
    }
}
