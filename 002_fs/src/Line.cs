/*
 * A segment between two points. distance is its length, and isValid is false when both ends
 * coincide, for example when start and end are both at the origin.
 */
using UnityEngine;

namespace fs
{
    public struct Line
    {
        public Vector3 start;
        public Vector3 end;

        public float distance
        {
            get
            {
                return Vector3.Distance(start, end);
            }
        }

        public Line(Vector3 start, Vector3 end)
        {
            this.start = start;
            this.end = end;
        }

        public bool isValid
        {
            get
            {
                return start != end;
            }
        }
    }
}
