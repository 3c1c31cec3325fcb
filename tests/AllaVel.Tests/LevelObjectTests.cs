/*
 * Checks level objects in the shared running game, with every read and write sent to the game
 * thread through the fixture and every wait counted in frames of fixed game time. In level 2, a
 * portal must carry the player to its pair, and the one sliding cube must move and then stop when
 * a projectile hits it. In level 1, a spawner must add cubes, a shot must destroy a wall cube, and
 * the spawner must add nothing while the player is held far away.
 */
using System.Linq;
using AllaVel.AllaVel;
using Microsoft.Xna.Framework;
using Xunit;

namespace AllaVel.Tests
{
    /// <summary>
    /// Tests in the "Game" collection share one fixture, so each one starts a new game and does not
    /// rely on what earlier tests left behind.
    /// </summary>
    [Collection("Game")]
    public class LevelObjectTests
    {
        private readonly GameFixture game;

        public LevelObjectTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void PortalsTeleportAndMovingCubesGlideAndStopOnContact()
        {
            GameplayScreen level = game.NewGame(2);
            game.Do(() => level.Camera.CameraCapsule.Position = new Vector3(53, 2.73f, -60));
            game.Frames(3);
            Assert.True(game.Get(() => level.Camera.Position.Z) < -80, "arrived at the paired portal");

            // Single throws unless level 2 has exactly one sliding cube.
            LinearMovementCube cube = game.Get(() => LinearMovementCube.LinearMovementCubes.Single());
            Vector3 start = game.Get(() => cube.CollisionBox.Position);
            game.Frames(30);
            Assert.True(game.Get(() => cube.IsMoving && cube.CollisionBox.Position.Z < start.Z - 0.05f), "glides toward its second point");

            // Fired leftward from two units to the cube's right, so the shot travels straight into
            // it.
            game.Do(() => level.LevelManager.GenerateProjectile(Vector3.Left, cube.CollisionBox.Position + Vector3.Right * 2, 17, true));
            game.FramesUntil(() => !cube.IsMoving, 30);
        }

        [Fact]
        public void SpawnerDropsCubesAndAWallOfCubesGoesDown()
        {
            GameplayScreen level = game.NewGame(1);
            int cubes = game.Get(() => level.LevelManager.DrawableEntities.OfType<DynamicCube>().Count());
            game.FramesUntil(() => level.LevelManager.DrawableEntities.OfType<DynamicCube>().Count() > cubes, 120);

            DynamicCube brick = game.Get(() => level.LevelManager.DrawableEntities.OfType<DynamicCube>()
                .OrderBy(c => Vector3.Distance(c.CollisionBox.Position, new Vector3(67.5f, 3.5f, -76.5f))).First());
            // Backward is +Z, so the shot starts two units behind the brick and flies Forward (−Z)
            // into it.
            game.Do(() => level.LevelManager.GenerateProjectile(Vector3.Forward, brick.CollisionBox.Position + Vector3.Backward * 2, 17, true));
            game.FramesUntil(() => brick.IsDisposed, 30);

            // Once awake, it sleeps when the player is farther than 30 units, even in plain sight
            // over the wall behind the start.
            object spawner = game.Get(() => level.LevelManager.DrawableEntities.OfType<global::AllaVel.Level.Geometry.Entity.AllaVel.DynamicCubeSpawnPoint>().Single());
            // The FieldInfo is taken here so the condition below can read the private flag on the
            // game thread each frame.
            System.Reflection.FieldInfo sleeping = spawner.GetType().GetField("IsSleeping", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            game.FramesUntil(() => !(bool)sleeping.GetValue(spawner), 60);
            DynamicCube[] crates = null;
            // 160 frames is about 5.3 s of game time. The capsule is set back and its velocity
            // zeroed on every frame, so the player cannot fall or drift back within range.
            for (int frame = 0; frame < 160; frame++)
            {
                // Cubes that exist at frame 35 are recorded, so the assert below allows no new
                // cube in the remaining 125 frames.
                if (frame == 35)
                {
                    crates = game.Get(() => level.LevelManager.DrawableEntities.OfType<DynamicCube>().ToArray());
                }
                game.Do(() =>
                {
                    level.Camera.CameraCapsule.Position = new Vector3(61, 12, -45);
                    level.Camera.CameraCapsule.LinearVelocity = Vector3.Zero;
                });
                game.Frames(1);
            }
            Assert.Empty(game.Get(() => level.LevelManager.DrawableEntities.OfType<DynamicCube>().Except(crates).ToArray()));
        }
    }
}
