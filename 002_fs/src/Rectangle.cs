/*
 * Describes an axis-aligned rectangle, stored as a top-left corner plus a size. All edge values
 * are derived from these two: x2 and y2 are the corner plus the size, and center is the corner
 * plus half the size. The intersection and point tests treat edges as inside, and they assume the
 * width and height are not negative. Serialize writes a four-entry list of x1, y1, width and
 * height. Deserialize reads the same four entries back in that order.
 */
namespace fs
{
    using UnityEngine;

    public class Rectangle : ISerializable
    {
        Vector2 m_pTopLeft = Vector2.zero;
        Vector2 m_pSize = Vector2.zero;

        /*========================================================================================================*/
        /*========================================================================================================*/
        // ...... static ......

        public static Rectangle CreateFromCenter(Vector2 center, Vector2 size)
        {
            // Moves back half the size from the center. For example, center (10,10) with size
            // (4,6) gives a top-left of (8,7).
            return new Rectangle(center - (size / 2), size);
        }

        public static Rectangle CreateFromCenter(float centerX, float centerY,
            float width, float height)
        {
            return new Rectangle(centerX - (width / 2), centerY - (height / 2),
                width, height);
        }

        /*========================================================================================================*/
        /*========================================================================================================*/
        // constructor

        public Rectangle(Vector2 _topLeft, Vector2 _size)
        {
            m_pTopLeft = _topLeft;
            m_pSize = _size;
        }

        public Rectangle(float x1, float y1, float width, float height)
        {
            m_pTopLeft = new Vector2(x1, y1);
            m_pSize = new Vector2(width, height);
        }

        /*========================================================================================================*/
        /*========================================================================================================*/
        // member functions

        public bool Intersects(Rectangle other)
        {
            if (other == null) {
                return false;
            }

            // This is a separating-axis test on both axes. Because of the strict comparisons,
            // rectangles that only touch count as intersecting: spans 0–2 and 2–4 overlap, since 2
            // > 2 is false.
            return !(other.x1 > this.x2 || this.x1 > other.x2 || other.y1 > this.y2 || this.y1 > other.y2);
        }

        public bool ContainPoint(Vector2 point)
        {
            // The bounds are inclusive, so a point exactly on an edge or corner counts as
            // contained.
            return !(point.x < x1 || point.x > x2 || point.y < y1 || point.y > y2);
        }

        public bool ContainPoint(float pointX, float pointY)
        {
            return !(pointX < x1 || pointX > x2 || pointY < y1 || pointY > y2);
        }

        /*========================================================================================================*/
        /*========================================================================================================*/
        // from ISerializable

        public Value Serialize()
        {
            ValueList _list = new ValueList();

            _list.Add(x1);
            _list.Add(y1);
            _list.Add(width);
            _list.Add(height);

            // The order here must match the indexes that Deserialize reads.
            return _list.ToValue();
        }

        public bool Deserialize(Value data)
        {
            ValueList _list = data.ToList();

            // Entries 0–3 are read as x1, y1, width and height, mirroring Serialize.
            m_pTopLeft = new Vector2((float)_list[0], (float)_list[1]);
            m_pSize = new Vector2((float)_list[2], (float)_list[3]);

            // Always reports success.
            return true;
        }

        /*========================================================================================================*/
        /*========================================================================================================*/
        // properties

        public Vector2 topLeft
        {
            get { return m_pTopLeft; }
            set { m_pTopLeft = value; }
        }

        public Vector2 size
        {
            get { return m_pSize; }
            set { m_pSize = value; }
        }

        public float width
        {
            // This is read-only. To change the width, assign a new size instead.
            get { return m_pSize.x; }
        }

        public float height
        {
            get { return m_pSize.y; }
        }

        public Vector2 bottomRight
        {
            get { return m_pTopLeft + m_pSize; }
        }

        public Vector2 center
        {
            // This is the inverse of CreateFromCenter: top-left (8,7) with size (4,6) gives
            // (10,10).
            get { return m_pTopLeft + m_pSize / 2; }
        }

        public float x1
        {
            get { return m_pTopLeft.x; }
        }

        public float y1
        {
            get { return m_pTopLeft.y; }
        }

        public float x2
        {
            // This is the right edge. It lies left of x1 if the width is negative.
            get { return m_pTopLeft.x + m_pSize.x; }
        }

        public float y2
        {
            get { return m_pTopLeft.y + m_pSize.y; }
        }
    }
}
