/*
 * Holds a cue name, the transform the sound comes from and a 3D flag. Play passes all three to the
 * game's shared AudioManager.Play3DCue.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
namespace Engine
{
    public class AudioCue
    {
        public bool Is3DSound;
        public string soundName;
        public TransformObject emitter;

        public AudioCue(string cueName, TransformObject source, bool is3D)
        {
            soundName = cueName;
            emitter = source;
            Is3DSound = is3D;
        }

        public void Play()
        {
            EngineGame.audioManager.Play3DCue(soundName, emitter, Is3DSound);
        }
    }
}
