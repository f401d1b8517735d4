/*
 * Eases a camera toward the first player's box on each update and builds a world matrix from a
 * screen-centre origin, Zoom and Position; View is the inverse of that matrix.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework.Input;

namespace hollow
{
	/// <summary>
	/// Follows the player and builds the view matrix
	/// </summary>
    public class Camera
    {
        /// <summary>
        /// Holds the camera constructed most recently.
        /// </summary>
        public static Camera A;

        //Matrices
        public Matrix World;
        public Matrix View { get { return Matrix.Invert(World); } }
		
        //Matrix Values
        public Vector2 Position;
        
        /// <summary>
        /// Update sets this to 0.34 while the player's SuperGun is on.
        /// </summary>
        public float Zoom = 0.2f;

        Vector3 Origin;

		public bool EditorControl;

		MouseState m;
		MouseState mPrev;

        //Constructor
        public Camera()
        {
            A = this;

            Origin = new Vector3(hollow.graphics.PreferredBackBufferWidth / 2f, hollow.graphics.PreferredBackBufferHeight / 2f, 0);
        }

        public void Update()
        {
			m = Mouse.GetState();

            if (!hollow.Players[0].SuperGun)
            {
                // Moves 2% of the remaining gap per update toward a point 25 units above the
                // player's min corner. For example, a gap of 100 gives a step of 2.
                Position += (hollow.Players[0].Dimensions.Min - Position + new Vector2(0, -25)) * 0.02f;
            }
            else
            {
                // With SuperGun on, the camera closes half the gap each update and targets a point
                // 5 units above the corner.
                Position += (hollow.Players[0].Dimensions.Min - Position + new Vector2(0, -5)) * 0.5f;
                Zoom = 0.34f;
            }

            // The order matters: shift the screen centre to zero, scale by Zoom, then translate to
            // Position. ScreenSpaceToWorldSpace repeats the same mapping by hand.
            World = Matrix.CreateTranslation(-Origin) *
                Matrix.CreateScale(Zoom, Zoom, 1) *
                Matrix.CreateTranslation(Position.X, Position.Y, 0);

            mPrev = m;
        }

        #region Transform Functions

        //For vector2 format
        public Vector2 ToWorldSpace(Vector2 input)
        {
            // Inverting View gives World again, so this maps screen coordinates through World.
            return Vector2.Transform(input, Matrix.Invert(View));
        }

        public Vector2 ScreenSpaceToWorldSpace(Vector2 input)
        {
            return (input - new Vector2(Origin.X, Origin.Y)) * Zoom + Position;
        }

        #endregion
    }

}
