/*
 * Turns a skinned model's bones into a mass-spring rig: each bone translation is a point, and a
 * fixed table of 30 index pairs links points with springs. Initialize allocates the arrays from
 * the bind pose and takes rest lengths from it, so it must run before Set or Update. Set reloads
 * points and rest lengths from the current bone transforms and raises bones 15 and 16. Update
 * drops the points, clamps them above the terrain, relaxes the springs and writes the translations
 * back into the caller's array.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;

namespace Engine
{
    public class SpringMeshObject
    {
        private struct Spring
        {
            public int p0;              //point index 0
            public int p1;              //point index 1
            public float restLen;       //spring rest length
        }
        private struct SpringRig
        {
            public int numSprings;
            public int numPoints;
            public int bone;
            public Vector3[] p;
            public Matrix[] t;
            public Spring[] s;
        }
        private static int NumSprings = 30;
        /// <summary>
        /// Consecutive pairs of bone indices; the highest index is 16, so the model needs at least
        /// 17 bones.
        /// </summary>
        private static int[] springs =
        {
            1, 4,   1, 15,  1, 9,   1, 0,   1, 12,
            4, 9,   4, 0,   4, 15,  4, 12,  0, 7,
            7, 8,   8, 15,  9, 15,  12, 15, 16, 15,
            1, 3,   4, 6,   9, 11,  12, 14, 9, 10,
            10, 11, 12, 13, 13, 14, 1, 2,   2, 3,
            4, 5,   5, 6,   3, 6,   9, 3,   6, 12,
        };
        private SpringRig springRig;

        public void Initialize(Model m)
        {
            SkinningData data = m.Tag as SkinningData;
            int i = 0;
            springRig.s = new Spring[NumSprings];
            springRig.numSprings = NumSprings;
            for (int s = 0; s < NumSprings; s++ )
            {
                springRig.s[s].p0 = springs[i++];
                springRig.s[s].p1 = springs[i++];
            }
            springRig.p = new Vector3[data.BindPose.Count];
            springRig.t = new Matrix[data.BindPose.Count];
            springRig.numPoints = data.BindPose.Count;
            for (int l = 0; l < springRig.numPoints; l++)
            {
                springRig.p[l] = data.BindPose[l].Translation;
                springRig.t[l] = data.BindPose[l];
            }
            
            // Rest lengths are the bind-pose distances between each pair.
            for(int k = 0; k < NumSprings; ++k)
            {
                Vector3 vec = springRig.p[springRig.s[k].p0] - springRig.p[springRig.s[k].p1];
                springRig.s[k].restLen = vec.Length();
            }
            
        }

        public void Set(Matrix[] boneTransforms)
        {
            for (int l = 0; l < springRig.numPoints; l++)
            {
                springRig.p[l] = boneTransforms[l].Translation;
                springRig.t[l] = boneTransforms[l];
            }

            for (int i = 0; i < springRig.numSprings; ++i)
            {
                Vector3 vec = springRig.p[springRig.s[i].p0] - springRig.p[springRig.s[i].p1];
                springRig.s[i].restLen = vec.Length();
            }

            // The raise comes after rest lengths are taken, so springs touching bones 15 and 16
            // start stretched and Update pulls them back.
            springRig.p[16].Y += 120.0f;
            springRig.t[16].Translation = springRig.p[16];
            springRig.p[15].Y += 120.0f;
            springRig.t[15].Translation = springRig.p[15];
        }

        public void Update(GameTime gameTime, Matrix[] boneTransforms)
        {
            //Apply Force
            float eTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.1f;
            // Points fall by eTime each frame with no velocity; a 16 ms frame gives 1.6 units.
            for (int j = 0; j < springRig.numPoints; ++j)
            {
                springRig.p[j] -= Vector3.UnitY * eTime;
                Vector3 groundNormal;
                // Keeps each point at least 8 units above the terrain height.
                float height = heightmap.GetHeight(ref springRig.p[j], out groundNormal) + 8.0f;
                if (springRig.p[j].Y < height)
                {
                    springRig.p[j].Y = height;
                }
            }
            //test constrain
            for (int i = 0; i < 3; ++i)
            {
                // Three relaxation passes, since fixing one spring disturbs its neighbours.
                for (int k = 0; k < springRig.numSprings; ++k)
                {
                    Vector3 vec = springRig.p[springRig.s[k].p1] - springRig.p[springRig.s[k].p0];
                    float currLen = vec.Length();
                    // Each end moves half the error: with rest 10 and current 12, delta is 2/12,
                    // so each end moves 1 unit and the length returns to 10.
                    float delta = (currLen - springRig.s[k].restLen) / currLen;
                    springRig.p[springRig.s[k].p0] += vec * 0.5f * delta;
                    springRig.p[springRig.s[k].p1] -= vec * 0.5f * delta;
                }
            }
           
            for (int j = 0; j < springRig.numPoints; ++j)
            {
                // Only the translation changes; each bone's rotation stays as last set by
                // Initialize or Set.
                springRig.t[j].Translation = springRig.p[j];

                boneTransforms[j] = springRig.t[j];
            }
        }
    }
}
