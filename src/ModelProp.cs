/*
 * Loads one model and places it at several positions described by a flat array of vector triples.
 * It builds one world matrix per placement, points every mesh part at the shared engine effect,
 * adds itself to the physics world and registers with the level system. Normal-map textures are
 * then loaded from the texture name. LoadLevel can drop each placement onto the heightmap. Draw
 * sets the technique, textures, view and projection once, then draws every tagged mesh for each
 * placement.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Engine
{
    public class ModelProp : LevelObject
    {
        Texture2D diffTex;
        Texture2D normTex;

        /// <summary>
        /// One world matrix per placement, built from each triple of input vectors.
        /// </summary>
        Matrix[] transform;      // pos, rot, scale
        /// <summary>
        /// Absolute bone transforms of the model, indexed by bone.
        /// </summary>
        Matrix[] modelTransform;

        Model model;

        bool useHeightmap;

        public Model GetModel
        {
            get { return model; }
        }

        /// <summary>
        /// Uses the model name as the texture name as well.
        /// </summary>
        public ModelProp(string name, ref Vector3[] t, bool useHeightmap, LevelObject o)
        {
            Set(name, name, ref t, useHeightmap, o);
        }

        public ModelProp(string name, string texname, ref Vector3[] t, bool useHeightmap, LevelObject o)
        {
            Set(name, texname, ref t, useHeightmap, o);
        }

        public void Set(string name, string texname, ref Vector3[] t, bool useHeightmap, LevelObject o)
        {
            //0. Assign the type
            base.Type = TYPE_RENDERABLE;
            base.Owner = o;

            this.useHeightmap = useHeightmap;

            //1. Load the model
            model = EngineGame.m_LevelAsset.Load<Model>("models\\" + name);

            //2. Create bone vector
            modelTransform = new Matrix[model.Bones.Count];

            //3. Copy the bone transforms
            model.CopyAbsoluteBoneTransformsTo(modelTransform);

            //4. Create the local model transform
            transform = new Matrix[t.Length / 3];

            int j = 0;

            // Each placement takes three vectors: position, rotation in degrees (X is pitch, Y is
            // yaw) and per-axis scale. Integer division drops any leftover entries, so a length of
            // 7 gives two placements.
            for (int i = 0; i < t.Length / 3; i++)
            {
                // Yaw comes first. The pitch axis is Up crossed with the yawed forward, which
                // stays horizontal. For example, a yaw of 90 turns UnitZ into (1,0,0), and Up ×
                // (1,0,0) gives (0,0,-1) as the pitch axis.
                Matrix.CreateRotationY(MathHelper.ToRadians(t[j + 1].Y), out transform[i]);

                Vector3 rotAxis = Vector3.Transform(Vector3.UnitZ, transform[i]);
                rotAxis = Vector3.Cross(Vector3.Up, rotAxis);

                transform[i] = transform[i] * Matrix.CreateFromAxisAngle(rotAxis,
                    MathHelper.ToRadians(t[j + 1].X));

                // Scale sits on the left, so with XNA's row vectors it applies before the
                // rotations.
                transform[i] = Matrix.CreateScale(t[j + 2]) * transform[i];

                // Sets the position last. The rotation and scale matrices have zero translation,
                // so this is the whole offset.
                transform[i].Translation = t[j];

                j += 3;
            }

            //5. Setup the model effect and mesh
            foreach (ModelMesh mesh in model.Meshes)
            {
                //Attach tag for quick access (ie. bound shpere, etc..)
                mesh.Tag = new MeshTag();
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                        // Every part shares the engine effect, so Draw must set its parameters
                        // before each mesh.Draw.
                        part.Effect = EngineGame.m_Effect;
                    }
            }

            //5. Insert this prop as an object into the world
            PhysicsWorld.AddObjectToWorld(this, ref transform);

            //6. Register with the level system
            EngineGame.RegisterLevelSystem(this);

            //7. Load textures
            if (IsRenderable)
            {
                // The normal map is expected under the same name with a "_norm" suffix.
                diffTex = EngineGame.m_LevelAsset.Load<Texture2D>("textures\\" + texname);
                normTex = EngineGame.m_LevelAsset.Load<Texture2D>("textures\\" + texname + "_norm");
            }
        }

        public void Initialize()
        {
            //Method used when purely physical only

            EngineGame.RegisterLevelSystem(this);

            if (initialized == false)
            {
                initialized = true;
            }
        }

        public void LoadContent()
        {

        }

        static bool initialized = false;

        public override void LoadLevel()
        {
            // Placements built without the heightmap keep their given heights. This override
            // doesn't call base, so LeveLoaded is left unchanged.
            if (!useHeightmap) return;

            Vector3 normal = Vector3.Zero;

            //Set the model y values to coincide with the heightmap
            for (int i = 0; i < transform.Length; i++)
            {
                Vector3 v = transform[i].Translation;
                // Replaces only Y with the terrain height under the placement. The returned normal
                // is discarded.
                v.Y = heightmap.GetHeight(ref v, out normal);

                transform[i].Translation = v;
            }
        }

        public void Update(GameTime gameTime)
        {

        }

        public void Draw(player playerRef, int qIndex)
        {
            if (!IsRenderable)
            {
                return;
            }

            //1. Do global model setup
            EngineGame.m_Effect.CurrentTechnique = EngineGame.m_EffectParams.T_NormalMapping;
            EngineGame.m_EffectParams.Texture0.SetValue(diffTex);
            EngineGame.m_EffectParams.Texture1.SetValue(normTex);

            // The view comes from the player's qBuffer entry at qIndex.
            EngineGame.m_EffectParams.matView.SetValue(playerRef.qBuffer[qIndex].view);
            EngineGame.m_EffectParams.matProj.SetValue(playerRef.m_Projection);

            //2. Loop through all the models and draw
            for (int i = 0; i < transform.Length; i++)
            {
                //3. Draw the model meshes
                foreach (ModelMesh mesh in model.Meshes)
                {
                    if (((MeshTag)mesh.Tag).render)
                    {
                        // The bone transform applies first, then the placement's world matrix.
                        Matrix world = modelTransform[mesh.ParentBone.Index] * transform[i];

                        EngineGame.m_EffectParams.matWorld.SetValue(world);

                        mesh.Draw();
                    }
                }
            }
        }
    }
}
