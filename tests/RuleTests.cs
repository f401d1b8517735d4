/*
 * The tests build their own QuadTree and QuadBox instances and check AABB edges, cutting, lookup,
 * merging, noise sampling and root growth without the game. Noise finds rock the way the tree
 * does, by splitting a throwaway box with noise on and reading child 0. Find scans an 8-unit grid
 * for the first point a test's condition accepts.
 */
using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace hollow.Tests
{
    /// <summary>
    /// The world's rules, on trees of their own; none of these needs a window.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void Aabb_ContainsIsInclusive_IntersectsIsExclusive()
        {
            // Touching boxes share the edge x 10: Contains counts that edge, Intersects does not,
            // and a 0.1 overlap does intersect.
            var a = new AABB(0, 0, 10, 10);
            var touching = new AABB(10, 0, 10, 10);

            Assert.True(a.Contains(new Vector2(10, 5)));
            Assert.False(a.Intersects(new Vector2(10, 5)));
            Assert.True(a.Contains(a));
            Assert.False(a.Intersects(touching));
            Assert.True(a.Intersects(touching + new Vector2(-0.1f, 0)));
        }

        [Fact]
        public void Cut_GrowsRootUntilItHoldsTheCutter_AndSetsTheCellsInside()
        {
            var tree = new QuadTree();
            // The cutter lies wholly outside the starting tree, so the root must grow before the
            // cut can land.
            var cutter = new AABB(-40, 50, 8, 8);

            tree.Cut(cutter, 1, false);

            Assert.True(tree.Dimensions.Contains(cutter));
            Assert.Equal(tree.Dimensions.Width, tree.Dimensions.Height);
            Assert.True(tree.GetBox(new Vector2(-36, 54), out QuadBox inside));
            Assert.Equal(1, inside.State);
            // x -30 lies 2 units past the cutter's east edge at -32 and stays ground.
            tree.GetBox(new Vector2(-30, 54), out QuadBox outside);
            Assert.True(outside.State >= QuadState.Solid);
        }

        [Fact]
        public void GetBox_OutsideTheTree_GivesNull()
        {
            var tree = new QuadTree();

            // x 40 is outside the starting tree, while x 32, its east edge, still counts as
            // inside.
            Assert.False(tree.GetBox(new Vector2(40, 10), out QuadBox box));
            Assert.Null(box);
            Assert.True(tree.GetBox(new Vector2(32, 10), out box));
        }

        [Fact]
        public void CleanDown_MergesFourEqualLeavesOnly()
        {
            var box = new QuadBox(null, 2);
            box.Populate(1, false, Vector2.Zero, new Vector2(32, 32));

            // Setting a child's State alone is checked here: mixed children keep the split and
            // leave the parent at state 0.
            box.C[3].State = 2;
            Assert.NotNull(box.C);
            Assert.Equal(0, box.State);

            // Making all four equal again merges them: the children are dropped, the parent takes
            // state 1 and Count is 1.
            box.C[3].State = 1;
            Assert.Null(box.C);
            Assert.Equal(1, box.State);
            Assert.Equal(1, box.Count());
        }

        [Fact]
        public void Populate_SamplesEachChildsNoiseAtItsOwnCorner()
        {
            // The result is unused; only its construction matters before Populate reads noise.
            new QuadTree();
            var size = new Vector2(16, 16);
            // Finds a place where the noise at pos + size/2 and at pos + size differ, so the
            // assertion tells which corner child 3 sampled.
            var pos = Noise.Find(p => Noise.Rock(p + size / 2) != Noise.Rock(p + size));
            var box = new QuadBox(null, 2);

            box.Populate(2, true, pos, size);

            // With size 16, child 3's corner is pos + (8,8), that is pos + size/2; state 3 means
            // rock and 2 plain ground.
            Assert.Equal(Noise.Rock(pos + size / 2) ? 3 : 2, box.C[3].State);
        }

        [Theory]
        [InlineData(0, 0, 0)]
        [InlineData(1, -32, 0)]
        [InlineData(2, 0, -32)]
        [InlineData(3, -32, -32)]
        public void GrowRoot_KeepsTheOldRootInItsSlot_AndDoublesTheBounds(int from, float x, float y)
        {
            var tree = new QuadTree();
            // The cut gives the old root content, so (6,6) can show it survived the growth.
            tree.Cut(new AABB(4, 4, 8, 8), 1, false);
            var old = tree.root;

            tree.GrowRoot(from);

            Assert.Same(old, tree.root.C[from]);
            // The old 32-by-32 root keeps its place, so the new 64-by-64 root's Min shifts by -32
            // on each axis where the old root sits to the east or south.
            Assert.Equal(new Vector2(x, y), tree.Dimensions.Min);
            Assert.Equal(new Vector2(64, 64), tree.Dimensions.Size);
            tree.GetBox(new Vector2(6, 6), out QuadBox cell);
            Assert.Equal(1, cell.State);
        }
    }

    /// <summary>
    /// Reads the world's noise the way the tree does: the first child of a split takes the noise
    /// sample at the split's own corner.
    /// </summary>
    static class Noise
    {
        public static bool Rock(Vector2 at)
        {
            var box = new QuadBox(null, 2);
            box.Populate(2, true, at, new Vector2(8, 8));
            // Child 0's corner is the split's own corner, so its state shows the noise at that
            // point.
            return box.C[0].State == 3;
        }

        public static Vector2 Find(Func<Vector2, bool> fits)
        {
            // Checks x from 64 to 7992 and y from 64 to 1992 in steps of 8, and returns the first
            // point accepted.
            for (int x = 64; x < 8000; x += 8)
                for (int y = 64; y < 2000; y += 8)
                    if (fits(new Vector2(x, y)))
                        return new Vector2(x, y);
            throw new InvalidOperationException("no such place in this noise");
        }
    }
}
