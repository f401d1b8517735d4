using Microsoft.Xna.Framework;


namespace hollow
{
    /// <summary>
    /// Axis Aligned Bounding Box Class
    /// </summary>
    public struct AABB
    {
        //Members
        public Vector2 Min;
        /// <summary>
        /// Min is the top-left corner and Max the bottom-right, with Y growing downward as on
        /// screen.
        /// </summary>
        public Vector2 Max;

        //Functions
        public float Left { get { return Min.X; } }
        /// <summary>
        /// These getters assume Min &lt;= Max on both axes; a flipped box gives negative Width and
        /// Height.
        /// </summary>
        public float Right { get { return Max.X; } }
        public float Top { get { return Min.Y; } }
        public float Bottom { get { return Max.Y; } }
        public float Width { get { return Max.X - Min.X; } }
        public float Height { get { return Max.Y - Min.Y; } }
        public Vector2 Size { get { return new Vector2(Max.X - Min.X, Max.Y - Min.Y); } }
        public float X { get { return Min.X; } }
        public float Y { get { return Min.Y; } }


        //Constructors

        /// <summary>
        /// Creates a new AABB
        /// </summary>
        /// <param name="pos">Desired position</param>
        /// <param name="size">Desired size</param>
        public AABB(Vector2 pos, Vector2 size)
        {
            Min = pos;
            Max = pos + size;
        }

        /// <summary>
        /// Creates a new AABB
        /// </summary>
        /// <param name="x">X position</param>
        /// <param name="y">Y position</param>
        /// <param name="W">Width</param>
        /// <param name="H">Height</param>
        public AABB(float x, float y, float W, float H)
        {
            Min = new Vector2(x, y);
            Max = new Vector2(x + W, y + H);
        }

        //Functions


        /// <summary>
        /// Checks if a point is inside this AABB
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public bool Contains(Vector2 point)
        {
            //If point is outside
            if (point.X < Left)
                return false;

            // Contains is inclusive: a point exactly on an edge counts as inside.
            if (point.X > Right)
                return false;



            if (point.Y < Top)
                return false;

            if (point.Y > Bottom)
                return false;

            return true;
        }

        /// <summary>
        /// Check if another AABB is inside this AABB
        /// </summary>
        /// <param name="rectangle">The AABB</param>
        /// <returns>If the other AABB is contained inside this one</returns>
        public bool Contains(AABB rectangle)
        {
            //If point is outside
            if (rectangle.Left < Left)
                return false;

            // Touching edges still count as contained, so a box contains itself.
            if (rectangle.Right > Right)
                return false;



            if (rectangle.Top < Top)
                return false;

            if (rectangle.Bottom > Bottom)
                return false;

            return true;
        }

        /// <summary>
        /// Check if an XNA rectangle is inside this AABB
        /// </summary>
        /// <param name="rectangle">The XNA rectangle</param>
        /// <returns>If it is inside</returns>
        public bool Contains(Rectangle rectangle)
        {
            //If point is outside
            if (rectangle.Left < Left)
                return false;

            // Rectangle edges are integers; they are compared directly against the float bounds.
            if (rectangle.Right > Right)
                return false;



            if (rectangle.Top < Top)
                return false;

            if (rectangle.Bottom > Bottom)
                return false;

            return true;
        }

        /// <summary>
        /// Check if a point within this rectangle instead of only being contained
        /// </summary>
        /// <param name="point">The point</param>
        /// <returns>If the point intersects</returns>
        public bool Intersects(Vector2 point)
        {
            //If point is outside
            if (point.X <= Left)
                return false;

            // Intersects is exclusive: a point on the border does not count, unlike Contains.
            if (point.X >= Right)
                return false;



            if (point.Y <= Top)
                return false;

            if (point.Y >= Bottom)
                return false;

            return true;
        }

        /// <summary>
        /// Check if another AABB intersects this AABB
        /// </summary>
        /// <param name="rectangle"></param>
        /// <returns>If the other AABB intersects</returns>
        public bool Intersects(AABB rectangle)
        {
            //If point is outside
            if (rectangle.Right <= Left)
                return false;

            // Boxes that only share an edge do not intersect; the tree relies on this so
            // neighbouring cells do not both collide.
            if (rectangle.Left >= Right)
                return false;



            if (rectangle.Bottom <= Top)
                return false;

            if (rectangle.Top >= Bottom)
                return false;

            return true;
        }

        /// <summary>
        /// Check if an XNA Rectangle intersects this AABB
        /// </summary>
        /// <param name="rectangle">XNA Rectangle</param>
        /// <returns>If they intersect</returns>
        public bool Intersects(Rectangle rectangle)
        {
            //If point is outside
            if (rectangle.Right <= Left)
                return false;

            // Same exclusive edge test as the AABB overload, using the rectangle's integer edges.
            if (rectangle.Left >= Right)
                return false;



            if (rectangle.Bottom <= Top)
                return false;

            if (rectangle.Top >= Bottom)
                return false;

            return true;
        }

        /// <summary>
        /// Just implicit, cast with (Rectangle)AABB
        /// </summary>
        /// <param name="value">The AABB to convert to Rectangle</param>
        /// <returns>The rectangle</returns>
        public static implicit operator Rectangle(AABB value)
        {
            // Each field is truncated toward zero, so fractional bounds lose their fractional
            // part.
            return new Rectangle((int)value.Min.X, (int)value.Min.Y, (int)(value.Max.X - value.Min.X), (int)(value.Max.Y - value.Min.Y));
        }


        /// <summary>
        /// Add a vector2 to the position of the AABB.
        /// </summary>
        /// <param name="value">The AABB to move</param>
        /// <param name="moveOffset">The offset to move it by</param>
        /// <returns>A new one</returns>
        public static AABB operator +(AABB value, Vector2 moveOffset)
        {
            // Moves both corners, so the size is unchanged.
            return new AABB
            {
                Min = value.Min + moveOffset,
                Max = value.Max + moveOffset,
            };
        }

        /// <summary>
        /// Multiply by a float.
        /// </summary>
        /// <param name="value">The AABB</param>
        /// <param name="amount">The amount to multiply by</param>
        /// <returns>The closest thing to a new one.</returns>
        public static AABB operator *(AABB value, float amount)
        {
            // Width and height are multiplied by amount, but the new box starts at Min minus half
            // the new size. Example: (0,0,10,10) * 2 gives (-10,-10,20,20), which is centred on
            // the old Min, not on the old centre.
            return new AABB(value.Min.X - (value.Width) * amount / 2, value.Min.Y - (value.Height) * amount / 2, value.Width * amount, value.Height * amount);
        }

    }
}
