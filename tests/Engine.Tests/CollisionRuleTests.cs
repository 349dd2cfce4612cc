/*
 * Tests the game's collision math on small hand-built shapes whose answers can be worked by hand.
 * These are one triangle on y = 0 for ray and closest-point checks, stacks of that triangle built
 * into a MeshObject, eight-corner boxes fed to AABB, a sloped height map, and a few world-level
 * cases run through PhysicsWorld and picking. The helpers at the end build the shapes: Stack lays
 * copies of the triangle at given heights into one mesh, Vertices wraps points as VertexFormat,
 * and Corners gives a box's eight corners. Tests that load content, the height map or the world
 * first put the game at the main menu through RuleLevel.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Engine.Tests
{
    /// <summary>
    /// The game's own ray and sphere tests that shots, movement and the ground rest on: triangles
    /// (math), triangle meshes (MeshObject), boxes (AABB) and the height map.
    /// </summary>
    public class CollisionRuleTests
    {
        // One triangle on the plane y = 0, corners at the origin, 10 along X and 10 along Z.
        static readonly Vector3 A = Vector3.Zero, B = new Vector3(10, 0, 0), C = new Vector3(0, 0, 10);

        [Fact]
        public void ARayHitsATriangleFromEitherSideWithinItsEdgesAndNotBehindItsStart()
        {
            MeshObject.MeshTriangles tri = Triangle(0);
            // Down from (2, 5, 2) the plane is 5 away, and up from (2, -5, 2) it is also 5, so the
            // triangle's facing does not matter.
            Assert.Equal(5f, RayT(tri, new Vector3(2, 5, 2), -Vector3.UnitY));
            Assert.Equal(5f, RayT(tri, new Vector3(2, -5, 2), Vector3.UnitY));

            // (6, 5, 6) lies past the long edge x + z = 10 and (-1, 5, 2) lies off the x = 0 edge,
            // so both miss. The ray pointing up from above would hit behind its start, and the
            // last ray runs along the plane itself.
            Assert.Null(RayT(tri, new Vector3(6, 5, 6), -Vector3.UnitY));
            Assert.Null(RayT(tri, new Vector3(-1, 5, 2), -Vector3.UnitY));
            Assert.Null(RayT(tri, new Vector3(2, 5, 2), Vector3.UnitY));
            Assert.Null(RayT(tri, new Vector3(2, 0, 2), Vector3.UnitX));

            // The Ray overload also fills hitPoint, and its normal must be the triangle's own
            // stored n.
            Ray ray = R(new Vector3(2, 5, 3), -Vector3.UnitY);
            CollisionStruct hit = new CollisionStruct();
            Assert.True(math.IntersectRayTriangle(ref tri, ref ray, ref hit));
            Same(new Vector3(2, 0, 3), hit.hitPoint);
            Assert.Equal(tri.n, hit.normal);
        }

        [Fact]
        public void TheClosestPointOfATriangleIsOnItsFaceAnEdgeOrACorner()
        {
            MeshObject.MeshTriangles tri = Triangle(0);
            // A point above the face drops straight down onto it; points beyond a corner clamp to
            // that corner.
            Same(new Vector3(2, 0, 2), Closest(tri, new Vector3(2, 3, 2)));
            Same(A, Closest(tri, new Vector3(-3, 1, -3)));
            Same(B, Closest(tri, new Vector3(15, 1, -1)));
            Same(C, Closest(tri, new Vector3(-1, 1, 15)));
            // (5, 1, -4) lies outside edge AB and lands on its middle, and (-4, 1, 5) lands on
            // edge AC. (8, 1, 8) lies outside the long edge and lands on (5, 0, 5), where x + z =
            // 10.
            Same(new Vector3(5, 0, 0), Closest(tri, new Vector3(5, 1, -4)));
            Same(new Vector3(0, 0, 5), Closest(tri, new Vector3(-4, 1, 5)));
            Same(new Vector3(5, 0, 5), Closest(tri, new Vector3(8, 1, 8)));
        }

        [Fact]
        public void ABoundingSphereHoldsTheFirstVerticesOnly()
        {
            // Only five points are counted; the sixth, 900 along X, would push the radius far past
            // 10 if it were read.
            Vector3[] points = { new Vector3(-1, -1, -1), new Vector3(1, 1, 1), new Vector3(1, -1, 1), new Vector3(-1, 1, -1), new Vector3(0, 5, 0), new Vector3(900, 0, 0) };
            VertexFormat[] verts = Vertices(points);
            BoundingSphere sphere = new BoundingSphere();
            math.ComputeBoundingShere(ref verts, 5, ref sphere);
            for (int i = 0; i < 5; i++)
                Assert.True((points[i] - sphere.Center).Length() <= sphere.Radius + 1e-3f, "vertex " + i + " outside");
            Assert.True(sphere.Radius < 10);

            // A count of zero is expected to give radius 0.
            math.ComputeBoundingShere(ref verts, 0, ref sphere);
            Assert.Equal(0f, sphere.Radius);
        }

        [Fact]
        public void AMeshBuildsUpFacingPlanesAndItsRayStopsAtTheThirdHit()
        {
            MeshObject mesh = Stack(0, 2, 4, 6);
            // Triangle 1 is the copy at y = 2: its normal is +Y and its offset is -2.
            Same(Vector3.UnitY, mesh.meshTris[1].n);
            Assert.Equal(-2f, mesh.meshTris[1].offset);

            // Down from y = 10 the planes lie 10, 8, 6 and 4 away in list order: only the first
            // three count, so 6 comes back, not 4.
            Ray ray = R(new Vector3(2, 10, 2), -Vector3.UnitY);
            CollisionStruct hit = new CollisionStruct();
            Assert.True(mesh.CollisionRay(ref ray, ref hit));
            Assert.Equal(6f, hit.lineParameter);

            // At (20, 10, 20), x + z = 40 is past every copy's long edge, so nothing is hit.
            ray.Position = new Vector3(20, 10, 20);
            Assert.False(mesh.CollisionRay(ref ray, ref hit));
        }

        [Fact]
        public void AMeshSphereAveragesTheDepthsAndAddsTheNormalsOfTheTrianglesItTouches()
        {
            MeshObject mesh = Stack(0, 2);
            Matrix identity = Matrix.Identity;
            CollisionStruct hit = new CollisionStruct();

            // Radius 10 at 5 and 3 above the planes: depths 10 - 5 and 10 - 3.
            BoundingSphere sphere = new BoundingSphere(new Vector3(2, 5, 2), 10);
            Assert.True(mesh.CollisionSphere(ref sphere, ref hit, ref identity));
            Near((5f + 7f) / 2, hit.depth);
            // The expected normal, (0, 8, 0), is the sum of the centre's heights above the two
            // planes, 5 + 3, not a unit vector.
            Same(new Vector3(0, 8, 0), hit.normal);

            // At y = 14 the centre is 14 and 12 above the planes, beyond radius 10; at (200, 0, 0)
            // it is far outside the triangle's edges.
            sphere = new BoundingSphere(new Vector3(2, 14, 2), 10);
            Assert.False(mesh.CollisionSphere(ref sphere, ref hit, ref identity));
            sphere = new BoundingSphere(new Vector3(200, 0, 0), 10);
            Assert.False(mesh.CollisionSphere(ref sphere, ref hit, ref identity));
        }

        [Fact]
        public void ABoxTakesItsBoundsFromTheVerticesAndAnswersRaysAndSpheres()
        {
            AABB box = new AABB();
            VertexFormat[] verts = Vertices(Corners(new Vector3(-2, -1, -3), new Vector3(6, 1, 3)));
            box.SetFromMesh(ref verts, 8);
            Same(new Vector3(-2, -1, -3), box.Min);
            Same(new Vector3(6, 1, 3), box.Max);
            // Extents are half the size: (8, 2, 6) / 2.
            Same(new Vector3(4, 1, 3), box.Extents);

            // A box centred on the origin, -4 to 4 along X, for the ray and sphere checks.
            verts = Vertices(Corners(new Vector3(-4, -1, -3), new Vector3(4, 1, 3)));
            box.SetFromMesh(ref verts, 8);
            CollisionStruct hit = new CollisionStruct();
            // From x = -10 along +X the face x = -4 is 6 away; depth carries that distance, and
            // the normal faces back toward the start.
            Ray ray = R(new Vector3(-10, 0, 0), Vector3.UnitX);
            Assert.True(box.CollisionRay(ref ray, ref hit));
            Same(new Vector3(-4, 0, 0), hit.hitPoint);
            Assert.Equal(6f, hit.depth);
            Same(-Vector3.UnitX, hit.normal);
            // From the same start but pointing away from the box, the ray misses.
            ray.Direction = -Vector3.UnitX;
            Assert.False(box.CollisionRay(ref ray, ref hit));

            // The contact is found in the box's space and only the normal is turned to the world.
            Matrix turn = Matrix.CreateRotationY(MathHelper.PiOver2);
            BoundingSphere sphere = new BoundingSphere(new Vector3(6, 0, 0), 3);
            Assert.True(box.CollisionSphere(ref sphere, ref hit, ref turn));
            // Centre 6 with radius 3 against face x = 4 gives depth 3 - 2 = 1. The expected
            // normal, (0, 0, -2), is the offset from contact to centre, (2, 0, 0), turned a
            // quarter about Y.
            Same(new Vector3(4, 0, 0), hit.hitPoint);
            Near(1, hit.depth);
            Same(new Vector3(0, 0, -2), hit.normal);

            // With radius 1.9 the sphere falls short of the face 2 away.
            sphere.Radius = 1.9f;
            Assert.False(box.CollisionSphere(ref sphere, ref hit, ref turn));
            // A unit sphere at (1, 0, 0), wholly inside the box, is expected to report depth 1.
            sphere = new BoundingSphere(new Vector3(1, 0, 0), 1);
            Assert.True(box.CollisionSphere(ref sphere, ref hit, ref turn));
            Assert.Equal(1f, hit.depth);
        }

        [Fact]
        public void TheHeightMapBlendsItsSamplesAndARayMarchesOntoIt()
        {
            // Only play reads the height map, and each New Game loads the level's own again.
            RuleLevel.MainMenu();

            // Samples rise by one along X: heights 2x - 10, 32 units apart, so y = X / 16 - 10.
            float[] samples = new float[heightmap.HM_SIZE_X * heightmap.HM_SIZE_Z];
            for (int i = 0; i < samples.Length; i++)
                samples[i] = i % heightmap.HM_SIZE_X;
            heightmap.Initialize();
            heightmap.Set(samples, 2, 10);

            Vector3 at = new Vector3(100, 0, 200);
            Vector3 normal;
            // At X = 100, 100 / 16 - 10 = -3.75. The surface y = X / 16 - 10 has normal (-1/16, 1,
            // 0), which is the same direction as (-1, 16, 0).
            Near(-3.75f, heightmap.GetHeight(ref at, out normal));
            Vector3 slope = Vector3.Normalize(new Vector3(-1, 16, 0));
            Same(slope, normal);

            CollisionStruct hit = new CollisionStruct();
            // Straight down at X = 3210, the ground lies at 3210 / 16 - 10 = 190.625, so the
            // distance is 500 - 190.625 = 309.375.
            Ray down = R(new Vector3(3210, 500, 3220), -Vector3.UnitY);
            Near(500 - (3210 / 16f - 10), heightmap.Intersect(ref down, ref hit));
            Near(3210 / 16f - 10, hit.hitPoint.Y);
            Same(slope, hit.normal);

            // Slanting down along X it meets y = X / 16 - 10 where 500 - d = (3200 + d) / 16 - 10.
            Ray slant = R(new Vector3(3200, 500, 3216), Vector3.Normalize(new Vector3(1, -1, 0)));
            // 500 - d = (3200 + d) / 16 - 10 gives d(1 + 1/16) = 310. The ray travels d along both
            // X and Y, so its length is d times the square root of 2.
            float d = 310f / (1 + 1 / 16f);
            Near(d * (float)Math.Sqrt(2), heightmap.Intersect(ref slant, ref hit));

            // Nothing within 16000 answers the world extent; leaving the grid answers 0.
            Ray up = R(new Vector3(3200, 500, 3216), Vector3.UnitY);
            Assert.Equal((float)heightmap.HM_EXTENT_X, heightmap.Intersect(ref up, ref hit));
            // Heading -X from X = 200 (ground 2.5), the ray drops only 0.01 a unit and is still
            // near 498 when it reaches X = 0, so it leaves the grid first.
            Ray away = R(new Vector3(200, 500, 3200), Vector3.Normalize(new Vector3(-1, -0.01f, 0)));
            Assert.Equal(0f, heightmap.Intersect(ref away, ref hit));
        }

        [Fact]
        public void ARayOnABoxOffTheOriginTakesTheNormalOfTheFaceItHits()
        {
            // A crate's box: its base, not its centre, is at the model's origin.
            AABB box = new AABB();
            VertexFormat[] verts = Vertices(Corners(new Vector3(-20, 0, -20), new Vector3(20, 40, 20)));
            box.SetFromMesh(ref verts, 8);
            CollisionStruct hit = new CollisionStruct();
            Ray down = R(new Vector3(5, 100, 5), -Vector3.UnitY);
            Assert.True(box.CollisionRay(ref down, ref hit));
            Same(new Vector3(5, 40, 5), hit.hitPoint);
            // The hit lies on the top face, y = 40, and must take that face's +Y normal.
            Same(Vector3.UnitY, hit.normal);
        }

        [Fact]
        public void ASphereMovingIntoABoxIsAsDeepInItAsItOverlaps()
        {
            AABB box = new AABB();
            VertexFormat[] verts = Vertices(Corners(new Vector3(-4, -1, -3), new Vector3(4, 1, 3)));
            box.SetFromMesh(ref verts, 8);
            BoundingSphere sphere = new BoundingSphere(new Vector3(6, 0, 0), 3);
            Vector3 move = -Vector3.UnitX;
            Matrix identity = Matrix.Identity;
            CollisionStruct hit = new CollisionStruct();
            // Centre 6 with radius 3 overlaps face x = 4 by 1, so the contact is (4, 0, 0) and the
            // depth is 1 despite the move of one unit.
            Assert.True(box.CollisionCapsule(ref sphere, ref move, ref hit, ref identity));
            Same(new Vector3(4, 0, 0), hit.hitPoint);
            Near(1, hit.depth);
        }

        [Fact]
        public void AModelsBoxHoldsEveryMesh()
        {
            RuleLevel.MainMenu();
            // Three meshes side by side along X: -2 to 2, 3 to 7 and 8 to 12.
            AABB box = new AABB();
            box.SetFromModel(EngineGame.m_Content.Load<Model>("models\\ui\\ui_holdb"));
            // Y runs 0 to 4 and Z ±0.05 across all three meshes.
            Same(new Vector3(-2, 0, -0.05f), box.Min);
            Same(new Vector3(12, 4, 0.05f), box.Max);
        }

        [Fact]
        public void APickGivesTheNearestHitNotTheLastOneTested()
        {
            RuleLevel.MainMenu();
            heightmap.Initialize();
            heightmap.Set(new float[heightmap.HM_SIZE_X * heightmap.HM_SIZE_Z], 1, 0);
            // A hidden box under the flat ground: the ray meets the ground 100 down, the box top 200 down.
            Block block = new Block(new Vector3(3200, -200, 3200));
            block.displayShow = false;
            PhysicsWorld.AddObjectToWorld(block);
            try
            {
                Vector3 origin = new Vector3(3210, 100, 3210), down = -Vector3.UnitY, at = Vector3.Zero;
                WorldObject.PickRay(ref origin, ref down, ref at, false);
                // The ground, 100 down, is nearer than the block top, 200 down, so its point is
                // the expected answer.
                Same(new Vector3(3210, 0, 3210), at);
            }
            finally
            {
                // Removing the block in finally keeps it out of the world used by later tests,
                // even when an assertion fails.
                PhysicsWorld.RemoveObjectFromWorld(block);
            }
        }

        [Fact]
        public void APlayerLandingOnAFloorBoxStopsFallingAndStaysOnIt()
        {
            RuleLevel.MainMenu();
            PhysicsWorld.Initialize();
            // Box top at 3100: the player's sphere, radius 24 and 12 below it, rests with the player at 3136.
            Block block = new Block(new Vector3(1000, 3000, 1000));
            PhysicsWorld.AddObjectToWorld(block);
            player p = GameHost.Player;
            // The sphere's centre is 12 below the player, at 3118, so with radius 24 its bottom
            // starts 6 into the top, 3100. Ten 16 ms frames under gravity must leave the player
            // within 1 of 3136.
            p.m_NewPos = p.m_Pos = new Vector3(1010, 3130, 1010);
            p.m_GravityAccel = 10;
            PhysicsWorld.AddPlayerToWorld(p);
            try
            {
                GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16), TimeSpan.Zero, TimeSpan.FromMilliseconds(16));
                for (int i = 0; i < 10; i++)
                    PhysicsWorld.Update(frame);
                Assert.True(Math.Abs(p.m_Pos.Y - 3136) < 1, "player at " + p.m_Pos.Y);
            }
            finally
            {
                // Unloading and removing in finally keep the player and block out of the world
                // later tests use.
                PhysicsWorld.UnloadWorld();
                PhysicsWorld.RemoveObjectFromWorld(block);
            }
        }

        [Fact]
        public void PropsWhoseBoundsFloatSteppingEndsJustShortOfSplitIntoEightByEightCells()
        {
            RuleLevel.Loaded();
            // The first two props and the count are saved so that finally can restore the level's
            // own list.
            XBoxPropObject[] kept = { XBoxPropObject.ObjectList[0], XBoxPropObject.ObjectList[1] };
            int count = XBoxPropObject.numObjectsList;
            // Bounds 14275.5 to 24002.1: eight additions of the cell size stop just under the maximum.
            XBoxPropObject.ObjectList[0] = new XBoxPropObject { PhysicsType = PhysicsObjectType.Static, transform = Matrix.CreateTranslation(new Vector3(15275.5f, 0, 15275.5f)) };
            XBoxPropObject.ObjectList[1] = new XBoxPropObject { PhysicsType = PhysicsObjectType.Static, transform = Matrix.CreateTranslation(new Vector3(23002.1f, 0, 23002.1f)) };
            XBoxPropObject.numObjectsList = 2;
            try
            {
                // The test passes if LoadLevel finishes on these bounds without throwing; it
                // asserts nothing else.
                PhysicsWorldXBox.LoadLevel();
            }
            finally
            {
                XBoxPropObject.ObjectList[0] = kept[0];
                XBoxPropObject.ObjectList[1] = kept[1];
                XBoxPropObject.numObjectsList = count;
            }
        }

        /// <summary>A world object on the editor's box model (60 wide, 100 high, its base at its origin) that blocks what it touches.</summary>
        class Block : WorldObject
        {
            public Block(Vector3 at)
            {
                transform = Matrix.CreateTranslation(at);
                UpdateTransform();
            }

            public override Model GetModel()
            {
                return EngineGame.m_Content.Load<Model>("editor\\box");
            }

            public override bool Callback(WorldObject e)
            {
                return true;
            }
        }

        static Ray R(Vector3 origin, Vector3 dir)
        {
            // Ray is a struct, so its two fields are set directly.
            Ray ray;
            ray.Position = origin;
            ray.Direction = dir;
            return ray;
        }

        static void Same(Vector3 expected, Vector3 actual)
        {
            // Vectors compare within 0.001 in length, since float results rarely land exactly.
            Assert.True((expected - actual).Length() < 1e-3f, string.Format("expected ({0}, {1}, {2}), got ({3}, {4}, {5})",
                expected.X, expected.Y, expected.Z, actual.X, actual.Y, actual.Z));
        }

        static void Near(float expected, float actual)
        {
            // Scalars such as depths and heights get a looser 0.01.
            Assert.True(Math.Abs(expected - actual) < 1e-2f, "expected " + expected + ", got " + actual);
        }

        static MeshObject.MeshTriangles Triangle(float y)
        {
            // A one-triangle stack at height y; its only triangle is returned.
            MeshObject mesh = Stack(y);
            return mesh.meshTris[0];
        }

        /// <summary>A mesh of copies of the triangle at the given heights, in that order.</summary>
        static MeshObject Stack(params float[] heights)
        {
            // Three points and three indices per triangle, with index i naming vertex i, so
            // triangle k uses vertices 3k to 3k + 2.
            Vector3[] points = new Vector3[heights.Length * 3];
            short[] indices = new short[points.Length];
            for (int i = 0; i < heights.Length; i++)
            {
                Vector3 up = new Vector3(0, heights[i], 0);
                points[i * 3] = A + up;
                points[i * 3 + 1] = B + up;
                points[i * 3 + 2] = C + up;
            }
            for (short i = 0; i < indices.Length; i++)
                indices[i] = i;
            VertexFormat[] verts = Vertices(points);
            MeshObject mesh = new MeshObject();
            // The vertex count and the triangle count go in with the arrays.
            mesh.SetFromMesh(ref verts, ref indices, points.Length, heights.Length);
            return mesh;
        }

        static VertexFormat[] Vertices(Vector3[] points)
        {
            VertexFormat[] verts = new VertexFormat[points.Length];
            for (int i = 0; i < points.Length; i++)
                verts[i].pos = points[i];
            return verts;
        }

        static Vector3[] Corners(Vector3 min, Vector3 max)
        {
            Vector3[] corners = new Vector3[8];
            for (int i = 0; i < 8; i++)
                corners[i] = new Vector3((i & 1) == 0 ? min.X : max.X, (i & 2) == 0 ? min.Y : max.Y, (i & 4) == 0 ? min.Z : max.Z);
            return corners;
        }

        static float? RayT(MeshObject.MeshTriangles tri, Vector3 origin, Vector3 dir)
        {
            // The result is null on a miss, otherwise the distance t along dir, which is a unit
            // vector in every call here.
            float t = 0;
            if (!math.IntersectRayTriangle(ref origin, ref dir, ref tri.p[0], ref tri.p[1], ref tri.p[2], ref t))
                return null;
            return t;
        }

        static Vector3 Closest(MeshObject.MeshTriangles tri, Vector3 centre)
        {
            BoundingSphere sphere = new BoundingSphere(centre, 1);
            CollisionStruct hit = new CollisionStruct();
            // Only hitPoint is read back: the sphere's centre is the point whose closest point on
            // the triangle is sought.
            math.ClosestPointOnTriangle(ref tri, ref sphere, ref hit);
            return hit.hitPoint;
        }
    }
}
