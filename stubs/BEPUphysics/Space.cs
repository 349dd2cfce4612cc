// Stand-in for BEPUphysics 0.x: BEPUphysics.Space and its simulation settings (headless; written from the game's calls).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BEPUphysics.Constraints;
using BEPUphysics.Entities;

namespace BEPUphysics
{
    /// <summary>
    /// The physics world. Dynamic bodies fall under gravity and come to rest on the static boxes
    /// below them; joints, triangle groups and collision rules are kept but not solved.
    /// </summary>
    public class Space
    {
        /// <summary>Gravity and time step settings.</summary>
        public SimulationSettings simulationSettings = new SimulationSettings();
        /// <summary>Stored; the stand-in always steps on the calling thread.</summary>
        public bool useMultithreadedUpdate;
        /// <summary>The worker thread set-up (the stand-in has no workers).</summary>
        public ThreadManager threadManager = new ThreadManager();

        // The game fills the space on its load thread while its physics thread steps it, so every
        // list is used under this lock.
        private readonly object m_Lock = new object();
        private readonly List<Entity> m_Entities = new List<Entity>();
        private readonly List<Box> m_StaticBoxes = new List<Box>();
        private readonly List<SolverUpdateable> m_Solvers = new List<SolverUpdateable>();
        private readonly List<SolverUpdateable> m_Removals = new List<SolverUpdateable>();
        private readonly List<StaticTriangleGroup> m_TriangleGroups = new List<StaticTriangleGroup>();
        private float m_Accumulated;

        // The game calls update in a tight loop, so each call may run only a few internal steps.
        private const int MaxStepsPerUpdate = 4;

        /// <summary>Adds a body; a massless box becomes ground that bodies rest on.</summary>
        public void add(Entity entity)
        {
            lock (m_Lock)
            {
                m_Entities.Add(entity);
                if (entity.m_Mass <= 0f && entity is Box)
                {
                    m_StaticBoxes.Add((Box)entity);
                }
            }
        }

        /// <summary>Adds a joint or limit (stored, not solved).</summary>
        public void add(SolverUpdateable solver)
        {
            lock (m_Lock)
            {
                m_Solvers.Add(solver);
            }
        }

        /// <summary>Adds static triangle geometry (stored; bodies do not rest on it).</summary>
        public void add(StaticTriangleGroup group)
        {
            lock (m_Lock)
            {
                m_TriangleGroups.Add(group);
            }
        }

        /// <summary>Removes the joint at the start of the next update.</summary>
        public void addToRemovalList(SolverUpdateable solver)
        {
            lock (m_Lock)
            {
                m_Removals.Add(solver);
            }
        }

        /// <summary>
        /// Advances the world by dt scaled by timeScale, in steps of timeStepDuration when
        /// internal time stepping is on, else in one step.
        /// </summary>
        public void update(float dt)
        {
            lock (m_Lock)
            {
                foreach (SolverUpdateable s in m_Removals)
                {
                    m_Solvers.Remove(s);
                }
                m_Removals.Clear();

                TimeStepSettings t = simulationSettings.timeStep;
                if (!t.useInternalTimeStepping)
                {
                    Step(dt * t.timeScale);
                    return;
                }
                m_Accumulated += dt * t.timeScale;
                int steps = 0;
                while (m_Accumulated >= t.timeStepDuration && steps < MaxStepsPerUpdate)
                {
                    Step(t.timeStepDuration);
                    m_Accumulated -= t.timeStepDuration;
                    steps++;
                }
                if (steps == MaxStepsPerUpdate)
                {
                    // Time that could not be stepped is dropped rather than caught up later.
                    m_Accumulated = 0f;
                }
            }
        }

        private void Step(float dt)
        {
            Vector3 gravity = simulationSettings.motionUpdate.gravity;
            foreach (Entity e in m_Entities)
            {
                if (e.m_Mass <= 0f)
                {
                    continue;
                }
                if (e.isAffectedByGravity)
                {
                    e.linearVelocity += gravity * dt;
                }
                float oldY = e.m_Center.Y;
                e.m_Center += e.linearVelocity * dt;

                // The highest static box top under the body that its centre was above.
                float floor = float.MinValue;
                foreach (Box b in m_StaticBoxes)
                {
                    Vector3 h = b.HalfExtents();
                    float top = b.m_Center.Y + h.Y;
                    if (oldY >= top && top > floor &&
                        Math.Abs(e.m_Center.X - b.m_Center.X) <= h.X &&
                        Math.Abs(e.m_Center.Z - b.m_Center.Z) <= h.Z)
                    {
                        floor = top;
                    }
                }
                float halfHeight = e.HalfHeight();
                if (e.m_Center.Y - halfHeight < floor)
                {
                    e.m_Center.Y = floor + halfHeight;
                    e.linearVelocity = Vector3.Zero;
                }
            }
        }
    }

    /// <summary>The settings reached through Space.simulationSettings.</summary>
    public class SimulationSettings
    {
        /// <summary>Gravity.</summary>
        public MotionUpdateSettings motionUpdate = new MotionUpdateSettings();
        /// <summary>Time scaling and stepping.</summary>
        public TimeStepSettings timeStep = new TimeStepSettings();
    }

    /// <summary>Motion settings.</summary>
    public class MotionUpdateSettings
    {
        /// <summary>Acceleration applied to bodies affected by gravity.</summary>
        public Vector3 gravity = new Vector3(0f, -9.81f, 0f);
    }

    /// <summary>Time step settings.</summary>
    public class TimeStepSettings
    {
        /// <summary>Simulated seconds per second passed to update.</summary>
        public float timeScale = 1f;
        /// <summary>Length of one internal step in simulated seconds.</summary>
        public float timeStepDuration = 1f / 60f;
        /// <summary>Whether update runs fixed steps of timeStepDuration.</summary>
        public bool useInternalTimeStepping;
    }
}
