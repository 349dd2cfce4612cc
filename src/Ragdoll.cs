/*
 * Builds a jointed physics body for a character in a BEPUphysics space and moves poses between it
 * and a skinned skeleton's matrix array. The constructor creates twelve bodies, joins them with
 * limited joints, adds both to the space, and precomputes seventeen bind-pose skin matrices with
 * their inverses. SetBonePose copies a skeleton pose into the bodies and gives them starting
 * velocities. Update then reads the simulated bodies back into the skeleton array. Joints leave
 * and re-enter the space under the engine's physics mutex, and removal takes two steps:
 * ScheduleRemove sets a flag and Remove acts on it.
 */
using System;
using System.Collections.Generic;
using BEPUphysics;
using BEPUphysics.Entities;
using Microsoft.Xna.Framework;
using BEPUphysics.Constraints;



namespace Engine
{
    /// <summary>
    /// The bones, joints and both skin-matrix lists are filled once by the constructor. Their fixed
    /// order is what boneMap, boneMapMakeup, boneMasses and hitBoneMapping index into, so
    /// reordering any list means changing all of those tables together.
    /// </summary>
    public class Ragdoll
    {
        
        public float life = 0.0f;
        public Bot owner = null;
        /// <summary>
        /// The space the constructor added everything to; Add and Remove use it for the joints. The
        /// test path leaves it null.
        /// </summary>
        private Space curSpace = null;

        /// <summary>
        /// True while the joints are in the space; SetBonePose calls Add when it is false.
        /// </summary>
        public bool IsSovlersAddedToSpace = false;
        /// <summary>
        /// Set by ScheduleRemove and acted on by the next Remove call; both Remove and Add clear
        /// it.
        /// </summary>
        public bool IsSolverScheduledForRemove = false;

        /// <summary>
        /// Static scratch reference shared by every instance and used by Update, GoInActive and
        /// SetBonePose, so those must not run on two ragdolls at once from different threads.
        /// </summary>
        static Entity tmpBone;

        ////////////////////BONES/////////////////////////////////////////////
        static private int[] boneMap = new int[] { 0, 7, 8, 15, 9, 10, 12, 13, 1, 2, 4, 5 };
        /// <summary>
        /// Together with boneMap, maps a body index to skeleton matrix indices. boneMap gives the
        /// main target for each of the 12 bodies, and a non-negative entry here gives a second
        /// target filled from the next skin slot. Bodies 3, 5, 7, 9 and 11 have one, so 12 + 5 = 17
        /// skeleton matrices are written.
        /// </summary>
        static private int[] boneMapMakeup = new int[] { -1, -1, -1, 16, -1, 11, -1, 14, -1, 3, -1, 6 };
        /// <summary>
        /// Seventeen bind-pose matrices in skin-slot order: one per body, with a makeup body's
        /// extra slot right after its own. Each translation is an offset in the body's local frame.
        /// </summary>
        List<Matrix> skinTransforms = new List<Matrix>();
        /// <summary>
        /// Inverses of skinTransforms in the same slot order, used by SetBonePose.
        /// </summary>
        List<Matrix> inversSkinTransforms = new List<Matrix>();

        /// <summary>
        /// Masses in body order; the constructor passes entry k to the k-th body it adds.
        /// </summary>
        static private float[] boneMasses = new float[] { 20, 15, 20, 7, 6, 5, 6, 4, 10, 7, 10, 7 };

        /// <summary>
        /// The 12 simulated bodies in this order: spine1, body, spine2, head, right upper and lower
        /// arm, left upper and lower arm, right upper and lower leg, left upper and lower leg. The
        /// test path fills it with 17 other bodies.
        /// </summary>
        public List<Entity> bones = new List<Entity>();
        /// <summary>
        /// Every joint and limit from the constructor, kept so Add and Remove can move them as a
        /// group while the bodies stay in the space.
        /// </summary>
        public List<SolverUpdateable> joints = new List<SolverUpdateable>();



        /// <summary>
        /// Indexed by the int value of the bot's hitBone and yields an index into bones. With 17
        /// entries, hitBone has to be in 0..16; every value is in 0..11.
        /// </summary>
        static private int[] hitBoneMapping = new int[] { 0, 10, 11, 11, 8, 9, 9, 1, 2, 6, 7, 7, 4, 5, 5, 3, 3 };
        //         0 - spine 1
        //         1 - body
        //         2 - left upper leg
        //         3 - left foot
        //         4 - left lower leg
        //         5 - right upper leg
        //         6 - right foot
        //         7 - right lower leg
        //         8 - right upper arm
        //         9 - right lower arm
        //        10 - left upper arm
        //        11 - left lower arm
        //        12 - head
        //        13 - neck
        //        14 - hat
        //        15 - left hand
        //        16 - right hand
        ////////////////////BONES/////////////////////////////////////////////




        public Ragdoll(Space space, Matrix worldTransform, bool test, CollisionGroup collisionGroup)
        {
            // The test path builds a separate 17-body layout with no joints, collision rules or
            // skin matrices. It returns before curSpace or the joint flags are set.
            if (test)
            {
                SetTest(space, worldTransform);
                return;
            }

            curSpace = space;

            //Set up the bodies.
            Box spine1 = new Box(new Vector3(0, 0, 0), 10.5f, 5, 6.25f, boneMasses[0]);
            // Torso parts are stacked along Y from spine1 at the origin. For example, body's
            // center is at y 7.5 with height 9.5, so its bottom at 2.75 sits just above spine1's
            // top at 2.5. The whole layout is moved into the world later by worldTransform.
            Box body = new Box(spine1.centerPosition + new Vector3(0, 7.5f, 0), 8.5f, 9.5f, 5.5f, boneMasses[1]);
            Box spine2 = new Box(body.centerPosition + new Vector3(0, 7.5f, 0), 11, 7.5f, 6, boneMasses[2]);
            // The head sphere is centered at y 25.5 with radius 3.75, so its lowest point is at
            // 21.75.
            Sphere head = new Sphere(spine2.centerPosition + new Vector3(0, 10.5f, 0), 3.75f, boneMasses[3]);

            //Right Arm
            Box upperR = new Box(spine2.centerPosition + new Vector3(-12.5f, 2.5f - 1.25f, 0), 9.5f, 5 - 2.25f, 5 - 2.25f, boneMasses[4]);
            // Along X from spine2's center, the upper arm spans -7.75 to -17.25 and the lower arm
            // -17.75 to -34.25, leaving a 0.5 gap between them.
            Box lowerR = new Box(upperR.centerPosition + new Vector3(-13.5f, 0, 0), 16.5f, 5 - 2.5f, 5 - 2.5f, boneMasses[5]);

            //Left Arm
            Box upperL = new Box(spine2.centerPosition + new Vector3(12.5f, 2.5f - 1.25f, 0), 9.5f, 5 - 2.25f, 5 - 2.25f, boneMasses[6]);
            Box lowerL = new Box(upperL.centerPosition + new Vector3(13.5f, 0, 0), 16.5f, 5 - 2.5f, 5 - 2.5f, boneMasses[7]);

            //Right Leg
            Box upperRL = new Box(spine1.centerPosition + new Vector3(-4.25f, -10.75f, 0), 2.75f + 1, 20 - 6, 2.75f + 1, boneMasses[8]);
            // The thigh spans y -3.75 to -17.75 and the shin's top is at -19.125, so there is a
            // gap of 1.375; the shin is also shifted 1 toward -Z.
            Box lowerRL = new Box(upperRL.centerPosition + new Vector3( 0, -18.75f, -1), 3.00f + 0.5f, 20.75f, 3.00f + 0.25f, boneMasses[9]);


            //Left Leg
            Box upperLL = new Box(spine1.centerPosition + new Vector3(4.25f, -10.75f, 0), 2.75f + 1, 20 - 6, 2.75f + 1, boneMasses[10]);
            Box lowerLL = new Box(upperLL.centerPosition + new Vector3(0, -18.75f, -1), 3.00f +0.5f, 20.75f, 3.00f + 0.25f, boneMasses[11]);

            bones.Add(spine1);
            bones.Add(body);
            bones.Add(spine2);
            bones.Add(head);

            bones.Add(upperR);
            bones.Add(lowerR);
            bones.Add(upperL);
            bones.Add(lowerL);


            bones.Add(upperRL);
            bones.Add(lowerRL);
            bones.Add(upperLL);
            bones.Add(lowerLL);


            // These entries stop collisions between bodies that meet at a joint. Each thigh is
            // also excluded against body, and the spine2–head pair is entered from both sides.
            spine1.collisionRules.specificEntities.Add(body, CollisionRule.NoBroadPhase);
            body.collisionRules.specificEntities.Add(spine2, CollisionRule.NoBroadPhase);
            
            spine2.collisionRules.specificEntities.Add(head, CollisionRule.NoBroadPhase);
            head.collisionRules.specificEntities.Add(spine2, CollisionRule.NoBroadPhase);

            spine2.collisionRules.specificEntities.Add(upperR, CollisionRule.NoBroadPhase);
            upperR.collisionRules.specificEntities.Add(lowerR, CollisionRule.NoBroadPhase);

            spine2.collisionRules.specificEntities.Add(upperL, CollisionRule.NoBroadPhase);
            upperL.collisionRules.specificEntities.Add(lowerL, CollisionRule.NoBroadPhase);

            spine1.collisionRules.specificEntities.Add(upperRL, CollisionRule.NoBroadPhase);
            upperRL.collisionRules.specificEntities.Add(lowerRL, CollisionRule.NoBroadPhase);
            upperRL.collisionRules.specificEntities.Add(body, CollisionRule.NoBroadPhase);


            spine1.collisionRules.specificEntities.Add(upperLL, CollisionRule.NoBroadPhase);
            upperLL.collisionRules.specificEntities.Add(lowerLL, CollisionRule.NoBroadPhase);
            upperLL.collisionRules.specificEntities.Add(body, CollisionRule.NoBroadPhase);



            //Create a BallSocketHinge between the body and torso.
            BallSocketJoint spine1BodyBallJoint = new BallSocketJoint(spine1, body, spine1.centerPosition + new Vector3(0,0.025f,0));

            // Twist and swing of the lower spine are held to Pi/6, 30 degrees, around the shared
            // Up axis; the same limits apply between body and spine2.
            TwistLimit spine1BodyTwist = new TwistLimit(spine1, body, Vector3.Up, Vector3.Up, -MathHelper.Pi / 6, MathHelper.Pi / 6);
            SwingLimit spine1BodySwing = new SwingLimit(spine1, body, Vector3.Up, Vector3.Up, -MathHelper.Pi / 6);

            BallSocketJoint bodySpine2BallJoint = new BallSocketJoint(body, spine2, body.centerPosition + new Vector3(0, 6.25f, 0));
            
            TwistLimit bodySpine2Twist = new TwistLimit(body, spine2, Vector3.Up, Vector3.Up, -MathHelper.Pi / 6, MathHelper.Pi / 6);
            SwingLimit bodySpine2Swing = new SwingLimit(body, spine2, Vector3.Up, Vector3.Up, -MathHelper.Pi / 6);

            BallSocketJoint spine2HeadBallJoint = new BallSocketJoint(spine2, head, spine2.centerPosition + new Vector3(0, 6.25f, 0));

            // The neck allows PiOver4/2, 22.5 degrees, of twist and swing, tighter than the
            // spine's 30.
            TwistLimit spine2HeadTwist = new TwistLimit(spine2, head, Vector3.Up, Vector3.Up, -MathHelper.PiOver4/2, MathHelper.PiOver4/2);
            SwingLimit spine2HeadSwing = new SwingLimit(spine2, head, Vector3.Up, Vector3.Up, -MathHelper.PiOver4/2);
            
            
            //Create a BallSocketHinge for the right arm.
            BallSocketJoint upperRBallJoint = new BallSocketJoint(spine2, upperR, spine2.centerPosition + new Vector3(-5 - 2.5f, 2.5f, 0));
            // The shoulder anchor at x -7.5 lies between spine2's side at -5.5 and the upper arm's
            // inner end at -7.75. Swing is an ellipse of PiOver4 both ways around Right, and twist
            // runs from -PiOver2 to PiOver4. The left arm uses PiOver4 and PiOver2 swing with
            // symmetric PiOver4 twist.
            EllipseSwingLimit upperRBallJointSwingLimit = new EllipseSwingLimit(spine2, upperR, Vector3.Right, MathHelper.PiOver4, MathHelper.PiOver4);
            TwistLimit upperRTwisLimit = new TwistLimit(spine2, upperR, Vector3.Right, Vector3.Right, -MathHelper.PiOver2, MathHelper.PiOver4);
            // The elbow is a swivel hinge about Up, placed 7 out from the upper arm's center, with
            // twist held to ±Pi/12 (15 degrees). Its bend range is 0..PiOver2 here and -PiOver2..0
            // on the left.
            SwivelHingeJoint upperRLowerRHingeJoint = new SwivelHingeJoint(upperR, lowerR, upperR.centerPosition + new Vector3(-7, 0, 0), Vector3.Up);
            upperRLowerRHingeJoint.hingeLimit.isActive = true;
            upperRLowerRHingeJoint.twistLimit.isActive = true;
            upperRLowerRHingeJoint.twistLimit.minimumAngle = -MathHelper.Pi / 6 / 2;
            upperRLowerRHingeJoint.twistLimit.maximumAngle = MathHelper.Pi / 6 / 2;
            upperRLowerRHingeJoint.hingeLimit.minimumAngle = 0;
            upperRLowerRHingeJoint.hingeLimit.maximumAngle = MathHelper.PiOver2;
            


            //Create a BallSocketHinge for the left arm.
            BallSocketJoint upperLBallJoint = new BallSocketJoint(spine2, upperL, spine2.centerPosition + new Vector3(5 + 2.5f, 2.5f, 0));
            EllipseSwingLimit upperLBallJointSwingLimit = new EllipseSwingLimit(spine2, upperL, Vector3.Left, MathHelper.PiOver4, MathHelper.PiOver2);
            TwistLimit upperLTwisLimit = new TwistLimit(spine2, upperL, Vector3.Left, Vector3.Left, -MathHelper.PiOver4, MathHelper.PiOver4);
            SwivelHingeJoint upperLLowerLHingeJoint = new SwivelHingeJoint(upperL, lowerL, upperL.centerPosition + new Vector3(7, 0, 0), Vector3.Up);
            upperLLowerLHingeJoint.hingeLimit.isActive = true;
            upperLLowerLHingeJoint.twistLimit.isActive = true;
            upperLLowerLHingeJoint.twistLimit.minimumAngle = -MathHelper.Pi / 6 / 2;
            upperLLowerLHingeJoint.twistLimit.maximumAngle = MathHelper.Pi / 6 / 2;
            upperLLowerLHingeJoint.hingeLimit.minimumAngle = -MathHelper.PiOver2;
            upperLLowerLHingeJoint.hingeLimit.maximumAngle = 0;
            
                        

            //Create a BallSocketHinge for the right leg.
            BallSocketJoint upperRSpininBall = new BallSocketJoint(spine1, upperRL, spine1.centerPosition + new Vector3(-3.75f, -2.5f, 0));
            // The hip swing is an ellipse of 0.1 radian, about 5.7 degrees, each way around a
            // normalized axis tilted down, outward and toward -Z, which is Forward in XNA. The
            // thigh's own measured axis is set to Down, its length direction in the build pose.
            EllipseSwingLimit upperRLBallJointSwingLimit = new EllipseSwingLimit(spine1, upperRL, Vector3.Normalize(new Vector3(-0.2f, -1f, -0.6f)), 0.1f, 0.1f);
            upperRLBallJointSwingLimit.localTwistAxisB = Vector3.Down;
            TwistLimit upperRLBallJointTwistLimit = new TwistLimit(spine1, upperRL, Vector3.Down, Vector3.Down, -MathHelper.Pi / 6, MathHelper.Pi / 6);
            // The knee anchor is 8.5 below the thigh's center, 1.5 past the thigh's bottom end and
            // just inside the shin's top at 8.625 below.
            RevoluteJoint upperRLLowerRLHingeJoint = new RevoluteJoint(upperRL, lowerRL, upperRL.centerPosition + new Vector3(0, -8.5f, 0), Vector3.Right);
            upperRLLowerRLHingeJoint.limit.isActive = true;
            upperRLLowerRLHingeJoint.limit.minimumAngle = 0;
            // About Right, 0 to Pi/2 is the same bend as the left knee's -Pi/2 to 0 about Left.
            upperRLLowerRLHingeJoint.limit.maximumAngle = MathHelper.PiOver2;
            

            //Create a BallSocketHinge for the left leg.
            BallSocketJoint upperLSpininBall = new BallSocketJoint(spine1, upperLL, spine1.centerPosition + new Vector3(3.75f, -2.5f, 0));
            EllipseSwingLimit upperLLBallJointSwingLimit = new EllipseSwingLimit(spine1, upperLL, Vector3.Normalize(new Vector3(0.2f, -1f, -0.6f)), 0.1f, 0.1f);
            upperLLBallJointSwingLimit.localTwistAxisB = Vector3.Down;
            TwistLimit upperLLBallJointTwistLimit = new TwistLimit(spine1, upperLL, Vector3.Down, Vector3.Down, -MathHelper.Pi / 6, MathHelper.Pi / 6);
            RevoluteJoint upperLLLowerLLHingeJoint = new RevoluteJoint(upperLL, lowerLL, upperLL.centerPosition + new Vector3(0, -8.5f, 0), Vector3.Left);
            upperLLLowerLLHingeJoint.limit.isActive = true;
            upperLLLowerLLHingeJoint.limit.minimumAngle = -MathHelper.PiOver2;
            upperLLLowerLLHingeJoint.limit.maximumAngle = 0;
            

            //Collect the constraints on this guy into a ball so that we can activate or deactivate them easily for dead characters.
            joints.Add(spine1BodyBallJoint);
            joints.Add(spine1BodyTwist);
            joints.Add(spine1BodySwing);
            joints.Add(bodySpine2BallJoint);
            joints.Add(bodySpine2Twist);
            joints.Add(bodySpine2Swing);
            joints.Add(spine2HeadBallJoint);
            joints.Add(spine2HeadTwist);
            joints.Add(spine2HeadSwing);

            joints.Add(upperRBallJoint);
            joints.Add(upperRBallJointSwingLimit);
            joints.Add(upperRTwisLimit);
            joints.Add(upperRLowerRHingeJoint);

            joints.Add(upperLBallJoint);
            joints.Add(upperLBallJointSwingLimit);
            joints.Add(upperLTwisLimit);
            joints.Add(upperLLowerLHingeJoint);
            
            
            
            joints.Add(upperRSpininBall);
            joints.Add(upperRLBallJointSwingLimit);
            joints.Add(upperRLBallJointTwistLimit);
            joints.Add(upperRLLowerRLHingeJoint);
            
            joints.Add(upperLSpininBall);
            joints.Add(upperLLBallJointSwingLimit);
            joints.Add(upperLLBallJointTwistLimit);
            joints.Add(upperLLLowerLLHingeJoint);
            
                        
            
            
            // Bodies were placed relative to spine1 at the origin, so multiplying by
            // worldTransform moves the whole layout. isAlwaysActive keeps them from being
            // deactivated.
            foreach (Entity e in bones)
            {
                e.isAlwaysActive = true;
                e.worldTransform *= worldTransform;
                space.add(e);
            }

            foreach (SolverUpdateable e in joints)
            {
                space.add(e);
            }

            // Joints went into the space with the bodies here, so the flags start as added and not
            // scheduled.
            IsSovlersAddedToSpace = true;
            IsSolverScheduledForRemove = false;




            //Make the array of bind pose matrices based on some made up numbers

            for (int i = 0; i < 12; ++i) 
            {
                // offset becomes the translation of the body's own slot and offset1 that of its
                // makeup slot; offset1 is only used for i 3, 5, 7, 9 and 11.
                Vector3 offset = new Vector3(0,0,0);
                Vector3 offset1 = new Vector3(0, 0, 0);
                Matrix m = Matrix.Identity;
                Matrix m1 = Matrix.Identity;

                if (i == 0)
                {
                    offset = new Vector3(0, 2.5f, 0);
                }
                else if (i == 1)
                {
                    offset = new Vector3(0, 1, 0);
                }
                else if (i == 2)
                {
                    offset = new Vector3(0, -2, -1);
                }
                else if (i == 3)
                {
                    offset = new Vector3(0, -5, -1);
                    offset1 = new Vector3(0, -3.5f, 3);
                }
                else if (i == 4)
                {
                    offset = new Vector3(4, 0, -0.5f);
                }
                else if (i == 5)
                {
                    offset = new Vector3(8, 0, 0);
                    offset1 = new Vector3(-4, 0, 0);
                }
                else if (i == 6)
                {
                    offset = new Vector3(-4, 0, -0.5f);
                }
                else if (i == 7)
                {
                    offset = new Vector3(-8, 0, 0);
                    offset1 = new Vector3(4, 0, 0);
                }
                else if (i == 8)
                {
                    offset = new Vector3(0, 4, 0);
                }
                else if (i == 9)
                {
                    offset = new Vector3(1, 9, 0);
                    offset1 = new Vector3(0, -9, 0);
                }
                else if (i == 10)
                {
                    offset = new Vector3(0, 4, 0);
                }
                else if (i == 11)
                {
                    offset = new Vector3(0, 9, 0);
                    offset1 = new Vector3(1, -9, 0);
                }

                // This builds the rotation part from a chain of axis-angle rotations. In XNA's
                // row-vector order, m *= R applies R after what m already holds; i 0 keeps the
                // identity.
                if (i == 4 || i == 5)
                {
                    m.Translation = Vector3.Zero;
                    m *= Matrix.CreateFromAxisAngle(Vector3.UnitZ, MathHelper.ToRadians(90));
                    if (i == 4)
                    {
                        m *= Matrix.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(0));
                    }
                    if (i == 5)
                    {
                        m *= Matrix.CreateFromAxisAngle(Vector3.UnitZ, MathHelper.ToRadians(-4));
                        m *= Matrix.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(-4));
                        m1 = m;
                    }
                    // Negating the Up row of a rotation mirrors it, so its determinant becomes -1.
                    // For m1 this only matters when i is 5, where m1 was copied from m.
                    m.Up *= -1;
                    m1.Up *= -1;
                }
                else if (i == 6 || i == 7)
                {
                    m.Translation = Vector3.Zero;
                    m *= Matrix.CreateFromAxisAngle(Vector3.UnitZ, MathHelper.ToRadians(90));
                    if (i == 6)
                    {
                        m *= Matrix.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(0));
                    }
                    if (i == 7)
                    {
                        m *= Matrix.CreateFromAxisAngle(Vector3.UnitZ, MathHelper.ToRadians(4));
                        m *= Matrix.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(4));
                        m1 = m;
                    }
                }

                else if (i == 8 || i == 9)
                {
                    m.Translation = Vector3.Zero;
                    m *= Matrix.CreateFromAxisAngle(Vector3.UnitZ, MathHelper.ToRadians(180));
                    // The upper and lower legs get the same mirror, applied before the lower leg's
                    // extra -5 degree tilt about X.
                    m.Up *= -1;
                    if (i == 9)
                    {
                        m *= Matrix.CreateFromAxisAngle(Vector3.UnitX, MathHelper.ToRadians(-5));
                        m1 = m;
                    }
                }
                else if (i == 10 || i == 11)
                {
                    m.Translation = Vector3.Zero;
                    if (i == 11)
                    {
                        m *= Matrix.CreateFromAxisAngle(Vector3.UnitX, MathHelper.ToRadians(-5));
                        m1 = m;
                    }
                }
                
                else if (i == 1)
                {
                    m.Translation = Vector3.Zero;
                    m *= Matrix.CreateFromAxisAngle(Vector3.UnitX, MathHelper.ToRadians(2));
                }
                else if (i == 2)
                {
                    m.Translation = Vector3.Zero;
                    m *= Matrix.CreateFromAxisAngle(Vector3.UnitX, MathHelper.ToRadians(12));
                }
                else if (i == 3)
                {
                    m.Translation = Vector3.Zero;
                    m *= Matrix.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(90));
                    m1 = m;
                }
                
                // Translation is set last, after the rotation chain, so the rotations never move
                // it. m1 shares m's rotation where it was copied and differs only by offset1.
                m.Translation = offset;
                skinTransforms.Add(m);

                // The extra slot is appended right after the body's own, giving 17 entries in the
                // order that Update and SetBonePose walk.
                if (i == 3 || i == 5 || i == 7 || i == 9 || i == 11)
                {
                    m1.Translation = offset1;
                    skinTransforms.Add(m1);
                }

            }

            // Inverses are taken once here so SetBonePose can undo a slot without inverting each
            // frame.
            foreach (Matrix m in skinTransforms)
            {
                inversSkinTransforms.Add(Matrix.Invert(m));
            }
        }


        

        static Matrix tmpMat = Matrix.Identity;
        static Vector3 tmpOffset = Vector3.Zero;
        /// <summary>
        /// Scale 0.09 is applied to the skin-times-body matrix in Update. Only the rotation part
        /// keeps it, since the translation is overwritten afterwards.
        /// </summary>
        static private Matrix tmpScale = Matrix.CreateScale(0.09f);

        /// <summary>
        /// Writes the simulated pose into m, which needs at least 17 entries because boneMap and
        /// boneMapMakeup reach index 16. For each slot, the rotation part is the slot matrix times
        /// the body's world transform, scaled by 0.09. The position is the body's center plus the
        /// slot translation turned by the body's orientation. For example, spine1 unrotated at the
        /// origin, with slot offset (0, 2.5, 0), gives translation (0, 2.5, 0). This needs the skin
        /// lists filled by the non-test constructor path.
        /// </summary>
        public void Update(ref Matrix[] m)
        {
            int skinSlot = 0; 
            for (int i = 0; i < bones.Count; ++i)
            {
                tmpBone = bones[i];
                // Skin slots and bodies differ in count: each body uses one slot, and a body with
                // a makeup bone uses a second one right after it. skinSlot walks the 17 skin slots
                // while i walks the 12 bodies.
                Matrix skinMatrix = skinTransforms[skinSlot];
                tmpOffset = Vector3.Transform(skinMatrix.Translation, tmpBone.orientationMatrix);
                tmpMat = skinTransforms[skinSlot] * tmpBone.worldTransform;
                tmpMat *= tmpScale;
                // Replacing the translation discards the scaled one from the product, so the skin
                // offset is applied in body space at full size.
                tmpMat.Translation = tmpBone.worldTransform.Translation + tmpOffset;
                m[boneMap[i]] = tmpMat;
                ++skinSlot;
                // The makeup target is filled from the next slot with the same rule, which is why
                // skinSlot advances a second time.
                if (boneMapMakeup[i] >= 0)
                {
                    Matrix skinMatrix1 = skinTransforms[skinSlot];
                    tmpOffset = Vector3.Transform(skinMatrix1.Translation, tmpBone.orientationMatrix);
                    tmpMat = skinTransforms[skinSlot] * tmpBone.worldTransform;
                    tmpMat *= tmpScale;
                    tmpMat.Translation = tmpBone.worldTransform.Translation + tmpOffset;
                    ++skinSlot;
                    m[boneMapMakeup[i]] = tmpMat;
                }
            }
        }

        /// <summary>
        /// The point (16600, 0, 17600); GoInActive moves spine1 there.
        /// </summary>
        static Vector3 tmpVecTransOffset = new Vector3(166.0f, 0, 176.0f) * 100;
        static Vector3 tmpVecOffset = Vector3.Zero;
        static Vector3 tmpVecTrans = Vector3.Zero;

        /// <summary>
        /// Teleports every body by one shared shift, so spine1 lands on tmpVecTransOffset and the
        /// rest keep their offsets from it. For example, a body 7.5 above spine1 ends at (16600,
        /// 7.5, 17600). Only positions are set here.
        /// </summary>
        public void GoInActive()
        {
            int i;
            Matrix m = bones[0].worldTransform;
            tmpVecOffset = m.Translation;
            for (i = 0; i < bones.Count; ++i)
            {
                tmpBone = bones[i];
                tmpVecTrans = tmpBone.worldTransform.Translation - tmpVecOffset + tmpVecTransOffset;
                tmpBone.teleportTo(ref tmpVecTrans);
            }
        }

        /// <summary>
        /// Scale 10 is applied to the incoming skeleton matrix in SetBonePose before the skin slot
        /// is undone.
        /// </summary>
        static Matrix tmpUnscale = Matrix.CreateScale(10.0f);

        /// <summary>
        /// This reverses Update by placing each body from m[boneMap[i]]. The body's matrix is the
        /// inverse slot times the skeleton matrix scaled by 10, with translation cleared. Its
        /// center is the skeleton translation minus the slot offset turned by that matrix, undoing
        /// Update's center-plus-offset rule. Joints are put back first if they are out of the
        /// space.
        /// </summary>
        public void SetBonePose(ref Matrix[] m, Bot b)
        {
            if (!IsSovlersAddedToSpace)
            {
                Add();
            }
            int skinSlot = 0;
            for (int i = 0; i < bones.Count; ++i)
            {
                tmpBone = bones[i];
                tmpMat = m[boneMap[i]];
                tmpMat *= tmpUnscale;
                tmpMat = inversSkinTransforms[skinSlot] * tmpMat;
                tmpMat.Translation = Vector3.Zero;
                tmpOffset = Vector3.Transform(skinTransforms[skinSlot].Translation, tmpMat);
                // The original, unscaled translation from m is used here, so the 10x scale does
                // not affect the body's position.
                tmpMat.Translation = m[boneMap[i]].Translation - tmpOffset;
                tmpBone.worldTransform = tmpMat;

                tmpBone.teleportTo(tmpMat.Translation);
                ++skinSlot;
                // This skips the makeup slot so that skinSlot stays aligned with skinTransforms.
                // The index list has to agree with boneMapMakeup and with the bind-pose loop in
                // the constructor.
                if (i == 3 || i == 5 || i == 7 || i == 9 || i == 11)
                {
                    ++skinSlot;
                }
                // Every body starts with the bot's impulse velocity, including the hit body, whose
                // value is replaced after the loop.
                tmpBone.linearVelocity = b.impalseVector;
            }
            // Assigned after the loop, so the hit vector replaces the impulse velocity of that one
            // body rather than adding to it.
            bones[hitBoneMapping[(int)b.hitBone]].linearVelocity = b.hitVector;
        }

        /// <summary>
        /// This is the first step of removal and only sets the flag; the joints leave the space on
        /// the next Remove call.
        /// </summary>
        public void ScheduleRemove()
        {
            IsSolverScheduledForRemove = true;
        }

        SolverUpdateable tmpJointRemove;
        /// <summary>
        /// Does nothing unless ScheduleRemove ran since the last Add or Remove. Otherwise it queues
        /// each joint on curSpace's removal list while holding the engine's physics mutex; the
        /// bodies stay in the space.
        /// </summary>
        public void Remove()
        {
            if (IsSolverScheduledForRemove)
            {
                EngineGame.m_PhysicsMutex.WaitOne();

                for (int i = 0; i < joints.Count; ++i)
                {
                    tmpJointRemove = joints[i];
                    curSpace.addToRemovalList(tmpJointRemove);
                }
                EngineGame.m_PhysicsMutex.ReleaseMutex();

                // After this, the next SetBonePose puts the joints back through Add.
                IsSovlersAddedToSpace = false;
                IsSolverScheduledForRemove = false;
            }
        }
        SolverUpdateable tmpJointAdd;
        /// <summary>
        /// Adds every joint to curSpace under the physics mutex and clears any pending removal. It
        /// does not check IsSovlersAddedToSpace itself, so callers check it first, as SetBonePose
        /// does.
        /// </summary>
        public void Add()
        {
            EngineGame.m_PhysicsMutex.WaitOne();

            for (int i = 0; i < joints.Count; ++i)
            {
                tmpJointAdd = joints[i];
                curSpace.add(tmpJointAdd);
            }
            EngineGame.m_PhysicsMutex.ReleaseMutex();

            IsSovlersAddedToSpace = true;
            IsSolverScheduledForRemove = false;
        }
        /// <summary>
        /// Builds 17 bodies without masses, including a hat, hands and feet that the main layout
        /// lacks, and adds them to the space moved by worldTransform. No joints, collision rules or
        /// skin matrices are made, so the skin lists that Update and SetBonePose read stay empty.
        /// </summary>
        public void SetTest(Space space, Matrix worldTransform)
        {
            //Set up the bodies.
            Box spine1 = new Box(new Vector3(0, 0, 0), 10.5f, 5, 6.25f);
            Box body = new Box(spine1.centerPosition + new Vector3(0, 7.5f, 0), 8.5f, 9.5f, 5.5f);
            Box spine2 = new Box(body.centerPosition + new Vector3(0, 7.5f, 0), 11, 7.5f, 6);
            // Here the head is a box, with a sphere hat placed 5.5 above it and 1 toward +Z.
            Box head = new Box(spine2.centerPosition + new Vector3(0, 5, -1), 5.5f / 2, 4, 3);
            Sphere hat = new Sphere(head.centerPosition + new Vector3(0, 5.5f, 1), 7.5f / 2);

            //Right Arm
            Box upperR = new Box(spine2.centerPosition + new Vector3(-11.5f, 1.25f, 0), 10, 2.75f, 2.75f);
            Box lowerR = new Box(upperR.centerPosition + new Vector3(-10.25f, 0, 0), 7.5f, 2.5f, 2.5f);
            Box handR = new Box(lowerR.centerPosition + new Vector3(-7.50f, 0, 0), 5, 1.25f, 3.5f);

            //Left Arm
            Box upperL = new Box(spine2.centerPosition + new Vector3(11.5f, 1.25f, 0), 10, 2.75f, 2.75f);
            Box lowerL = new Box(upperL.centerPosition + new Vector3(10.25f, 0, 0), 7.5f, 2.5f, 2.5f);
            Box handL = new Box(lowerL.centerPosition + new Vector3(7.50f, 0, 0), 5, 1.25f, 3.5f);

            //Right Leg
            Box upperRL = new Box(spine1.centerPosition + new Vector3(-4.25f, -9.75f, 0), 15f / 4, 28.5f/2, 15f / 4);
            Box lowerRL = new Box(upperRL.centerPosition + new Vector3(-1, -18.75f, -1), 13f / 4, 20f, 13f / 4);
            Box footR = new Box(lowerRL.centerPosition + new Vector3(0, -11, 2.5f), 15f / 4, 1.75f, 35f / 4);


            //Left Leg
            Box upperLL = new Box(spine1.centerPosition + new Vector3(4.25f, -9.75f, 0), 15f / 4, 28.5f/2, 15f / 4);
            Box lowerLL = new Box(upperLL.centerPosition + new Vector3(1, -18.75f, -1), 13f / 4, 20f, 13f / 4);
            Box footL = new Box(lowerLL.centerPosition + new Vector3(0, -11, 2.5f), 15f / 4, 1.75f, 35f / 4);


            bones.Add(spine1);
            bones.Add(body);
            bones.Add(spine2);
            bones.Add(head);
            bones.Add(hat);

            bones.Add(upperR);
            bones.Add(lowerR);
            bones.Add(handR);

            bones.Add(upperL);
            bones.Add(lowerL);
            bones.Add(handL);

            bones.Add(upperRL);
            bones.Add(lowerRL);
            bones.Add(footR);
            bones.Add(upperLL);
            bones.Add(lowerLL);
            bones.Add(footL);

            // Unlike the main path, isAlwaysActive is left at its default here.
            foreach (Entity e in bones)
            {
                e.worldTransform *= worldTransform;
                space.add(e);
            }
        }
    }
}
