using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace AllaVel.Tests
{
    [Collection("Game")]
    public class AlienTests
    {
        private readonly GameFixture game;

        public AlienTests(GameFixture game)
        {
            this.game = game;
        }

        private AlienNPC Solo()
        {
            return game.Get(() => AlienNPC.Aliens.OrderByDescending(a => a.CollisionBox.Position.X).First());
        }

        /// <summary>
        /// A player's projectile flying level at the alien from the given distance: from the
        /// player's side, or from behind the alien for a negative distance (then a box it holds
        /// toward the player is not in the way).
        /// </summary>
        private void Shoot(GameplayScreen level, AlienNPC alien, float distance)
        {
            game.Do(() =>
            {
                Vector3 direction = alien.CollisionBox.Position - level.Camera.Position;
                direction.Y = 0;
                direction = Vector3.Normalize(direction) * System.Math.Sign(distance);
                level.LevelManager.GenerateProjectile(direction, alien.CollisionBox.Position - direction * System.Math.Abs(distance), 17, true);
            });
        }

        /// <summary>
        /// How many cubes the level has raised in play.
        /// </summary>
        private int WallCubes()
        {
            return game.Get(() => ((System.Collections.IList)typeof(StaticCube)
                .GetField("SerializedCubeStates", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Count);
        }

        [Fact]
        public void AliensCooperateFetchCratesAndAttack()
        {
            // From Med quality up, the aliens' paths show as dots.
            game.Do(() => ThesisProject.OptionsManager.SetGraphicsQuality(ThesisProject.GraphicsQuality.Med, game.ScreenManager));
            GameplayScreen level = game.NewGame(2);
            game.FramesUntil(() => level.LevelManager.DrawableEntities.Any(e => e is global::AllaVel.Level.Geometry.Entity.AllaVel.TrackingDot), 90);
            game.Do(() => ThesisProject.OptionsManager.SetGraphicsQuality(ThesisProject.GraphicsQuality.Low, game.ScreenManager));

            NPCState[] states = game.Get(() => AlienNPC.Aliens.Select(a => a.State).ToArray());
            Assert.Contains(NPCState.CoopAttack, states);
            Assert.Contains(NPCState.CoopDefend, states);
            // The defender drops health once the shared five-second cooldown has passed.
            game.FramesUntil(() => HealthPickUpItem.GetHealthPickUpItems().Count > 1, 90);

            AlienNPC attacker = game.Get(() => AlienNPC.Aliens.First(a => a.State == NPCState.CoopAttack));
            float distance = game.Get(() => Vector3.Distance(attacker.CollisionBox.Position, level.Camera.Position));
            game.Frames(90);
            Assert.True(game.Get(() => Vector3.Distance(attacker.CollisionBox.Position, level.Camera.Position)) < distance - 2, "the attacker comes closer");
            game.FramesUntil(() => level.Camera.Health < 100, 600);
        }

        [Fact]
        public void ThreeHitsMakeAnAlienFleeBehindAWallAndFiveKillIt()
        {
            GameplayScreen level = game.NewGame(2);
            AlienNPC solo = Solo();
            for (int hit = 1; hit <= 3; hit++)
            {
                Shoot(level, solo, -2);
                game.FramesUntil(() => solo.Health == 100 - 20 * hit, 60);
                // The hit's explosion is gone before the next shot.
                game.Frames(20);
            }
            Assert.Equal(NPCState.Flee, game.Get(() => solo.State));

            game.Frames(120);
            int cubes = WallCubes();
            // Once the shared cooldown is over, a shot on its way makes it raise a wall in front,
            // but not while that spot is taken, here by the player.
            Vector3 player = game.Get(() => level.Camera.CameraCapsule.Position);
            game.Do(() => level.Camera.CameraCapsule.Position = solo.CollisionBox.Position + 1.5f * Vector3.Normalize(player - solo.CollisionBox.Position));
            Shoot(level, solo, -3);
            game.FramesUntil(() => solo.Health == 20, 60);
            game.Frames(20);
            Assert.Equal(cubes, WallCubes());

            // Two shots on their way raise one wall.
            game.Do(() => level.Camera.CameraCapsule.Position = player);
            Shoot(level, solo, 6);
            Shoot(level, solo, -3);
            game.FramesUntil(() => solo.IsDisposed, 60);
            game.Frames(30);
            Assert.Equal(cubes + LevelManager.PillarPositions.Length, WallCubes());
            Assert.DoesNotContain(solo, game.Get(() => AlienNPC.Aliens.ToArray()));
        }
    
        [Fact]
        public void AnAlienLeftAloneHidesBehindAWall()
        {
            GameplayScreen level = game.NewGame(2);
            AlienNPC attacker = game.Get(() => AlienNPC.Aliens.First(a => a.State == NPCState.CoopAttack));
            int cubes = game.Get(() => level.LevelManager.DrawableEntities.OfType<StaticCube>().Count());
            game.Do(() => AlienNPC.Aliens.First(a => a.State == NPCState.CoopDefend).Dispose());
            game.FramesUntil(() => attacker.State == NPCState.AttackAndHide, 150);
            game.FramesUntil(() => level.LevelManager.DrawableEntities.OfType<StaticCube>().Count() > cubes, 150);
        }

        [Fact]
        public void PathStepsAvoidLavaGapsAndOtherFloorsAndHidingSeeksDistance()
        {
            GameplayScreen level = game.NewGame(1);
            AlienNPC alien = game.Get(() => new AlienNPC(level.Camera, level.LevelManager.GetTexture("Level/alienss"),
                new Vector3(70.5f, 4, -77.5f), new Vector2(1, 2), level.Camera.CameraCapsule.Space));

            Assert.True(game.Get(() => alien.IsSafe(new Vector3(69.5f, 4, -77.5f))), "floor");
            Assert.False(game.Get(() => alien.IsSafe(new Vector3(73.5f, 4, -77.5f))), "lava");
            Assert.False(game.Get(() => alien.IsSafe(new Vector3(81.5f, 4, -77.5f))), "no ground");
            Assert.False(game.Get(() => alien.IsSafe(new Vector3(69.5f, 5, -77.5f))), "another floor");
            // The ground must lie under the box's narrower half extent (0.2), not its half width.
            Assert.True(game.Get(() => alien.IsSafe(new Vector3(76.5f, 4, -86.9f))), "just inside the edge");
            Assert.False(game.Get(() => alien.IsSafe(new Vector3(76.5f, 4, -87.3f))), "just past the edge");

            // Out of the player's sight while reloading, the farther step from the player is better.
            game.Do(() => level.Camera.CameraCapsule.Position = new Vector3(69, 4.24f, 40));
            game.Do(() => alien.SetState(NPCState.AttackAndHide));
            Assert.True(game.Get(() => alien.CalculateMoveValue(new Vector3(69.5f, 4, -81.5f)) > alien.CalculateMoveValue(new Vector3(69.5f, 4, -77.5f))));
        }
    
        [Fact]
        public void AliensOfALoadedGameStillFindPaths()
        {
            GameplayScreen level = game.NewGame(2);
            game.Back();
            game.TapButton<PauseMenu>("Save");
            game.FramesUntil(() => game.Screens.Length == 1);
            game.Do(() => game.ScreenManager.LoadGame(ThesisProject.ScreenManager.PlayerSaveLvl2Filename, true));
            game.FramesUntil(() => game.Screens.Length == 1 && game.Screens[0] is LevelTwoScreen && game.Screens[0] != level, 900);

            Vector3[] restored = game.Get(() => AlienNPC.Aliens.Select(a => a.CollisionBox.Position).ToArray());
            Assert.Equal(3, restored.Length);
            game.FramesUntil(() => AlienNPC.Aliens.Select(a => a.CollisionBox.Position).Zip(restored, Vector3.Distance).Max() > 1, 150);
        }
    }
}
