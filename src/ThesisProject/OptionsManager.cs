/*
 * Holds game-wide settings as static properties. Defaults are set when the type is first used, and
 * any saved values for FPS display, sound and graphics quality are then read over them from
 * isolated storage. An instance, created on first use, applies the current quality to the screen
 * manager's graphics device. SetGraphicsQuality also sets IterationLimit, ShowAISearchSpace,
 * ShowAIPath and SubDivides for each level. Turning sound off pauses the SoundManager songs, and
 * SaveOptions writes the three persisted settings to the same file LoadOptions reads.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Linq;
using System.IO.IsolatedStorage;




namespace ThesisProject
{
    public class OptionsManager
    {
        /// <summary>
        /// Created by the first GetInstance call; its constructor is where the loaded quality
        /// reaches the graphics device.
        /// </summary>
        private static OptionsManager instance = null;

        public static bool ShowFPS { get; private set; }
        private static bool isSoundEnabled;

        public static int IterationLimit { get; private set; }
        public static GraphicsQuality CurrentGraphicsQuality { get; private set; }
        public static SamplerState CurrentSamplerState { get; private set; }

        public static bool ShowAISearchSpace { get; private set; }
        public static bool ShowAIPath { get; private set; }

        public static int SubDivides { get; private set; }

        /// <summary>
        /// Defaults are set first. Values LoadOptions does not read (IterationLimit, sampler, AI
        /// flags, SubDivides) keep them until SetGraphicsQuality replaces them; IterationLimit is
        /// 10 here but 5 once any quality is applied.
        /// </summary>
        static OptionsManager()
        {
            ShowFPS = true;
            isSoundEnabled = true;

            ShowAISearchSpace = false;
            ShowAIPath = true;

            IterationLimit = 10;
            SubDivides = 0;
            CurrentSamplerState = SamplerState.LinearWrap;
            CurrentGraphicsQuality = GraphicsQuality.Low;
            // If the saved file is corrupt, LoadOptions deletes it and rethrows; the exception is
            // caught here, so the game starts with the defaults rather than losing this type.
            try
            {
                LoadOptions();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The screen manager is used only by the first call, to apply the quality; later arguments
        /// are ignored.
        /// </summary>
        public static OptionsManager GetInstance(ScreenManager screenManager)
        {
            return instance ?? (instance = new OptionsManager(screenManager));
        }

        private OptionsManager(ScreenManager screenManager)
        {
            
            SetGraphicsQuality(CurrentGraphicsQuality, screenManager);
        }

        /// <summary>
        /// Adds one modulo 3 to the enum's integer value, so 0 gives 1 and 2 wraps to 0. It only
        /// records the choice; SetGraphicsQuality must be called for the device to change.
        /// </summary>
        public static void NextGraphicsQuality()
        {
            CurrentGraphicsQuality = (GraphicsQuality)(((int)CurrentGraphicsQuality + 1) % 3);
        }

        /// <summary>
        /// Setting false pauses all three songs at once, but setting true starts nothing, so music
        /// resumes only when a Play...Music method is called again. LoadOptions writes the backing
        /// field directly and so skips this pausing.
        /// </summary>
        public static bool IsSoundEnabled
        {
            get { return isSoundEnabled; }
            set
            {
                isSoundEnabled = value;
                if (!isSoundEnabled)
                {
                    AllaVel.SoundManager.PauseLevelOneMusic();
                    AllaVel.SoundManager.PauseLevelTwoMusic();
                    AllaVel.SoundManager.PauseMenuMusic();
                }
            }
        }

        /// <summary>
        /// The only setter of ShowFPS besides loading; it is an instance method, so GetInstance
        /// must have run.
        /// </summary>
        public void SetShowFPS(bool value)
        {
            ShowFPS = value;
        }

        /// <summary>
        /// Sets multisampling, per-pixel lighting, sampler state and the AI and subdivision
        /// settings for the chosen level, then calls ApplyChanges once. High uses 4 samples,
        /// per-pixel lighting, anisotropic sampling and SubDivides 1. Med drops to 2 samples and
        /// turns per-pixel lighting off. Low turns multisampling off with 0 samples, uses linear
        /// sampling, hides the AI path and sets SubDivides 0. IterationLimit ends at 5 for all
        /// three.
        /// </summary>
        public static void SetGraphicsQuality(GraphicsQuality graphicsQuality, ScreenManager screenManager)
        {
            // A value matching none of the three branches leaves multisampling preferred and every
            // other setting unchanged, yet it is still recorded as the current quality.
            screenManager.GraphicsDeviceManager.PreferMultiSampling = true;

            if (GraphicsQuality.High == graphicsQuality)
            {
                screenManager.GraphicsDeviceManager.PreferMultiSampling = true;

                screenManager.GraphicsDevice.PresentationParameters.MultiSampleCount = 4;

                screenManager.BasicEffect.PreferPerPixelLighting = true;

                CurrentSamplerState = SamplerState.AnisotropicWrap;

                IterationLimit = 5;
                ShowAISearchSpace = false;
                ShowAIPath = true;
                SubDivides = 1;
            }
            else if (GraphicsQuality.Med == graphicsQuality)
            {
                screenManager.GraphicsDeviceManager.PreferMultiSampling = true;

                screenManager.GraphicsDevice.PresentationParameters.MultiSampleCount = 2;

                screenManager.BasicEffect.PreferPerPixelLighting = false;

                CurrentSamplerState = SamplerState.AnisotropicWrap;

                IterationLimit = 5;
                ShowAISearchSpace = false;
                ShowAIPath = true;
                SubDivides = 1;
            }
            else if (GraphicsQuality.Low == graphicsQuality)
            {
                screenManager.GraphicsDeviceManager.PreferMultiSampling = false;

                screenManager.GraphicsDevice.PresentationParameters.MultiSampleCount = 0;

                screenManager.BasicEffect.PreferPerPixelLighting = false;

                CurrentSamplerState = SamplerState.LinearWrap;

                IterationLimit = 5;
                ShowAISearchSpace = false;
                ShowAIPath = false;
                SubDivides = 0;
            }

            screenManager.GraphicsDeviceManager.ApplyChanges();

            // Recorded after ApplyChanges, so if applying throws, the previous quality stays
            // current.
            CurrentGraphicsQuality = graphicsQuality;
        }

        /// <summary>
        /// Writes only ShowFPS, sound and graphics quality; the other settings come from the
        /// quality the next time it is applied. CreateFile replaces any existing file.
        /// </summary>
        public static void SaveOptions()
        {
            using (IsolatedStorageFile storageFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                XDocument document = new XDocument();
                XElement rootElement = new XElement(ScreenManager.SavedOptionsFilename);
                document.Add(rootElement);

                XElement optionsElement = new XElement("Options");
                // Booleans are stored as their ToString text and the quality as its enum name, the
                // forms that Convert.ToBoolean and Enum.Parse accept in LoadOptions.
                optionsElement.Add(new XAttribute("ShowFPS", ShowFPS.ToString()));
                optionsElement.Add(new XAttribute("SoundEnabled", isSoundEnabled.ToString()));
                optionsElement.Add(new XAttribute("GraphicsQuality", CurrentGraphicsQuality.ToString()));
                rootElement.Add(optionsElement);

                using (IsolatedStorageFileStream stream = storageFile.CreateFile(ScreenManager.SavedOptionsFilename))
                {
                    document.Save(stream);
                }
            }
        }

        public static void LoadOptions()
        {
            using (IsolatedStorageFile storageFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // A missing file is not an error, and the defaults stay in place.
                if (!storageFile.FileExists(ScreenManager.SavedOptionsFilename))
                {
                    return;
                }

                try
                {
                    using (IsolatedStorageFileStream stream = storageFile.OpenFile(ScreenManager.SavedOptionsFilename, System.IO.FileMode.Open))
                    {
                        XDocument document = XDocument.Load(stream);
                        // A missing Options element or attribute throws NullReferenceException,
                        // bad boolean text throws FormatException, and an unknown quality name
                        // throws ArgumentException; all of these reach the catch below. Values
                        // assigned before the failure keep their loaded values: a bad
                        // GraphicsQuality after valid ShowFPS and SoundEnabled leaves those two as
                        // loaded.
                        XElement optionsElement = document.Root.Element("Options");

                        ShowFPS = Convert.ToBoolean(optionsElement.Attribute("ShowFPS").Value);
                        isSoundEnabled = Convert.ToBoolean(optionsElement.Attribute("SoundEnabled").Value);
                        // Parsing ignores case, so "high" and "High" give the same member.
                        CurrentGraphicsQuality = (GraphicsQuality)Enum.Parse(typeof(GraphicsQuality), optionsElement.Attribute("GraphicsQuality").Value, true);
                    }
                }
                catch (Exception)
                {
                    // Deleting the unreadable file means the next start finds no file and uses the
                    // defaults instead of failing again.
                    storageFile.DeleteFile(ScreenManager.SavedOptionsFilename);
                    throw;
                }
            }
        }
    }
}
