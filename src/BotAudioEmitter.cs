/*
 * Holds the position and orientation that Bot's audio cues play from, set by Bot.Update while the
 * bot lives.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;

namespace Engine
{
    public class BotAudioEmitter : TransformObject
    {
        private Vector3 translation;
        private Matrix transform;

        public Vector3 Translation
        { get { return translation; } set { translation = value; } }
        public Matrix Transform
        { get { return transform; } set { transform = value; } }
    }
}
