/*
 * Simulates one rigid box-shaped body on heightmap terrain, driving a position and transform owned
 * by the caller. Construction picks a mesh tag, and Set resets all force, velocity and rotation
 * state before InitializeMoments fills a diagonal inverse inertia matrix. Each Update adds the
 * pending force kForce (applied at kForceOffset) to the accumulated force and torque. It then adds
 * penalty forces where box corners sink below the terrain, runs eight gravity-and-Integrate
 * substeps, clears the accumulators and rebuilds the transform. Integrate reads the accumulators
 * through CurrentForce and CurrentTorque, which add damping proportional to velocity.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace Engine
{
    public class DynamicPhysics
    {
        public Vector3 kForceOffset;
        public Vector3 kForce;
        public float elasticity;
        public float mass;
        public Vector3 velocity;
        public Vector3 constantForce;
        public Vector3 angularMomentum;
        public Vector3 angularVelocity;
        public Vector3 constantTorque;
        public Quaternion rotate;
        public Matrix momentsInverse;
        public Matrix worldMomentsInverse;
        public MeshTag physicsObject;
        public DynamicPhysics(MeshTag m)
        {
            Set(m);
        }
        /// <summary>
        /// Uses the first mesh whose tag is OOBB with a non-EMPTY material, copying the mesh name
        /// into the tag; if no mesh matches, Set never runs and every field keeps its default,
        /// including a null physicsObject and zero mass.
        /// </summary>
        public DynamicPhysics(Model m)
        {
            MeshTag tag;
            foreach (ModelMesh mesh in m.Meshes)
            {
                tag = (mesh.Tag as MeshTag);
                if (tag.type == CollisionType.OOBB && tag.materialType != MaterialType.EMPTY)
                {
                    tag.name = mesh.Name;
                    Set(tag);
                    break;
                }
            }
        }
        public void Set(MeshTag m)
        {
            physicsObject = m;
            // Both start at (1,1,1), so the first Update applies a force of (1,1,1) and a torque
            // of Cross((1,1,1),(1,1,1)), which is zero.
            kForceOffset = new Vector3(1.0f, 1.0f, 1.0f);
            kForce =  new Vector3(1.0f, 1.0f, 1.0f);
            mass = 1.0f;
            elasticity = 0.5f;
            velocity = Vector3.Zero;
            constantForce = Vector3.Zero;
            angularMomentum = Vector3.Zero;
            angularVelocity = Vector3.Zero;
            constantTorque = Vector3.Zero;
            rotate = Quaternion.Identity;
            momentsInverse = Matrix.Identity;
            worldMomentsInverse = Matrix.Identity;
            InitializeMoments();
        }
        public void InitializeMoments()
        {
            momentsInverse = Matrix.Identity;
            // Each diagonal entry is mass/6, so the default mass of 1 gives about 0.1667; changing
            // mass later has no effect here until InitializeMoments runs again.
            momentsInverse.M11 = (1.0f / 12.0f) * mass * 2.0f;
            momentsInverse.M22 = (1.0f / 12.0f) * mass * 2.0f;
            momentsInverse.M33 = (1.0f / 12.0f) * mass * 2.0f;
            worldMomentsInverse = momentsInverse;
        }
        public void Update(float eTime, ref Vector3 translation, ref Matrix transform)
        {
            // Each of the eight substeps uses this scaled step, so one Update advances 0.8 × eTime
            // in total; for example, 0.016 becomes 0.0016 per substep.
            eTime *= .1f;
            constantForce += kForce;
            constantTorque += Vector3.Cross(kForceOffset, kForce);


            //Apply Force
            Vector3 terrainNormal;
            Vector3 pos = translation; pos.Y = heightmap.GetHeight(ref translation, out terrainNormal);

            // Maps box corners from mesh space through the tag transform, then through the body
            // transform passed in.
            Matrix m = physicsObject.transform * transform;

            //Apply Collision
            Vector3[] pts = new Vector3[8];
            // Builds the eight box corners from the box minimum and maximum: indices 0–3 take the
            // minimum Z, indices 4–7 the maximum Z, and X and Y are mixed per index.
            pts[0] = physicsObject.aabb.Min;
            pts[1] = pts[0];
            pts[2] = pts[0];
            pts[3] = pts[0];
            pts[4] = physicsObject.aabb.Max;
            pts[5] = pts[4];
            pts[6] = pts[4];
            pts[7] = pts[4];
            pts[1].X = pts[4].X;
            pts[2].Y = pts[4].Y;
            pts[3].X = pts[4].X;
            pts[3].Y = pts[4].Y;
            pts[5].X = pts[0].X;
            pts[6].Y = pts[0].Y;
            pts[7].X = pts[0].X;
            pts[7].Y = pts[0].Y;
            for (int i = 0; i < 8; ++i)
            {
                pts[i] = Vector3.Transform(pts[i], m);
                pos.Y = heightmap.GetHeight(ref pts[i], out terrainNormal);
                if (pts[i].Y < pos.Y)
                {
                    // The push is twice the penetration depth, so a corner 0.5 below the ground
                    // adds 1.0 × terrainNormal; the torque arm is the unit direction from the body
                    // origin to the corner.
                    float push = (pos.Y - pts[i].Y) * 2.0f;
                    pts[i] -= translation;
                    pts[i].Normalize();
                    constantForce += push * terrainNormal;
                    constantTorque += Vector3.Cross(pts[i], push * terrainNormal);
                }
            }

            // Gravity moves the translation directly by 8 × step each substep rather than changing
            // velocity.
            for (int i = 0; i < 8; ++i)
            {
                //Apply Gravity
                translation.Y -= 8.0f * eTime;
                //Integrate Movement
                Integrate(eTime, ref translation, ref transform);
            }
            

            // Forces persist only for one Update, so the caller must set kForce again for another
            // push.
            kForce = Vector3.Zero;
            kForceOffset = new Vector3(0.0f, 0.0f, 0.0f);
            constantForce = Vector3.Zero;
            constantTorque = Vector3.Zero;
            // Rebuilds the transform from rotation and translation only, dropping any scale in the
            // incoming matrix.
            transform = Matrix.CreateFromQuaternion(rotate);
            transform.Translation = translation;
        }
        /// <summary>
        /// Explicit Euler step: position moves with the old velocity before velocity takes the new
        /// acceleration, and the rotation is advanced by a quaternion derivative and renormalized.
        /// </summary>
        public void Integrate(float eTime, ref Vector3 translation, ref Matrix transform)
        {
            Vector3 acceleration = (1.0f/mass)*CurrentForce(translation, velocity, rotate, angularVelocity);
            translation += eTime * velocity;
            velocity += eTime * acceleration;

            Vector3 torque = CurrentTorque(translation, velocity, rotate, angularVelocity);
            Quaternion spin = new Quaternion(angularVelocity, 1);
            rotate += Quaternion.Multiply(Quaternion.Multiply(spin, rotate), 0.5f * eTime);
            rotate.Normalize();

            angularMomentum += eTime * torque;
            Matrix rot = Matrix.CreateFromQuaternion(rotate);
            rot.Translation = Vector3.Zero;
            // Rotates the inverse inertia into world space; because InitializeMoments sets all
            // three diagonal entries equal, the result equals momentsInverse for any rotation.
            worldMomentsInverse = rot * momentsInverse * Matrix.Transpose(rot);
            worldMomentsInverse.Translation = Vector3.Zero;
            angularVelocity = Vector3.Transform(angularMomentum, worldMomentsInverse);
        }
        /// <summary>
        /// Only constantForce and v are used; damping is -2·mass·v, so for mass 1 and velocity
        /// (0,3,0) it adds (0,-6,0).
        /// </summary>
        public Vector3 CurrentForce(Vector3 p, Vector3 v, Quaternion q, Vector3 a)
        {
            Vector3 force = constantForce;
            force -= 2.0f * mass * v;
            return force;
        }
        /// <summary>
        /// Torque damping is -16·mass times the angular velocity argument.
        /// </summary>
        public Vector3 CurrentTorque(Vector3 p, Vector3 v, Quaternion q, Vector3 a)
        {
            Vector3 torque = constantTorque;
            torque -= 16.0f * mass * a;
            return torque;
        }
    }
}
