/*
 * Configures the first level on top of GameplayScreen. It hands the base a fixed start position
 * and builds a skybox from six texture paths. Each update it switches the level-one music on or
 * off, depending on whether another screen covers it. Serializing records the multiplayer flag and
 * also saves the game to the computer save file.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ThesisProject;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input.Touch;
using System.Xml.Linq;
using System.Collections.Generic;

namespace AllaVel
{
    public class LevelOneScreen : GameplayScreen
    {

        /// <summary>
        /// Passed to the base constructor as the level's spawn point.
        /// </summary>
        private static readonly Vector3 beginningSpawn = new Vector3(69f, 4.5f, -64f);
        private static readonly Vector3 endSpawn = new Vector3(35.5f, 12, -3.5f);
        private static readonly Vector3 actualEndSpawn = new Vector3(38.5f, 6.5f, -59.5f);

        public LevelOneScreen(LevelInfo levelInfo, ScreenManager screenManager)
            : base(levelInfo, beginningSpawn, screenManager)
        {

        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            
            // Runs after the base update on every frame, so the music calls repeat each frame.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (coveredByOtherScreen)// If this screen is interupted by another screen(including it's paused screen)
              SoundManager.PauseLevelOneMusic();
            else
              SoundManager.PlayLevelOneMusic();
        }


        protected override SkyBox InitializeSkyBox(FirstPersonCamera camera)
        {
            Dictionary<String, String> textures = new Dictionary<String, String>();
            textures.Add("front", "Level/Skybox1/front");
            textures.Add("back", "Level/Skybox1/back");
            textures.Add("sky", "Level/Skybox1/top");
            textures.Add("left", "Level/Skybox1/left");
            textures.Add("right", "Level/Skybox1/right");
            // The sky and ground faces share the top texture.
            textures.Add("ground", "Level/Skybox1/top");
            
            return new SkyBox(300, textures, this.Content, this.Camera.BasicEffect.GraphicsDevice);
        }

        protected override void SetLighting(FirstPersonCamera camera)
        {
        }

        public override void Serialize(XElement xElement)
        {
            xElement.Add(new XAttribute("isMultiPlayer", LevelInfo.IsMultiPlayer));
            // Serializing has a side effect: it writes a save file as well as the attribute.
            ScreenManager.SaveGame(ThesisProject.ScreenManager.ComputerSaveFilename);
        }
    }
}
