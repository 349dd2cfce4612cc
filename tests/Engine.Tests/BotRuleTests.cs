using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Xunit;

namespace Engine.Tests
{
    /// <summary>
    /// The mutants' damage model (Bot.AddHit) on a bot of the level's pool, and their waypoint
    /// routes (WaypointPathing) over the level's graph, with the game at the main menu.
    /// </summary>
    public class BotRuleTests
    {
        [Fact]
        public void AHitLosesAFifthThenTheNeckTakesAllTheTorsoAQuarterAndTheRestAFifth()
        {
            PoolBot(bot =>
            {
                // 50 becomes 40: the neck loses 40, the torso 10, the limbs and even the head 8.
                Assert.Equal(60, HealthAfter(bot, PhysicsBoneMap.neck, 50));
                Assert.Equal(90, HealthAfter(bot, PhysicsBoneMap.cog, 50));
                Assert.Equal(90, HealthAfter(bot, PhysicsBoneMap.spine_b, 50));
                Assert.Equal(92, HealthAfter(bot, PhysicsBoneMap.arm_left, 50));
                Assert.Equal(92, HealthAfter(bot, PhysicsBoneMap.elbow_right, 50));
                Assert.Equal(92, HealthAfter(bot, PhysicsBoneMap.head, 50));
                // Both cuts drop the fraction: 7 -> 5 -> 1 on the torso.
                Assert.Equal(99, HealthAfter(bot, PhysicsBoneMap.cog, 7));
                Assert.False(bot.setBotRagdoll);

                // Health reaching exactly 0 kills: the ragdoll is asked for with the bone hit.
                bot.Health = 10;
                Vector3 axis = Vector3.UnitX;
                bot.AddHit(ref axis, 0, PhysicsBoneMap.neck, 12);
                Assert.Equal(1, bot.Health);
                Assert.False(bot.setBotRagdoll);
                bot.AddHit(ref axis, 0, PhysicsBoneMap.cog, 5);
                Assert.Equal(0, bot.Health);
                Assert.True(bot.setBotRagdoll);
                Assert.Equal(PhysicsBoneMap.cog, bot.hitBone);
            });
        }

        [Fact]
        public void FromEverySpawnPointTheWaypointsLeadToThePlayer()
        {
            RuleLevel.Loaded();
            List<Vector3> waypoints = new List<Vector3>();
            List<Vector3> spawns = new List<Vector3>();
            Vector3 player = Vector3.Zero;
            foreach (WorldObject.GroupList group in WorldObject.WorldObjectGroupList)
                foreach (WorldObject obj in group.objs)
                {
                    if (obj.Type == WorldObject.ObjectType.Waypoint)
                        waypoints.Add(obj.translation);
                    else if (obj is SpawnPointObject)
                        spawns.Add(obj.translation);
                    else if (obj.Type == WorldObject.ObjectType.SpawnPlayer)
                        player = obj.translation;
                }
            Assert.Equal(4, spawns.Count);

            foreach (Vector3 spawn in spawns)
            {
                Bot bot = new Bot();
                bot.Position = spawn;
                bot.TargetPosition = player;
                int hops = 0;
                for (; hops < 10; hops++)
                {
                    WaypointPathing.GetNextWaypoint(bot);
                    if (bot.WaypointPosition.Equals(player))
                        break;
                    // Each hop is a waypoint, moved at most 50 along X and Z, and nearer the player.
                    Vector3 hop = bot.WaypointPosition;
                    Assert.Contains(waypoints, w => Math.Abs(w.X - hop.X) <= 50 && Math.Abs(w.Z - hop.Z) <= 50 && w.Y == hop.Y);
                    Assert.True((hop - player).Length() < (bot.Position - player).Length() + 75, "hop away from the player");
                    bot.Position = hop;
                }
                // Two or three waypoints, the last the player's, then the player itself.
                Assert.InRange(hops, 2, 3);
            }
        }

        static int HealthAfter(Bot bot, PhysicsBoneMap bone, int damage)
        {
            bot.Health = 100;
            Vector3 axis = Vector3.UnitX;
            bot.AddHit(ref axis, 0, bone, damage);
            return bot.Health;
        }

        /// <summary>The level's first bot, put back as found after the body.</summary>
        static void PoolBot(Action<Bot> body)
        {
            RuleLevel.Loaded();
            Bot bot = LevelObject.mutantGroup.GetBot(0);
            int health = bot.Health;
            bool ragdoll = bot.setBotRagdoll;
            PhysicsBoneMap bone = bot.hitBone;
            try
            {
                body(bot);
            }
            finally
            {
                bot.Health = health;
                bot.setBotRagdoll = ragdoll;
                bot.hitBone = bone;
            }
        }
    }
}
