using System.IO.IsolatedStorage;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;
using System.IO;
using System;
using System.Globalization;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Input.Touch;
using AllaVel;
using AllaVel.Hud;
using AllaVel.HudManagers;

namespace ThesisProject
{
    public class ScreenManager : DrawableGameComponent
    {        
        /// <summary>
        /// Each file name is used both as the isolated-storage file name and as the root element
        /// name of the XML written to it, so it must also be a valid XML element name.
        /// </summary>
        private static readonly string ScreensSaveFilename = "SavedGameMenus.xml";
        public static readonly string SavedOptionsFilename = "GameOptions.xml";
        public static readonly string PlayerSaveLvl1Filename = "PlayerSavedGame1.xml";
        public static readonly string PlayerSaveLvl2Filename = "PlayerSavedGame2.xml";
        public static readonly string ComputerSaveFilename = "ComputerSavedGame.xml";
        public static readonly string LevelOneCompletionTimesFilename = "LevelOneTimes.xml";
        public static readonly string LevelTwoCompletionTimesFilename = "LevelTwoTimes.xml";

        public static string CurrentLevelNameToBeLoaded { get; private set; }

        public static Vector2 ScreenSize = Vector2.Zero;
        public static Vector2 TextScale = Vector2.Zero;
        public static LevelManager LevelManager { get; set; }
        public static OptionsManager OptionsManager { get; private set; }    
        public static SoundManager SoundManager { get; private set; }
        public static InventoryManager InventoryManager { get; set; }
        public static HUDManager HUDManager { get; set; }

        public SpriteBatch SpriteBatch
        {
            get { return spriteBatch; }
        }

        public SpriteFont Font
        {
            get { return font; }
        }

        public bool TraceEnabled
        {
            get { return traceEnabled; }
            set { traceEnabled = value; }
        }

        /// <summary>
        /// A default SpriteBatch shared by all the screens. This saves
        /// each screen having to bother creating their own local instance.
        /// </summary>
        static SpriteBatch spriteBatch;

        /// <summary>
        /// A default BasicEffect shared by all the screens. This saves
        /// each screen having to bother creating their own local instance.
        /// </summary>
        static BasicEffect basicEffect;

        /// <summary>
        /// A default font shared by all the screens. This saves
        /// each screen having to bother loading their own local copy.
        /// </summary>
        SpriteFont font;

        /// <summary>
        /// A black 1x1 texture used for FadeBackBufferToBlack.
        /// </summary>
        Texture2D blankTexture;

        /// <summary>
        /// Whether the manager has been initialized
        /// </summary>
        bool isInitialized;

        /// <summary>
        /// Whether the list of screens is traced on every update
        /// </summary>
        bool traceEnabled;

        /// <summary>
        /// The blank texture that is used to render the dark box behind the outlined text
        /// </summary>
        public Texture2D BlankTexture
        {
            get { return blankTexture; }
        }

        /// <summary>
        /// The basic shader, which is shared by all the screens so that they aren't constantly allocating them and them not being disposed
        /// </summary>
        public BasicEffect BasicEffect
        {
            get { return basicEffect; }
        }

        /// <summary>
        /// The graphics manager is used to enable and disable hardware vertical refresh syncing
        /// </summary>
        public GraphicsDeviceManager GraphicsDeviceManager { get; set; }

        /// <summary>
        /// Opens and disposes a store on every call, so only the file's existence at the moment of
        /// the call is reported.
        /// </summary>
        public static bool FileExists(string fileName)
        {
            using (IsolatedStorageFile storageFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (storageFile.FileExists(fileName))
                {
                    return true;
                }
            }
            return false;
        }

        #region Initialization

        /// <summary>
        /// The list of screens that are in the manager
        /// </summary>
        List<GameScreen> screens = new List<GameScreen>();
        /// <summary>
        /// Scratch list reused each frame by Update so a new list is not allocated per frame.
        /// </summary>
        List<GameScreen> tempScreensList = new List<GameScreen>();

        /// <summary>
        /// The state of the input
        /// </summary>
        InputState input = new InputState();

        /// <summary>
        /// The class's constructor
        /// </summary>
        public ScreenManager(Game game, GraphicsDeviceManager graphics)
            : base(game)
        {
            // Disable all gestures by default, so they do not affect input in any way
            TouchPanel.EnabledGestures = GestureType.None;

            this.GraphicsDeviceManager = graphics;
            ScreenManager.SoundManager = SoundManager.GetInstance(game.Content);
        }

        /// <summary>
        /// Initializes the service
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // Runs after base.Initialize, which has already called LoadContent.
            OptionsManager = ThesisProject.OptionsManager.GetInstance(this);

            // Set up the ScreenSize and TextScale
            Viewport viewport = GraphicsDevice.Viewport;
            ScreenSize = new Vector2(viewport.Width, viewport.Height);
            // Scales text against a 1024 x 552 reference layout. For example, a 1280 x 720
            // viewport gives (1.25, about 1.304).
            TextScale = new Vector2(ScreenSize.X / 1024f, ScreenSize.Y / 552f);

            // Set only after base.Initialize has run LoadContent. Screens added before this point
            // are activated in LoadContent, and screens added after it are activated in AddScreen,
            // so no screen is activated twice.
            isInitialized = true;
        }

        /// <summary>
        /// Loads the graphics content
        /// </summary>
        protected override void LoadContent()
        {
            ContentManager content = Game.Content;
            spriteBatch = new SpriteBatch(GraphicsDevice);
            font = content.Load<SpriteFont>("Menu/menufont");
            blankTexture = content.Load<Texture2D>("Menu/blank");
            basicEffect = new BasicEffect(GraphicsDevice);

            // Activates screens that were added before the graphics device existed.
            foreach (GameScreen screen in screens)
            {
                screen.Activate();
            }
        }

        /// <summary>
        /// Unloads the graphics content
        /// </summary>
        protected override void UnloadContent()
        {
            foreach (GameScreen screen in screens)
            {
                screen.Unload();
            }
        }
        #endregion

        /// <summary>
        /// Allows each screen to run logic.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Read in the current input state
            input.Update();

            // Make a copy of the master screen list, to avoid confusion if the process of updating one screen 
            // adds or removes others
            tempScreensList.Clear();

            // The last screen in the list is the top one, so the copy is consumed from its end.
            foreach (GameScreen screen in screens)
            {
                tempScreensList.Add(screen);
            }

            // Stores if another screen has already taken the input focus
            bool otherScreenHasFocus = !Game.IsActive;

            // Stores if a non-popup screen above has already been updated
            bool coveredByOtherScreen = false;

            // Loop until all screens in the list have been updated
            while (tempScreensList.Count > 0)
            {
                // Pop the top screen off the list
                GameScreen screen = tempScreensList[tempScreensList.Count - 1];
                // Screens are updated from top to bottom of the stack.
                tempScreensList.RemoveAt(tempScreensList.Count - 1);

                // Update the screen
                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                // Screens that are transitioning off or hidden are still updated, but they never
                // take focus or cover the screens below them.
                if (screen.ScreenState == ScreenState.TransitionOn || screen.ScreenState == ScreenState.Active)
                {
                    // Update focus
                    if (!otherScreenHasFocus)
                    {
                        // Only the highest screen that is transitioning on or active gets input in
                        // a given frame.
                        screen.HandleInput(gameTime, input);
                        otherScreenHasFocus = true;
                    }

                    // Update coveredByOtherScreen
                    if (!screen.IsPopup)
                    {
                        coveredByOtherScreen = true;
                    }
                }
            }

            if (traceEnabled)
                TraceScreens();
        }

        /// <summary>
        /// Collects the list of the screen names that are currenly managed by the class
        /// </summary>
        void TraceScreens()
        {
            List<string> screenNames = new List<string>();

            // Builds the name list only; it is not stored or written anywhere.
            foreach (GameScreen screen in screens)
            {
                screenNames.Add(screen.GetType().Name);
            }
        }

        /// <summary>
        /// Tells each screen to draw itself.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Draws from bottom to top, so the top screen is painted last and appears over the
            // others.
            foreach (GameScreen screen in screens)
            {
                if (screen.ScreenState == ScreenState.Hidden)
                    continue;

                screen.Draw(gameTime);
            }
        }

        /// <summary>
        /// Adds a new screen to the screen manager.
        /// </summary>
        public void AddScreen(GameScreen screen)
        {
            screen.ScreenManager = this;
            screen.IsExiting = false;

            // If we have a graphics device, tell the screen to load content.
            if (isInitialized)
            {
                screen.Activate();
            }

            // Activate runs before the screen joins the list, so it is not updated or drawn until
            // its content is loaded.
            screens.Add(screen);

            // update the TouchPanel to respond to gestures that the screen needs
            TouchPanel.EnabledGestures = screen.EnabledGestures;
        }

        /// <summary>
        /// Removes a screen from the screen manager. You should normally use GameScreen.ExitScreen instead of calling this directly, so
        /// the screen can gradually transition off rather than just being instantly removed.
        /// </summary>
        public void RemoveScreen(GameScreen screen)
        {
            // If we have a graphics device, tell the screen to unload content.
            if (isInitialized)
            {
                screen.Unload();
            }

            screens.Remove(screen);
            // Also removes the screen from this frame's pending update list, so a screen removed
            // during Update is not updated later in the same frame.
            tempScreensList.Remove(screen);      

            // if there is a screen still in the manager, update TouchPanel to respond to gestures that screen needs
            if (screens.Count > 0)
            {
                TouchPanel.EnabledGestures = screens[screens.Count - 1].EnabledGestures;
            }
        }

        /// <summary>
        /// Exposes an array holding all the screens. We return a copy rather
        /// than the real master list, because screens should only ever be added
        /// or removed using the AddScreen and RemoveScreen methods.
        /// </summary>
        public GameScreen[] GetScreens()
        {
            return screens.ToArray();
        }

        /// <summary>
        /// Helper draws a translucent fullscreen sprite of the given color, used for fading screens in and out, and for darkening the background behind popups.
        /// </summary>
        public void FadeBackBufferToColor(Color color, float alpha)
        {
            // Uses its own Begin/End pair, so it must not be called between another Begin and End
            // on the shared SpriteBatch.
            spriteBatch.Begin();
            spriteBatch.Draw(blankTexture, GraphicsDevice.Viewport.Bounds, color * alpha);
            spriteBatch.End();
        }

        /// <summary>
        /// Saves the current gameplay off to the service
        /// </summary>
        public void SaveGame(string fileName)
        {
            // Open up the isolated storage
            using (IsolatedStorageFile storageFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // The whole document is built before the file is opened. An exception during
                // serialization therefore leaves any previous save file untouched.
                XDocument xDocument = new XDocument();
                XElement xElement = new XElement(fileName);
                xDocument.Add(xElement);

                XElement element = new XElement("Level");
                // LoadGame matches this attribute against the level file names to decide which
                // level screen to rebuild.
                element.Add(new XAttribute("File", LevelManager.GameplayScreen.LevelName));
                element.Add(new XAttribute("Time", HUDManager.LevelTime));
                xElement.Add(element);

                // Serialize the camera matrices
                xElement.Add(LevelManager.GameplayScreen.Camera.Serialize());

                // Serialize the inventory
                HUDManager.InventoryManager.Serialize(xElement);

                // Serialize the entities of this screen
                foreach (var de in LevelManager.GameplayScreen.DrawableEntities())
                {
                    XElement entityElement = new XElement("Entity");

                    // Written once per entity, with its runtime type name and held state.
                    // Entity-specific data is added by the entity itself.
                    entityElement.Add(new XAttribute("Class", de.GetType().Name));
                    entityElement.Add(new XAttribute("isBeingHeld", de.IsBeingHeld));

                    de.Serialize(entityElement);
                    xElement.Add(entityElement);
                }

                // Open a file for writing
                using (IsolatedStorageFileStream file = storageFile.CreateFile(fileName))
                {
                    // Save the file
                    xDocument.Save(file);
                }

            }
        }

        /// <summary>
        /// Saves the completion time of the level to a .xml file 
        /// </summary>
        /// <param name="fileName"></param>
        public static void SaveGameCompletionTime(string fileName, int time)
        {
            // Reads the existing entries first. A corrupt file is deleted and the exception is
            // rethrown from here, so no new time is written in that case.
            List<GameCompleteEntry> completionTimes = LoadGameCompletionTimes(fileName);

            // Open up the isolated storage
            using (IsolatedStorageFile storageFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    XDocument xDocument = new XDocument();
                    XElement xElement = new XElement(fileName);
                    xDocument.Add(xElement);
                 
                    // Save new time
                    completionTimes.Add(new GameCompleteEntry(time, DateTime.Now.ToString("MM/dd/yy hh:mm tt")));

                    // Now save out all elements
                    foreach (GameCompleteEntry g in completionTimes)
                    {
                        XElement timesElement = new XElement("times");
                        timesElement.Add(new XAttribute("time", g.Time));
                        timesElement.Add(new XAttribute("date", g.Date));
                        xElement.Add(timesElement);
                    }

                    // Open a file for writing and erase its contents
                    using (IsolatedStorageFileStream file = storageFile.OpenFile(fileName, FileMode.Create, FileAccess.ReadWrite))
                    {
                        // Save the file
                        xDocument.Save(file);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                    // On any failure the times file is deleted and the exception is still
                    // propagated to the caller.
                    if (storageFile.FileExists(fileName))
                    {
                        storageFile.DeleteFile(fileName);
                    }
                    throw;
                }
            }

        }

        /// <summary>
        /// Loads the times from the local storage from the specified file
        /// </summary>
        public static List<GameCompleteEntry> LoadGameCompletionTimes(string fileName)
        {
            List<GameCompleteEntry> entryList = new List<GameCompleteEntry>();

            using (IsolatedStorageFile storageFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    // A missing file is not an error and produces an empty list.
                    if (storageFile.FileExists(fileName))
                    {
                        using (IsolatedStorageFileStream file = storageFile.OpenFile(fileName, FileMode.Open))
                        {
                            XDocument xDocument = XDocument.Load(file);

                            // For each defined level
                            foreach (XElement gametimesElement in xDocument.Root.Elements("times"))
                            {
                                // Pull out element idata
                                string time = gametimesElement.Attribute("time").Value;
                                string date = gametimesElement.Attribute("date").Value;
                                entryList.Add(new GameCompleteEntry(Int32.Parse(time), date));

                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                    if (storageFile.FileExists(fileName))
                    {
                        storageFile.DeleteFile(fileName);
                    }
                    throw;
                }
            }

            // Sorted by ascending Time through GameCompleteEntry.CompareTo, smallest time first.
            entryList.Sort();
            return entryList;
        }

        /// <summary>
        /// Loads the gameplay from the local storage
        /// </summary>
        public bool LoadGame(string fileName, bool clearBackBuffer, params GameScreen[] overlayScreens)
        {
            // Recorded before the existence check, so it is set even when this call returns false.
            CurrentLevelNameToBeLoaded = fileName;
            // This is the list of screens that will be loaded with the level
            List<GameScreen> loadingScreens = new List<GameScreen>();

            // Open up the isolated storage
            using (IsolatedStorageFile storageFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Stop if the file doesn't exist
                if (!storageFile.FileExists(fileName))
                    return false;

                try
                {
                    // Open the file for reading
                    using (IsolatedStorageFileStream file = storageFile.OpenFile(fileName, FileMode.Open))
                    {
                        // Load up the XDocument from the file
                        XDocument xDocument = XDocument.Load(file);

                        XElement levelElement = xDocument.Root.Element("Level");

                        string fileFromSave = levelElement.Attribute("File").Value;
                        double timeFromSave = Convert.ToDouble(levelElement.Attribute("Time").Value, CultureInfo.InvariantCulture);

                        // Load correct level, with correct time, and with correct camera positions
                        if (fileFromSave.Equals(GameplayScreen.LevelOneFileName))
                        {                       
                            // A new level screen is built from the saved level name and time, and
                            // only the camera is restored onto it here.
                            LevelOneScreen level = new LevelOneScreen(new LevelInfo(GameplayScreen.LevelOneFileName, timeFromSave, true, false, 1), this);
                            level.Camera.Deserialize(xDocument.Root.Element("Camera"));
                            loadingScreens.Add(level);

                            // The level screen comes first in the array, followed by any overlay
                            // screens.
                            loadingScreens.AddRange(overlayScreens);
                            LoadingScreen.Load(this, true, loadingScreens.ToArray());    
                        }
                        else if (fileFromSave.Equals(GameplayScreen.LevelTwoFileName))
                        {
                            LevelTwoScreen level = new LevelTwoScreen(new LevelInfo(GameplayScreen.LevelTwoFileName, timeFromSave, true, false, 2), this);                           
                            level.Camera.Deserialize(xDocument.Root.Element("Camera"));
                            loadingScreens.Add(level);

                            loadingScreens.AddRange(overlayScreens);
                            LoadingScreen.Load(this, true, loadingScreens.ToArray());       
                        }                
                    }
                }
                catch (Exception)
                {
                    // Any failure to read or rebuild the save deletes that save file before the
                    // exception propagates.
                    storageFile.DeleteFile(fileName);
                    throw;
                }
            }
            return true;
        }

        /// <summary>
        /// Draws the text with the given parameters
        /// </summary>
        public static void DrawOutlinedText(SpriteBatch sb, SpriteFont font, string text, Color backColor, Color frontColor, float scale, float rotation, Vector2 position, float displacement)
        {
            // the origin of the text is its top left corner
            Vector2 origin = Vector2.Zero;

            sb.DrawString(font, text, position, frontColor, rotation, origin, scale, SpriteEffects.None, 1.0f);
        }

        public void ExitGame()
        {       
            // Exit statement doesn't kill the process, only submits a request to shut down the application. In order to actually close the game
            // we sump it up into the OS using the Environment.Exit(0). This makes the game restartable on Android.
            Game.Exit();
            // Runs after Game.Exit, so the process ends straight away and the Game's own shutdown
            // may not finish.
            System.Environment.Exit(0);
        }

        /// <summary>
        /// Writes 16 attributes named prefix plus "M11" to "M44". For example, prefix "View" gives
        /// "ViewM11" through "ViewM44". XElementToMatrix must be given the same prefix.
        /// </summary>
        public static void MatrixToXElement(XElement xElement, Matrix matrix, string prefix)
        {
            xElement.Add(new XAttribute(prefix + "M11", matrix.M11));
            xElement.Add(new XAttribute(prefix + "M12", matrix.M12));
            xElement.Add(new XAttribute(prefix + "M13", matrix.M13));
            xElement.Add(new XAttribute(prefix + "M14", matrix.M14));
            xElement.Add(new XAttribute(prefix + "M21", matrix.M21));
            xElement.Add(new XAttribute(prefix + "M22", matrix.M22));
            xElement.Add(new XAttribute(prefix + "M23", matrix.M23));
            xElement.Add(new XAttribute(prefix + "M24", matrix.M24));
            xElement.Add(new XAttribute(prefix + "M31", matrix.M31));
            xElement.Add(new XAttribute(prefix + "M32", matrix.M32));
            xElement.Add(new XAttribute(prefix + "M33", matrix.M33));
            xElement.Add(new XAttribute(prefix + "M34", matrix.M34));
            xElement.Add(new XAttribute(prefix + "M41", matrix.M41));
            xElement.Add(new XAttribute(prefix + "M42", matrix.M42));
            xElement.Add(new XAttribute(prefix + "M43", matrix.M43));
            xElement.Add(new XAttribute(prefix + "M44", matrix.M44));
        }

        /// <summary>
        /// Every one of the 16 prefixed attributes must exist. A missing one makes Attribute return
        /// null, and the Value access then throws.
        /// </summary>
        public static Matrix XElementToMatrix(XElement xElement, string prefix)
        {
            Matrix matrix = Matrix.Identity;
            matrix.M11 = AttributeToFloat(xElement, prefix + "M11");
            matrix.M12 = AttributeToFloat(xElement, prefix + "M12");
            matrix.M13 = AttributeToFloat(xElement, prefix + "M13");
            matrix.M14 = AttributeToFloat(xElement, prefix + "M14");
            matrix.M21 = AttributeToFloat(xElement, prefix + "M21");
            matrix.M22 = AttributeToFloat(xElement, prefix + "M22");
            matrix.M23 = AttributeToFloat(xElement, prefix + "M23");
            matrix.M24 = AttributeToFloat(xElement, prefix + "M24");
            matrix.M31 = AttributeToFloat(xElement, prefix + "M31");
            matrix.M32 = AttributeToFloat(xElement, prefix + "M32");
            matrix.M33 = AttributeToFloat(xElement, prefix + "M33");
            matrix.M34 = AttributeToFloat(xElement, prefix + "M34");
            matrix.M41 = AttributeToFloat(xElement, prefix + "M41");
            matrix.M42 = AttributeToFloat(xElement, prefix + "M42");
            matrix.M43 = AttributeToFloat(xElement, prefix + "M43");
            matrix.M44 = AttributeToFloat(xElement, prefix + "M44");
            return matrix;
        }


        /// <summary>
        /// Reads the attributes written by Vector3ToXElement with the same prefix, for example
        /// "PosX", "PosY" and "PosZ" for the prefix "Pos".
        /// </summary>
        public static Vector3 XElementToVector3(XElement xElement, string preFix)
        {
            Vector3 vec = Vector3.Zero;
            vec.X = AttributeToFloat(xElement, preFix + "X");
            vec.Y = AttributeToFloat(xElement, preFix + "Y");
            vec.Z = AttributeToFloat(xElement, preFix + "Z");
            return vec;
        }

        /// <summary>
        /// Reads a number written by XAttribute, which always writes the invariant culture.
        /// </summary>
        private static float AttributeToFloat(XElement xElement, string name)
        {
            return (float)Convert.ToDouble(xElement.Attribute(name).Value, CultureInfo.InvariantCulture);
        }

        public static void Vector3ToXElement(XElement xElement, Vector3 vector3ToAdd, string prefix)
        {
            xElement.Add(new XAttribute(prefix + "X", vector3ToAdd.X));
            xElement.Add(new XAttribute(prefix + "Y", vector3ToAdd.Y));
            xElement.Add(new XAttribute(prefix + "Z", vector3ToAdd.Z));
        }

        /// <summary>
        /// Returns true/false if the given ray cast result is collidable with the given entity
        /// </summary>
        public static bool IsECollidable(BEPUphysics.RayCastResult rayCastResult, BEPUphysics.Entities.Entity entityToHit)
        {
            BEPUphysics.Collidables.MobileCollidables.EntityCollidable collidable;
            // Returns true only when the first hit is the collidable of exactly this entity.
            // Static geometry or another entity in the way gives false.
            if ((collidable = (rayCastResult.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable)) != null)
            {
                if (collidable.Entity == entityToHit)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true/false if the given eToSend can see given eToHit.
        /// </summary>
        public static bool CanEntitySeeEntity(BEPUphysics.Entities.Entity eToSend, BEPUphysics.Entities.Entity eToHit, Vector3 forwardOffset, float distance, float eToSendWidth)
        {
            BEPUphysics.RayCastResult middleResult, rightResult, leftResult;

            // This is the forward spot to fire the ray from (If this is not set, the enemy might hit himself
            Vector3 avatarPosition = eToSend.Position + forwardOffset;
            Vector3 targetPosition = eToHit.Position;

            // Normalzie the direction from the avatar to the target, and set it as the middle ray direction
            Vector3 middleRayDirection = targetPosition - avatarPosition;
            middleRayDirection.Normalize();

            // Calculate the vector to the right of the avatar by calculating the cross product between the direction to the target and Vector3.Down.
            Vector3 avatarRightVector = Vector3.Cross(middleRayDirection, Vector3.Down);
            avatarRightVector.Normalize();

            // Find the more accurate right/left ray by scaling the avatar's right vector by the eToSend's width (divided by 2)
            float scaleFactor = (eToSendWidth / 2) * 0.6f;

            // Calculate the right/left ray's position by adding (right)/subtracting (left) the scaled right vector
            Vector3 rightRayPosition = avatarPosition + avatarRightVector * scaleFactor;
            Vector3 leftRayPosition = avatarPosition + Vector3.Negate(avatarRightVector) * scaleFactor;

            // Calculate the right/left ray's direction by normalizing the vector between the target and the ray vector.
            Vector3 rightRayDirection = targetPosition - rightRayPosition;
            Vector3 leftRayDirection = targetPosition - leftRayPosition;
            rightRayDirection.Normalize();
            leftRayDirection.Normalize();

            // Finally, set the ray's hit results
            BEPUphysics.Space gameSpace = (BEPUphysics.Space)eToSend.Space;
            // Sight requires all three rays to hit the target first, each within distance. They
            // are cast right, then left, then middle, and the remaining casts are skipped as soon
            // as one fails.
            if (gameSpace.RayCast(new Ray(rightRayPosition, rightRayDirection), distance, out rightResult))
            {
                if (IsECollidable(rightResult, eToHit))
                {
                    if (gameSpace.RayCast(new Ray(leftRayPosition, leftRayDirection), distance, out leftResult))
                    {
                        if (IsECollidable(leftResult, eToHit))
                        {
                            if (gameSpace.RayCast(new Ray(avatarPosition, middleRayDirection), distance, out middleResult))
                            {
                                if (IsECollidable(middleResult, eToHit))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        #region GameCompleteEntry Helper Class  

        /// <summary>
        /// A single completion time with its display date, ordered by Time only.
        /// </summary>
        public class GameCompleteEntry : IComparable<GameCompleteEntry>
        {
            public int Time { get; private set; }
            public string Date { get; private set; }

            public GameCompleteEntry(int time, string date)
            {
                Time = time;
                Date = date;
            }

            public int CompareTo(GameCompleteEntry other)
            {
                // A negative result sorts this entry before the other one. Equal times compare as
                // 0, whatever their dates.
                return Time - other.Time;
            }
        }
        #endregion
    }
}
