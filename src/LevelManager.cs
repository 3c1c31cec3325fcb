using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;
using System.IO;
using BEPUphysics.Collidables;
using BEPUphysics;
using AllaVel.Level.Geometry.Entity.AllaVel;
using AllaVel.AllaVel;
using AllaVel.Level.Geometry.Entity;
using BEPUphysics.Entities.Prefabs;
using System.IO.IsolatedStorage;
using System.Xml.Linq;

namespace AllaVel
{
    /**
	 * Holds all of the info about the level as well as containing all of the entities within that level.
	 */
    public class LevelManager
    {
        private static Dictionary<string, Texture2D> Textures = new Dictionary<string, Texture2D>();//holds textures for the game levels
        public static readonly Vector3[] PillarPositions = new Vector3[] { Vector3.Up, Vector3.Up * 2 };
        public static readonly Vector3[] TwoPillarPositions = new Vector3[] { Vector3.Up, Vector3.Up * 2,
            Vector3.Up + Vector3.Right,Vector3.Up * 2 + Vector3.Right };

        public static readonly Vector3[] ThreePillarPositions = new Vector3[] {
        Vector3.Up + Vector3.Left,Vector3.Up * 2 + Vector3.Left,Vector3.Up,Vector3.Up * 2,Vector3.Up + Vector3.Right,Vector3.Up * 2 + Vector3.Right
    };

        private const int NUM_FIRE_IMAGES = 45;

        public GameplayScreen GameplayScreen;
        public List<DrawableEntity> DrawableEntities { get; private set; }//List that holds drawable entities
        public FirstPersonCamera Camera { get; private set; } 

        GraphicsDevice GraphicsDevice;//for managing graphics device
        BEPUphysics.Space space;//for holding physics environment

        string CurrentBoxTexture = "Level/brownBox2";

        Dictionary<string, StaticCube> staticCubes;//houses all permalnet static cubes

        List<StaticCubeBuilder> StaticCubeBuilders = new List<StaticCubeBuilder>();

        private static Texture2D[] LavaAnimationTextures;

        public LevelManager(GameplayScreen gameplayScreen, ContentManager content, BEPUphysics.Space space)
        {
            // This registers this instance with the screen manager before anything is loaded,
            // because saving and loading go through it from there.
            ThesisProject.ScreenManager.LevelManager = this;//set the reference in the screen mangagerso hat it can get save/load stuff from here
            // These type-level lists outlive a single level. They are emptied here so that
            // entities from a previous level or a previous load are not updated or counted again.
            AlienNPC.Aliens.Clear();
            Projectile.Projectiles.Clear();
            LinearMovementCube.LinearMovementCubes.Clear();
            HealthPickUpItem.GetHealthPickUpItems().Clear();
            GameplayScreen = gameplayScreen;

            // Textures must be loaded before BuildStaticLevel and LoadEntityStates, since both
            // look them up by name and a missing key throws.
            LoadTextures(content);
            this.space = space;//setup the physics

            this.Camera = gameplayScreen.Camera;

            this.GraphicsDevice = gameplayScreen.Camera.BasicEffect.GraphicsDevice;

            DrawableEntities = new List<DrawableEntity>();//init the drawables list
            staticCubes = new Dictionary<string, StaticCube>();//init the dictionary

            // The static level is built first and the saved entities are added on top of it. For a
            // saved game, LoadLevelFile returns only non-dynamic boxes and invisible walls, so
            // movable things come only from the save file.
            BuildStaticLevel(gameplayScreen.LevelName, gameplayScreen.Camera);//build the static level

            if (gameplayScreen.LevelInfo.IsSavedGame)//only try to laod this if we know that it is a saved game
            {
                LoadEntityStates();

            }

            DrawableEntities.Sort();
            // Entities are built by appending to DrawableEntities, so sorting waits until both the
            // level file and any saved entities are in; Update sorts again every frame for
            // transparency order.
            staticCubes.Clear();
        }

        /// <summary>
        /// Textures is static and shared by every LevelManager and by GetTextrues. It is cleared
        /// and refilled on each call, so textures loaded for one level are replaced when the next
        /// level or menu loads them.
        /// </summary>
        private static void LoadTextures(ContentManager content)
        {
            /* LOAD THE TEXTURES */
            Textures.Clear();
            // Name is set by hand because texture lookups elsewhere use it as a key. AddStaticCube
            // groups cubes by currentTexture.Name, and the saved cube state is resolved back
            // through Textures[state.Texture].
            Textures["Level/RTS_Crate"] = content.Load<Texture2D>("Level/RTS_Crate");
            Textures["Level/RTS_Crate"].Name = "Level/RTS_Crate";
            Textures["Level/RTS_Crate"].Tag = new ContentTag("http://opengameart.org/content/2d-wooden-box", "http://creativecommons.org/publicdomain/zero/1.0/", "");

            Textures["Level/metalcrate"] = content.Load<Texture2D>("Level/metalcrate");
            Textures["Level/metalcrate"].Name = "Level/metalcrate";
            Textures["Level/metalcrate"].Tag = new ContentTag("http://www.turbosquid.com/FullPreview/Index.cfm/ID/621833",
                "http://support.turbosquid.com/entries/31030006-Royalty-Free-License", "Purchased");

            Textures["Level/boxWfoliage"] = content.Load<Texture2D>("Level/boxWfoliage");
            Textures["Level/boxWfoliage"].Name = "Level/boxWfoliage";
            Textures["Level/boxWfoliage"].Tag = new ContentTag("http://fav.me/d2ozvkl and http://opengameart.org/content/60-cc0-vegetation-textures",
                "http://creativecommons.org/publicdomain/zero/1.0/", "");

            Textures["Level/alienss"] = content.Load<Texture2D>("Level/alienss");
            Textures["Level/alienss"].Name = "Level/alienss";
            Textures["Level/alienss"].Tag = new ContentTag("http://www.artist-one.example/2012/02/free-iphone-ipad-game-art-tower-of-defense-robot-world/",
                "http://www.oraystudios.com/", "");

            Textures["Level/bullet"] = content.Load<Texture2D>("Level/bullet");
            Textures["Level/bullet"].Name = "Level/bullet";
            Textures["Level/bullet"].Tag = new ContentTag("http://opengameart.org/content/sci-fi-space-simple-bullets", "http://creativecommons.org/publicdomain/zero/1.0/", "");

            Textures["Level/explosionss"] = content.Load<Texture2D>("Level/explosionss");
            Textures["Level/explosionss"].Name = "Level/explosionss";
            Textures["Level/explosionss"].Tag = new ContentTag("http://opengameart.org/content/booms-explosions",
                "http://creativecommons.org/publicdomain/zero/1.0/", "");

            Textures["Level/Items/healthIcon"] = content.Load<Texture2D>("Level/Items/healthIcon");
            Textures["Level/Items/healthIcon"].Name = "Level/Items/healthIcon";
            Textures["Level/Items/healthIcon"].Tag = new ContentTag("http://opengameart.org/content/heart-shield",
                "http://creativecommons.org/publicdomain/zero/1.0/", "");

            Textures["Level/Items/swordIcon"] = content.Load<Texture2D>("Level/Items/swordIcon");
            Textures["Level/Items/swordIcon"].Name = "Level/Items/swordIcon";
            Textures["Level/Items/swordIcon"].Tag = new ContentTag("http://opengameart.org/content/medieval-weapon-set",
                "http://creativecommons.org/publicdomain/zero/1.0/", "");

            Textures["Level/brownBox2"] = content.Load<Texture2D>("Level/brownBox2");
            Textures["Level/brownBox2"].Name = "Level/brownBox2";
            Textures["Level/brownBox2"].Tag = new ContentTag("http://fav.me/d2ozvkl", "None specified", "");

            Textures["Level/Items/gunIcon"] = content.Load<Texture2D>("Level/Items/gunIcon");
            Textures["Level/Items/gunIcon"].Name = "Level/Items/gunIcon";
            Textures["Level/Items/gunIcon"].Tag = new ContentTag("http://opengameart.org/content/a-104-cold-fusion-assault-rifle",
                "http://creativecommons.org/licenses/by/3.0/", "Modified using PAINT.NET as seen. Created by Artist Five(Submitted by Artist Six)");

            Textures["Level/Items/flagIcon"] = content.Load<Texture2D>("Level/Items/flagIcon");
            Textures["Level/Items/flagIcon"].Name = "Level/Items/flagIcon";
            Textures["Level/Items/flagIcon"].Tag = new ContentTag("http://openclipart.org/detail/62629/checkered-flag-by-artist_two",
                "http://openclipart.org/share", "");

            Textures["Level/turret"] = content.Load<Texture2D>("Level/turret");
            Textures["Level/turret"].Name = "Level/turret";
            Textures["Level/turret"].Tag = new ContentTag("http://opengameart.org/content/sentry-2-sentry-bot-mark-2",
                "http://creativecommons.org/publicdomain/zero/1.0/", "");

            Textures["Level/portal"] = content.Load<Texture2D>("Level/portal");
            Textures["Level/portal"].Name = "Level/portal";
            Textures["Level/portal"].Tag = new ContentTag("http://opengameart.org/content/teleporter-circle",
                "http://creativecommons.org/licenses/by/3.0/", "By Artist Three");

            Textures["Level/dot"] = content.Load<Texture2D>("Level/dot");
            Textures["Level/dot"].Name = "Level/dot";

            Textures["Menu/backgroundSpriteSheet"] = content.Load<Texture2D>("Menu/backgroundSpriteSheet");
            Textures["Menu/backgroundSpriteSheet"].Name = "Menu/backgroundSpriteSheet";
            Textures["Menu/backgroundSpriteSheet"].Tag = new ContentTag("http://opengameart.org/content/explosion-animated",
                "http://creativecommons.org/licenses/by/3.0/", "By Artist Four");

            Textures["Level/dustpuffss"] = content.Load<Texture2D>("Level/dustpuffss");
            Textures["Level/dustpuffss"].Name = "Level/dustpuffss";
            Textures["Level/dustpuffss"].Tag = new ContentTag("http://www.sharecg.com/v/35354/gallery/6/Texture/Animated-Dust-Puff",
                "http://www.sharecg.com/v/35354/gallery/6/Texture/Animated-Dust-Puff", "By Artist Seven");

            // This must come after Textures.Clear, because LoadLavaTextures uses Add for the fire
            // frames and would throw on keys left over from an earlier call.
            LavaAnimationTextures = LoadLavaTextures(content);
        }

        /// <summary>
        /// Used for menu background entities without having any levels loaded
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static Dictionary<string,Texture2D> GetTextrues(ContentManager content)
        {
            // This reloads and replaces every texture in the shared static dictionary, including
            // the lava frames, so a level that is already running sees the newly loaded objects.
            LoadTextures(content);
            return Textures;
        }
        /// <summary>
        /// Gets the texture
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Texture2D GetTexture(String name)
        {
            // An unknown name throws KeyNotFoundException rather than returning null.
            return Textures[name];
        }
        /// <summary>
        /// Loads in the entities and sets there state
        /// </summary>
        /// <returns></returns>
        private bool LoadEntityStates()
        {
            // The save file name comes from the screen manager's CurrentLevelNameToBeLoaded rather
            // than from this level's name. It returns false when no file exists, leaving only the
            // static geometry from the level file.
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())//get the isolatd storage file reference
            {
                if (!storage.FileExists(ThesisProject.ScreenManager.CurrentLevelNameToBeLoaded))
                {
                    return false;//File doesnt exist so this cant be loaded.
                }

                //read this file, if it fails then delete the file from disk
                try
                {
                    /* read this file from its location */
                    using (var stream = storage.OpenFile(ThesisProject.ScreenManager.CurrentLevelNameToBeLoaded, System.IO.FileMode.Open))
                    {
                        // Inventory is restored before entities. Each Entity element's Class
                        // attribute must match a type's short name exactly; unknown names are
                        // skipped without error.
                        XDocument document = XDocument.Load(stream);
                        this.GameplayScreen.HUDManager.InventoryManager.Deserialize(document);
                        foreach (XElement element in document.Root.Elements("Entity"))
                        {
                            string name = element.Attribute("Class").Value;
                            // Every Entity element needs an isBeingHeld attribute that parses as a
                            // boolean, StaticCube included. A missing or malformed one throws and
                            // causes the save file to be deleted.
                            bool isBeingHeld = Convert.ToBoolean(element.Attribute("isBeingHeld").Value);
                            DrawableEntity drawable = null;
                            if (name.Equals(typeof(DynamicCube).Name))
                            {
                                drawable = new DynamicCube(GraphicsDevice, space, Textures, element, isBeingHeld);
                            }
                            else if (name.Equals(typeof(LinearMovementCube).Name))
                            {
                                drawable = new LinearMovementCube(GraphicsDevice, space, Textures, element);
                            }
                            else if (name.Equals(typeof(Turret).Name))
                            {
                                drawable = new Turret(space, Textures, Camera, element);
                            }
                            else if (name.Equals(typeof(Portal).Name))
                            {
                                drawable = new Portal(space, Textures, Camera, element);
                            }
                            else if (name.Equals(typeof(AlienNPC).Name))
                            {
                                drawable = new AlienNPC(space, Textures, Camera, element);
                            }
                            else if (name.Equals(typeof(Projectile).Name))
                            {
                                drawable = new Projectile(space, Camera, this, element);
                            }
                            else if (name.Equals(typeof(Explosion).Name))
                            {
                                drawable = new Explosion(space, this, element);
                            }
                            else if (name.Equals(typeof(DustPuff).Name))
                            {
                                drawable = new DustPuff(space, this, element);
                            }
                            else if (name.Equals(typeof(TrackingDot).Name))
                            {
                                drawable = new TrackingDot(space, this, element);
                            }
                            else if (name.Equals(typeof(HealthPickUpItem).Name))
                            {
                                drawable = new HealthPickUpItem(space, Camera, Textures, element);
                            }
                            else if (name.Equals(typeof(SwordPickUpItem).Name))
                            {
                                drawable = new SwordPickUpItem(space, Camera, Textures, element);
                            }
                            else if (name.Equals(typeof(GunPickUpItem).Name))
                            {
                                drawable = new GunPickUpItem(space, Camera, Textures, element);
                            }
                            else if (name.Equals(typeof(FlagPickUpItem).Name))
                            {
                                drawable = new FlagPickUpItem(space, Camera, Textures, element, this.GameplayScreen.ScreenManager);
                            }
                            else if (name.Equals(typeof(DynamicCubeSpawnPoint).Name))
                            {
                                drawable = new DynamicCubeSpawnPoint(GraphicsDevice, space, this, element);
                            }
                            else if (name.Equals(typeof(StaticCube).Name))
                            {
                                // Static cubes are not built here. UnSerialize stores their state
                                // in StaticCube.UnSerializedCubeStates, and they are rebuilt after
                                // the file is closed, once all elements have been read.
                                StaticCube.UnSerialize(element);
                            }
                            if (drawable != null)
                            {
                                if (isBeingHeld)
                                {
                                    // When more than one saved entity has isBeingHeld set, each
                                    // call replaces the previous one, so the last one in the file
                                    // ends up held.
                                    Camera.SetEntityToHold(drawable.CollisionBox);
                                }
                                DrawableEntities.Add(drawable);
                            }
                        }

                    }
                }
                catch (Exception)
                {
                    // Any failure while reading or parsing removes the save file so the same
                    // broken file is not loaded again. The exception is still rethrown, so the
                    // LevelManager constructor fails too.
                    storage.DeleteFile(ThesisProject.ScreenManager.CurrentLevelNameToBeLoaded);
                    throw;
                }
            }
            //get the static cubes and rebuild them

            foreach (StaticCube.CubeState state in StaticCube.UnSerializedCubeStates)
            {
                // doSerialize is true because these cubes came from a save and must be written out
                // again on the next save. Static cubes from the level file pass false, because the
                // level file already rebuilds them.
                AddStaticCube(Textures[state.Texture], state.Position, state.Size, state.CausesDamage, true);
            }
            // The list is static and shared, so it is emptied to keep these cubes from being built
            // again by a later load.
            StaticCube.UnSerializedCubeStates.Clear();
            return true;
        }
        /// <summary>
        /// Adds a static cube to its associated dictionary key within the dictinionary staticCubes this ensures that
        /// the same textured static cubes will be buffered togehter to reduce point sprite calls of the same texture
        /// </summary>
        /// <param name="currentTexture">the cube with this specific texture</param>
        /// <param name="pos">position</param>
        /// <param name="size">size</param>
        /// <param name="hurtsPlayer">does this cube harm the player on touch</param>
        private void AddStaticCube(Texture2D currentTexture, Vector3 pos, Vector3 size, bool hurtsPlayer, bool doSerialize)
        {
            // A null texture is rejected here, because its Name is used below as the dictionary
            // key.
            if(currentTexture == null)
            {
                throw new ArgumentException("Not a valid texture");
            }

            StaticCube cube = null;
            // There is one StaticCube entity per texture name. Each call adds another cube to the
            // shared entity, so cubes with the same texture are drawn together.
            staticCubes.TryGetValue(currentTexture.Name,out cube);

            if(cube == null)
            {
                cube = new StaticCube(new Texture2D[] { currentTexture }, double.MaxValue);
                staticCubes.Add(currentTexture.Name,cube);
                DrawableEntities.Add(cube);
            }

            cube.AddCube(GraphicsDevice, pos, size, hurtsPlayer, doSerialize);

            // The box centre is the corner in pos moved by half the size: +X, +Y but −Z. For pos
            // (0,0,0) and size (1,1,1), the centre is (0.5,0.5,−0.5).
            cube.CollisionBox = new BEPUphysics.Entities.Prefabs.Box(new Vector3(pos.X + size.X / 2, pos.Y + size.Y / 2, pos.Z - size.Z / 2), size.X, size.Y, size.Z);
            // Only IsStaticCube is set after construction. The tag's other values come from
            // hurtsPlayer and the constructor's fixed arguments.
            CollisionTag tag = new CollisionTag(hurtsPlayer,100,false,false);
            tag.IsStaticCube = true;
            cube.CollisionBox.CollisionInformation.Tag = tag;
            space.Add(cube.CollisionBox);
 

        }
        /// <summary>
        /// Draws the entire level
        /// </summary>
        /// <param name="basicEffect"></param>   
        public void Draw(BasicEffect basicEffect,Matrix viewMatrix,Matrix projectionMatrix)
        {
            // Entities are drawn in list order, which is the order that Sort in Update and in the
            // constructor leaves, so transparent entities stay in the right order.
            for (int i = 0; i < DrawableEntities.Count; i++)
            {
                    DrawableEntities[i].DoDraw(basicEffect, viewMatrix, projectionMatrix);
            }
        }
        /// <summary>
        /// loads the level file and returns the static entities
        /// </summary>
        /// <param name="levelFileName"></param>
        /// <returns></returns>
        private List<EntityInfo> LoadLevelFile(String levelFileName)
        {
            List<EntityInfo> entitiesToReturn = new List<EntityInfo>();
            /*load level file into xml document*/
            Stream fileStream = TitleContainer.OpenStream(levelFileName);
            XmlDocument doc = new XmlDocument();
            doc.Load(fileStream);

            /* get all of the level's entites from the gameplay level location and store them in a list */
            XmlNode entityCollection = doc.SelectSingleNode("/level");
            XmlNodeList entities = entityCollection.SelectNodes("entity");
            foreach (XmlNode entity in entities)
            {
                EntityInfo entityInfo = new EntityInfo();

                /* build the entity info object */
                entityInfo.Type = entity.Attributes.GetNamedItem("type").Value;
                entityInfo.Description = entity.Attributes.GetNamedItem("description").Value;
                entityInfo.Texture = entity.Attributes.GetNamedItem("texture").Value;

                entityInfo.Size = new Vector3(
                                                (float)Convert.ToDouble(entity.Attributes.GetNamedItem("width").Value),
                                                (float)Convert.ToDouble(entity.Attributes.GetNamedItem("height").Value),
                                                (float)Convert.ToDouble(entity.Attributes.GetNamedItem("length").Value));
                entityInfo.Position = new Vector3(
                                                    (float)Convert.ToDouble(entity.Attributes.GetNamedItem("posX").Value),
                                                    (float)Convert.ToDouble(entity.Attributes.GetNamedItem("posY").Value),
                                                    (float)Convert.ToDouble(entity.Attributes.GetNamedItem("posZ").Value));

                // Only linear movement cubes carry a second position and an activated flag, and
                // only portals carry an ID and a pair ID. Other types leave those fields at their
                // defaults.
                if (entityInfo.Type == EntityInfo.EType.LinearMovementCube)
                {
                    entityInfo.Position2 = new Vector3(
                                                        (float)Convert.ToDouble(entity.Attributes.GetNamedItem("posX2").Value),
                                                        (float)Convert.ToDouble(entity.Attributes.GetNamedItem("posY2").Value),
                                                        (float)Convert.ToDouble(entity.Attributes.GetNamedItem("posZ2").Value));
                    entityInfo.IsActivated = Convert.ToBoolean(entity.Attributes.GetNamedItem("isActivated").Value);
                }
                if (entityInfo.Type == EntityInfo.EType.Portal)
                {
                    entityInfo.ID = Convert.ToInt32(entity.Attributes.GetNamedItem("id").Value);
                    entityInfo.PairID = Convert.ToInt32(entity.Attributes.GetNamedItem("pairId").Value);
                }
                entityInfo.IsDisposable = Convert.ToBoolean(entity.Attributes.GetNamedItem("disposable").Value);
                entityInfo.IsDynamic = Convert.ToBoolean(entity.Attributes.GetNamedItem("isDynamic").Value);
                entityInfo.HurtsPlayer = Convert.ToBoolean(entity.Attributes.GetNamedItem("hurtsplayer").Value);
                entityInfo.Mass = Convert.ToInt32(entity.Attributes.GetNamedItem("mass").Value);


                // On a new game every entity from the level file is built. On a saved game only
                // fixed boxes and invisible walls are built, and everything else is restored from
                // the save file so nothing is created twice.
                if (!GameplayScreen.LevelInfo.IsSavedGame )
                {
                    entitiesToReturn.Add(entityInfo);
                }
                else
                {
                    if ((entityInfo.Type == EntityInfo.EType.Box || entityInfo.Type == EntityInfo.EType.InvisibleWall))
                    {
                        if (!entityInfo.IsDynamic)
                            entitiesToReturn.Add(entityInfo);
                    }
                }
            }

            fileStream.Close();//close the file
            return entitiesToReturn;
        }

        /// <summary>
        /// Creates the entire level by looking at the level's level file
        /// </summary>
        /// <param name="levelFileName"></param>
        /// <param name="camera"></param>
        private void BuildStaticLevel(String levelFileName, FirstPersonCamera camera)
        {
            //load level file
            List<EntityInfo> entities = LoadLevelFile(levelFileName);
            //decode the file and create all level geomerty
            for (int i = 0; i < entities.Count; i++)
            {
                EntityInfo entityInfo = entities[i];
                //get the texutre from the info
                Texture2D currentTexture = Textures["Level/brownBox2"];//by default it will be a brown box
                // CurrentBoxTexture is reset for each entity, so only the last entity in the file
                // decides which texture GenerateStaticBox uses afterwards.
                CurrentBoxTexture = "Level/brownBox2";
                if (entityInfo.Texture == EntityInfo.ETexture.DynamicBox)
                {
                    //then its a wall and we must use the dynamic cube wall
                    currentTexture = Textures["Level/RTS_Crate"];//REMARK this may be considered not efficent uses more ifs to check than dirrectly setting the texture for each case in the ifs below

                }
                else if (entityInfo.Texture == EntityInfo.ETexture.Lava)
                {
                    // Lava is recognised later by comparing against this exact first frame object
                    // rather than by the texture type.
                    currentTexture = LavaAnimationTextures[0];

                }
                else if (entityInfo.Texture == EntityInfo.ETexture.MetalBox)
                {
                    currentTexture = Textures["Level/metalcrate"];

                }
                else if (entityInfo.Texture == EntityInfo.ETexture.NPC_SS)
                {
                    currentTexture = Textures["Level/alienss"];

                }
                else if (entityInfo.Texture == EntityInfo.ETexture.NPC_Static)
                {
                    // No texture is loaded under "Level/nPCBad", so an entity with this texture
                    // throws KeyNotFoundException.
                    currentTexture = Textures["Level/nPCBad"];

                }
                else if (entityInfo.Texture == EntityInfo.ETexture.Turret)
                {
                    currentTexture = Textures["Level/turret"];

                }
                else if (entityInfo.Texture == EntityInfo.ETexture.BrownBox)
                {
                    currentTexture = Textures["Level/brownBox2"];

                }
                else if (entityInfo.Texture == EntityInfo.ETexture.BoxWfoliage)
                {
                    currentTexture = Textures["Level/boxWfoliage"];
                    CurrentBoxTexture = "Level/boxWfoliage";
                }
                else if (entityInfo.Texture == EntityInfo.ETexture.Portal)
                {
                    currentTexture = Textures["Level/portal"];
                }


                //if else so that correct entity is created

                if (entityInfo.Type == EntityInfo.EType.InvisibleWall)
                {
                    // This uses the same corner-to-centre conversion as AddStaticCube: half the
                    // size added on X and Y and subtracted on Z.
                    Vector3 oPos = entityInfo.Position;
                    Vector3 loc = new Vector3(oPos.X + entityInfo.Size.X / 2,
                        oPos.Y + entityInfo.Size.Y / 2,
                        oPos.Z - entityInfo.Size.Z / 2);

                    // The invisible wall only exists in the physics space. It is never added to
                    // DrawableEntities, so it is never drawn or updated.
                    space.Add(new BEPUphysics.Entities.Prefabs.Box(loc, entityInfo.Size.X, entityInfo.Size.Y, entityInfo.Size.Z));

                }
                else if (entityInfo.Type == EntityInfo.EType.Box)
                {
                    if (entityInfo.IsDynamic)
                    {
                        //then its a dynamic cube and we need to make it dynamic
                        DrawableEntities.Add(new DynamicCube(GraphicsDevice, entityInfo.Position, currentTexture, space, entityInfo.Mass, entityInfo.IsDisposable));
                    }
                    else 
                    {
                        //if its a lava cube then its special build dit up
                        if(currentTexture == LavaAnimationTextures[0])
                        {
                            // Lava's width and length are truncated to whole numbers, so a size of
                            // 3.7 gives 3. The fixed 60 is passed straight to Fluid.
                            Fluid lava = new Fluid((int)entityInfo.Size.X, (int)entityInfo.Size.Z, ThesisProject.OptionsManager.SubDivides, entityInfo.Position, GraphicsDevice, LavaAnimationTextures,60, space,GameplayScreen);
                            DrawableEntities.Add(lava);

                        }
                        else
                        {
                       //static build it and add to ht dict so that only one static cube will be drawn with all the same textures
                            AddStaticCube(currentTexture, entityInfo.Position, entityInfo.Size, entityInfo.HurtsPlayer, false);
                        }
                       
                        
                      

                    }
                }
                else if (entityInfo.Type == EntityInfo.EType.DynamicWall)
                {
                    //then add a dynamic wall of cubes
                    BuildDynamicCubeWall(entityInfo.Position, entityInfo.Size, currentTexture, entityInfo.Mass,
                        this.DrawableEntities, entityInfo.IsDisposable);
                }
                else if (entityInfo.Type == EntityInfo.EType.Turret)
                {
                    //then add turrets and the crazy enemy behavior that goes with it
                    DrawableEntities.Add(new Turret(camera, currentTexture, entityInfo.Position, new Vector2(entityInfo.Size.X, entityInfo.Size.Y), space));
                }
                else if (entityInfo.Type == EntityInfo.EType.Portal)
                {
                    //then we add a portal
                    DrawableEntities.Add(new Portal(camera, currentTexture, entityInfo.Position, new Vector2(entityInfo.Size.X, entityInfo.Size.Y), space, entityInfo.ID, entityInfo.PairID));
                }
                else if (entityInfo.Type == EntityInfo.EType.NPC)
                {
                    //stupid alien
                    DrawableEntities.Add(new AlienNPC(camera, currentTexture, entityInfo.Position, new Vector2(entityInfo.Size.X, entityInfo.Size.Y), space));

                }
                else if (entityInfo.Type == EntityInfo.EType.SwordPickUpItem)
                {
                    DrawableEntities.Add(new SwordPickUpItem(Textures["Level/Items/swordIcon"], entityInfo.Position, space, Camera));

                }
                else if (entityInfo.Type == EntityInfo.EType.HealthPickUpItem)
                {
                    DrawableEntities.Add(new HealthPickUpItem(Textures["Level/Items/healthIcon"], entityInfo.Position, space, Camera));

                }
                else if (entityInfo.Type == EntityInfo.EType.GunPickUpItem)
                {
                    DrawableEntities.Add(new GunPickUpItem(Textures["Level/Items/gunIcon"], entityInfo.Position, space, Camera));

                }
                else if (entityInfo.Type == EntityInfo.EType.FlagPickUpItem)
                {
                    DrawableEntities.Add(new FlagPickUpItem(Textures["Level/Items/flagIcon"], entityInfo.Position, space, Camera, GameplayScreen.ScreenManager));

                }
                else if (entityInfo.Type == EntityInfo.EType.LinearMovementCube)
                {
                    DrawableEntities.Add(new LinearMovementCube(GraphicsDevice, entityInfo.Position, entityInfo.Position2, entityInfo.IsActivated, currentTexture, space));
                }
                else if (entityInfo.Type == EntityInfo.EType.DynamicCubeSpawnPoint)
                {
                    DrawableEntities.Add(new DynamicCubeSpawnPoint(GraphicsDevice, entityInfo.Position, currentTexture, space, entityInfo.Mass));
                }
            }

            entities.Clear();
        }
        /// <summary>
        /// Builds a wall of cubes
        /// </summary>
        /// <param name="position"></param>
        /// <param name="Size"></param>
        /// <param name="texture"></param>
        /// <param name="mass"></param>
        /// <param name="entities"></param>
        private void BuildDynamicCubeWall(Vector3 position, Vector3 Size, Texture2D texture, int mass, List<DrawableEntity> entities, bool getsHurt)
        {
            // Each axis of Size is a count of unit cubes, and fractional sizes round up through
            // the < test. For example, Size (2,3,1) gives 6 cubes at position + (i,j,k).
            for (int i = 0; i < Size.X; i++)
            {
                for (int j = 0; j < Size.Y; j++)
                {
                    for (int k = 0; k < Size.Z; k++)
                    {
                        Vector3 spot = new Vector3(i, j, k);
                        // Each cube is its own entity with its own physics body, so large walls
                        // add many entities.
                        entities.Add(new DynamicCube(GraphicsDevice, spot + position, texture, space, mass, getsHurt));

                    }
                }
            }
        }
        /// <summary>
        /// This method will set the graphicsDevice state so that 3D entites will be resonably drawn calls this every time a crosshair or something other 
        /// than a 3d entity is drawn on the screen so that depths are set properly and culling is set correctly
        /// </summary>
        /// <param name="graphicsDevice"></param>
        public static void ResetGraphicsFor3D(GraphicsDevice graphicsDevice)
        {
            // Other drawing, such as sprites or the crosshair, can change these device states, so
            // they are set back before 3D entities are drawn again.
            graphicsDevice.BlendState = BlendState.Opaque;
            graphicsDevice.DepthStencilState = DepthStencilState.Default;
            graphicsDevice.SamplerStates[0] = ThesisProject.OptionsManager.CurrentSamplerState ;
            graphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
        }

        /// <summary>
        /// Updates the entities in the level
        /// </summary>
        /// <param name="gameTime"></param>
        public void Update(GameTime gameTime)
        {
            // The loop runs backwards so that removing the current entry does not skip the next
            // one. Entities added during an update land at the end and wait until the next frame.
            for (int i = DrawableEntities.Count - 1; i >= 0; i--)
            {
                DrawableEntities[i].Update(gameTime);

                // The sword only flags the tag of what it destroys; the entity is disposed here.
                CollisionTag tag = DrawableEntities[i].CollisionBox == null ? null : DrawableEntities[i].CollisionBox.CollisionInformation.Tag as CollisionTag;
                if (tag != null && tag.isDisposed)
                {
                    DrawableEntities[i].Dispose();
                }

                //remove disposed

                if (DrawableEntities[i].IsDisposed)
                {
                    // Remove searches the list and removes the first equal item; RemoveAt(i) would
                    // remove this index directly.
                    DrawableEntities.Remove(DrawableEntities[i]);//remove items that are disposeded
                }
            }

            // A builder can add static cubes to DrawableEntities while it updates. Those cubes
            // join the list only after the entity loop above, and they are sorted just below.
            for(int i = StaticCubeBuilders.Count - 1; i >= 0; i--)
            {
                StaticCubeBuilders[i].Update(gameTime);
                if(StaticCubeBuilders[i].isDone)
                {
                    StaticCubeBuilders.RemoveAt(i);
                }
            }
            
            DrawableEntities.Sort();//when computed sort for the transparency order
        }


        public void GenerateProjectile(Vector3 direction, Vector3 projectilePos, int velocityChangeOnImpact, bool isFromPlayer)
        {
            // The projectile is always size 1 by 1. velocityChangeOnImpact and isFromPlayer are
            // set after it is constructed and before it is added, so it never updates without
            // them.
            Projectile projectile = new Projectile(direction, Textures["Level/bullet"], projectilePos,
                new Vector2(1, 1), space, Camera);
            projectile.SetVelocityChangeMultipliyer(velocityChangeOnImpact);
            projectile.SetIsFromPlayer(isFromPlayer);
            DrawableEntities.Add(projectile);

            ThesisProject.ScreenManager.SoundManager.PlaySpaceGunFire(projectilePos, Camera.World);//play a space gun sound a cross the gun srattold form the playing loc
        }

        /// <summary>
        /// Generates an explosion at the given posistion with the given size
        /// </summary>
        /// <param name="position"></param>
        /// <param name="size"></param>
        /// <param name="affectsPlayer"></param>
        public void GenerateExplosion(Vector3 position, Vector2 size, bool affectsPlayer)
        {
            Explosion explosion = new Explosion(Camera, Textures["Level/explosionss"],
                position, size, space);//create the thing to shoot
            explosion.SetAffectsPlayer(affectsPlayer);

            DrawableEntities.Add(explosion);
        }
        /// <summary>
        /// Shows a dust puff
        /// </summary>
        /// <param name="position"></param>
        /// <param name="size"></param>
        public void GenerateDustPuff(Vector3 position, Vector2 size)
        {
            DrawableEntities.Add(new DustPuff(Camera, Textures["Level/dustpuffss"], position, size, space));

        }
        /// <summary>
        /// Shows a tracking dot
        /// </summary>
        /// <param name="position"></param>
        /// <param name="size"></param>
        public void GenerateTrackingDot(Vector3 position, Vector2 size, Vector3 color)
        {
            DrawableEntities.Add(new TrackingDot(Camera, Textures["Level/dot"], position, size, space, color));

        }

        private static Texture2D[] LoadLavaTextures(ContentManager content)
        {
             // Frames are loaded by index from fire_0 to fire_44. Only frame 0 gets the licence
             // tag, and each frame is also added to Textures under its path.
             Texture2D[] fires = new Texture2D[NUM_FIRE_IMAGES];
             for (int i = 0; i < fires.Length; i++)
             {
                 String texturePath = String.Format("Level/Lava/fire_{0}", i);
                 Texture2D fireTexture = content.Load<Texture2D>(texturePath);
                 if(i == 0)
                 {
                     fireTexture.Tag = new ContentTag("http://opengameart.org/content/seamless-animated-fire-texture",
                "http://creativecommons.org/publicdomain/zero/1.0/","");
                 }
                 fireTexture.Name = texturePath;
                 fires[i] = fireTexture;
                 // Add throws on a duplicate key, so this only works after Textures has been
                 // cleared in LoadTextures.
                 Textures.Add(fireTexture.Name,fireTexture);
             }
             return fires;
        }

        /// <summary>
        /// Shows a dust puff and builds a single static cube below the given position
        /// </summary>
        /// <param name="position"></param>
        /// <param name="npcSize"></param>
        /// <param name="forward"></param>
        public void GenerateStaticBox(Vector3 position, Vector3 npcSize, Vector3 forward)
        {
            // The dust puff is 1.5 wide and is moved down by half its height, 0.75, from the given
            // position.
            Vector2 size = Vector2.One * 1.5f;
            Vector3 offset = new Vector3(0,size.Y*0.5f,0);
            GenerateDustPuff(position - offset, size);
            // The cube corner is moved by (−0.5, −2·npcSize.Y, +0.5). For a unit cube,
            // AddStaticCube's +½X and −½Z then put its centre back on the original X and Z,
            // 2·npcSize.Y lower.
            position.X = position.X - 0.5f;
            position.Y = position.Y - 2 * npcSize.Y;
            position.Z = position.Z + 0.5f;
            // doSerialize is true, so cubes built during play are written into saves and restored
            // by LoadEntityStates.
            AddStaticCube(Textures[CurrentBoxTexture], position, Vector3.One, false, true);

               ThesisProject.ScreenManager.SoundManager.PlayButtonRatchetSound();
           
        }
        /// <summary>
        /// Generates a static wall at the location gives a pattern
        /// </summary>
        /// <param name="position"></param>
        /// <param name="forward"></param>
        /// <param name="positionsToCreateBlocks"></param>
        public void GenerateStaticWall(Vector3 position, Vector3 npcSize, Vector3 forward, Vector3[] positionsToCreateBlocks)
        {
            //round the positions y coordinate to be even since we are building up and this is how we look it
            position.Y = (float)Math.Round(position.Y,0);
            //loop through the locations
            for (int i = 0; i < positionsToCreateBlocks.Length; i++)
            {
                // Each block in the pattern waits 250 ms longer than the one before it; for
                // ThreePillarPositions the six blocks appear at 0, 250, … 1250 ms. The size passed
                // here is Vector3.One, which becomes npcSize in GenerateStaticBox and puts each
                // block 2 units below its pattern position.
                StaticCubeBuilders.Add(new StaticCubeBuilder(position + positionsToCreateBlocks[i], Vector3.One,
                    forward, i*250, this));
            }
        }

        /// <summary>
        /// This builds one static cube after a delay in milliseconds. LevelManager drops it once
        /// isDone is set. Pending builders are not saved, so a wall that is still waiting when the
        /// game is saved is lost.
        /// </summary>
        private class StaticCubeBuilder
        {
            float ellapsedTime;
            float timeToWait;

            Vector3 position, npcSize, forward;
            LevelManager levelManager;
            public bool isDone { get; private set; }
            /// <summary>
            /// Records the arguments
            /// </summary>
            /// <param name="position"></param>
            /// <param name="npcSize"></param>
            /// <param name="forward"></param>
            /// <param name="timeToWait"></param>
            /// <param name="levelManager"></param>
            public StaticCubeBuilder(Vector3 position, Vector3 npcSize, Vector3 forward, float timeToWait,
                LevelManager levelManager)
            {
                this.timeToWait = timeToWait;
                this.position = position;
                this.npcSize = npcSize;
                this.forward = forward;
                this.levelManager = levelManager;
                this.isDone = false;
            }
            /// <summary>
            /// Counts down until it is time to build the
            /// </summary>
            /// <param name="gameTime"></param>
            public void Update(GameTime gameTime)
            {
                 ellapsedTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                // The check is strictly greater than, so a delay of 0 builds the cube on the first
                // update with any elapsed time. isDone stops the cube from being built twice.
                if (ellapsedTime > timeToWait && !isDone)
                {
                   levelManager.GenerateStaticBox(position, npcSize, forward);//genrate a static box
                    isDone = true;
                }
              

               

            }

        }


        /// <summary>
        /// Generates a health pick up item at the given position
        /// </summary>
        /// <param name="position"></param>
        public HealthPickUpItem GenerateHealth(Vector3 position)
        {
            // The health pickup is added to the level right away. It is returned so the caller can
            // keep working with it.
            HealthPickUpItem pickUp = new HealthPickUpItem(Textures["Level/Items/healthIcon"], position, space, Camera);
            DrawableEntities.Add(pickUp);
            return pickUp;
        }

    }

}
