/*
 * Holds the world as one QuadBox tree whose square bounds, Dimensions, start at 32×32 at the
 * origin. The bounds double whenever a cut must reach outside them. GrowRoot wraps the old root as
 * one quadrant of a root twice the size, and ShrinkRoot promotes a quadrant back to root. Cut,
 * Draw, GetBox and RunCollision hand the root its bounds, because nodes do not store them. The
 * static noise generator gets a new random seed each time a tree is created.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace hollow
{
    /// <summary>
    /// Represents the world
    /// </summary>
    public class QuadTree
    {
        //Defaults
        public const byte DefaultState = 2;

        /// <summary>
        /// Smallest leaf width that QuadBox.Cut still splits, unless the cutter's shape raises the
        /// limit.
        /// </summary>
        public const float MinSize = 4;


        public AABB Dimensions = new AABB(0,0, 32,32);
        public QuadBox root;

        public static Tools.PerlinNoise Perlin;

        //Constructor
        public QuadTree()
        {
            root = new QuadBox(null, DefaultState);
            root.RandomizeColor(DefaultState);

            Random rand = new Random();

            // Perlin is static, so constructing another tree reseeds the noise used by all nodes.
            Perlin = new Tools.PerlinNoise(rand.Next(124123123));
        }

        //Functions

        public void GrowRoot(int from)
        {
            // from is the quadrant the old root takes in the new root. For quadrants 1 to 3 the
            // bounds first shift left and/or up by one size, then Max doubles. For example, bounds
            // 0..32 with from 3 become −32..32 on both axes, with the old root in the
            // bottom-right.
            Vector2 size = Dimensions.Size;

            QuadBox oldRoot = root;

            switch(from)
            {
                case 1:
                    Dimensions.Min.X -= size.X;
                    Dimensions.Max.X -= size.X;
                    break;
                case 2:
                    Dimensions.Min.Y -= size.Y;
                    Dimensions.Max.Y -= size.Y;
                    break;
                case 3:
                    Dimensions.Min -= size;
                    Dimensions.Max -= size;
                    break;
            }
            Dimensions.Max += Dimensions.Size;


            

            root = new QuadBox(null, QuadTree.DefaultState);
            // The new root is split into default-state leaves and slot from is replaced by the old
            // tree. CleanDown merges back only if the old root is an unsplit default leaf.
            root.Populate(QuadTree.DefaultState, false, Dimensions.Min, Dimensions.Max - Dimensions.Min);
            root.C[from] = oldRoot;


            root.CleanDown();

        }

        /// <summary>
        /// Tests each quadrant of the current bounds in turn and shrinks to the one whose open
        /// interior holds Position. Each shrink changes Dimensions, and the following tests then
        /// use the new bounds. A point exactly on a quadrant border matches none.
        /// </summary>
        public void ShrinkRoot(Vector2 Position)
        {
            if (root.C == null)
                return;

            Vector2 size = Dimensions.Size / 2;
            if(new AABB(Dimensions.Min, size).Intersects(Position))
            {
                ShrinkRoot(0);
            }
            if (new AABB(Dimensions.Min.X + size.X, Dimensions.Min.Y, size.X, size.Y).Intersects(Position))
            {
                ShrinkRoot(1);
            }
            if (new AABB(Dimensions.Min.X, Dimensions.Min.Y + size.Y, size.X, size.Y).Intersects(Position))
            {
                ShrinkRoot(2);
            }
            if (new AABB(Dimensions.Min.X + size.X, Dimensions.Min.Y + size.Y, size.X, size.Y).Intersects(Position))
            {
                ShrinkRoot(3);
            }
            

        }

        /// <summary>
        /// Snippes the root to a child.
        /// </summary>
        /// <param name="from">The child index to make new root</param>
        public void ShrinkRoot(int from)
        {
            //Sanity check
            if (root.C == null)
                return;

            //We will be losing the other area
            root = root.C[from];

            // Finds the kept quadrant's corner: index 1 moves right by half the width, 2 moves
            // down by half the height, 3 does both.
            float x = Dimensions.X, y = Dimensions.Y;
            switch (from)
            {
                case 1:
                    x = Dimensions.X + Dimensions.Width / 2;
                    break;
                case 2:
                    y = Dimensions.Y + Dimensions.Height / 2;
                    break;

                case 3:
                    y = Dimensions.Y + Dimensions.Height / 2;
                    x = Dimensions.X + Dimensions.Width / 2;
                    break;
            }

            Dimensions = new AABB(x, y, Dimensions.Width / 2, Dimensions.Height / 2);

        }

        /// <summary>
        /// Puts the bounds back to 32×32 at the origin. The State setter drops every child, leaving
        /// one default leaf.
        /// </summary>
        public void Reset()
        {
            Dimensions = new AABB(0, 0, 32, 32);
            root.State = DefaultState;
        }

        /// <summary>
        /// Essentially a function that calls the root to cut
        /// </summary>
        /// <param name="cutter">The volume</param>
        public void Cut(AABB cutter, byte toState, bool perlin)
        {


            // Grows toward the side the cutter sticks out on, doubling once per pass until the
            // bounds contain it. For example, a cutter to the left of and above the bounds uses
            // quadrant 3, which grows left and up.
            while (!Dimensions.Contains(cutter))
            {
                //We have to grow the root.
                if (cutter.X < Dimensions.X)
                {
                    if (cutter.Y < Dimensions.Y)
                    {
                        GrowRoot(3);
                    }
                    else
                    {
                        GrowRoot(1);
                    }
                }
                else
                {
                    if (cutter.Y < Dimensions.Y)
                    {
                        GrowRoot(2);
                    }
                    else
                    {
                        GrowRoot(0);
                    }
                }
                
            }



            // The root receives the current bounds as its dimensions.
            root.Cut(ref cutter, ref toState, Dimensions, perlin);
            

        }

        public void Draw()
        {

            root.Draw(Dimensions.Min, Dimensions.Size);

        }

        public bool GetBox(Vector2 worldpos, out QuadBox result)
        {
            return root.GetBox(ref worldpos, Dimensions.Min, Dimensions.Size, out result);
        }

        public bool GetBox(AABB box, out QuadBox result)
        {
            return root.GetBox(ref box, Dimensions.Min, Dimensions.Size, out result);
        }

        /// <summary>
        /// Clips velocity so box stops at solid cells; Position is forwarded unchanged.
        /// </summary>
        public void RunCollision(ref AABB box, ref Vector2 velocity, ref Vector2 Position)
        {
            root.RunCollision(ref box, Dimensions.Min, Dimensions.Size, ref velocity, ref Position);
        }
    }
}
