/*
 * Plays a 3D cue through a freshly started AudioManager and checks that it sits at its emitter's
 * translation. After the emitter moves, a single Update of the manager must carry the cue to the
 * new spot. Dispose sits in finally so a failed assertion still releases the manager.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace Engine.Tests
{
    /// <summary>Where the audio manager places a 3D cue: a manager of its own, beside the game's.</summary>
    public class AudioRuleTests
    {
        /// <summary>
        /// The test reads back only Translation; Transform stays identity.
        /// </summary>
        class Emitter : TransformObject
        {
            public Vector3 Translation { get; set; }
            public Matrix Transform { get; set; }
        }

        [Fact]
        public void A3DCueIsPlacedAtItsEmitterAndFollowsIt()
        {
            GameHost.Start();
            AudioManager audio = new AudioManager(EngineGame.GetGame());
            audio.Initialize();
            try
            {
                Emitter emitter = new Emitter { Translation = new Vector3(100, 0, -50), Transform = Matrix.Identity };
                Cue cue = audio.Play3DCue("shot", emitter, true);
                Assert.Equal(emitter.Translation, cue.Position3D);

                emitter.Translation = new Vector3(120, 0, -50);
                audio.Update(new GameTime());
                Assert.Equal(emitter.Translation, cue.Position3D);
            }
            finally
            {
                audio.Dispose();
            }
        }
    }
}
