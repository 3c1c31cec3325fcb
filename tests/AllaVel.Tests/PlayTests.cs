/*
 * Plays the levels in the shared running game. It starts a new game or loads one through the
 * menus, then drives the player with drags, taps on the screen and inventory icons, and direct
 * moves of the camera's capsule. After each step it counts a few frames of fixed game time and
 * reads state back on the game thread, such as camera position, health, inventory, entities, menus
 * and save files. The tests cover level building, walking, turning and jumping, punching and
 * carrying crates, pickups, hazards and death, finishing a level, pausing, saving and loading.
 * MoveTo and Crate build on the fixture's Do and Get, and the tests that check saves or times
 * first clear isolated storage.
 */
using System;
using System.Linq;
using AllaVel.AllaVel;
using AllaVel.Hud;
using AllaVel.Level.Geometry.Entity;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

namespace AllaVel.Tests
{
    [Collection("Game")]
    public class PlayTests
    {
        private readonly GameFixture game;

        public PlayTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// A free drag starting at (x, y) and moving by (dx, dy) in this frame.
        /// </summary>
        private static GestureSample Drag(float x, float y, float dx, float dy)
        {
            return GameFixture.Gesture(GestureType.FreeDrag, new Vector2(x, y), new Vector2(dx, dy));
        }

        /// <summary>
        /// Ends the drag. Without it, the gameplay input would still hold the previous drag.
        /// </summary>
        private static GestureSample DragComplete()
        {
            return GameFixture.Gesture(GestureType.DragComplete, Vector2.Zero, Vector2.Zero);
        }

        /// <summary>
        /// The level's crate nearest the point.
        /// </summary>
        private DynamicCube Crate(GameplayScreen level, Vector3 near)
        {
            // First throws if the level has no crates at all.
            return game.Get(() => level.LevelManager.DrawableEntities.OfType<DynamicCube>()
                .OrderBy(c => Vector3.Distance(c.CollisionBox.Position, near)).First());
        }

        [Fact]
        public void NewGameBuildsTheLevelFromItsFileWithTheHud()
        {
            GameplayScreen level = game.NewGame(1);

            Type[] kinds = game.Get(() => level.LevelManager.DrawableEntities.Select(e => e.GetType()).Distinct().ToArray());
            Assert.Contains(typeof(StaticCube), kinds);
            Assert.Contains(typeof(DynamicCube), kinds);
            Assert.Contains(typeof(Fluid), kinds);
            Assert.Contains(typeof(Turret), kinds);
            Assert.Contains(typeof(FlagPickUpItem), kinds);
            Assert.Equal(new[] { typeof(PushInventory), typeof(HoldInventory) },
                game.Get(() => level.HUDManager.InventoryManager.Items().Select(i => i.GetType()).ToArray()));
            // A new game starts at 100 health.
            Assert.Equal(100, game.Get(() => level.Camera.Health));

            // Activating the screen again keeps its level and the running time.
            LevelManager levelManager = game.Get(() => level.LevelManager);
            // 30 frames of 33.3 ms is about 1 s, which is why the level time must pass 0.9 s after
            // Activate.
            game.Frames(30);
            game.Do(() => level.Activate());
            Assert.Same(levelManager, game.Get(() => level.LevelManager));
            Assert.True(game.Get(() => level.HUDManager.LevelTime) > 0.9);

            // Removing the selected item selects one that is left.
            InventoryManager inventory = game.Get(() => level.HUDManager.InventoryManager);
            // Removes the first item, Push, which is the one selected at the start.
            game.Do(() => inventory.Remove(inventory.Items()[0]));
            System.Xml.Linq.XElement saved = new System.Xml.Linq.XElement("Save");
            game.Do(() => inventory.Serialize(saved));
            // The one Inventory element left, Hold, must be written as selected.
            Assert.Equal("true", saved.Element("Inventory").Attribute("isSelected").Value);

            // Drawn in list order: the solid entities first, then the billboards from the farthest.
            DrawableEntity[] order = game.Get(() => level.LevelManager.DrawableEntities.ToArray());
            // Everything after the first billboard must also be a billboard.
            int firstBillboard = System.Array.FindIndex(order, e => e is Billboard);
            Assert.All(order.Skip(firstBillboard), e => Assert.IsAssignableFrom<Billboard>(e));
            // The billboard distances must not increase. For example, 12, 7, 3 is allowed, and 3,
            // 7 is not.
            Assert.Equal(order.Skip(firstBillboard).Select(e => e.DistanceFromPlayer).OrderByDescending(d => d), order.Skip(firstBillboard).Select(e => e.DistanceFromPlayer));
        }

        [Fact]
        public void DragsWalkAndTurnAndATapJumps()
        {
            GameplayScreen level = game.NewGame(1);
            Vector3 start = game.Get(() => level.Camera.Position);
            // The gesture engine raises only what is enabled; a horizontal drag would take the
            // sideways free drags.
            GestureType enabled = game.Get(() => TouchPanel.EnabledGestures);
            // The mask keeps just these four gestures, and HorizontalDrag must be off while Tap,
            // FreeDrag and DragComplete are on.
            Assert.Equal(GestureType.Tap | GestureType.FreeDrag | GestureType.DragComplete, enabled & (GestureType.Tap | GestureType.FreeDrag | GestureType.DragComplete | GestureType.HorizontalDrag));

            // A drag at x = 200 walks. The first sample has no movement, and the second moves up
            // by 50 px, which means forward, that is, toward −Z.
            game.Input(false, Drag(200, 300, 0, 0));
            game.Input(false, Drag(200, 250, 0, -50));
            // The drag is not completed for 15 frames (about 0.5 s), so the player keeps walking.
            game.Frames(15);
            game.Input(false, DragComplete());
            Vector3 walked = game.Get(() => level.Camera.Position);
            Assert.True(start.Z - walked.Z > 1, "walked forward from " + start + " to " + walked);
            // Walking straight ahead must leave X unchanged to one decimal place.
            Assert.Equal(start.X, walked.X, 1);
            // The sky box follows the player across the floor.
            object skyBox = typeof(GameplayScreen).GetField("skyBox", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(level);
            Microsoft.Xna.Framework.Graphics.BasicEffect sky = (Microsoft.Xna.Framework.Graphics.BasicEffect)typeof(SkyBox).GetField("effect", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(skyBox);
            Assert.Equal(walked.Z, game.Get(() => sky.World.Translation.Z), 1);

            // A drag at x = 600 turns the view. 100 px to the left must turn it until the forward
            // X is below −0.3.
            game.Input(false, Drag(600, 300, -100, 0));
            game.Input(false, DragComplete());
            Assert.True(game.Get(() => level.Camera.World.Forward.X) < -0.3f, "turned left");

            // 30 frames let the player settle before the standing height is taken.
            game.Frames(30);
            float standing = game.Get(() => level.Camera.Position.Y);
            game.Tap(700, 300);
            game.Frames(6);
            // Six frames (about 0.2 s) after the tap, the camera must be more than 0.5 units
            // higher.
            Assert.True(game.Get(() => level.Camera.Position.Y) > standing + 0.5f, "jumped");
        }

        [Fact]
        public void PunchPushesACrateAndGrabCarriesIt()
        {
            GameplayScreen level = game.NewGame(1);
            DynamicCube crate = Crate(level, new Vector3(69, 3.5f, -67.5f));
            // Looks down at the crate three units ahead.
            game.Input(false, Drag(600, 300, 0, 40));
            game.Input(false, DragComplete());
            // SelectionPosible must be true before the tap, or the punch below has nothing to hit.
            Assert.True(game.Get(() => level.Camera.SelectionPosible), "crate under the crosshair");

            Vector3 before = game.Get(() => crate.CollisionBox.Position);
            // (400, 240) is the point used for every action tap in these tests.
            game.Tap(400, 240);
            game.Frames(10);
            // The punch must push the crate more than 0.5 units toward −Z.
            Assert.True(before.Z - game.Get(() => crate.CollisionBox.Position.Z) > 0.5f, "punched away");

            crate = Crate(level, new Vector3(71, 3.5f, -67.5f));
            // The player is placed 3 units behind a second crate and 0.8 units up, which puts it
            // in range for grabbing.
            game.Do(() => level.Camera.CameraCapsule.Position = crate.CollisionBox.Position + new Vector3(0, 0.8f, 3));
            game.Frames(5);
            // Index 1 is HoldInventory, by the order checked in the first test. Tapping its icon
            // selects it, and the next tap uses it on the crate.
            Inventory grab = game.Get(() => level.HUDManager.InventoryManager.Items()[1]);
            game.Tap(grab.IconRectangle.Center.X, grab.IconRectangle.Center.Y);
            game.Tap(400, 240);
            Assert.True(game.Get(() => level.Camera.IsHoldingEntity(crate.CollisionBox)), "picked up");

            // The test turns left while holding the crate, and 10 frames later the crate must be
            // within 1 unit of the point 2.5 units ahead of the camera.
            game.Input(false, Drag(600, 300, -60, 0));
            game.Input(false, DragComplete());
            game.Frames(10);
            Vector3 held = game.Get(() => crate.CollisionBox.Position);
            Vector3 goal = game.Get(() => level.Camera.Position + level.Camera.World.Forward * 2.5f);
            Assert.True(Vector3.Distance(held, goal) < 1, "carried in front of the view: " + held + " / " + goal);

            // A second action tap while holding lets go.
            game.Tap(400, 240);
            Assert.False(game.Get(() => level.Camera.IsHoldingEntity(crate.CollisionBox)), "dropped");
        }
    
        /// <summary>
        /// Sets the player down at the point, as if walked there.
        /// </summary>
        private void MoveTo(GameplayScreen level, Vector3 position)
        {
            game.Do(() => level.Camera.CameraCapsule.Position = position);
            // Three frames let physics and the triggers see the player's new place.
            game.Frames(3);
        }

        [Fact]
        public void PickupsRefillHealthAndArmThePlayer()
        {
            GameplayScreen level = game.NewGame(1);
            MoveTo(level, new Vector3(69, 14, -60));
            game.FramesUntil(() => level.Camera.Health < 100);
            // The landing from this height must cost exactly 15 health.
            Assert.Equal(85, game.Get(() => level.Camera.Health));

            MoveTo(level, new Vector3(72.5f, 4.24f, -64));
            Assert.Equal(100, game.Get(() => level.Camera.Health));

            // Each pickup adds its item at the end of the list, so Last is the newest.
            MoveTo(level, new Vector3(65.5f, 4.24f, -66));
            Assert.IsType<SwordInventory>(game.Get(() => level.HUDManager.InventoryManager.Items().Last()));
            DynamicCube crate = Crate(level, new Vector3(69, 3.5f, -67.5f));
            MoveTo(level, crate.CollisionBox.Position + new Vector3(0, 0.8f, 2.5f));
            // Looking down 60 px puts the crate, 2.5 units ahead, under the crosshair.
            game.Input(false, Drag(600, 300, 0, 60));
            game.Input(false, DragComplete());
            game.Tap(400, 240);
            game.Frames(2);
            Assert.True(game.Get(() => crate.IsDisposed), "the sword destroys a crate");

            // Looking up again undoes that tilt before the next pickup.
            game.Input(false, Drag(600, 300, 0, -60));
            game.Input(false, DragComplete());
            MoveTo(level, new Vector3(63.5f, 4.24f, -66));
            Assert.IsType<GunInventory>(game.Get(() => level.HUDManager.InventoryManager.Items().Last()));
            int shots = game.Get(() => Projectile.Projectiles.Count);
            game.Tap(400, 240);
            // Two taps in a row must add only one projectile, so the second tap does not fire.
            game.Tap(400, 240);
            Assert.Equal(shots + 1, game.Get(() => Projectile.Projectiles.Count));
            Projectile first = game.Get(() => Projectile.Projectiles.Last());
            // 151 frames is about 5.03 s of game time, after which a tap must fire a new
            // projectile again.
            game.Frames(151);
            game.Tap(400, 240);
            Assert.NotSame(first, game.Get(() => Projectile.Projectiles.Last()));
        }

        [Fact]
        public void HazardsHurtWithARedFlashAndDeathOffersTheMenu()
        {
            // Clears the saves and times, so nothing from an earlier test changes this level.
            game.Do(() => ScreenManagerFiles.DeleteAll());
            GameplayScreen level = game.NewGame(1);
            MoveTo(level, new Vector3(66, 14, -60));
            game.FramesUntil(() => level.Camera.Health < 100);
            // SustainedInjury is the flag behind the red flash.
            Assert.True(game.Get(() => level.Camera.SustainedInjury), "red flash on a hard landing");

            MoveTo(level, new Vector3(73.5f, 4.3f, -77.5f));
            game.FramesUntil(() => game.Screens.Last() is DeathMenu);
            Assert.True(game.Get(() => level.Camera.Health) <= 0);
            Assert.Equal(new[] { "Main Menu", "Restart Level" }, game.Get(() => game.Top<DeathMenu>().Buttons().Select(b => b.Text).ToArray()));

            game.TapButton<DeathMenu>("Restart Level");
            // The restart must build a new LevelOneScreen, not reuse the old one, at full health.
            // 900 frames (about 30 s) are allowed for the load.
            game.FramesUntil(() => game.Screens.Length == 1 && game.Screens[0] is LevelOneScreen && game.Screens[0] != level, 900);
            Assert.Equal(100, game.Get(() => ((GameplayScreen)game.Screens[0]).Camera.Health));
        }

        [Fact]
        public void TheFlagFinishesTheLevelAndItsTimeIsKept()
        {
            // With no times on file, the top-five list below can hold only this run.
            game.Do(() => ScreenManagerFiles.DeleteAll());
            GameplayScreen level = game.NewGame(1);
            // About 2 s of play before the flag, so the kept time is above zero and still under 10
            // s.
            game.Frames(60);
            MoveTo(level, new Vector3(69, 4.24f, -85));
            game.FramesUntil(() => game.Screens.Last() is LevelCompleteMenu);
            game.TapButton<LevelCompleteMenu>("Main Menu");
            // The loading screen it leaves through, holding an empty entry, saves each screen.
            System.Xml.Linq.XElement loading = new System.Xml.Linq.XElement("Screen");
            // The LoadingScreen that is on the way to the main menu holds the screens it will add,
            // and its Serialize writes them by class name.
            game.Do(() => game.Top<LoadingScreen>().Serialize(loading));
            Assert.Equal(new[] { "BackgroundScreen", "MainMenu" }, loading.Element("Screens").Elements().Select(e => e.Attribute("Class").Value));
            game.FramesUntil(() => game.Screens.Last() is MainMenu);
            game.TapButton<MainMenu>("Play");
            game.FramesUntil(() => game.Screens.Last() is LevelSelectMenu);
            string[] titles = game.Get(() => game.Top<LevelSelectMenu>().Buttons().Select(b => b.Text).ToArray());
            // Exactly one entry, numbered 1, with a time from 0:00 to 0:09.
            Assert.Matches(@"^Level 1\nTop 5 level times\n 1\. .* 0:0\d$", titles[0]);
            Assert.Equal("Level 2", titles[1]);
        }

        [Fact]
        public void RestartAfterFinishingLevelTwoRestartsLevelTwo()
        {
            GameplayScreen level = game.NewGame(2);
            MoveTo(level, new Vector3(60.5f, 2.74f, -87));
            game.FramesUntil(() => game.Screens.Last() is LevelCompleteMenu);
            game.TapButton<LevelCompleteMenu>("Restart Level");
            game.FramesUntil(() => game.Screens.Length == 1 && game.Screens[0] is GameplayScreen && game.Screens[0] != level, 900);
            // Restart from the complete menu must give level 2 again, not level 1.
            Assert.IsType<LevelTwoScreen>(game.Screens[0]);
            Assert.Equal(2, game.Get(() => ((GameplayScreen)game.Screens[0]).LevelInfo.Level));
        }

        [Fact]
        public void BackPausesAndSaveWritesTheLevelsSave()
        {
            game.Do(() => ScreenManagerFiles.DeleteAll());
            GameplayScreen level = game.NewGame(1);
            game.Back();
            // Back from the level opens the pause menu with these three buttons in this order.
            Assert.Equal(new[] { "Resume", "Save", "Exit" }, game.Get(() => game.Top<PauseMenu>().Buttons().Select(b => b.Text).ToArray()));
            game.TapButton<PauseMenu>("Save");
            // The level 1 save file must exist right after the tap.
            Assert.True(ThesisProject.ScreenManager.FileExists(ThesisProject.ScreenManager.PlayerSaveLvl1Filename));
            // Save closes the pause menu and returns to the level.
            game.FramesUntil(() => game.Screens.Length == 1 && level.IsActive);
        }

        [Fact]
        public void LoadGameBringsBackTheSavedLevel()
        {
            game.Do(() => ScreenManagerFiles.DeleteAll());
            GameplayScreen level = game.NewGame(1);
            // The player walks onto the sword pickup before saving. This is what lets the load
            // below check the inventory and the missing pickup.
            MoveTo(level, new Vector3(65.5f, 4.24f, -66));
            game.Frames(30);
            double time = game.Get(() => level.HUDManager.LevelTime);
            Vector3 position = game.Get(() => level.Camera.Position);
            int crates = game.Get(() => level.LevelManager.DrawableEntities.OfType<DynamicCube>().Count());
            game.Back();
            game.TapButton<PauseMenu>("Save");
            game.FramesUntil(() => game.Screens.Length == 1);

            // Replaces the saved level with the start menus, so the loaded screen must be a new
            // one.
            game.ToMainMenu();
            game.TapButton<MainMenu>("Play");
            game.TapButton<LevelSelectMenu>("Level 1");
            // Read where a comma is the decimal mark.
            System.Globalization.CultureInfo culture = game.Get(() => System.Globalization.CultureInfo.CurrentCulture);
            // CurrentCulture is per thread, so it is set on the game thread where the load runs.
            // The finally puts it back even if the tap fails.
            game.Do(() => System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE"));
            try
            {
                game.TapButton<GameplaySelectMenu>("Load Game");
            }
            finally
            {
                game.Do(() => System.Globalization.CultureInfo.CurrentCulture = culture);
            }
            game.FramesUntil(() => game.Screens.Length == 1 && game.Screens[0] is LevelOneScreen && game.Screens[0] != level, 900);
            GameplayScreen loaded = (GameplayScreen)game.Screens[0];

            Assert.True(game.Get(() => loaded.LevelInfo.IsSavedGame));
            // The loaded level time continues from the saved one, so it is at least as large.
            Assert.True(game.Get(() => loaded.HUDManager.LevelTime) >= time);
            Assert.True(Vector3.Distance(position, game.Get(() => loaded.Camera.Position)) < 0.5f);
            Assert.IsType<SwordInventory>(game.Get(() => loaded.HUDManager.InventoryManager.Items().Last()));
            Assert.Equal(crates, game.Get(() => loaded.LevelManager.DrawableEntities.OfType<DynamicCube>().Count()));
            // A pickup that was taken before saving must not come back after loading.
            Assert.DoesNotContain(game.Get(() => loaded.LevelManager.DrawableEntities), e => e is SwordPickUpItem);
        }

        [Fact]
        public void LeavingPausesAndSilencesAndReturningRestoresSound()
        {
            GameplayScreen level = game.NewGame(1);
            bool sound = game.Get(() => ThesisProject.OptionsManager.IsSoundEnabled);
            // Losing window focus must pause the game and turn sound off within two frames.
            game.SetWindowActive(false);
            game.Frames(2);
            Assert.IsType<PauseMenu>(game.Screens.Last());
            Assert.False(game.Get(() => ThesisProject.OptionsManager.IsSoundEnabled));
            game.SetWindowActive(true);
            game.Frames(2);
            // Regaining focus must bring back the sound setting the player had before.
            Assert.Equal(sound, game.Get(() => ThesisProject.OptionsManager.IsSoundEnabled));
        }
    }
}
