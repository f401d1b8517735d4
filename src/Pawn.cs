/*
 * Runs one pawn each frame. It reads keyboard, mouse and first-gamepad input, applies gravity and
 * walking speed, fires rockets along a normalized aim, moves through the tree's collision pass,
 * and jumps when the boxes just below its feet are solid. Update keeps the previous gamepad state
 * itself and reads the previous keyboard and mouse states from hollow, so presses are detected as
 * edges between consecutive calls. The pawn's list owns its rockets, updating them in Update and
 * dropping them once Done.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace hollow
{
    public class Pawn
    {
        /// <summary>
        /// Shared by every Pawn and loaded only by the first constructor call.
        /// </summary>
        public static Texture2D texture;
        public AABB Dimensions = new AABB(0, 0, 5, 5);
        public List<Rocket> Rockets = new List<Rocket>();

        private QuadBox box;
        public bool CanJump;
        /// <summary>
        /// Starts up and to the right, since Y grows downward as gravity shows; it is normalized
        /// every Update.
        /// </summary>
        public Vector2 Aim = new Vector2(2, -2);
        public Vector2 Velocity = Vector2.Zero;
        private GamePadState gp;
        private GamePadState gpPrev;
        public bool SuperGun;

        public Pawn(string name)
        {
            // Later constructors skip the load, so a different name passed afterwards leaves the
            // shared texture unchanged.
            if (texture == null)
            {
                texture = hollow.A.Content.Load<Texture2D>(name);
            }
        }

        public void Update()
        {
            gp = GamePad.GetState(PlayerIndex.One);

            // Gravity adds 0.05 only while falling slower than 2, so fall speed settles just above
            // 2.
            if (Velocity.Y < 2f)
                Velocity.Y += 0.05f;

            // Horizontal speed is rebuilt from input each update, so the pawn stops as soon as no
            // direction is held.
            Velocity.X = 0;
            var speed = 0.4f;
            if (hollow.key.IsKeyDown(Keys.D) || gp.DPad.Right == ButtonState.Pressed)
            {
                Velocity.X = speed;
            }
            else if (hollow.key.IsKeyDown(Keys.A) || gp.DPad.Left == ButtonState.Pressed)
            {
                Velocity.X = -speed;
            }

            // A deflected left stick overrides the keys with proportional speed; for example,
            // stick X of 0.5 gives 0.2.
            if (gp.ThumbSticks.Left.X != 0f)
                Velocity.X = speed * gp.ThumbSticks.Left.X;

            if (hollow.MouseAim)
                Aim = hollow.MouseWorld - Dimensions.Min;

            // The right stick takes over aiming once its summed axis magnitude passes 0.5. Its Y
            // is negated because stick up is positive while screen Y grows downward.
            if (Math.Abs(gp.ThumbSticks.Right.X) + Math.Abs(gp.ThumbSticks.Right.Y) > 0.5f)
            {
                Aim = new Vector2(gp.ThumbSticks.Right.X, -gp.ThumbSticks.Right.Y);
                hollow.MouseAim = false;
            }

            Aim.Normalize();

            var r = new Random();
            if (hollow.A.intro <= 0)
            {
                // A fresh press, either a mouse edge or the trigger crossing 0.5, fires one rocket
                // from the Min corner at speed 2 along Aim. With SuperGun, holding fires one every
                // update, and only about one shot in ten plays the sound.
                if ((hollow.mouse.LeftButton == ButtonState.Pressed && hollow.mousePrev.LeftButton == ButtonState.Released)
                    || ((gp.Triggers.Right > 0.5f && gpPrev.Triggers.Right < 0.5f)))
                {
                    Rockets.Add(new Rocket(1) { Position = Dimensions.Min, Velocity = Aim * 2 });
                    if (!SuperGun || r.NextDouble() < 0.1f)
                        Audio.Active.PlayCue("shoot");
                }
                else if ((hollow.mouse.LeftButton == ButtonState.Pressed || gp.Triggers.Right > 0.5f)&& SuperGun)
                {
                    Rockets.Add(new Rocket(1) { Position = Dimensions.Min, Velocity = Aim * 2 });
                    if (!SuperGun || r.NextDouble() < 0.1f)
                        Audio.Active.PlayCue("shoot");
                }

                // The right button and left trigger follow the same rules with Rocket(2), but
                // always play the shot sound.
                if ((hollow.mouse.RightButton == ButtonState.Pressed && hollow.mousePrev.RightButton == ButtonState.Released)
                    || ((gp.Triggers.Left > 0.5f && gpPrev.Triggers.Left < 0.5f)))
                {
                    Rockets.Add(new Rocket(2) { Position = Dimensions.Min, Velocity = Aim * 2 });
                    Audio.Active.PlayCue("shoot");
                }
                else if ((hollow.mouse.RightButton == ButtonState.Pressed || gp.Triggers.Left > 0.5f) && SuperGun)
                {
                    Rockets.Add(new Rocket(2) { Position = Dimensions.Min, Velocity = Aim * 2 });
                    Audio.Active.PlayCue("shoot");
                }
            }

            // Rockets move before the pawn, so ones fired this update have already advanced once.
            foreach (var rocket in Rockets)
                rocket.Update();

            // CanJump is cleared here; the collision pass below sets it again on landing.
            CanJump = false;
            var velY = Velocity.Y;
            var weight = Vector2.One;

            // The collision pass may change Velocity. A changed Y means ground or ceiling was hit,
            // so the pawn is moved by the clipped value, which puts it flush against the cell, and
            // its vertical speed is zeroed.
            hollow.Tree.RunCollision(ref Dimensions, ref Velocity, ref weight);
            if (Velocity.Y != velY)
            {
                Dimensions += new Vector2(0, Velocity.Y);
                Velocity.Y = 0;
            }

            // Limits each axis to 3 per update after collisions are resolved.
            Velocity.X = MathHelper.Clamp(Velocity.X, -3f, 3f);
            Velocity.Y = MathHelper.Clamp(Velocity.Y, -3f, 3f);
            Dimensions += Velocity;

            // Three probes sit 2 units below the bottom edge, at Max.X offsets of -2, -10 and +8.
            // A jump is considered only when all three return a box.
            hollow.Tree.GetBox(Dimensions.Max + new Vector2(-2, 2), out QuadBox box);
            hollow.Tree.GetBox(Dimensions.Max + new Vector2(-2 - 8, 2), out QuadBox box2);
            hollow.Tree.GetBox(Dimensions.Max + new Vector2(-2 + 10, 2), out QuadBox box3);
            if (box != null && box2 != null && box3 != null)
            {
                // Keys and buttons need a fresh press, but a left stick held above 0.5 keeps
                // requesting a jump.
                if ((hollow.key.IsKeyDown(Keys.W) && hollow.keyPrev.IsKeyUp(Keys.W))
                    || (hollow.key.IsKeyDown(Keys.Space) && hollow.keyPrev.IsKeyUp(Keys.Space))
                    || (gp.Buttons.A == ButtonState.Pressed && gpPrev.Buttons.A == ButtonState.Released)
                    || (gp.DPad.Up == ButtonState.Pressed && gpPrev.DPad.Up == ButtonState.Released)
                    || (gp.ThumbSticks.Left.Y > 0.5f))
                {
                    // Any probe at Solid or a later QuadState counts as ground. The upward speed
                    // of 1.6 is applied only when vertical speed is under 0.5 in size, unless
                    // SuperGun is set.
                    if (box.State >= QuadState.Solid || box2.State >= QuadState.Solid || box3.State >= QuadState.Solid)
                    {
                        if (Math.Abs(Velocity.Y) < 0.5f || SuperGun)
                        {
                            Velocity.Y = -1.6f;
                            Audio.Active.PlayCue("jump");
                        }
                    }
                }
            }

            // Walking backwards lets RemoveAt drop finished rockets without skipping the following
            // entry.
            for (int i = Rockets.Count - 1; i >= 0; i--)
                if (Rockets[i].Done)
                    Rockets.RemoveAt(i);

            // Stored last so the next Update compares against this frame's gamepad state.
            gpPrev = gp;
        }

        public void Draw()
        {
            // Drawn at Min with origin (3, 3), so the sprite sits three pixels up and left of Min;
            // the rockets are drawn after it.
            hollow.spriteBatch.Draw(texture, Dimensions.Min, null, Color.White, 0, new Vector2(3, 3), 1f, SpriteEffects.None, 1f);
            foreach (var rocket in Rockets)
                rocket.Draw();
        }
    }
}
