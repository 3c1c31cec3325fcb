/*
 * Drives the menus of the shared running game by tapping the centres of buttons, sending Back, and
 * dragging, then reads button texts and private sound fields on the game thread. The tests cover
 * the start screen and menu music, how popups and full screens cover the screen below, locking
 * level 2 until level 1 has a time, options that are flipped, saved and read back, and the credit
 * pages. One test instead starts the game as a separate process and presses Escape on its window
 * through xdotool, to check that the game exits with code 0.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input.Touch;
using ThesisProject;
using Xunit;

namespace AllaVel.Tests
{
    /// <summary>
    /// Shares the one GameFixture, and with it one game thread, with the other test classes in this
    /// collection. xUnit runs tests of one collection one at a time.
    /// </summary>
    [Collection("Game")]
    public class MenuTests
    {
        private readonly GameFixture game;

        public MenuTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// Reads the button texts of the top menu of type T on the game thread.
        /// </summary>
        private string[] Texts<T>() where T : MenuScreen
        {
            return game.Get(() => game.Top<T>().Buttons().Select(b => b.Text).ToArray());
        }

        [Fact]
        public void StartShowsMainMenuOverItsBackground()
        {
            game.ToMainMenu();
            Assert.IsType<BackgroundScreen>(game.Screens[0]);
            // The three buttons must appear in this order.
            Assert.Equal(new[] { "Play", "Options", "Credits" }, Texts<MainMenu>());

            Assert.True(game.Get(() => OptionsManager.IsSoundEnabled));
            // Reflection into SoundManager's static menu song and that song's private instance
            // gives the SoundEffectInstance whose state shows whether the menu music is playing.
            object song = typeof(SoundManager).GetField("menuSong", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            SoundEffectInstance music = (SoundEffectInstance)typeof(Song).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(song);
            Assert.Equal(SoundState.Playing, game.Get(() => music.State));
        }

        [Fact]
        public void PopupsLeaveTheScreenBelowShownAndExitingScreensFadeOut()
        {
            game.ToMainMenu();
            MainMenu menu = game.Top<MainMenu>();
            GameplaySelectMenu popup = new GameplaySelectMenu(1);
            // GameplaySelectMenu is added over the main menu. Because the menu below stays Active
            // after 30 frames (about 1 s), the popup leaves it shown.
            game.Do(() => game.ScreenManager.AddScreen(popup));
            game.Frames(30);
            Assert.Equal(ScreenState.Active, game.Get(() => menu.ScreenState));
            game.Do(() => popup.ExitScreen());
            // The test expects the popup to be gone right after ExitScreen, without any frame,
            // while the options menu below has to fade out first.
            Assert.DoesNotContain(popup, game.Screens);

            OptionsMenu options = new OptionsMenu();
            game.Do(() => game.ScreenManager.AddScreen(options));
            game.Frames(30);
            // OptionsMenu covers the whole screen, so once it has come in, the main menu
            // underneath is Hidden.
            Assert.Equal(ScreenState.Hidden, game.Get(() => menu.ScreenState));
            game.Do(() => options.ExitScreen());
            game.Frames(1);
            // One frame after ExitScreen, the options menu is still in the list and transitioning
            // off. About 30 more frames finish the fade and wake the main menu.
            Assert.Equal(ScreenState.TransitionOff, game.Get(() => options.ScreenState));
            game.Frames(30);
            Assert.DoesNotContain(options, game.Screens);
            Assert.Equal(ScreenState.Active, game.Get(() => menu.ScreenState));
        }

        [Fact]
        public void LevelSelectLocksLevelTwoUntilLevelOneHasATime()
        {
            // Without the level one times file, level 2 must read as locked.
            game.Do(() => ScreenManagerFiles.Delete(ScreenManager.LevelOneCompletionTimesFilename));
            game.ToMainMenu();
            game.TapButton<MainMenu>("Play");
            game.FramesUntil(() => game.Screens.Last() is LevelSelectMenu);
            Assert.Equal(new[] { "Level 1", "Level 2\nFinish Level 1 to unlock." }, Texts<LevelSelectMenu>());

            float x = game.Get(() => game.Top<LevelSelectMenu>().Buttons()[1].Position.X);
            // A 100-pixel drag to the left must move the level buttons by exactly that amount. For
            // example, a button at x = 500 ends at 400.
            game.Input(false, GameFixture.Gesture(GestureType.HorizontalDrag, new Vector2(600, 240), new Vector2(-100, 0)));
            Assert.Equal(x - 100, game.Get(() => game.Top<LevelSelectMenu>().Buttons()[1].Position.X));

            game.Do(() => ScreenManager.SaveGameCompletionTime(ScreenManager.LevelOneCompletionTimesFilename, 75));
            // Back closes level select and Play opens it again, so the titles are built anew from
            // the saved time.
            game.Back();
            game.TapButton<MainMenu>("Play");
            game.FramesUntil(() => game.Screens.Last() is LevelSelectMenu);
            string[] titles = Texts<LevelSelectMenu>();
            // The saved 75 seconds shows as 1 minute 15 seconds, that is " 1:15".
            Assert.EndsWith(" 1:15", titles[0]);
            Assert.Equal("Level 2", titles[1]);
        }

        [Fact]
        public void OptionsToggleAndCycleAndAreSavedOnBack()
        {
            game.ToMainMenu();
            game.TapButton<MainMenu>("Options");
            game.FramesUntil(() => game.Screens.Last() is OptionsMenu);
            // The starting values are taken first, so the test can check the flips and restore the
            // values at the end.
            bool showFps = game.Get(() => OptionsManager.ShowFPS);
            bool sound = game.Get(() => OptionsManager.IsSoundEnabled);
            GraphicsQuality quality = game.Get(() => OptionsManager.CurrentGraphicsQuality);

            game.TapButton<OptionsMenu>("Show FPS");
            game.TapButton<OptionsMenu>("Sound");
            game.TapButton<OptionsMenu>("GFX");
            Assert.Equal(!showFps, game.Get(() => OptionsManager.ShowFPS));
            Assert.Equal(!sound, game.Get(() => OptionsManager.IsSoundEnabled));
            // GFX cycles through three qualities and wraps around. For example, quality 2 becomes
            // (2 + 1) % 3 = 0.
            Assert.Equal((GraphicsQuality)(((int)quality + 1) % 3), game.Get(() => OptionsManager.CurrentGraphicsQuality));
            // The button's label must follow the new quality.
            Assert.Contains("GFX: " + game.Get(() => OptionsManager.CurrentGraphicsQuality), Texts<OptionsMenu>());

            game.Back();
            game.FramesUntil(() => game.Screens.Last() is MainMenu);
            // What the next start reads.
            game.Do(() => OptionsManager.IsSoundEnabled = sound);
            // Sound was just set back in memory, so the flipped values read after LoadOptions can
            // only come from the file that Back wrote.
            game.Do(() => OptionsManager.LoadOptions());
            Assert.Equal(!showFps, game.Get(() => OptionsManager.ShowFPS));
            Assert.Equal(!sound, game.Get(() => OptionsManager.IsSoundEnabled));
            Assert.Equal((GraphicsQuality)(((int)quality + 1) % 3), game.Get(() => OptionsManager.CurrentGraphicsQuality));

            // A broken options file gives way to the defaults when the options are first used,
            // here by a fresh copy of the game's code.
            game.Do(() =>
            {
                // A one-byte file holding only "<" cannot be read as the options.
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                using (IsolatedStorageFileStream stream = store.CreateFile(ScreenManager.SavedOptionsFilename))
                {
                    stream.WriteByte((byte)'<');
                }
            });
            // A collectible load context gets its own copy of the game's assembly and so a fresh
            // OptionsManager with no static state yet. Reading ShowFPS through that copy is the
            // first use of the options there.
            System.Runtime.Loader.AssemblyLoadContext fresh = new System.Runtime.Loader.AssemblyLoadContext("Fresh", true);
            Type options = fresh.LoadFromAssemblyPath(typeof(OptionsManager).Assembly.Location).GetType(typeof(OptionsManager).FullName);
            // The defaults include ShowFPS = true, and the unreadable file is expected to be
            // deleted.
            Assert.True((bool)options.GetProperty("ShowFPS").GetValue(null));
            fresh.Unload();
            Assert.False(ScreenManager.FileExists(ScreenManager.SavedOptionsFilename));

            // Puts back the options the test found and saves them, so later tests in the shared
            // game start from the same settings.
            game.Do(() =>
            {
                ScreenManager.OptionsManager.SetShowFPS(showFps);
                OptionsManager.IsSoundEnabled = sound;
                OptionsManager.SetGraphicsQuality(quality, game.ScreenManager);
                OptionsManager.SaveOptions();
            });
        }

        [Fact]
        public void CreditsPagesShowSourcesAndASoundPagePlaysItsSound()
        {
            game.ToMainMenu();
            game.TapButton<MainMenu>("Credits");
            game.FramesUntil(() => game.Screens.Last() is ContentSelectMenu);
            // The credit categories must appear in this order.
            Assert.Equal(new[] { "Textures", "HUD Elements", "Sounds" }, Texts<ContentSelectMenu>());

            game.TapButton<ContentSelectMenu>("Sounds");
            // Up to 900 frames (about 30 s of game time) are allowed for the sound credits to
            // open.
            game.FramesUntil(() => game.Screens.Last() is ContentCreditMenu, 900);
            string[] pages = Texts<ContentCreditMenu>();
            // The sound credits have 14 pages, and each one holds a license line.
            Assert.Equal(14, pages.Length);
            Assert.All(pages, page => Assert.Contains("\nLicense URL: \n", page));

            // Tapping a sound page must start its effect, which shows up in SoundManager's private
            // static field.
            game.TapButton<ContentCreditMenu>("http://opengameart.org/content/15-vo");
            SoundEffectInstance played = game.Get(() => (SoundEffectInstance)typeof(SoundManager)
                .GetField("playingSoundEffect", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null));
            Assert.NotNull(played);

            game.Back();
            game.FramesUntil(() => game.Screens.Last() is ContentSelectMenu);
        }

        [Fact]
        public void BackOnTheMainMenuClosesTheGame()
        {
            // Starts the built game binary from the test output folder as its own process, with
            // its own window and input.
            using (Process process = Process.Start(new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "AllaVel"))))
            {
                try
                {
                    // Escape is pressed on the game's window until the game, once its main menu
                    // takes input, closes.
                    for (int i = 0; i < 40 && !process.HasExited; i++)
                    {
                        // The first line of the search output is a window id. It is empty while
                        // the game has no visible window, and then only the wait below runs.
                        string window = Xdotool("search --onlyvisible --pid " + process.Id).Split('\n')[0].Trim();
                        if (window != "")
                        {
                            // The key is held for 0.3 s so the game sees Escape down for at least
                            // one update. Repeating the press covers the time before the main menu
                            // takes input.
                            Xdotool("windowfocus --sync " + window + " keydown Escape sleep 0.3 keyup Escape");
                        }
                        // At most 40 rounds of a 500 ms wait plus the key press, so the game has
                        // about half a minute to close.
                        process.WaitForExit(500);
                    }
                    Assert.True(process.HasExited, "the game closes");
                    Assert.Equal(0, process.ExitCode);
                }
                finally
                {
                    // A game that did not close is killed, so it does not outlive the test run.
                    if (!process.HasExited)
                    {
                        process.Kill();
                    }
                }
            }
        }

        /// <summary>
        /// Runs xdotool with its standard output redirected and reads that output to the end before
        /// waiting, so a full pipe cannot block the child.
        /// </summary>
        private static string Xdotool(string arguments)
        {
            using (Process xdotool = Process.Start(new ProcessStartInfo("xdotool", arguments) { RedirectStandardOutput = true }))
            {
                string output = xdotool.StandardOutput.ReadToEnd();
                xdotool.WaitForExit();
                return output;
            }
        }
    }
}
