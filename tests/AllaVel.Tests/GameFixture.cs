using System;
using System.Collections.Concurrent;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Threading;
using AllaVel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using ThesisProject;
using Xunit;

namespace AllaVel.Tests
{
    /// <summary>
    /// The game as the program builds it, run on a thread of its own (the GL context belongs to
    /// the thread that made it). Each frame advances game time by the game's fixed 33.3 ms.
    /// </summary>
    public class GameFixture : IDisposable
    {
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private readonly Thread thread;
        private TestGame game;

        public GameFixture()
        {
            thread = new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                {
                    action();
                }
            });
            thread.Start();
            Do(() =>
            {
                ScreenManagerFiles.DeleteAll();
                game = new TestGame();
                game.RunOneFrame();
            });
        }

        public ScreenManager ScreenManager
        {
            get { return game.Components.OfType<ScreenManager>().First(); }
        }

        public GameScreen[] Screens
        {
            get { return ScreenManager.GetScreens(); }
        }

        public T Top<T>() where T : GameScreen
        {
            return Screens.OfType<T>().Last();
        }

        /// <summary>
        /// Runs the action on the game's thread and waits for it.
        /// </summary>
        public void Do(Action action)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
            {
                throw new Exception("On the game thread", error);
            }
        }

        public T Get<T>(Func<T> read)
        {
            T value = default(T);
            Do(() => value = read());
            return value;
        }

        public void Frames(int count)
        {
            Do(() =>
            {
                for (int i = 0; i < count; i++)
                {
                    game.Frame();
                }
            });
        }

        /// <summary>
        /// Runs frames until the condition holds, failing after the given number.
        /// </summary>
        public void FramesUntil(Func<bool> condition, int maximum = 600)
        {
            for (int i = 0; i < maximum; i++)
            {
                if (Get(condition))
                {
                    return;
                }
                Frames(1);
            }
            Assert.Fail("The condition did not come within " + maximum + " frames.");
        }

        /// <summary>
        /// Hands one frame of input to the screen that has the focus, as the ScreenManager does.
        /// </summary>
        public void Input(bool back, params GestureSample[] gestures)
        {
            Do(() =>
            {
                InputState input = new InputState();
                if (back)
                {
                    input.CurrentGamePadState = new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(),
                        new GamePadButtons(Buttons.Back), new GamePadDPad());
                }
                input.Gestures.AddRange(gestures);
                GameScreen focused = ScreenManager.GetScreens().Reverse().First(s =>
                    s.ScreenState == ScreenState.TransitionOn || s.ScreenState == ScreenState.Active);
                focused.HandleInput(game.Time, input);
            });
            Frames(1);
        }

        public void Tap(float x, float y)
        {
            Input(false, Gesture(GestureType.Tap, new Vector2(x, y), Vector2.Zero));
        }

        public void Back()
        {
            Input(true);
        }

        public static GestureSample Gesture(GestureType type, Vector2 position, Vector2 delta)
        {
            return new GestureSample(type, TimeSpan.Zero, position, Vector2.Zero, delta, Vector2.Zero);
        }

        /// <summary>
        /// Focus lost or regained, as the platform reports it to the game.
        /// </summary>
        public void SetWindowActive(bool isActive)
        {
            Do(() =>
            {
                object platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
                platform.GetType().GetProperty("IsActive").SetValue(platform, isActive);
            });
        }

        /// <summary>
        /// Replaces every screen with the start's: the main background and the main menu.
        /// </summary>
        public void ToMainMenu()
        {
            Do(() =>
            {
                foreach (GameScreen screen in ScreenManager.GetScreens())
                {
                    ScreenManager.RemoveScreen(screen);
                }
                ScreenManager.AddScreen(new BackgroundScreen("Menu\\mainBackground"));
                ScreenManager.AddScreen(new MainMenu());
            });
            Frames(20);
        }

        public void Dispose()
        {
            Do(() => game.Dispose());
            work.CompleteAdding();
            thread.Join();
        }

        private class TestGame : AllaVelGame
        {
            public GameTime Time = new GameTime();

            public void Frame()
            {
                Time = new GameTime(Time.TotalGameTime + TargetElapsedTime, TargetElapsedTime);
                Update(Time);
                Draw(Time);
            }
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}

namespace AllaVel.Tests
{
    public static class MenuScreenExtensions
    {
        /// <summary>
        /// The menu's buttons, which it keeps for itself and its subclasses.
        /// </summary>
        internal static System.Collections.Generic.IList<Button> Buttons(this MenuScreen menu)
        {
            return (System.Collections.Generic.IList<Button>)typeof(MenuScreen)
                .GetProperty("MenuButtons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu);
        }
    }
}

namespace AllaVel.Tests
{
    public static class Navigation
    {
        /// <summary>
        /// Taps the middle of the button with this text on the top menu of that type, once the
        /// menu has faded in far enough to take taps.
        /// </summary>
        internal static void TapButton<T>(this GameFixture game, string text) where T : MenuScreen
        {
            game.FramesUntil(() => game.Screens.Last() is T && game.Top<T>().ScreenState == ThesisProject.ScreenState.Active);
            Microsoft.Xna.Framework.Rectangle bounds = game.Get(() => game.Top<T>().Buttons().First(b => b.Text.StartsWith(text)).Bounds);
            game.Tap(bounds.Center.X, bounds.Center.Y);
        }

        /// <summary>
        /// Play, the level's picture, then New Game; returns once the level screen is active.
        /// </summary>
        internal static System.Collections.Generic.List<Inventory> Items(this global::AllaVel.Hud.InventoryManager inventoryManager)
        {
            return (System.Collections.Generic.List<Inventory>)typeof(global::AllaVel.Hud.InventoryManager)
                .GetField("inventory", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(inventoryManager);
        }

        internal static GameplayScreen NewGame(this GameFixture game, int level)
        {
            if (level == 2 && !ThesisProject.ScreenManager.FileExists(ThesisProject.ScreenManager.LevelOneCompletionTimesFilename))
            {
                // Level 2 opens once level 1 has a time.
                ThesisProject.ScreenManager.SaveGameCompletionTime(ThesisProject.ScreenManager.LevelOneCompletionTimesFilename, 100);
            }
            game.ToMainMenu();
            game.TapButton<MainMenu>("Play");
            game.FramesUntil(() => game.Screens.Last() is LevelSelectMenu && game.Top<LevelSelectMenu>().ScreenState == ThesisProject.ScreenState.Active);
            if (level == 2)
            {
                game.Input(false, GameFixture.Gesture(Microsoft.Xna.Framework.Input.Touch.GestureType.HorizontalDrag, new Microsoft.Xna.Framework.Vector2(600, 240), new Microsoft.Xna.Framework.Vector2(-800, 0)),
                    GameFixture.Gesture(Microsoft.Xna.Framework.Input.Touch.GestureType.DragComplete, Microsoft.Xna.Framework.Vector2.Zero, Microsoft.Xna.Framework.Vector2.Zero));
            }
            game.TapButton<LevelSelectMenu>("Level " + level);
            game.TapButton<GameplaySelectMenu>("New Game");
            game.FramesUntil(() => game.Screens.Length == 1 && game.Screens[0] is GameplayScreen && game.Screens[0].ScreenState == ThesisProject.ScreenState.Active, 900);
            return (GameplayScreen)game.Screens[0];
        }
    }
}

namespace AllaVel.Tests
{
    public static class ScreenManagerFiles
    {
        /// <summary>
        /// Removes every save, option and time file from the game's isolated storage.
        /// </summary>
        public static void DeleteAll()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (string file in store.GetFileNames())
                {
                    store.DeleteFile(file);
                }
            }
        }

        /// <summary>
        /// Removes one file from the game's isolated storage, when it is there.
        /// </summary>
        public static void Delete(string fileName)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(fileName))
                {
                    store.DeleteFile(fileName);
                }
            }
        }
    }
}
