using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace AllaVel
{
    /// <summary>
    /// A piece of music played from a WAV file through MonoGame audio. The file is read on the
    /// first Play.
    /// </summary>
    public class Song
    {
        private readonly string fileName;
        private SoundEffectInstance instance;

        public Song(string fileName)
        {
            this.fileName = fileName;
        }

        public bool Loop { get; set; }

        public void Play()
        {
            if (instance == null)
            {
                using (Stream stream = TitleContainer.OpenStream(fileName))
                {
                    instance = SoundEffect.FromStream(stream).CreateInstance();
                }
                instance.IsLooped = Loop;
            }
            instance.Play();
        }

        public void Stop()
        {
            if (instance != null)
            {
                instance.Stop();
            }
        }
    }
}
