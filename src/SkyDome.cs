/*
 * Draws a textured dome model that stays centred on the viewer and slowly turns about the vertical
 * axis. Initialize must run first. It loads the model and texture into static fields, caches the
 * bone transforms and points every mesh part at the shared effect from EngineGame. Draw then
 * selects the sky technique, binds the texture, and gives each mesh a world matrix and a copy of
 * it without translation before drawing.
 */
namespace Engine
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;

    public class SkyDome
    {
        public static int RENDER_PASS_NORMAL = 1;
        public static int RENDER_PASS_REFLECT = 2;
        public static Model m_Dome;
        public static Texture2D m_DomeTex;
        /// <summary>
        /// Absolute bone transforms indexed by bone index, filled once in Initialize; Draw looks up
        /// each mesh's parent bone here.
        /// </summary>
        public static Matrix[] m_DomeTransforms;
        private static float rotateAngle = 0f;
        private static Color colors = new Color(0xff, 0xff, 0xff, 0xff);

        public void Initialize()
        {
            m_Dome = Menu.content.Load<Model>(@"models\skydome\skydome");
            m_DomeTex = Menu.content.Load<Texture2D>(@"textures\skydome\360_02");
            m_DomeTransforms = new Matrix[m_Dome.Bones.Count];
            m_Dome.CopyAbsoluteBoneTransformsTo(m_DomeTransforms);
            foreach (ModelMesh mesh in m_Dome.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    part.Effect = EngineGame.m_Effect;
                }
            }
        }

        public void Draw(GameTime gameTime, Vector3 eyePos, int renderPass)
        {
            // Turns 5E-06 radians per millisecond, about one full turn every 21 minutes.
            rotateAngle += (float)gameTime.ElapsedRealTime.TotalMilliseconds * 5E-06f;
            Matrix transform = Matrix.CreateRotationY(rotateAngle);
            // Placing the dome at the eye position keeps the viewer at its centre, so moving never
            // brings the camera nearer the sky.
            transform.Translation = eyePos;
            EngineGame.m_Effect.CurrentTechnique = EngineGame.m_EffectParams.T_SkyDome;
            EngineGame.m_EffectParams.Texture2.SetValue(m_DomeTex);
            // With the viewer inside the dome, both face windings are drawn so the inner surface
            // is not culled away.
            EngineGame.GetDevice().RenderState.CullMode = CullMode.None;
            foreach (ModelMesh mesh in m_Dome.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    if (effect != null)
                    {
                        Matrix world = m_DomeTransforms[mesh.ParentBone.Index] * transform;
                        EngineGame.m_EffectParams.matWorld.SetValue(world);
                        // matRotation gets the same bone-and-spin matrix with its translation
                        // cleared, so it carries orientation only.
                        world.Translation = Vector3.Zero;
                        EngineGame.m_EffectParams.matRotation.SetValue(world);
                        EngineGame.m_Effect.CommitChanges();
                    }
                }
                mesh.Draw();
            }
        }
    }
}
