using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
namespace Engine
{
    /// <summary>
    /// Stores a cue name and its source object for playback later through the shared audio manager.
    /// </summary>
    public class AudioCue
    {
        public bool Is3DSound;
        public string soundName;
        public TransformObject emitter;

        public AudioCue(string s, TransformObject e, bool a)
        {
            soundName = s;
            emitter = e;
            Is3DSound = a;
        }

        public void Play()
        {
            EngineGame.audioManager.Play3DCue(soundName, emitter, Is3DSound);
        }
    }
}
