/*
 * Runs level two's gameplay screen on top of GameplayScreen. It starts the player at a fixed spawn
 * point and sets stronger gravity and its own camera movement values. It also supplies a six-face
 * sky box and no extra lighting, and plays level-two music that pauses while another screen covers
 * this one. Serializing adds a multiplayer attribute to the given element and then saves the game
 * to the computer save file.
 */
using Microsoft.Xna.Framework;
using ThesisProject;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace AllaVel
{
    /// <summary>
    /// Middle Area... matters to MAIN WORLD
    /// </summary>
    public class LevelTwoScreen : GameplayScreen
    {
        static readonly Vector3 beginningSpawn = new Vector3(60.5f, 3, -66f);
        static readonly Vector3 endSpawn = new Vector3(60.5f, 11, -45.5f);
        static readonly Vector3 actualEndSpawn = new Vector3(60, 11, -37.5f);

        public LevelTwoScreen(LevelInfo levelInfo, ScreenManager screenManager)
            : base(levelInfo, beginningSpawn, screenManager)
        {
            // Replaces the -44.145 gravity set by the base constructor with a pull about 1.44
            // times stronger. This works because the base constructor has already created the
            // Space.
            Space.ForceUpdater.Gravity = new Vector3(0, -63.765f, 0);
            Camera.MovementSpeed = .04f;
            Camera.FallSpeed = -10;
        }

        protected override SkyBox InitializeSkyBox(FirstPersonCamera camera)
        {
            Dictionary<string, string> skyBoxAssets = new Dictionary<string, string>();
            skyBoxAssets.Add("front", @"Level/Skybox2/front");
            skyBoxAssets.Add("back", @"Level/Skybox2/back");
            skyBoxAssets.Add("sky", @"Level/Skybox2/top");
            // The left and right keys take the opposite image files. SkyBox.Draw puts its "right"
            // texture on the left face, so the two swaps cancel out and each side shows its own
            // image.
            skyBoxAssets.Add("left", @"Level/Skybox2/right");
            skyBoxAssets.Add("right", @"Level/Skybox2/left");
            skyBoxAssets.Add("ground", @"Level/Skybox2/ground");

            // A size of 150 places each face 300 units from the centre. DROP 0 centres the side
            // faces vertically instead of using the default lift of 410.
            return new SkyBox(150f, skyBoxAssets, Content, Camera.BasicEffect.GraphicsDevice) { DROP = 0 };
        }

        protected override void SetLighting(FirstPersonCamera camera)
        {
        }

        /// <summary>
        /// overrides base so that when it isnt covered it calls PlayMusic
        /// when it is, it stops :D
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // This runs on every update, so the play or pause call is repeated each frame.
            if (coveredByOtherScreen)
            {
                SoundManager.PauseLevelTwoMusic();
            }
            else
            {
                SoundManager.PlayLevelTwoMusic();
            }
        }

        public override void Serialize(XElement xElement)
        {
            xElement.Add(new XAttribute("isMultiPlayer", this.LevelInfo.IsMultiPlayer));

            this.ScreenManager.SaveGame(ScreenManager.ComputerSaveFilename);
        }
    }
}
