using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

// One editor window at a time: MonoGame keeps one game per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MeoMotion.Tests
{
    /// <summary>
    /// The editor as Program starts it, with the keyboard and mouse set by the test instead of
    /// the platform, so each frame runs Update and Draw on exactly the input given. Tests leave
    /// their game undisposed: MonoGame's OpenAL audio cannot start again in the same process.
    /// </summary>
    internal class TestGame : Game1
    {
        // Held for the whole run: a game left to the finalizer would tear down its SDL window
        // on the finalizer thread while a later test makes its own, which crashes in X11.
        private static readonly System.Collections.Generic.List<TestGame> kept = new System.Collections.Generic.List<TestGame>();
        private TimeSpan total;
        internal KeyboardState keys_down;
        internal MouseState mouse;

        // Before the editor's first use: its remembered folders go to a test folder, not the
        // user's settings.
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void KeepSettingsAway()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "meomotion-tests", "config"));
        }

        internal TestGame()
        {
            kept.Add(this);
            RunOneFrame();
        }

        internal override bool ApplicationIsActivated()
        {
            return false;
        }

        /// <summary>
        /// One frame with these keys held and the mouse at (x, y) with these buttons.
        /// </summary>
        internal void Frame(int x, int y, bool left = false, bool right = false, params Keys[] held)
        {
            keys_down = new KeyboardState(held);
            mouse = new MouseState(x, y, ms.ScrollWheelValue, left ? ButtonState.Pressed : ButtonState.Released,
                ButtonState.Released, right ? ButtonState.Pressed : ButtonState.Released, ButtonState.Released, ButtonState.Released);
            kb = keys_down;
            ms = mouse;
            TimeSpan step = TimeSpan.FromSeconds(1.0 / 60);
            total += step;
            GameTime time = new GameTime(total, step);
            Update(time);
            Draw(time);
        }

        /// <summary>
        /// A press and a release, the way a user clicks.
        /// </summary>
        internal void Click(int x, int y, params Keys[] held)
        {
            Frame(x, y, true, false, held);
            Frame(x, y, false, false, held);
        }

        /// <summary>
        /// The mouse moved there, then a click: the editor finds what is under the mouse while
        /// drawing, so hover comes first.
        /// </summary>
        internal void HoverClick(int x, int y)
        {
            Frame(x, y);
            Click(x, y);
        }

        /// <summary>
        /// A key pressed and let go.
        /// </summary>
        internal void Press(params Keys[] keys)
        {
            Frame(ms.X, ms.Y, false, false, keys);
            Frame(ms.X, ms.Y, false, false);
        }

        /// <summary>
        /// Waits for a dialog's background thread in a state that waits for done, then runs
        /// one frame.
        /// </summary>
        internal void FinishDialog(string path)
        {
            int tries = 0;
            do
            {
                System.Threading.Thread.Sleep(50);
                tries++;
            } while (done == false && tries < 200);
            fileStr = path;
            ProjectFileName = path;
            ExportFileName = path;
            BackgroundFileName = path;
            done = true;
            Frame(ms.X, ms.Y);
        }

        internal static string TempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "meomotion-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
