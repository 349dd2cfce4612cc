// Stand-in for BEPUphysics 0.x: the joints and limits in BEPUphysics.Constraints (headless; written from the game's calls).
using Microsoft.Xna.Framework;
using BEPUphysics.Entities;

// Joints are stored, not solved, so their constructors keep none of the geometry they are given.
namespace BEPUphysics.Constraints
{
    /// <summary>Keeps two bodies together at an anchor.</summary>
    public class BallSocketJoint : SolverUpdateable
    {
        /// <summary>Joins a and b at a world anchor.</summary>
        public BallSocketJoint(Entity connectionA, Entity connectionB, Vector3 anchor)
        {
        }
    }

    /// <summary>Limits the twist of b about an axis relative to a.</summary>
    public class TwistLimit : SolverUpdateable
    {
        /// <summary>Limits the twist between the world axes to [minimumAngle, maximumAngle].</summary>
        public TwistLimit(Entity connectionA, Entity connectionB, Vector3 axisA, Vector3 axisB, float minimumAngle, float maximumAngle)
        {
        }
    }

    /// <summary>Limits the angle between an axis of a and one of b.</summary>
    public class SwingLimit : SolverUpdateable
    {
        /// <summary>Limits the angle between the world axes to maximumAngle.</summary>
        public SwingLimit(Entity connectionA, Entity connectionB, Vector3 axisA, Vector3 axisB, float maximumAngle)
        {
        }
    }

    /// <summary>Limits the swing of b's twist axis to an ellipse.</summary>
    public class EllipseSwingLimit : SolverUpdateable
    {
        /// <summary>The twist axis in b's local space.</summary>
        public Vector3 localTwistAxisB;

        /// <summary>Limits the swing about a world twist axis to the ellipse of the two angles.</summary>
        public EllipseSwingLimit(Entity connectionA, Entity connectionB, Vector3 twistAxis, float maximumAngleX, float maximumAngleY)
        {
            localTwistAxisB = twistAxis;
        }
    }

    /// <summary>A hinge whose arm may also twist, each motion with its own limit.</summary>
    public class SwivelHingeJoint : SolverUpdateable
    {
        /// <summary>Limit of the hinge angle.</summary>
        public readonly JointLimit hingeLimit = new JointLimit();
        /// <summary>Limit of the twist angle.</summary>
        public readonly JointLimit twistLimit = new JointLimit();

        /// <summary>Joins a and b at a world anchor, hinged about a world axis.</summary>
        public SwivelHingeJoint(Entity connectionA, Entity connectionB, Vector3 anchor, Vector3 hingeAxis)
        {
        }
    }

    /// <summary>A hinge about one free axis.</summary>
    public class RevoluteJoint : SolverUpdateable
    {
        /// <summary>Limit of the hinge angle.</summary>
        public readonly JointLimit limit = new JointLimit();

        /// <summary>Joins a and b at a world anchor, free to turn about a world axis.</summary>
        public RevoluteJoint(Entity connectionA, Entity connectionB, Vector3 anchor, Vector3 freeAxis)
        {
        }
    }

    /// <summary>An angle range of a joint, off until made active.</summary>
    public class JointLimit
    {
        /// <summary>Whether the limit applies.</summary>
        public bool isActive;
        /// <summary>Lowest angle in radians.</summary>
        public float minimumAngle;
        /// <summary>Highest angle in radians.</summary>
        public float maximumAngle;
    }
}
