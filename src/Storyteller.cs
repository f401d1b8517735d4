/*
 * Shows a list of text lines one at a time, fading each in, holding it, then fading it out. A Wait
 * counter drives the phases, and the byte Fade serves as both grey level and alpha. With HeightDep
 * set, the next line appears only after elevation rises more than 5 above its value at the
 * previous line.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace hollow
{
    public class Storyteller : List<string>
    {

        public byte Fade;
        /// <summary>
        /// Starts at 100, so the first line begins at the earliest about 50 updates after enabling.
        /// </summary>
        public int Wait = 100;


        public int Index = -1;
        public float LastHeight = 5;

        public bool Enabled = false;

        public bool Done = false;

        public bool HeightDep = false;

        public Storyteller(bool hDep)
        {
            HeightDep = hDep;
        }

        public void Update()
        {
            if (!Enabled)
                return;

            Wait++;

            // Wait above 5000 marks the fade-in. Fade rises by 32 per update until another step
            // would pass 255, peaking at 224, and then Wait resets to 0 to start the hold.
            if (Wait > 5000)
            {
                if (Fade + 32 <= 255)
                {
                    Fade += 32;
                }
                else
                {
                    Wait = 0;
                }
            }
            else if (Wait > 150)
            {
                // After 150 updates of hold, Wait is pinned at 150 and Fade drops 32 per update.
                // From 224 it reaches 0 in 7 steps, and then the next line starts with Wait at
                // 5000.
                Wait = 150;
                if (Fade >= 32)
                {
                    Fade -= 32;
                }

                if (Fade <= 0)
                {
                    if (!HeightDep || hollow.Elevation > LastHeight + 5)
                    {
                        Wait = 5000;
                        Index++;
                        Audio.Active.PlayCue("text");
                        // Once Index passes the end, Done is set and Draw shows nothing.
                        if (Index >= Count)
                            Done = true;
                        LastHeight = hollow.Elevation;
                    }

                }
            }

        }

        public void Draw()
        {
            if (Index < Count && Index >= 0)
            hollow.spriteBatch.DrawString(hollow.gameFont, this[Index], new Vector2(hollow.graphics.PreferredBackBufferWidth / 2,
                hollow.graphics.PreferredBackBufferHeight - 100),
                new Color(Fade, Fade, Fade, Fade), 0,
                hollow.gameFont.MeasureString(this[Index]) / 2, 4, SpriteEffects.None, 1);

        }
    }
}
