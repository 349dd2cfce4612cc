/*
 * Stores a translation vector and a transform matrix for a weapon audio emitter as plain
 * properties, with no derived values and no checks on either.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace Engine
{
    public class WeaponAudioEmitter : TransformObject
    {
        private Vector3 translation;

        public Vector3 Translation
        {
            get { return translation; }
            set { translation = value; }
        }

        private Matrix transform;

        public Matrix Transform
        {
            get { return transform; }
            set { transform = value; }
        }
    }
}
