using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace hollow.Tests
{
    /// <summary>
    /// One game for the whole run, made as Program.Main makes it, on a thread of its own so that
    /// every frame and every GL call happens on the thread that made the window.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        readonly Thread thread;
        public hollow Game;

        public GameFixture()
        {
            thread = new Thread(() => { foreach (var a in work.GetConsumingEnumerable()) a(); });
            thread.Start();
            Run(() =>
            {
                Game = new hollow();
                // One Update and one Draw per RunOneFrame, however long a test takes between frames.
                Game.IsFixedTimeStep = false;
                Game.InactiveSleepTime = TimeSpan.Zero;
                Game.RunOneFrame();
            });
        }

        public void Run(Action a)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() => { try { a(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        public void Dispose()
        {
            Run(() => Game.Dispose());
            work.CompleteAdding();
            thread.Join();
        }

        // Real key events, pushed into the SDL instance that MonoGame loaded and read by its own
        // event loop, so that Keyboard.GetState() in hollow.Update sees them.
        [StructLayout(LayoutKind.Explicit, Size = 56)]
        struct KeyEvent
        {
            [FieldOffset(0)] public uint Type;
            [FieldOffset(12)] public byte State;
            [FieldOffset(20)] public int Sym;
        }

        [DllImport("SDL2")]
        static extern int SDL_PushEvent(ref KeyEvent e);

        static GameFixture()
        {
            NativeLibrary.SetDllImportResolver(typeof(GameFixture).Assembly, (name, asm, path) =>
                NativeLibrary.Load(File.ReadLines("/proc/self/maps").Select(l => l.Split(' ').Last())
                    .First(p => p.Contains("libSDL2"))));
        }

        public void Key(bool down, params int[] syms)
        {
            foreach (var sym in syms)
            {
                var e = new KeyEvent { Type = down ? 0x300u : 0x301u, State = (byte)(down ? 1 : 0), Sym = sym };
                Assert.Equal(1, SDL_PushEvent(ref e));
            }
            Pump();
        }

        // MonoGame's SDL event loop, which RunOneFrame never calls: it reads keys and gamepads.
        public void Pump()
        {
            var platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
            platform.GetType().GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(platform, null);
        }
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }
}
