/*
 * Every test body runs on the fixture's game thread through f.Run and drives the one shared game
 * directly. It sets static state such as the tree, the player, the keyboard and the mouse, then
 * steps Pawn.Update, Rocket.Update or Game.RunOneFrame and checks the outcome. Arena rebuilds a
 * known room first, using a noise chosen so that no rock lies where the shots land. The game lives
 * for the whole run and tests run one at a time, so tests that change stories, the gun, the camera
 * or a joystick put them back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace hollow.Tests
{
    /// <summary>
    /// One test for each job the game offers, through the running game.
    /// </summary>
    [Collection("game")]
    public class JobTests
    {
        /// <summary>
        /// Comes from the "game" collection, so every test class in it shares one GameFixture and
        /// one game.
        /// </summary>
        readonly GameFixture f;
        hollow Game => f.Game;
        /// <summary>
        /// The start test asserts there is exactly one player, so index 0 is the only one.
        /// </summary>
        static Pawn Player => hollow.Players[0];

        public JobTests(GameFixture fixture) { f = fixture; }

        /// <summary>
        /// Callers pass only points inside the tree, because GetBox gives a null box outside it and
        /// the State read would then fail.
        /// </summary>
        static byte State(float x, float y)
        {
            hollow.Tree.GetBox(new Vector2(x, y), out QuadBox box);
            return box.State;
        }

        static void Fly(Rocket shot)
        {
            // A shot gets at most 50 steps; one still flying after that fails the test instead of
            // looping forever.
            for (int i = 0; i < 50 && !shot.Done; i++) shot.Update();
            Assert.True(shot.Done);
        }

        // A fresh left (dig, state 1) or right (build, state 2) click along aim, flown until done.
        static Rocket Shoot(Pawn p, Vector2 aim, byte state)
        {
            // Arena leaves mousePrev all released, so the press set here reads as a new click on
            // the next Update.
            p.Aim = aim;
            hollow.mouse = new MouseState(0, 0, 0, state == 1 ? ButtonState.Pressed : ButtonState.Released, ButtonState.Released,
                state == 2 ? ButtonState.Pressed : ButtonState.Released, ButtonState.Released, ButtonState.Released);
            p.Update();
            // Arena cleared Rockets, so after one Update the click's rocket must be the only one.
            var shot = Assert.Single(p.Rockets);
            Assert.Equal(state, shot.State);
            Fly(shot);
            return shot;
        }

        // A noise with no rock where the shots below land, so that their cuts there are exact.
        static readonly Tools.PerlinNoise Quiet = Enumerable.Range(0, 5000).Select(s => new Tools.PerlinNoise(s)).First(n =>
        {
            // Noise.Rock samples whatever noise is installed, so each candidate seed is installed
            // before it is checked; the one found is left installed.
            QuadTree.Perlin = n;
            // Covers the integer points from x -16 to 48 and y -16 to 32, which hold the room's
            // floor below the player and the wall the build shot hits.
            for (int x = -16; x <= 48; x++)
                for (int y = -16; y <= 32; y++)
                    if (Noise.Rock(new Vector2(x, y))) return false;
            return true;
        });

        /// <summary>
        /// A room of air from (-24,-24) to (24,8) in solid ground, the player standing on its
        /// floor at (0,3), the intro over and no input.
        /// </summary>
        Pawn Arena()
        {
            // The noise is set before Reset so that the regenerated tree uses the quiet one.
            QuadTree.Perlin = Quiet;
            hollow.Tree.Reset();
            // Spans x from -24 to 24 and y from -24 to 8. The false flag, unlike the true in
            // World_ResetCutsTheStartCave, leaves no rock (state 3) inside.
            hollow.Tree.Cut(new AABB(-24, -24, 48, 32), 1, false);
            // A 5-by-5 player at y 3 has its bottom at 8, the room's floor.
            Player.Dimensions = new AABB(0, 3, 5, 5);
            Player.Velocity = Vector2.Zero;
            Player.Rockets.Clear();
            // key and keyPrev are equal and empty, so nothing held carries over and the next key
            // set counts as a fresh press.
            hollow.key = hollow.keyPrev = new KeyboardState();
            hollow.mouse = hollow.mousePrev = new MouseState();
            // With MouseAim off, Update keeps the Aim a test sets instead of taking it from the
            // mouse.
            hollow.MouseAim = false;
            Game.intro = 0;
            return Player;
        }

        [Fact]
        public void Start_LoadsContentAndAudio_ThenTheIntroFadesIntoTheFirstStory() => f.Run(() =>
        {
            // Textures, the font and the Pawn texture must be loaded by the first frame the
            // fixture ran.
            Assert.All(new object[] { hollow.pixel, hollow.bob, hollow.cake, hollow.aim, hollow.gameFont, Pawn.texture }, Assert.NotNull);
            Assert.Equal(1280, hollow.graphics.PreferredBackBufferWidth);
            Assert.Same(Audio.Active, Game.Components.OfType<Audio>().Single());
            Assert.All(new object[] { Audio.Active.audioEngine, Audio.Active.sb_sfx, Audio.Active.wb_sfx }, Assert.NotNull);
            Assert.Single(hollow.Players);
            Assert.Equal(17, hollow.Stories.Count);

            // Help is hidden and story 0 switched off, so the frames below show whether the intro
            // ending turns it back on.
            hollow.ShowHelp = false;
            hollow.Stories[0].Enabled = false;
            Game.intro = 2;
            Game.RunOneFrame();
            // Two frames take intro from 2 to 0. Story 0 is still off after them and on after the
            // third frame.
            Game.RunOneFrame();
            Assert.Equal(0, Game.intro);
            Assert.False(hollow.Stories[0].Enabled);
            Game.RunOneFrame();
            Assert.True(hollow.Stories[0].Enabled);
        });

        [Fact]
        public void World_ResetCutsTheStartCave_AndNoiseCutsLeaveRock() => f.Run(() =>
        {
            Game.Reset();
            // (-15,-8) lies inside the cave that Reset cuts, and (0,30) lies below it in ground.
            Assert.Equal(1, State(-15, -8));
            Assert.True(State(0, 30) >= QuadState.Solid);

            // Finds a point whose 17-by-17 neighbourhood is all rock, so the 8-by-8 cut around it
            // lies wholly in rock.
            var rock = Noise.Find(p => Enumerable.Range(-8, 17).All(dx => Enumerable.Range(-8, 17).All(dy => Noise.Rock(p + new Vector2(dx, dy)))));
            hollow.Tree.Cut(new AABB(rock.X - 4, rock.Y - 4, 8, 8), 1, true);
            // A cut with the true flag leaves rock cells at state 3 instead of making them air.
            Assert.Equal(3, State(rock.X, rock.Y));
        });

        [Fact]
        public void Walk_DAndAMoveThePlayer_AndAWallStopsIt() => f.Run(() =>
        {
            var p = Arena();
            // D is held. One step moves 0.4, so 100 steps would cover 40 units, but the wall at x
            // 24 stops the right edge there.
            hollow.key = new KeyboardState(Keys.D);
            p.Update();
            Assert.Equal(0.4f, p.Dimensions.Min.X, 3);
            for (int i = 0; i < 100; i++) p.Update();
            Assert.Equal(24f, p.Dimensions.Max.X, 3);

            hollow.key = new KeyboardState(Keys.A);
            p.Update();
            // One step with A moves back 0.4, from 24 to 23.6.
            Assert.Equal(23.6f, p.Dimensions.Max.X, 3);
        });

        [Fact]
        public void Fall_ThePlayerLandsFlushOnTheFloor_AndStaysStill() => f.Run(() =>
        {
            var p = Arena();
            // Dropped from 13 units above its resting place; 60 steps are enough to land.
            p.Dimensions = new AABB(0, -10, 5, 5);
            for (int i = 0; i < 60; i++) p.Update();
            var y = p.Dimensions.Min.Y;
            Assert.Equal(3f, y, 3);
            Assert.True(p.CanJump);

            // Six more steps must leave Min.Y exactly equal, with no sinking or bouncing on the
            // floor.
            for (int i = 0; i < 6; i++)
            {
                p.Update();
                Assert.Equal(y, p.Dimensions.Min.Y);
            }
        });

        [Fact]
        public void Jump_AFreshWOnTheGroundJumps_ButNotInMidAir() => f.Run(() =>
        {
            var p = Arena();
            hollow.key = new KeyboardState(Keys.W);
            p.Update();
            // A fresh W on the ground sets the upward speed to 1.6.
            Assert.Equal(-1.6f, p.Velocity.Y);

            p.Update();
            // W is still held, yet the speed only eases to -1.55, 0.05 less, so a held or mid-air
            // W gives no second jump.
            Assert.Equal(-1.55f, p.Velocity.Y, 3);
        });

        [Fact]
        public void Aim_FollowsTheMouseInWorldSpace() => f.Run(() =>
        {
            var p = Arena();
            hollow.MouseAim = true;
            hollow.mouse = new MouseState(900, 200, 0, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
            // Computed before Update: the unit vector from the player's Min corner to the mouse's
            // world point.
            var expected = Vector2.Normalize(hollow.MouseWorld - p.Dimensions.Min);

            p.Update();

            Assert.Equal(expected.X, p.Aim.X, 4);
            Assert.Equal(expected.Y, p.Aim.Y, 4);

            // The screen-to-world conversion agrees with the camera's matrix away from the origin.
            Camera.A.Position = new Vector2(30, -40);
            // Camera.A.Update runs after the position change so that its matrix reflects it before
            // the conversion is compared.
            Camera.A.Update();
            var world = Camera.A.ScreenSpaceToWorldSpace(new Vector2(900, 200));
            Assert.Equal(hollow.MouseWorld.X, world.X, 3);
            Assert.Equal(hollow.MouseWorld.Y, world.Y, 3);
        });

        [Fact]
        public void Dig_ALeftClickShotTurnsTheGroundItHitsToAir() => f.Run(() =>
        {
            // Aims straight down from the room's floor.
            var shot = Shoot(Arena(), new Vector2(0, 1), 1);

            // The shot ended below the floor at y 8, and the cell where it stopped is now air.
            Assert.True(shot.Position.Y > 8);
            Assert.Equal(1, State(shot.Position.X, shot.Position.Y));
        });

        [Fact]
        public void Dig_AShotLeavingTheWorldGrowsTheTreeTowardIt() => f.Run(() =>
        {
            Arena();
            // The shot starts at x 100, outside the tree.
            var shot = new Rocket(1) { Position = new Vector2(100, 3), Velocity = new Vector2(2, 0) };

            shot.Update();

            // One step doubles the root once to the east. Its new edge at x 96 is still short of
            // the shot, so the test checks only this one growth.
            Assert.Equal(new AABB(-32, -32, 128, 128), hollow.Tree.Dimensions);
        });

        [Fact]
        public void Build_ARightClickShotFillsGroundWhereItLands_ButNotNextToThePlayer() => f.Run(() =>
        {
            var p = Arena();
            // The player stands at the room's west end and shoots east toward the wall at x 24.
            p.Dimensions = new AABB(-20, 3, 5, 5);
            var shot = Shoot(p, new Vector2(1, 0), 2);
            // Range(14, 9) checks cell centres from 14.5 to 22.5 on the shot's row; at least one
            // of them must be ground.
            Assert.Contains(Enumerable.Range(14, 9), x => State(x + 0.5f, shot.Position.Y) >= QuadState.Solid);

            p = Arena();
            // The cell count before the shot, to show that a build next to the player changes
            // nothing at all.
            var cells = hollow.Tree.root.Count();
            // Fired downward from the player's own corner, inside the player's box.
            var near = new Rocket(2) { Position = p.Dimensions.Min, Velocity = new Vector2(0, 2) };
            Fly(near);
            Assert.Equal(cells, hollow.Tree.root.Count());
            // (0.5, 7) lies inside the player's box and stays air.
            Assert.Equal(1, State(0.5f, 7));
        });

        [Fact]
        public void Elevation_IsMinusYOverEight_AndTheHighestIsKept() => f.Run(() =>
        {
            Arena();
            Player.Dimensions = new AABB(0, -800, 5, 5);
            Game.RunOneFrame();
            // y -800 gives 800 / 8 = 100, and at y 3 the value is -3 / 8 = -0.375. Min.Y is what
            // is read.
            Assert.Equal(100f, hollow.Elevation);
            var max = hollow.ElevactionMax;
            Assert.True(max >= 100f);

            Player.Dimensions = new AABB(0, 3, 5, 5);
            Game.RunOneFrame();
            Assert.Equal(-0.375f, hollow.Elevation);
            // Coming back down leaves the highest elevation as it was.
            Assert.Equal(max, hollow.ElevactionMax);
        });

        [Fact]
        public void Story_ShowsItsLinesInOrder_AndAHeightStoryWaitsForTheClimb() => f.Run(() =>
        {
            var story = new Storyteller(false) { "one", "two" } ;
            story.Enabled = true;
            // Records each distinct Index: -1 before the first line, 0 and 1 for the lines, and 2
            // once past the end.
            var shown = new List<int> { story.Index };
            for (int i = 0; i < 2000 && !story.Done; i++)
            {
                story.Update();
                if (shown.Last() != story.Index) shown.Add(story.Index);
            }
            Assert.True(story.Done);
            Assert.Equal(new[] { -1, 0, 1, 2 }, shown);

            var climb = new Storyteller(true) { "one", "two" };
            climb.Enabled = true;
            hollow.Elevation = 11;
            for (int i = 0; i < 1000; i++) climb.Update();
            Assert.Equal(0, climb.Index);
            hollow.Elevation = 16;
            for (int i = 0; i < 1000; i++) climb.Update();
            Assert.Equal(0, climb.Index);
            hollow.Elevation = 16.5f;
            for (int i = 0; i < 1000; i++) climb.Update();
            Assert.Equal(1, climb.Index);

            // At 12500 m, where the sky has turned green, the last story, the surface's, begins.
            try
            {
                Arena();
                // y -100000 gives an elevation of 100000 / 8 = 12500.
                Player.Dimensions = new AABB(0, -100000, 5, 5);
                Game.RunOneFrame();
                Assert.True(hollow.Stories[16].Enabled);
            }
            finally
            {
                // Stories from index 3 up may have been enabled by this climb, so all of them are
                // switched off again for later tests.
                for (int i = 3; i < hollow.Stories.Count; i++) hollow.Stories[i].Enabled = false;
                Player.Dimensions = new AABB(0, 3, 5, 5);
                hollow.Elevation = 0;
            }
        });

        [Fact]
        public void Ending_BackAtTheStartBobTellsTheHeight_ThenTheGunTurnsSuper() => f.Run(() =>
        {
            // Story 2 has its lines rewritten during the test, so a copy is kept to put them back.
            var bob = hollow.Stories[2];
            var lines = bob.ToArray();
            try
            {
                Arena();
                Player.Dimensions = new AABB(0, 0, 5, 5);
                hollow.ElevactionMax = 1234;
                hollow.Stories[1].Index = 95;
                Game.RunOneFrame();
                Assert.True(hollow.Stories[1].Done);
                Assert.True(bob.Enabled);
                // The reached height is written into Bob's lines; here 1234 gives a second figure
                // of 1254.
                Assert.Equal("Wow really? 1234 meters?", bob[1]);
                Assert.Equal("but I heard it's at about 1254 meters height", bob[3]);

                // Bob is run to his end, and the next frame turns the gun super.
                for (int i = 0; i < 20000 && !bob.Done; i++) bob.Update();
                Game.RunOneFrame();
                Assert.True(Player.SuperGun);
            }
            finally
            {
                // Undoes the ending: the gun, a camera zoom of 0.2, story 1's index and flags, and
                // Bob's original lines.
                Player.SuperGun = false;
                Camera.A.Zoom = 0.2f;
                hollow.Stories[1].Index = -1;
                hollow.Stories[1].Done = bob.Enabled = bob.Done = false;
                bob.Clear();
                bob.AddRange(lines);
            }
        });

        [Fact]
        public void F1Help_F2F10AltEnterFullscreen_EscapeLeaves_MMusic() => f.Run(() =>
        {
            // SDL keycodes: function keys and Left Alt use the 0x40000000 scancode range, and
            // Enter, Escape and m use their character values.
            const int F1 = 0x4000003A, F2 = 0x4000003B, F10 = 0x40000043, Enter = 13, LeftAlt = 0x400000E2, Escape = 27, M = 'm';
            // Each press is a down frame followed by an up frame, so repeated presses of the same
            // key each count as fresh.
            void Press(params int[] keys)
            {
                f.Key(true, keys);
                Game.RunOneFrame();
                f.Key(false, keys);
                Game.RunOneFrame();
            }
            // What Draw puts on the screen, read back through a render target.
            Color[] Screen()
            {
                var device = Game.GraphicsDevice;
                using var target = new RenderTarget2D(device, 1280, 720);
                device.SetRenderTarget(target);
                // Draw is protected, so it is called by reflection with the render target bound in
                // place of the back buffer.
                typeof(hollow).GetMethod("Draw", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Game, new object[] { new GameTime() });
                device.SetRenderTarget(null);
                var pixels = new Color[1280 * 720];
                target.GetData(pixels);
                return pixels;
            }
            var music = typeof(hollow).GetField("music", BindingFlags.NonPublic | BindingFlags.Instance);
            var full = hollow.graphics.IsFullScreen;
            hollow.ShowHelp = false;
            Game.intro = 0;

            Press(F1);
            Assert.True(hollow.ShowHelp);
            // The first 120 rows of the 1280-wide image must hold white pixels while help is
            // shown.
            Assert.Contains(Screen().Take(1280 * 120), c => c == Color.White);
            Press(F1);
            // F2 flips fullscreen, F10 flips it back, Alt+Enter sets it, and Escape leaves it.
            Press(F2);
            Assert.NotEqual(full, hollow.graphics.IsFullScreen);
            Press(F10);
            Assert.Equal(full, hollow.graphics.IsFullScreen);
            Press(LeftAlt, Enter);
            Assert.True(hollow.graphics.IsFullScreen);
            Press(Escape);
            Assert.False(hollow.graphics.IsFullScreen);
            // M toggles the private music flag off, and a second M turns it on again.
            Press(M);
            Assert.False((bool)music.GetValue(Game));
            Press(M);
            Assert.True((bool)music.GetValue(Game));
        });

        [Fact]
        public void Sounds_EveryCueThatTheGamePlaysIsInTheBank() => f.Run(() =>
        {
            foreach (var cue in new[] { "hollow", "blunt", "shoot", "jump", "fail", "build", "explode", "text" })
                Audio.Active.PlayCue(cue);
            // A cue name missing from the bank throws ArgumentException.
            Assert.Throws<ArgumentException>(() => Audio.Active.PlayCue("none"));

            var music = Audio.Active.sb_sfx.GetCue("hollow");
            music.Play();
            Assert.True(music.IsPlaying);
        });

        [DllImport("SDL2")] static extern int SDL_JoystickAttachVirtual(int type, int axes, int buttons, int hats);
        [DllImport("SDL2")] static extern int SDL_JoystickDetachVirtual(int index);
        [DllImport("SDL2")] static extern IntPtr SDL_JoystickOpen(int index);
        [DllImport("SDL2")] static extern void SDL_JoystickClose(IntPtr pad);
        [DllImport("SDL2")] static extern int SDL_JoystickSetVirtualButton(IntPtr pad, int button, byte value);
        [DllImport("SDL2")] static extern int SDL_JoystickSetVirtualAxis(IntPtr pad, int axis, short value);

        [Fact]
        public void Gamepad_DPadMoves_AJumps_TriggersDigAndBuild_RightStickAims() => f.Run(() =>
        {
            // SDL game controller indices for button A, the D-pad's right, and the right stick Y,
            // left trigger and right trigger axes.
            const int A = 0, DPadRight = 14, RightY = 3, LeftTrigger = 4, RightTrigger = 5;
            // Type 1 is SDL's game controller type, with 6 axes, 15 buttons and no hats.
            var index = SDL_JoystickAttachVirtual(1, 6, 15, 0);
            var pad = SDL_JoystickOpen(index);
            // Each frame holds only the given button and axis at the given value and releases the
            // rest, then pumps SDL so that MonoGame reads the pad before the frame.
            void Frame(int button, int axis, short value)
            {
                for (int b = 0; b < 15; b++) SDL_JoystickSetVirtualButton(pad, b, (byte)(b == button ? 1 : 0));
                for (int a = 0; a < 6; a++) SDL_JoystickSetVirtualAxis(pad, a, a == axis ? value : (short)0);
                f.Pump();
                Game.RunOneFrame();
            }
            try
            {
                var p = Arena();
                hollow.MouseAim = true;
                // The D-pad moves 0.4 like D does. The right stick pushed fully up aims straight
                // up and switches mouse aim off.
                Frame(DPadRight, RightY, short.MinValue);
                Assert.True(GamePad.GetState(PlayerIndex.One).IsConnected);
                Assert.Equal(0.4f, p.Dimensions.Min.X, 3);
                Assert.Equal(new Vector2(0, -1), p.Aim);
                Assert.False(hollow.MouseAim);

                Frame(A, -1, 0);
                Assert.Equal(-1.6f, p.Velocity.Y);

                Frame(-1, RightTrigger, short.MaxValue);
                Frame(-1, LeftTrigger, short.MaxValue);
                // The right trigger's rocket has state 1 (dig) and the left trigger's has state 2
                // (build), in firing order.
                Assert.Equal(new[] { 1, 2 }, p.Rockets.Select(r => (int)r.State));
            }
            finally
            {
                // Everything is released before detaching, and the last pump lets MonoGame see the
                // pad go away.
                Frame(-1, -1, 0);
                SDL_JoystickClose(pad);
                SDL_JoystickDetachVirtual(index);
                f.Pump();
            }
        });

        [Fact]
        public void Upkeep_PastTwentyThousandCellsTheTreeKeepsThePlayersQuarter() => f.Run(() =>
        {
            var p = Arena();
            // Player at (4,3), inside the quarter of the room's tree with its corner at (0,0).
            p.Dimensions = new AABB(4, 3, 5, 5);
            // Populate with the box's own state and no noise gives children the same state, so the
            // world keeps its shape while the cell count grows.
            void Split(QuadBox box, int depth)
            {
                if (depth == 0) return;
                if (box.C == null) box.Populate(box.State, false, Vector2.Zero, Vector2.One);
                foreach (var c in box.C) Split(c, depth - 1);
            }
            Split(hollow.Tree.root, 7);
            Assert.True(hollow.Tree.root.Count() > 20000);
            // Sample points on a 4-unit grid, from 1.5 to 29.5 on each axis, within the player's
            // 32-by-32 quarter.
            var points = Enumerable.Range(0, 64).Select(i => new Vector2(i % 8 * 4 + 1.5f, i / 8 * 4 + 1.5f)).ToArray();
            var states = points.Select(v => State(v.X, v.Y)).ToArray();

            Game.RunOneFrame();

            // After one frame the tree is cut back to the player's quarter, and each sampled state
            // is unchanged.
            Assert.Equal(new AABB(0, 0, 32, 32), hollow.Tree.Dimensions);
            Assert.True(hollow.Tree.root.Count() < 20000);
            Assert.Equal(states, points.Select(v => State(v.X, v.Y)));
        });
    }
}
