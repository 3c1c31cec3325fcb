/*
 * Plays the game's audio. A singleton, created on first use, loads a fixed set of short effects
 * into a shared dictionary and offers one method per effect, while static methods start and stop
 * three looping songs and play any effect or song by name. The songs are built once when the type
 * is first used, but the effects are loaded only when GetInstance first runs; PlaySound loads any
 * other name through the ContentManager it is given. Each song has a playing flag and a paused
 * flag that turn repeated play or pause calls into no-ops. The sound option in OptionsManager
 * gates song starts and the per-effect methods.
 */
using System;
using System.Collections.Generic;
using ThesisProject;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AllaVel
{
    public class SoundManager : IDisposable
    {
        /// <summary>
        /// Created by the first GetInstance call and returned unchanged afterwards.
        /// </summary>
        private static SoundManager instance;

        /// <summary>
        /// Keyed by the same asset names passed to ContentManager.Load and filled by the
        /// constructor; being static, the loaded effects are shared by every caller.
        /// </summary>
        private static Dictionary<string, SoundEffect> Sounds = new Dictionary<string, SoundEffect>();
        /// <summary>
        /// Credits keyed by the effect asset name or, for songs, by the file path that PlaySound
        /// matches; rebuilt by InitializeContentTags.
        /// </summary>
        private static Dictionary<string, ContentTag> ContentTags = new Dictionary<string, ContentTag>();
        private static Song menuSong;
        private static Song level1Song;
        private static Song level2Song;

        /// <summary>
        /// Each song has a playing and a paused flag. Play acts only when playing is clear, then
        /// sets playing and clears paused; Pause acts only when paused is clear, then calls Stop,
        /// clears playing and sets paused. Both flags start false, so the first Pause of a song
        /// calls Stop even if the song was never played.
        /// </summary>
        private static bool level1SongAlreadyPaused = false;
        private static bool level2SongAlreadyPlaying = false;
        private static bool level2SongAlreadyPaused = false;
        private static bool level1SongAlreadyPlaying = false;
        private static bool menuSongAlreadyPaused = false;
        private static bool menuSongAlreadyPlaying = false;
        /// <summary>
        /// Holds only the instance started by PlaySound. Effects from the per-effect methods are
        /// fire-and-forget and never stored here, so StopLastPlayingSound cannot stop them.
        /// </summary>
        private static SoundEffectInstance playingSoundEffect = null;

        /// <summary>
        /// Runs once, before the type is first used, so the three songs exist before any static
        /// method or GetInstance call.
        /// </summary>
        static SoundManager()
        {
            menuSong = new Song("Content/Sound/menu.wav");
            menuSong.Loop = true;
            level1Song = new Song("Content/Sound/level1.wav");
            level1Song.Loop = true;
            level2Song = new Song("Content/Sound/level2.wav");
            level2Song.Loop = true;
        }

        /// <summary>
        /// Private, so instances come only from GetInstance. It loads twelve effects, each stored
        /// under its asset name, which is the key the Play...Sound methods look up.
        /// </summary>
        private SoundManager(ContentManager content)
        {
            Sounds["Sound/jump"] = content.Load<SoundEffect>("Sound/jump");
            Sounds["Sound/death1"] = content.Load<SoundEffect>("Sound/death1");
            Sounds["Sound/crosshairToggleSound1"] = content.Load<SoundEffect>("Sound/crosshairToggleSound1");
            Sounds["Sound/buttetslimeball"] = content.Load<SoundEffect>("Sound/buttetslimeball");
            Sounds["Sound/DamageSustained"] = content.Load<SoundEffect>("Sound/DamageSustained");
            Sounds["Sound/pickUp"] = content.Load<SoundEffect>("Sound/pickUp");
            Sounds["Sound/slash"] = content.Load<SoundEffect>("Sound/slash");
            Sounds["Sound/robotDeath"] = content.Load<SoundEffect>("Sound/robotDeath");
            Sounds["Sound/monster_battle_sounds"] = content.Load<SoundEffect>("Sound/monster_battle_sounds");
            Sounds["Sound/boom"] = content.Load<SoundEffect>("Sound/boom");
            Sounds["Sound/tapped"] = content.Load<SoundEffect>("Sound/tapped");
            Sounds["Sound/ratchet"] = content.Load<SoundEffect>("Sound/ratchet");
        }

        /// <summary>
        /// Routes by name. The three song paths start the matching song through the flag-guarded
        /// methods and return; any other name is treated as an effect asset name. For example,
        /// "Sound/jump" is found in Sounds after GetInstance, while a name not loaded there is
        /// fetched from content on every call and is not added to Sounds. The song check uses
        /// exact, case-sensitive equality.
        /// </summary>
        public static void PlaySound(string song, ContentManager content)
        {
            if (song.Equals("Content/Sound/menu.wav"))
            {
                PlayMenuMusic();
                return;
            }
            if (song.Equals("Content/Sound/level1.wav"))
            {
                PlayLevelOneMusic();
                return;
            }
            if (song.Equals("Content/Sound/level2.wav"))
            {
                PlayLevelTwoMusic();
                return;
            }

            SoundEffect soundEffect;
            // TryGetValue leaves soundEffect null on a miss, which triggers the content load
            // below. A name that content cannot load throws from Load before the previous instance
            // is touched.
            Sounds.TryGetValue(song, out soundEffect);
            if (soundEffect == null)
            {
                soundEffect = content.Load<SoundEffect>(song);
            }
            // The previous instance is released before the next one takes its place.
            if (playingSoundEffect != null)
            {
                playingSoundEffect.Dispose();
            }
            // A separate instance, unlike SoundEffect.Play, can be stopped later through
            // StopLastPlayingSound.
            playingSoundEffect = soundEffect.CreateInstance();
            playingSoundEffect.Play();
        }

        /// <summary>
        /// Does one of two things per call. If the last PlaySound effect is still playing, it is
        /// stopped, disposed and cleared; otherwise all three songs are paused. While an effect
        /// plays, the music keeps going until a second call.
        /// </summary>
        public static void StopLastPlayingSound()
        {
            if (playingSoundEffect != null &&
                playingSoundEffect.State == SoundState.Playing)
            {
                playingSoundEffect.Stop();
                playingSoundEffect.Dispose();
                playingSoundEffect = null;
            }
            else
            {
                PauseLevelOneMusic();
                PauseLevelTwoMusic();
                PauseMenuMusic();
            }
        }

        private static void InitializeContentTags()
        {
            // Cleared first so the dictionary holds exactly the entries below, whatever a caller
            // did to the returned object.
            ContentTags.Clear();

            ContentTags["Sound/jump"] = new ContentTag(
                "http://opengameart.org/content/15-vocal-male-strainhurtpainjump-sounds",
                "http://creativecommons.org/licenses/by-sa/3.0/",
                "By Alex Norberg. Jump/Death/Pain sound effects");

            ContentTags["Sound/crosshairToggleSound1"] = new ContentTag(
                "http://opengameart.org/content/handling-guns",
                "http://creativecommons.org/licenses/by-sa/3.0/",
                "By Sam(soundfox). Crosshair select sound");

            ContentTags["Sound/DamageSustained"] = new ContentTag(
                "http://opengameart.org/content/15-vocal-male-strainhurtpainjump-sounds",
                "http://creativecommons.org/licenses/by-sa/3.0/",
                "By Alex Norberg. Pain sound effect");

            ContentTags["Sound/buttetslimeball"] = new ContentTag(
                "http://opengameart.org/content/4-projectile-launches",
                "http://creativecommons.org/licenses/by/3.0/",
                "By Jonas Weller. Plasma gun fire sound");

            ContentTags["Sound/pickUp"] = new ContentTag(
                "http://opengameart.org/content/3-heal-spells",
                "http://creativecommons.org/licenses/by/3.0/",
                "By SpellSmith. Heal sound effect");

            ContentTags["Sound/slash"] = new ContentTag(
                "http://opengameart.org/content/3-melee-sounds",
                "http://creativecommons.org/publicdomain/zero/1.0/",
                "By tunecraft. Sword slash sound effect");

            ContentTags["Sound/robotDeath"] = new ContentTag(
                "http://opengameart.org/content/9-sci-fi-computer-sounds-and-beeps",
                "http://creativecommons.org/licenses/by/3.0/",
                "By Jonas Weller. NPC death sound");

            ContentTags["Sound/monster_battle_sounds"] = new ContentTag(
                "http://opengameart.org/content/monster-battle-sounds",
                "http://creativecommons.org/licenses/by/3.0/",
                "By BlueHeron. NPC hurt sound");

            // Song entries are keyed by the file path that PlaySound compares against, not by a
            // content asset name.
            ContentTags["Content/Sound/menu.wav"] = new ContentTag(
                "http://opengameart.org/content/feeding-frenzy",
                "http://creativecommons.org/licenses/by-sa/3.0/",
                "By tunecraft. Main Menu song (first 15s)");

            ContentTags["Content/Sound/level1.wav"] = new ContentTag(
                "http://opengameart.org/content/high-tech-lab",
                "http://creativecommons.org/licenses/by-sa/3.0/",
                "By tunecraft. Level 1 song (first 15s)");
            
            ContentTags["Content/Sound/level2.wav"] = new ContentTag(
                "http://opengameart.org/content/pacman-clone-background-music",
                "http://creativecommons.org/licenses/by-sa/3.0/",
                "By tunecraft. Level 2 song (first 15s)");
            
            ContentTags["Sound/boom"] = new ContentTag(
                "http://opengameart.org/content/2-high-quality-explosions",
                "http://creativecommons.org/licenses/by/3.0/",
                "By Jonas Weller audio-studio.example. Explosion boom");
            
            ContentTags["Sound/tapped"] = new ContentTag(
                "http://opengameart.org/content/menu-selection-click",
                "http://creativecommons.org/licenses/by/3.0/",
                "By ClickMaker. Tap sound");
            
            ContentTags["Sound/ratchet"] = new ContentTag(
                "http://opengameart.org/content/68-workshop-sounds",
                "http://creativecommons.org/publicdomain/zero/1.0/",
                "By Dana Fields. Rachet sound");
        }

        /// <summary>
        /// Returns the shared dictionary itself, rebuilt on each call, so a reference kept from an
        /// earlier call sees the rebuilt contents.
        /// </summary>
        public static Dictionary<string, ContentTag> GetContentTags()
        {
            InitializeContentTags();
            return ContentTags;
        }

        /// <summary>
        /// Creates the single instance on first use. The content argument is used only on the first
        /// call and ignored afterwards.
        /// </summary>
        public static SoundManager GetInstance(ContentManager content)
        {
            return instance ?? (instance = new SoundManager(content));
        }

        public void PlayJumpSound()
        {
            PlaySoundEffect("Sound/jump");
        }

        public void PlayDeathSound()
        {
            PlaySoundEffect("Sound/death1");
        }

        public void PlayCrosshairSound()
        {
            PlaySoundEffect("Sound/crosshairToggleSound1");
        }

        public void PlaySpaceGunFire(Vector3 gunFirePos, Matrix playerWorldMaxtrix)
        {
            PlaySoundEffect("Sound/buttetslimeball");
        }

        public void PlayInjuredSound()
        {
            PlaySoundEffect("Sound/DamageSustained");
        }

        public void PlayPickUpSound()
        {
            PlaySoundEffect("Sound/pickUp");
        }

        public void PlaySlashSound()
        {
            PlaySoundEffect("Sound/slash");
        }

        public void PlayRobotDeathSound()
        {
            PlaySoundEffect("Sound/robotDeath");
        }

        public void PlayAIHurtSound()
        {
            PlaySoundEffect("Sound/monster_battle_sounds");
        }

        public void PlayExplosionBoomSound()
        {
            PlaySoundEffect("Sound/boom");
        }

        public void PlayButtonTappedSound()
        {
            PlaySoundEffect("Sound/tapped");
        }

        public void PlayButtonRatchetSound()
        {
            PlaySoundEffect("Sound/ratchet");
        }

        /// <summary>
        /// Shared by the per-effect methods and does nothing while sound is disabled. The indexer
        /// throws KeyNotFoundException for a name the constructor did not load. SoundEffect.Play
        /// starts an untracked playback on each call, so quick repeats overlap.
        /// </summary>
        private void PlaySoundEffect(string sound)
        {
            if (OptionsManager.IsSoundEnabled)
            {
                Sounds[sound].Play();
            }
        }

        /// <summary>
        /// Returns early when sound is off and leaves the flags unchanged, so a call made after
        /// sound is re-enabled still starts the song. Repeated calls while it is playing do
        /// nothing.
        /// </summary>
        public static void PlayLevelOneMusic()
        {
            if (!OptionsManager.IsSoundEnabled)
            {
                return;
            }
            if (!level1SongAlreadyPlaying)
            {
                level1Song.Play();
                level1SongAlreadyPaused = false;
            }
            level1SongAlreadyPlaying = true;
        }

        /// <summary>
        /// Repeated calls stop the song only once. It runs even when sound is disabled, which lets
        /// the IsSoundEnabled setter silence music.
        /// </summary>
        public static void PauseLevelOneMusic()
        {
            if (!level1SongAlreadyPaused)
            {
                level1Song.Stop();
                level1SongAlreadyPlaying = false;
            }
            level1SongAlreadyPaused = true;
        }

        /// <summary>
        /// Same flag pattern as the level one methods, applied to the menu song.
        /// </summary>
        public static void PlayMenuMusic()
        {
            if (!OptionsManager.IsSoundEnabled)
            {
                return;
            }
            if (!menuSongAlreadyPlaying)
            {
                menuSong.Play();
                menuSongAlreadyPaused = false;
            }
            menuSongAlreadyPlaying = true;
        }

        public static void PauseMenuMusic()
        {
            if (!menuSongAlreadyPaused)
            {
                menuSong.Stop();
                menuSongAlreadyPlaying = false;
            }
            menuSongAlreadyPaused = true;
        }

        /// <summary>
        /// Same flag pattern as the level one methods, applied to the level two song.
        /// </summary>
        public static void PlayLevelTwoMusic()
        {
            if (!OptionsManager.IsSoundEnabled)
            {
                return;
            }
            if (!level2SongAlreadyPlaying)
            {
                level2Song.Play();
                level2SongAlreadyPaused = false;
            }
            level2SongAlreadyPlaying = true;
        }

        public static void PauseLevelTwoMusic()
        {
            if (!level2SongAlreadyPaused)
            {
                level2Song.Stop();
                level2SongAlreadyPlaying = false;
            }
            level2SongAlreadyPaused = true;
        }

        /// <summary>
        /// Disposes each effect in the static dictionary, which holds the ones loaded by the
        /// constructor.
        /// </summary>
        public void Dispose()
        {
            foreach (var soundEffect in Sounds)
            {
                soundEffect.Value.Dispose();
            }
        }
    }
}
