/*
 * Moves a particle in a straight line each update. Once the leaf under it has state 2, it cuts a
 * 1×1 area at its position to state 2 and stops.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace hollow
{
    public class dirt
    {

        public Vector2 Position = Vector2.Zero;
        public Vector2 Velocity = new Vector2(2, 2);

        public bool Done = false;

        public dirt(Vector2 position, Vector2 vel)
        {
            Position = position;
            Velocity = vel;
        }

        public void Update()
        {
            if (Done)
                return;


            // Moves before the lookup, so the test uses the new position.
            Position += Velocity;
            QuadBox box;
            hollow.Tree.GetBox(Position, out box);

            // GetBox by point returns a leaf, so this is true exactly when that leaf's state is 2.
            if (box != null && box.HasChildredOf(2))
            {
                hollow.Tree.Cut(new AABB(Position, Vector2.One), 2, true);
                Done = true;
            }

        }

        public void Draw()
        {
            if (Done)
                return;

            hollow.spriteBatch.Draw(hollow.pixel, Position, null, Color.Black, 0, new Vector2(1, 1), 2, SpriteEffects.None, 1);
        }

    }
}
