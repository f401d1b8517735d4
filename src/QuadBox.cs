/*
 * Implements one node of a region quadtree for destructible terrain. Each node is either a leaf
 * holding a byte state or has four children, ordered top-left, top-right, bottom-left,
 * bottom-right. Nodes store no bounds: every recursive method gets the node's position and size
 * from its caller and halves the size for the children. Cut splits leaves that a cutter partly
 * covers, and CleanDown merges four matching children back into one leaf. Draw, GetBox,
 * RunCollision and HasChildredOf walk the same layout, and leaf colours depend on the state and
 * the global elevation.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace hollow
{
    public class QuadBox
    {



        /// <summary>
        /// Parent node, or null for the root.
        /// </summary>
        public QuadBox P;
        /// <summary>
        /// Children in quadrant order 0 to 3, or null for a leaf.
        /// </summary>
        public QuadBox[] C;


        public Color Color;
        /// <summary>
        /// Backing value for State; it is only meaningful while the node is a leaf.
        /// </summary>
        public byte state = QuadTree.DefaultState;

        /// <summary>
        /// A split node reports 0, so it never equals a leaf state. CleanDown uses this to refuse
        /// to merge a node that has split children.
        /// </summary>
        public byte State
        {
            get
            {
                if (C != null)
                    return 0;

                return state;
            }
            // Assigning a state makes the node a leaf by dropping its children, then asks the
            // parent to merge. Because the parent's own State setter calls CleanDown on its
            // parent, merges can cascade upward.
            set
            {
                state = value;
                C = null;
                if (P != null)
                    P.CleanDown();

                RandomizeColor(value);
            }
        }


        public QuadBox(QuadBox Parent, byte State)
        {
            P = Parent;
            state = State;
            RandomizeColor(State);
        }

        /// <summary>
        /// When true, Draw also paints leaves that are in the default state.
        /// </summary>
        public static bool DrawAll = false;

        public static Random rnd; 

        public void RandomizeColor(byte state)
        {
            // A split node recolours its leaves instead of itself.
            if (C != null)
            {
                for (int i = 0; i < 4; i++)
                    C[i].RandomizeColor(C[i].State);
                return;
            }


            // One generator is shared by all nodes and created on first use.
            if (rnd == null)
                rnd = new Random();


            // Only green is used below; it adds 0 to 19 to every channel, so neighbouring cells of
            // the same state differ slightly.
            byte red = (byte)rnd.Next(30);
            byte green = (byte)rnd.Next(20);
            byte blue = (byte)rnd.Next(10);

            // Above elevation 12000 a separate palette applies. States outside 0 to 4 keep their
            // previous colour.
            if (hollow.Elevation >= 12000)
            {
                switch (State)
                {

                    case 0:
                        Color = new Color(120+green, 122+green, 130+green);
                        break;
                    case 1:
                        Color = new Color(204+green, 220+green, 230+green);
                        break;
                    case 2:
                        Color = new Color(92+green, 230+green, 48+green);
                        break;
                    case 3:
                        Color = new Color(green + 69, green + 178, green + 40);
                        break;
                    case 4:
                        Color = new Color(green + 40, green + 40, green + 100);
                        break;
                }
            }
            else
            {
                switch (State)
                {

                    case 0:
                        Color = new Color(120+green, 122+green, 130+green);
                        break;
                    case 1:
                        Color = new Color(52 + green, 50 + green, 51 + green);
                        break;
                    case 2:
                        Color = new Color(120 + green, 122 + green, 130 + green);
                        break;
                    case 3:
                        Color = new Color(green + 29, green + 18, green + 16);
                        break;
                    case 4:
                        Color = new Color(green + 40, green + 40, green + 100);
                        break;
                }
            }
        }

        public void Reset()
        {
            State = QuadTree.DefaultState;
        }

        /// <summary>
        /// Counts this node plus all its descendants. A leaf gives 1, and a node with four leaf
        /// children gives 5.
        /// </summary>
        public int Count()
        {
            if (C == null)
                return 1;

            return 1 + C[0].Count() + C[1].Count() + C[2].Count() + C[3].Count();
        }

        /// <summary>
        /// Splits this node into four new children, replacing any existing ones. Pos and Size are
        /// this node's bounds, and noise is sampled at each quadrant's top-left corner.
        /// </summary>
        public void Populate(byte toState, bool AddPerlin, Vector2 Pos, Vector2 Size)
        {


            C = new QuadBox[4];

            // Fills regions whose bottom edge lies below y = -100000 with state 1 and no noise.
            if (Pos.Y + Size.Y < -100000)
            {
                toState = 1;
                AddPerlin = false;
            }

            if (AddPerlin)
            {
                
                C[0] = new QuadBox(this, GetPerlin(toState, Pos));
                C[1] = new QuadBox(this, GetPerlin(toState, new Vector2(Pos.X + Size.X / 2, Pos.Y)));
                C[2] = new QuadBox(this, GetPerlin(toState, new Vector2(Pos.X, Pos.Y + Size.Y / 2)));
                C[3] = new QuadBox(this, GetPerlin(toState, Pos + Size / 2));

            }
            else
            {
                for (int i = 0; i < 4; i++)
                    C[i] = new QuadBox(this, toState);
            }

            // Writes the field directly, because going through State would throw away the children
            // just created.
            state = 0;
        }

        /// <summary>
        /// Returns 3 where the noise at the scaled position exceeds 0.2, and the given default
        /// otherwise. X and Y are scaled differently.
        /// </summary>
        private byte GetPerlin(byte defualtState, Vector2 position)
        {
            if (QuadTree.Perlin.Noise((position.X) * 0.01423f + 0.2342f, (position.Y) * 0.02423f + 0.2342f) > 0.2f)
                return 3;
            return defualtState;
        }


        /// <summary>
        /// Sets every part of this node covered by cutter to toState. dimensions are this node's
        /// bounds. cutter and toState are passed by ref and are not modified here.
        /// </summary>
        public void Cut(ref AABB cutter, ref byte toState, AABB dimensions, bool Perlin)
        {




            //There's no point running if we are the same state.
            if (State == toState)
                return;

            // A cutter with zero width or height changes nothing.
            if (cutter.Width == 0 || cutter.Height == 0)
                return;


            //We are all the same state.
            if (cutter.Contains(dimensions))
            {
                // With noise on, a fully covered node is set as a whole only when none of its four
                // quadrant corners samples as noise. Otherwise it falls through to splitting, so
                // noise cells can survive.
                if (Perlin && GetPerlin(2, dimensions.Min) == 2 && GetPerlin(2, dimensions.Min + new Vector2(dimensions.Size.X/2, 0)) == 2
                                    && GetPerlin(2, dimensions.Min + new Vector2(0, dimensions.Size.Y/2)) == 2
                                        && GetPerlin(2, dimensions.Min + dimensions.Size/2) == 2)
                {
                    State = toState;
                    return;
                }
                if(!Perlin)
                {
                    State = toState;
                    return;
                }
            }



            //Too small, thanks.
            if (C == null && dimensions.Width < Math.Max(QuadTree.MinSize, (cutter.Width - cutter.Height)/50 ))
            {
                //Clean Funcion
                CleanUp();
                // Leaves narrower than max(MinSize, (cutter width − cutter height)/50) are left as
                // they are. For a 20×20 cutter that limit is 4, so a 4-wide leaf still splits but
                // its 2-wide children stop here.
                return;
            }


            //At least partially in.
            if (cutter.Intersects(dimensions))
            {
                //Split into children
                if (C == null)
                {
                    // A partly covered leaf is split first. Its children start from its current
                    // state, with noise cells set to 3.
                    Populate(State, true, dimensions.Min, dimensions.Size);
                }

                // Quadrants are visited in child order. Afterwards CleanDown merges them if they
                // all ended in the same state.
                Vector2 size = new Vector2(dimensions.Width / 2, dimensions.Height / 2);

                //Pass it down to children
                C[0].Cut(ref cutter, ref toState, new AABB(dimensions.X, dimensions.Y, size.X, size.Y), Perlin);


                // A child's Cut can set a state that merges this node through CleanDown, which
                // removes C. That is why each later step checks C first.
                if (C == null)
                    return;
                C[1].Cut(ref cutter, ref toState, new AABB(dimensions.X + size.X, dimensions.Y, size.X, size.Y), Perlin);

                if (C == null)
                    return;
                C[2].Cut(ref cutter, ref toState, new AABB(dimensions.X, dimensions.Y + size.Y, size.X, size.Y), Perlin);


                if (C == null)
                    return;
                C[3].Cut(ref cutter, ref toState, new AABB(dimensions.X + size.X, dimensions.Y + size.Y, size.X, size.Y), Perlin);

                //Combine
                CleanDown();
            }
        }

        /// <summary>
        /// Collapses the four children into one leaf when all report the same non-zero state.
        /// Setting State then tries the same merge on the parent.
        /// </summary>
        public void CleanDown()
        {
            if (C == null)
                return;

            if (C[0].State != 0 && C[0].State == C[1].State)
                if (C[0].State == C[2].State)
                    if (C[2].State == C[3].State)
                    {
                        State = C[0].State;
                    }
        }

        public void CleanUp()
        {
            if (P == null)
                return;

            if (C != null)
                if (P.C[0].State == P.C[1].State)
                    if (P.C[0].State == P.C[2].State)
                    {
                        var p3s = P.C[2].State;
                        var p4s = P.C[3].State;
                    }

        }

        /// <summary>
        /// Draws whole subtrees that lie inside the player's box scaled by 100 about its min
        /// corner, using AABB's * operator. Otherwise it descends into the children, and leaves
        /// outside that region are not drawn.
        /// </summary>
        public void DrawCheck(Vector2 pos, Vector2 size)
        { 


            if((hollow.Players[0].Dimensions * 100).Contains(new AABB(pos, size)))
                Draw(pos, size);
            else
            {
                if (C != null)
                {
                    Vector2 newSize = size / 2;
                    C[0].DrawCheck(pos, newSize);
                    C[1].DrawCheck(new Vector2(pos.X + newSize.X, pos.Y), newSize);
                    C[2].DrawCheck(new Vector2(pos.X, pos.Y + newSize.Y), newSize);
                    C[3].DrawCheck(new Vector2(pos.X + newSize.X, pos.Y + newSize.Y), newSize);
                }
            }
        }

        /// <summary>
        /// Drawing algorithm
        /// </summary>
        /// <param name="pos">World position of the quadbox</param>
        /// <param name="size">Size of the current box</param>
        public void Draw(Vector2 pos, Vector2 size)
        {
            // Only leaves paint; split nodes pass their quadrant bounds down.
            if (C == null)
            {
                if (DrawAll || State != QuadTree.DefaultState)
                {
                    // Skips leaves whose size divided by Zoom is under 3. At Zoom 0.2, a 1-wide
                    // leaf gives 5 and is drawn, while a 0.5-wide leaf gives 2.5 and is skipped.
                    // State-3 leaves wider than 70 are also skipped.
                    if(size.X / (Camera.A.Zoom) >= 3f && !(State == 3 && size.X > 70))
                    {
                        //We are un-populated.
                        hollow.spriteBatch.Draw(hollow.pixel, pos, null, Color, 0, Vector2.Zero, size, SpriteEffects.None, 1);
                    }
                }
                
            }
            else
            {
                Vector2 newSize = size / 2;
                C[0].Draw(pos, newSize);
                C[1].Draw(new Vector2(pos.X + newSize.X, pos.Y), newSize);
                C[2].Draw(new Vector2(pos.X, pos.Y + newSize.Y), newSize);
                C[3].Draw(new Vector2(pos.X + newSize.X, pos.Y + newSize.Y), newSize);
            }
        }

        /// <summary>
        /// Finds the leaf containing worldpos. Edges are inclusive, so a point on a shared edge
        /// goes to the first child checked. Returns false and null when the point is outside this
        /// node.
        /// </summary>
        public bool GetBox(ref Vector2 worldpos, Vector2 pos, Vector2 size, out QuadBox result)
        {
            if (new AABB(pos, size).Contains(worldpos))
            {
                if (C == null)
                {
                    result = this;
                    return true;
                }
                else
                {
                    //We are entirely composed of more boxes.
                    Vector2 newSize = size / 2;

                    QuadBox _result;

                    if (C[0].GetBox(ref worldpos, pos, newSize, out _result))
                    {
                        result = _result;
                        return true;
                    }
                    if (C[1].GetBox(ref worldpos, new Vector2(pos.X + newSize.X, pos.Y), newSize, out _result))
                    {
                        result = _result;
                        return true;
                    }
                    if (C[2].GetBox(ref worldpos, new Vector2(pos.X, pos.Y + newSize.Y), newSize, out _result))
                    {
                        result = _result;
                        return true;
                    }
                    if (C[3].GetBox(ref worldpos, new Vector2(pos.X + newSize.X, pos.Y + newSize.Y), newSize, out _result))
                    {
                        result = _result;
                        return true;
                    }



                }
            }

            result = null;
            return false;
        }

        /// <summary>
        /// Finds the deepest node that fully contains box; the result can be a split node.
        /// </summary>
        public bool GetBox(ref AABB box, Vector2 pos, Vector2 size, out QuadBox result)
        {
            if (new AABB(pos, size).Contains(box))
            {
                result = this;
                if (C == null)
                {
                    return true;
                }
                else
                {
                    //We are entirely composed of more boxes.
                    Vector2 newSize = size / 2;

                    QuadBox _result;

                    if (C[0].GetBox(ref box, pos, newSize, out _result))
                    {
                        result = _result;
                        return true;
                    }
                    if (C[1].GetBox(ref box, new Vector2(pos.X + newSize.X, pos.Y), newSize, out _result))
                    {
                        result = _result;
                        return true;
                    }
                    if (C[2].GetBox(ref box, new Vector2(pos.X, pos.Y + newSize.Y), newSize, out _result))
                    {
                        result = _result;
                        return true;
                    }
                    if (C[3].GetBox(ref box,
                        new Vector2(pos.X + newSize.X, pos.Y + newSize.Y), newSize, out _result))
                    {
                        result = _result;
                        return true;
                    }


                }

                // No single child holds the whole box, so this node itself is the result.
                return true;
            }
            else
            {
                result = null;
                return false;
            }
        }


        /// <summary>
        /// Clips velocity against solid leaves. Source moved by velocity is tested against every
        /// leaf it overlaps, and velocity is cut so source stops at that leaf's nearest face. Later
        /// siblings see the velocity already reduced by earlier ones. Position is passed through
        /// unchanged.
        /// </summary>
        public void RunCollision(ref AABB source,
                Vector2 pos, Vector2 size, ref Vector2 velocity, ref Vector2 Position)
        {

            AABB area = new AABB(pos, size);

            AABB branch = source + velocity;

            if (velocity == Vector2.Zero)
            {
                return;
            }

            if (!area.Intersects(branch))
            {
                return;
            }

            if (C != null)
            {

                Vector2 newSize = size / 2;

                C[0].RunCollision(ref source, pos, newSize, ref velocity, ref Position);
                C[1].RunCollision(ref source, new Vector2(pos.X + newSize.X, pos.Y), newSize, ref velocity, ref Position);
                C[2].RunCollision(ref source, new Vector2(pos.X, pos.Y + newSize.Y), newSize, ref velocity, ref Position);
                C[3].RunCollision(ref source, new Vector2(pos.X + newSize.X, pos.Y + newSize.Y), newSize, ref velocity, ref Position);
                return;

            }
            else
            {
                // States 0 and 1 do not block movement.
                if (State <= 1)
                    return;
                //Collision!
                float top = (branch.Bottom) - (area.Top) - 2;
                float bottom = (area.Bottom) - (branch.Top);
                float right = (area.Right) - (branch.Left);
                float left = (branch.Right) - (area.Left);

                // The smallest overlap picks the face to resolve against, and top has 2 subtracted
                // so landing wins near ties. For example, a branch bottom at 101 against a cell
                // top at 100 gives top = -1, so velocity.Y becomes 100 − source.Bottom and the box
                // rests on the cell.
                if (top < bottom && top < left && top < right)
                {
                    velocity.Y = (area.Top) - source.Bottom;
                    // Landing on the cell lets the player jump.
                    hollow.Players[0].CanJump = true;
                }
                else if (right < bottom && right < left)
                {
                    // Moves source so its left edge ends at the cell's right face.
                    velocity.X = area.Right - source.Left;
                }
                else if (left < bottom)
                {
                    velocity.X = area.Left - source.Right;
                }
                else
                {
                    // Uses source.Y, which equals source.Top.
                    velocity.Y = area.Bottom - source.Y;
                }
            }


        }

        /// <summary>
        /// True if any leaf under this node has the given state.
        /// </summary>
        public bool HasChildredOf(byte ofState)
        {
            if (C == null)
                return State == ofState;

            return C[0].HasChildredOf(ofState) || C[1].HasChildredOf(ofState) || C[2].HasChildredOf(ofState) || C[3].HasChildredOf(ofState);

        }
    }
}
