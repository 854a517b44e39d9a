using System.IO;
using ComponentFramework.Core;
using IrrKlang;

namespace ComponentFramework.Components
{
    public interface ISoundPlayerService : IService
    {
        /// <summary>
        /// Gives the sound source of a file in the content folder.
        /// </summary>
        ISoundSource Load(string file);

        /// <summary>
        /// Plays the source once, now.
        /// </summary>
        ISound Play(ISoundSource source);

        /// <summary>
        /// Gives a sound that starts paused, to be set up and then unpaused.
        /// </summary>
        ISound GetSound(ISoundSource source, bool looped, bool enableSoundEffects);
    }

    [AutoLoad]
    class SoundPlayer : Component, ISoundPlayerService
    {
        readonly ISoundEngine engine = new ISoundEngine();

        public SoundPlayer(ICore core) : base(core)
        {
            Order = -100;
        }

        public ISoundSource Load(string file)
        {
            return engine.AddSoundSourceFromFile(Path.Combine(Core.ContentRoot, file));
        }

        public ISound Play(ISoundSource source)
        {
            return engine.Play2D(source, false, false, false);
        }

        public ISound GetSound(ISoundSource source, bool looped, bool enableSoundEffects)
        {
            return engine.Play2D(source, looped, true, enableSoundEffects);
        }
    }
}
