/*
 * Moves a projectile each update with drag and a slight downward pull, growing the world tree when
 * the projectile leaves its bounds. When it reaches a solid cell, it sets the terrain to its own
 * state with five jittered 20×20 cuts and plays a cue. State-2 projectiles play the build cue and
 * are drawn blue; others are drawn red.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace hollow
{
    public class Rocket
    {

        public Vector2 Position = Vector2.Zero;
        public Vector2 Velocity = new Vector2(2, 2);

        public bool Done = false;

        public byte State = 0;

        public Rocket(byte state)
        {
            State = state;
        }

        public void Update()
        {
            if (Done)
                return;



            QuadBox box;
            // The cell is looked up before moving, so the hit test below uses the previous
            // position.
            hollow.Tree.GetBox(Position, out box);
            Position += Velocity;

            // Each update keeps 99.8% of the velocity, then adds 0.002 downward.
            Velocity *= 0.998f;
            Velocity.Y += 0.002f;

            // Outside the tree, the tree grows by one doubling toward the rocket, with the same
            // quadrant choice as QuadTree.Cut.
            if (box == null)
            {
                if (Position.X < hollow.Tree.Dimensions.X)
                {
                    if (Position.Y < hollow.Tree.Dimensions.Y)
                    {
                        hollow.Tree.GrowRoot(3);
                    }
                    else
                    {
                        hollow.Tree.GrowRoot(1);
                    }
                }
                else
                {
                    if (Position.Y < hollow.Tree.Dimensions.Y)
                    {
                        hollow.Tree.GrowRoot(2);
                    }
                    else
                    {
                        hollow.Tree.GrowRoot(0);
                    }
                }

            }
 

            if (box != null && box.State >= QuadState.Solid)
            {
                Random r = new Random();

                

                // A state-2 shot landing within sqrt(800), about 28 units, of the player's min
                // corner is discarded without cutting.
                if (State == 2 && Vector2.DistanceSquared(Position, hollow.Players[0].Dimensions.Min) < 800)
                {
                    if(!hollow.Players[0].SuperGun || r.NextDouble() < 0.1f)
                        Audio.Active.PlayCue("fail");
                    Done = true;
                    return;
                }

                // Each cut's centre is offset by −6 to +5 on each axis from the position truncated
                // to integers.
                for (int i = 0; i < 5; i++)
                    hollow.Tree.Cut(new AABB((int)Position.X - 10 + r.Next(12) - 6, (int)Position.Y - 10 + r.Next(12) - 6, 20, 20), this.State, true);

                Done = true;

                if (State == 2)
                {
                    Audio.Active.PlayCue("build");
                }
                else
                {
                    if (r.NextDouble() < 0.1f)
                        Audio.Active.PlayCue("explode");
                }

                 
            }
            

        }

        public void Draw()
        {
            if (Done)
                return;

            hollow.spriteBatch.Draw(hollow.pixel, Position, null, State == 2 ? Color.Blue : Color.Red, 0, new Vector2(1, 1), 2, SpriteEffects.None, 1);
        }

    }
}
