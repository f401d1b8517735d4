using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace hollow
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class hollow : Microsoft.Xna.Framework.Game
    {
        public static GraphicsDeviceManager graphics;
        public static SpriteBatch spriteBatch;
        public static List<Player> Players = new List<Player>();
        public static List<dirt> Dirt = new List<dirt>();
        public static QuadTree Tree;
        public static hollow A;
        public static Camera Cam;
        public static MouseState mouse, mousePrev;
        public static KeyboardState key, keyPrev;
        public static Texture2D pixel, bob, cake, aim;
        public static Random Rnd;
        public static Vector2 MouseWorld
        {
            get
            {
                return Cam.ToWorldSpace(new Vector2(mouse.X, mouse.Y));
            }
        }
        Vector2 mouseLast;
        QuadBox box;
        public static Vector2 bobPos = Vector2.Zero;
        bool music = true;
        public static bool ShowHelp = false;
        public static List<Storyteller> Stories = new List<Storyteller>();
        public static bool MouseAim = true;
        public static float Elevation = 0f;
        public static float ElevactionMax = 0f;
        public static SpriteFont gameFont;
        public static bool BeenAtTop = false;
        public byte intro = 255;
        bool blunt = false;
        bool hold = false;
        byte outro = 0;
        
        public hollow()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            A = this;
            if (!TryGraphicsMode(1280, 720, false)) if (!TryGraphicsMode(1024, 768, false)) TryGraphicsMode(800, 600, false);

            Stories.Add(new Storyteller(false) {
                "Deep beneath the surface of the earth...",
                "Bob: Good luck!",
                "I do hope you find what you are looking for.",
                "Just keep climbing up and you should get there",
                "oh.. and it's dangerous",
                "to be honest, actually completely impossible",
                "if you don't bring this",
                "- You got the mining gun -",
                "Controls: WASD, Space, Mouse OR Xbox 360 Controller"
            });
            Stories.Add(new Storyteller(true) {
                "Once upon a time..",
                "In mexico",
                "...",
                "Sorry wrong story.",
                "What I meant was:",
                "In the near future",
                "After we invented robots that over our planet",
                "And aliens invaded and killed the robots",
                "And the aliens invented robots",
                "Which killed the aliens",
                "And they ran out of electricity",
                "And a new iceage covered the planet",
                "Which was melted by the sun exploding",
                "And humans re-evolved from a single cell organism",
                "And new aliens came and enslaved us",
                "And after radiation killed all the aliens",
                "The humans decided they had had enough",
                "Since mining and crafting was all the rage back then",
                "The humans decided to go deep underground",
                "They digged and they dug",
                "Many diamond pickaxes were lost in the lava",
                "They finally dug so deep,",
                "that they forgot why they started digging in the first place",
                "Most people didn't even remember the time before",
                "Now, over 200 years later",
                "One man decided he'd had enough of mining",
                "He was told that there was a place up above",
                "With fresh air, green fields and blue skies",
                "He decided to venture on a journey",
                "That would take him higher and higher",
                "He wasn't sure what he would find",
                "Or if that place even existed",
                "Maybe it was just a legend",
                "Or a bad prank",
                "He didn't care though",
                "He'd had enough of the life in the mines",
                "So he climbed higher",
                "And higher",
                "It wasn't always easy to go up",
                "Sometimes he fell down and had to climb again",
                "He even took pauses some times",
                "Or just played around with the awesome mining gun",
                "I wonder who invented this gun anyway?",
                "He wondered how much farther it would be",
                "It must have taken ages to dig all the way down here",
                "Several years",
                "Who knows?",
                "And why didn't we keep historical records?",
                "Maybe it turns out it was all a lie to begin with",
                "Like the cake",
                "We all knew that was a lie",
                "Would have been great with some cake though",
                "Delicious and moist",
                "Wow I almost feel like going back down for some cake",
                "Maybe the surface isn't all that great anyway",
                "Must keep focus though",
                "I've come this far",
                "Shouldn't be so much further",
                "When did this turn into a monologue anyway?",
                "Who was the story teller to begin with?",
                "Wow - so many new questions",
                "I wonder if I ever will get an answer to them",
                "Maybe this is some kind of experiment",
                "If it's for science I guess it might be worth it",
                "Or if I was hooked into some machine",
                "And my body was used as a battery for the robots",
                "That would be pretty cool",
                "This isn't a very convincing reality though",
                "So I don't think that's it.",
                "I just hope my whole life isn't just some experiment",
                "I guess that would still be better than just being a joke though",
                "Like being the character in a game",
                "Some small irrelevant game",
                "That no one ever even playes",
                "Maybe no one ever even sees these thoughts?",
                "Probably not",
                "Who would stand listening to me this long",
                "I must be really annoying",
                "I bet no one likes being around me",
                "I guess I just talk too much",
                "I mean people would do anything to get rid of me",
                "....",
                "I just realized something",
                "....",
                "No way",
                "I bet this thing is just a prank",
                "Maybe Bob just wanted to get rid of me so bad",
                "That he told me there there is a surface",
                "While really this is just infinite quadtree space",
                "That would be really bad",
                "...",
                "I should keep going a bit farther I guess",
                "Maybe it's just beyond this point",
                "...",
                "The next one is the last one",
                "Ok one more..",
                "Just one more",
                "Promise last one",
                "Ok screw this. Damn you Bob!",
                "I'm gonna kill him",
                "I'm going back down to kill that bastard Bob.",
                "All this work for nothing..",
                "It makes me feel sooo hol.... baby?",
                "No way man, I'm not saying that",
                "Quoting the title within dialog is just so cheesy",
                "And besides",
                "I don't even like James Blunt",
                "Why are we talking about this?",
                "Lets go back and kill Bob",
                "Seriously",
                "Turn back now",
                "I'm fairly sure that there might not be anything up there",
                "Who am I trying to convice anyway?",
                "Who is actually talking?",
                "I've given up on dechipering this monolog dilemma",
                "Anyway",
                "Turn back",
                "Bob needs death",
                "I dont understand why you keep going",
                "This is obviously just endlessly generated geometry",
                "Sort of like walking straight in minecraft",
                "And expecting to actually find something new",
                "Oh well, I guess it's not my life you are wasting",
                "Seriously though",
                "There probably isn't anything up there",
                "Considering how few players actually reach this height",
                "It's not really worth it for the developer to make an actual surface",
                "So you might as well turn back",
                "And kill bob",
                "That would be fun"
            });
            Stories.Add(new Storyteller(false) {
                "Where have you been man?",
                "Wow really? XXX meters?",
                "I dont think anyone has been to the surface",
                "but I heard it's at about XXX meters height",
                "To be honest though",
                "I just needed you out of the cave for a little while",
                "Since it's your birthday",
                "Here is a present for you",
                "And a baked a cake!",
            });
            Stories.Add(new Storyteller(false) { 
                "Congratulations!",
                "What are you even doing this high?",
                "Are you hoping for more dialog?",
                 "Or to actually find the surface?",
                 "I'm sorry to dissapoint you, there isn't a surface.",
                 "I'm not kidding",
                 "There is probably not even at 10.000m height",
                 "I bet you don't believe me though",
                 "This really is the end",
                 "I'm serious"
            });
            Stories.Add(new Storyteller(false) {
                "I really thought I told you not to come this high",
                "There really isn't a surface in this game",
                "It was all a lie",
                "Well actually",
                "There probably would have been a surface",
                "But I didn't have time to finish it for the competition",
                "And besides",
                "It's more fun this way anyway",
                "This way it actually is an infinite game",
                "Unless your memory runs out",
                "Haha",
                "Oh well",
                "Thanks for playing"
            });
            Stories.Add(new Storyteller(false) { 
                "You must have cheated.",
                "no one in their right mind would play for this long",
                "grats on breaking the system",
                "....",
                "faggot",
                "...",
                ".....",
                "Actually, since people like Gopher and Burnzez exist",
                "I'm going to contract that last comment",
                "Not the one about people in their right mind though"
            });
            Stories.Add(new Storyteller(false) { 
                "This time",
                "I'm sure you cheated",
                "Seriously",
                "This isn't all that fun",
                "You wouldn't never make it this far",
                "I mean you can't even save your game",
                "I wonder what the memory limit is?" 
            });
            Stories.Add(new Storyteller(false) { 
                "Getting harder",
                "the dirt gets denser as I go up",
                "or was this level actually designed?",
                "-Gopher"
            });
            Stories.Add(new Storyteller(false) { 
                "Supposedly",
                "There is a long nice vertical shaft somewhere around here"
            });
            Stories.Add(new Storyteller(false) { 
                "I wonder how much farther it is to the surface",
                "I should probably start finding dinosaur fosils soon",
                "What am I talking about?",
                "I dont even know what dinosaurs are" 
            });
            Stories.Add(new Storyteller(false) { 
                "I wonder where all the other humans are",
                "I mean supposedly there are a lot of other humans too",
                "And it feels like I'm kind of alone",
                "Maybe I should try going deep next time",
                "Maybe the surface is below Bob?" 
            });
            Stories.Add(new Storyteller(false) {
                "Who is that Bob guy anyway?",
                "How do I know I can trust him?",
                "I mean I don't even know his last name",
                "...",
                "Speaking of which",
                "What is my name?",
                "Who am I?",
                "Seriously",
                "WHO AM I?",
                ".....",
                "WHAT DO YOU WANT FROM ME?",
                "....",
                "Oh wait",
                "This is getting way to cheesy",
                "Back to mining" 
            });
            Stories.Add(new Storyteller(false) { 
                "I'm impressed",
                "No",
                "Not by you",
                "I mean your PC",
                "It must have a lot of memory",
                "Since this hasn't crashed yet",
                "...",
                "Maybe I should give myself credit too",
                "Or whoever invented quadtrees",
                "Ok to be honest",
                "I'm a bit impressed with you aswell"
            });
            Stories.Add(new Storyteller(false) { 
                "Incase you've found lots of grammar mistakes",
                "Remember that this is a monologue",
                "It's actually your own projected thoughts",
                "....",
                "And if that explenation is not enough",
                "I can say that I've slept only 2 hours per day",
                "Every day",
                "For the past 12 days or so",
                "And it's having some impact on my typing central",
                "It's called polyphasic sleeping",
                "You should look it up",
                "Would be perfect if you like mining 22 hours a day"
            });
            Stories.Add(new Storyteller(false) { 
                "Wait",
                "Did you see what you did there?",
                "You just went",
                "OVER",
                "NINE",
                "THOU...",
                "Wait a minute",
                "To be honest",
                "I've never even watched dragonball",
                "It got extinct when the aliens came the second time",
                "Mainly because it's just bad",
                "Also because the media was outdated",
                "The sun explosion may have something to do with it too",
                "But actually",
                "This developer is a bit too old for Dragonball",
                "...",
                "Pinky & The Brain",
                "Now THATS a show!",
                "Besides",
                "This guy looks more like Gary Oak",
                "Hey now!",
                "Who said that!?",
                "I haven't seen pokemon either",
                "Damn you BurnZeZ!"
            });
            Stories.Add(new Storyteller(false) { 
                "This might be the last text you see",
                "And it might not",
                "At this point",
                "Who really knows anything anymore?",
                "Or cares for that matter"
            });
            Stories.Add(new Storyteller(false) { 
                "OH",
                "MY",
                "GOD", 
                "What is THIS!?",
                "GREEN AND BLUE?",
                "Two colors I've never seen before",
                "I don't even know what to call them",
                "I think I'll call them",
                "Green and blue",
                "Amazing",
                "It's like a fronter",
                "I'm sorry that I tried to misslead you before",
                "When I wrote that",
                "There actually wasn't a surface",
                "No hard feelings right?",
                "Awesome",
                "I love how you can't answer me",
                "So I can just asume you answer in my favor",
                "Anyway",
                "I'm sure you are no one has come this high before",
                "So if you are reading this",
                "You are the first one",
                "Would be awesome if you took a screenshot and sent to me at prirotra@mail.example",
                "Thanks for being awesome and coming this far up",
                "Now there seriously isn't anything more",
                "Serisously",
                "Notice how you believe me when I say seriously?",
                "Seriously",
                "Maybe I overused that before",
                "Oh well",
                "There isn't anything more",
                "....",
                "....",
                ".......",
                "Probably"
            });
            
        }
        protected override void Initialize()
        {
            
            spriteBatch = new SpriteBatch(graphics.GraphicsDevice);
            Rnd = new Random();
            Cam = new Camera();
            Tree = new QuadTree();
            Players.Add(new Player());
            pixel = A.Content.Load<Texture2D>("pixel");
            gameFont = Content.Load<SpriteFont>("game");
            bob = Content.Load<Texture2D>("bob");
            cake = Content.Load<Texture2D>("cake");
            aim = Content.Load<Texture2D>("aim");

            // sound
            Components.Add(new Audio(this));
            Audio.Active.Initialize();
            Reset();
            base.Initialize();
        }
        protected override void Update(GameTime gameTime)
        {
            if (music) Audio.Active.PlayCue("hollow");
            else Audio.Active.sb_sfx.GetCue("hollow").Stop(AudioStopOptions.Immediate);

            if (Tree.root.Count() > 20000)  Tree.ShrinkRoot(Players[0].Dimensions.Min);

            if (key.IsKeyDown(Keys.Escape) && graphics.IsFullScreen) graphics.ToggleFullScreen();

            Cam.Update();
            foreach (Storyteller s in Stories)
            {
                if (s.Enabled && !s.Done) { s.Update(); break; }
            }
            foreach (dirt d in Dirt) { d.Update(); }

            Elevation = -Players[0].Dimensions.Min.Y / 8;
            if (Elevation > ElevactionMax) ElevactionMax = Elevation;

            // mouse amd key status
            mouse = Mouse.GetState();
            key = Keyboard.GetState();
            if (new Vector2(mouse.X, mouse.Y) != mouseLast) MouseAim = true;
            mouseLast = new Vector2(mouse.X, mouse.Y);

            foreach (Player p in Players) p.Update();
            if (key.IsKeyDown(Keys.F1) && keyPrev.IsKeyUp(Keys.F1)) ShowHelp = !ShowHelp;
            if (key.IsKeyDown(Keys.F2) && keyPrev.IsKeyUp(Keys.F2) || key.IsKeyDown(Keys.F10) && keyPrev.IsKeyUp(Keys.F10) || key.IsKeyDown(Keys.Enter) && keyPrev.IsKeyUp(Keys.Enter) && key.IsKeyDown(Keys.LeftAlt)) graphics.ToggleFullScreen();
            if (key.IsKeyDown(Keys.M) && keyPrev.IsKeyUp(Keys.M)) music = !music;
            
            
            mousePrev = mouse;
            keyPrev = key;
            if (intro == 0)
            {
                Stories[0].Enabled = true;
                Stories[1].Enabled = true;
            }
            if (Stories[1].Index >= 95 && Vector2.DistanceSquared(Players[0].Dimensions.Min, Vector2.Zero) < 900)
            {
                Stories[1].Done = true;
                Stories[2].Enabled = true;
                Stories[2][1] = Stories[2][1].Replace("XXX", ElevactionMax.ToString("0"));
                Stories[2][3] = Stories[2][3].Replace("XXX", (ElevactionMax + 20).ToString("0"));
            }
            if (Stories[2].Done) Players[0].SuperGun = true;
            if (Elevation >= 1000) Stories[3].Enabled = true;
            if (Elevation >= 10000) Stories[4].Enabled = true;
            if (Elevation >= 12500)
            {
                Stories[16].Enabled = true;
                if (!blunt) { blunt = true; Audio.Active.PlayCue("blunt"); }
            }
            if (Elevation >= 30000) Stories[5].Enabled = true;
            if (Elevation >= 1300) Stories[6].Enabled = true;
            if (Elevation >= 1536) Stories[7].Enabled = true;
            if (Elevation >= 2050) Stories[8].Enabled = true;
            if (Elevation >= 3150) Stories[9].Enabled = true;
            if (Elevation >= 4600) Stories[10].Enabled = true;
            if (Elevation >= 5500) Stories[11].Enabled = true;
            if (Elevation >= 6420) Stories[12].Enabled = true;
            if (Elevation >= 7500) Stories[13].Enabled = true;
            if (Elevation >= 9000) Stories[14].Enabled = true;
            if (Elevation >= 11000) Stories[15].Enabled = true;
                    base.Update(gameTime);
        }
        public void Reset()
        {
            if (hold) return;
            Tree.Reset();
            Camera.A.Position = Vector2.Zero;
            Players[0].Dimensions = new AABB(0, 0, 5, 5);
            Tree.Cut(new AABB(-20, -12, 40, 20), 1, false);
            for (int i = 0; i < 5; i++) Tree.Cut(new AABB(((float)Rnd.NextDouble() * -25), ((float)Rnd.NextDouble() * -30), ((float)Rnd.NextDouble() * 25) + 15, ((float)Rnd.NextDouble() * 25)), 1, false);
            hold = true;
            for (int i = 0; i < 50; i++) Update(null);
            hold = false;

            bobPos = Players[0].Dimensions.Min - new Vector2(13, 3);
        }
        protected override void Draw(GameTime gameTime)
        {
            if (Elevation < 12200) GraphicsDevice.Clear(new Color(12, 16, 11));
            else GraphicsDevice.Clear(new Color(92, 230, 48));
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, Camera.A.View);
            
            Tree.Draw();
            foreach (dirt d in Dirt) d.Draw();
            spriteBatch.Draw(bob, bobPos, Color.White);
            if (Stories[2].Done)
            {
                spriteBatch.Draw(cake, bobPos + new Vector2(10, 0), Color.White);
                if (outro <= (255 - 32)) outro += 32;

            }
            foreach (Player p in Players) p.Draw();
            if (intro <= 0)
            {
                if (MouseAim) spriteBatch.Draw(aim, MouseWorld, null, Color.White, 0, new Vector2(4, 4), 1f, SpriteEffects.None, 1f);
                else spriteBatch.Draw(aim, Players[0].Dimensions.Min + Players[0].Dimensions.Size / 2 + new Vector2((float)Math.Sin(Players[0].Aim.X) * 18,
                    (float)Math.Sin(Players[0].Aim.Y) * 18), null, Color.White, 0, new Vector2(4, 4), 1f, SpriteEffects.None, 1f);
            }
            spriteBatch.End();
            
            spriteBatch.Begin(SpriteSortMode.Immediate, null, SamplerState.PointClamp, null, null);
            if (ShowHelp) spriteBatch.DrawString(gameFont, "hollow\na game by prirotra\nfor ludumdare 20\n\n\nHow to Play:\nDig yourself upwards\nControls: " +
                "WASD, Space, Mouse" + "You can also use a Xbox 360 controller" + "\nFullscreen: F10"
                    + "\n\n\nmusic by Landon Elvetra\ncopyright 2011 Jonathan Lordelio and all that\nfeel free to share this game with your friends\ncontact: prirotra@mail.example", new Vector2(50, 50), Color.White, 0, Vector2.Zero, new Vector2(3, 3), SpriteEffects.None, 1f);
            else if (intro > 0)
            {
                  intro--;
                  spriteBatch.DrawString(gameFont, "hollow", new Vector2(graphics.PreferredBackBufferWidth/2, 200), new Color(intro * 10, intro * 10, intro * 10, intro * 10), 0, gameFont.MeasureString("hollow") / 2, new Vector2(16, 16), SpriteEffects.None, 1f);
                  spriteBatch.DrawString(gameFont, "a game by prirotra", new Vector2(graphics.PreferredBackBufferWidth / 2, 300), new Color(intro * 10, intro * 10, intro * 10), 0, gameFont.MeasureString("a game by prirotra") / 2, new Vector2(4, 4), SpriteEffects.None, 1f);
                  spriteBatch.DrawString(gameFont, "F1 Help", new Vector2(graphics.PreferredBackBufferWidth - 100, graphics.PreferredBackBufferHeight - 60), new Color(intro/2,intro/2,intro/2), 0, gameFont.MeasureString("a game by prirotra") / 2, new Vector2(2, 2), SpriteEffects.None, 1f);
            }
            else
            {
                spriteBatch.DrawString(gameFont, "Elevation: " + Elevation.ToString("0") + "m", new Vector2(20, graphics.PreferredBackBufferHeight - 60), new Color(80, 80, 80, 80), 0, Vector2.Zero, new Vector2(4, 4), SpriteEffects.None, 1f);
                spriteBatch.DrawString(gameFont, "THE END", new Vector2(graphics.PreferredBackBufferWidth - 190, graphics.PreferredBackBufferHeight - 60), new Color(outro, outro, outro, outro), 0, Vector2.Zero, new Vector2(4, 4), SpriteEffects.None, 1f);
                spriteBatch.Draw(cake, new Vector2(graphics.PreferredBackBufferWidth - 235, graphics.PreferredBackBufferHeight - 55), null, new Color(outro, outro, outro, outro), 0, Vector2.Zero, 4, SpriteEffects.None, 1f);
            }
            foreach (Storyteller s in Stories) s.Draw();
            spriteBatch.End();

            base.Draw(gameTime);
        }
        #region utility functions
        private bool TryGraphicsMode(int w, int h, bool fs)
        {
            foreach (DisplayMode mode in GraphicsAdapter.DefaultAdapter.SupportedDisplayModes)
            if (mode.Width == w && mode.Height == h) try {
                    graphics.PreferredBackBufferWidth = w; 
                    graphics.PreferredBackBufferHeight = h; 
                    graphics.IsFullScreen = fs; 
                    graphics.ApplyChanges();
                    return true;
            }
            catch { }
            return false;
        }
#endregion
    }
#if WINDOWS || LINUX
    static class Program
    {
        static void Main(string[] args)
        {
            using (hollow hollow = new hollow())
            {
                hollow.Run();
            }
        }
    }
#endif
}
