/*
 * Wraps the XACT audio engine, sound bank and wave bank in a game component, and exposes the first
 * instance created through a static field so other code can play named cues.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace hollow
{
    public class Audio : GameComponent
    {
        /// <summary>
        /// Set only by the first instance constructed; later instances leave it unchanged.
        /// </summary>
        public static Audio Active;

        public AudioEngine audioEngine;
        public WaveBank wb_sfx;
        public SoundBank sb_sfx;



        public Audio(Game game)
            : base(game)
        {
            if (Active == null)
                Active = this;
        }

        public override void Initialize()
        {
            // The banks are built on the engine, so the engine is created first; Dispose releases
            // them in reverse order.
            audioEngine = new AudioEngine(@"Content\sound.xgs");
            sb_sfx = new SoundBank(audioEngine, @"Content\sound.xsb");
            wb_sfx = new WaveBank(audioEngine, @"Content\wave.xwb");

            base.Initialize();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    sb_sfx.Dispose();
                    wb_sfx.Dispose();
                    audioEngine.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Pumps the audio engine once per game update.
            this.audioEngine.Update();
            base.Update(gameTime);
        }


        public void PlayCue(string cueName)
        {
            // Gets a new cue by name on each call and plays it; the cue object is not kept.
            sb_sfx.GetCue(cueName).Play();
        }

    }
}
