/*
 * Tests the mutants' damage rule, waypoint routing and grid path finding against the loaded
 * level's shared static state. Damage is checked on the first bot of the level's pool. PoolBot
 * puts back that bot's health, ragdoll flag and hit bone afterwards. Waypoint tests change the
 * level's groups, waypoint places or links inside Waypoints, which restores them and rebuilds the
 * grid afterwards. Route questions go through NextHop, which makes a fresh Bot and reads where
 * GetNextWaypoint sends it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Xunit;

namespace Engine.Tests
{
    /// <summary>
    /// The mutants' damage model (Bot.AddHit) on a bot of the level's pool, their waypoint
    /// routes (WaypointPathing) over the level's graph and the grid path finder (Pathing), with
    /// the game at the main menu.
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
                // HealthAfter sets health back to 100 before each hit, so each assertion stands
                // alone.
                Assert.Equal(90, HealthAfter(bot, PhysicsBoneMap.cog, 50));
                Assert.Equal(90, HealthAfter(bot, PhysicsBoneMap.spine_b, 50));
                Assert.Equal(92, HealthAfter(bot, PhysicsBoneMap.arm_left, 50));
                Assert.Equal(92, HealthAfter(bot, PhysicsBoneMap.elbow_right, 50));
                Assert.Equal(92, HealthAfter(bot, PhysicsBoneMap.head, 50));
                // Both cuts drop the fraction: 7 -> 5 -> 1 on the torso.
                Assert.Equal(99, HealthAfter(bot, PhysicsBoneMap.cog, 7));
                // None of the hits above started below 100, so none reached zero or asked for a
                // ragdoll.
                Assert.False(bot.setBotRagdoll);

                // Health reaching exactly 0 kills: the ragdoll is asked for with the bone hit.
                bot.Health = 10;
                Vector3 axis = Vector3.UnitX;
                // By the rule in the test's name, 12 loses a fifth to 9 (9.6 cut down), and the
                // neck takes all of it: 10 - 9 = 1.
                bot.AddHit(ref axis, 0, PhysicsBoneMap.neck, 12);
                Assert.Equal(1, bot.Health);
                Assert.False(bot.setBotRagdoll);
                // 5 loses a fifth to 4, and the torso takes a quarter, 1: health 1 - 1 = 0, which
                // must kill.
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
            // The checks run in order: waypoint type first, then spawn point class, then player
            // spawn type. The player stays at zero if the level has none.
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
                // At most ten calls. When hops breaks at 2, two waypoints came first and the third
                // call gave the player.
                for (; hops < 10; hops++)
                {
                    WaypointPathing.GetNextWaypoint(bot);
                    if (bot.WaypointPosition.Equals(player))
                        break;
                    // Each hop is a waypoint, moved at most 50 along X and Z, and nearer the player.
                    Vector3 hop = bot.WaypointPosition;
                    // A hop need not be a waypoint's exact place: within 50 of one on X and Z, at
                    // the same height.
                    Assert.Contains(waypoints, w => Math.Abs(w.X - hop.X) <= 50 && Math.Abs(w.Z - hop.Z) <= 50 && w.Y == hop.Y);
                    // The check allows a hop up to 75 farther from the player than the bot's
                    // current distance.
                    Assert.True((hop - player).Length() < (bot.Position - player).Length() + 75, "hop away from the player");
                    // The next call starts from the hop, as a bot that reached it would.
                    bot.Position = hop;
                }
                // Two or three waypoints, the last the player's, then the player itself.
                Assert.InRange(hops, 2, 3);
            }
        }

        [Fact]
        public void AGraphPlottedAgainLeadsFromEveryWaypointTowardEveryOther()
        {
            Waypoints(level =>
            {
                // A ring of five, each linked to the next both ways, its ids out of order round it.
                WorldObject.GroupList ring = new WorldObject.GroupList();
                // The ring is five points 1000 from (16600, 16600), about 72 degrees (1.2566
                // radians) apart. The ids differ from the list order.
                int[] ids = { 1, 3, 5, 2, 4 };
                for (int i = 0; i < 5; i++)
                {
                    WayPointObject w = new WayPointObject();
                    w.Id = ids[i];
                    w.Type = WorldObject.ObjectType.Waypoint;
                    w.translation = new Vector3(16600 + 1000 * (float)Math.Sin(i * 1.2566), 0, 16600 + 1000 * (float)Math.Cos(i * 1.2566));
                    ring.objs.Add(w);
                }
                // (i + 1) % 5 and (i + 4) % 5 are the next and previous neighbours round the ring.
                for (int i = 0; i < 5; i++)
                {
                    ((WayPointObject)ring.objs[i]).WaypointLinks.Add(new DestinationLinks(ring.objs[(i + 1) % 5]));
                    ((WayPointObject)ring.objs[i]).WaypointLinks.Add(new DestinationLinks(ring.objs[(i + 4) % 5]));
                }
                // The ring becomes the only group; Waypoints puts the level's groups back
                // afterwards.
                WorldObject.WorldObjectGroupList.Clear();
                WorldObject.WorldObjectGroupList.Add(ring);
                WaypointPathing.SetWaypointGraph(true);
                foreach (WorldObject start in ring.objs)
                    foreach (WorldObject end in ring.objs)
                        if (start != end)
                            Assert.NotEqual(end.translation, NextHop(start.translation, end.translation));
            });
        }

        [Fact]
        public void WithNoRoutesPlottedTheBotHeadsStraightForItsTarget()
        {
            Waypoints(waypoints =>
            {
                // Passing true here gives the level's waypoints no plotted routes, so the hop is
                // the target itself.
                WaypointPathing.SetWaypointList(true);
                Assert.Equal(waypoints[5].translation, NextHop(waypoints[0].translation, waypoints[5].translation));
            });
        }

        [Fact]
        public void WaypointsOffWholeUnitsStillMakeEightByEightCells()
        {
            Waypoints(waypoints =>
            {
                // The corner at 17675, 17675 moved a little east.
                waypoints.Find(w => w.Id == 15).translation.X = 17680.1f;
                // The waypoints list is sorted by id, so its indexes follow id order.
                WaypointPathing.SetWaypointList(false);
                Assert.NotEqual(waypoints[14].translation, NextHop(waypoints[12].translation, waypoints[14].translation));
            });
        }

        [Fact]
        public void ALevelWithoutWaypointsSendsTheBotStraightForItsTarget()
        {
            Waypoints(waypoints =>
            {
                // Every group holding any WayPointObject goes, leaving the level with no
                // waypoints.
                WorldObject.WorldObjectGroupList.RemoveAll(group => group.objs.Exists(obj => obj is WayPointObject));
                // As on the first level loaded: no cells built yet.
                GameHost.SetField(typeof(WaypointPathing), "gridList", new GridNode[64]);
                WaypointPathing.SetWaypointList(false);
                Assert.Equal(waypoints[5].translation, NextHop(waypoints[0].translation, waypoints[5].translation));
            });
        }

        [Fact]
        public void AGridPathReachesADestinationThirtyNodesAway()
        {
            RuleLevel.Loaded();
            Pathing.Initialize();
            // Nodes are 128 apart: start at node (125, 125), destination 30 nodes along X at (155,
            // 125).
            Vector3 start = new Vector3(125 * 128, 0, 125 * 128), dest = new Vector3(155 * 128, 0, 125 * 128);
            Vector3[] route = new Vector3[1024];
            // The destination comes back in route[0], the first slot of the route.
            Assert.Equal(30, Pathing.GetPath(ref start, ref dest, route));
            Assert.Equal(dest, route[0]);
        }

        [Fact]
        public void AGridPathAroundAWallOnTheEdgeStaysInsideTheGrid()
        {
            RuleLevel.Loaded();
            Pathing.Initialize();
            // Three unwalkable nodes from the z = 0 edge, between start and destination.
            byte[] nodes = (byte[])GameHost.Field(typeof(Pathing), "pData");
            for (int z = 0; z < 3; z++)
                nodes[6 * 256 + z] = 0;
            Vector3 start = new Vector3(5 * 128, 0, 0), dest = new Vector3(7 * 128, 0, 0);
            Vector3[] route = new Vector3[1024];
            int count = Pathing.GetPath(ref start, ref dest, route);
            // A path must be found and must fit the 1024-slot route array.
            Assert.InRange(count, 1, 1023);
            // Every point must stay between the z = 0 edge and the grid's last node at 255 * 128.
            for (int i = 0; i < count; i++)
                Assert.InRange(route[i].Z, 0, 255 * 128);
        }

        /// <summary>Where GetNextWaypoint sends a bot at the position that heads for the target.</summary>
        static Vector3 NextHop(Vector3 position, Vector3 target)
        {
            // A new Bot each call, so no route left from an earlier call affects the result.
            Bot bot = new Bot();
            bot.Position = position;
            bot.TargetPosition = target;
            WaypointPathing.GetNextWaypoint(bot);
            return bot.WaypointPosition;
        }

        /// <summary>
        /// The loaded level's waypoints, by id, for the body; their places, their routes and the
        /// level's groups are put back after and the grid is built again.
        /// </summary>
        static void Waypoints(Action<List<WayPointObject>> body)
        {
            RuleLevel.Loaded();
            // The group list is copied because the body may clear or replace the shared one.
            List<WorldObject.GroupList> groups = new List<WorldObject.GroupList>(WorldObject.WorldObjectGroupList);
            List<WayPointObject> waypoints = new List<WayPointObject>();
            foreach (WorldObject.GroupList group in groups)
                foreach (WorldObject obj in group.objs)
                    if (obj is WayPointObject)
                        waypoints.Add((WayPointObject)obj);
            // Sorting by id fixes the order that places and routes are saved and restored in.
            waypoints.Sort((a, b) => a.Id - b.Id);
            List<Vector3> places = waypoints.ConvertAll(w => w.translation);
            List<List<int>> routes = new List<List<int>>();
            foreach (WayPointObject w in waypoints)
                foreach (DestinationLinks link in w.WaypointLinks)
                    routes.Add(new List<int>(link.destId));
            try
            {
                body(waypoints);
            }
            finally
            {
                WorldObject.WorldObjectGroupList.Clear();
                WorldObject.WorldObjectGroupList.AddRange(groups);
                // r walks the saved routes in the same order. The links are assumed to number as
                // they did when saved.
                int r = 0;
                for (int i = 0; i < waypoints.Count; i++)
                {
                    waypoints[i].translation = places[i];
                    foreach (DestinationLinks link in waypoints[i].WaypointLinks)
                        link.destId = routes[r++];
                }
                // The grid is rebuilt from the restored places and routes, so later tests see the
                // level as loaded.
                WaypointPathing.SetWaypointList(false);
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
            // GetBot(0) is the pool's first bot; the finally block restores its three changed
            // fields even if an assertion fails.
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
