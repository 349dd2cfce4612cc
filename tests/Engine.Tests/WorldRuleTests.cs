using Microsoft.Xna.Framework;
using Xunit;

namespace Engine.Tests
{
    /// <summary>
    /// Rules of the world around the player: foliage merged into tiles, and the cameras of
    /// several local players. They run at the main menu with the level loaded.
    /// </summary>
    public class WorldRuleTests
    {
        [Fact]
        public void OneFoliageObjectGetsATile()
        {
            RuleLevel.Loaded();
            Foilage f = new Foilage();
            f.AddModel(Bush(15000, 15000));
            f.Optimize();
            Assert.Equal(8, Vertices(f));
        }

        [Fact]
        public void FoliageOnTileEdgesJoinsOneTileEach()
        {
            RuleLevel.Loaded();
            Foilage f = new Foilage();
            // With 100 wide tiles, the middle objects lie on tile edges as the outer ones do.
            for (int x = 10000; x <= 12400; x += 1200)
                for (int z = 10000; z <= 12400; z += 1200)
                    f.AddModel(Bush(x, z));
            f.Optimize();
            Assert.Equal(9 * 8, Vertices(f));
        }

        [Fact]
        public void CreatObjectStartsANewCollection()
        {
            RuleLevel.Loaded();
            Foilage f = new Foilage();
            f.AddModel(Bush(11000, 11000));
            f.CreatObject(null);
            f.AddModel(Bush(12000, 12000));
            f.AddModel(Bush(13000, 13000));
            f.Optimize();
            Assert.Equal(2 * 8, Vertices(f));
        }

        [Fact]
        public void EachLocalPlayerKeepsItsOwnCamera()
        {
            RuleLevel.Loaded();
            player one = EngineGame.m_Players[0], two = EngineGame.m_Players[1];
            Vector3 onePos = one.m_Pos, twoPos = two.m_Pos;
            two.m_IsLocal = true;
            one.m_Pos = one.m_NewPos = new Vector3(15000, 0, 15000);
            two.m_Pos = two.m_NewPos = new Vector3(12000, 0, 12000);
            one.ipJumpTimer = two.ipJumpTimer = 2;
            one.playerHeadJogYOffset = 0;
            Update(one, two);
            float eye = Matrix.Invert(one.qBuffer[0].view).Translation.Y;

            // The second player dies; the first one's camera does not sink with it.
            two.health = 0;
            for (int i = 0; i < 5; i++)
                Update(one, two);
            Assert.Equal(eye, Matrix.Invert(one.qBuffer[0].view).Translation.Y, 2);
            Assert.True((one.lastCameraLookPoint - one.m_Pos - one.m_Dir * 5000).Length() < 100);
            Matrix[] bar = (Matrix[])typeof(player).GetField("healthBarTransform",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance).GetValue(two);
            Assert.True((bar[0].Translation - two.m_Pos).Length() < 200);

            two.m_IsLocal = false;
            two.health = 100;
            one.m_Pos = one.m_NewPos = onePos;
            two.m_Pos = two.m_NewPos = twoPos;
        }

        /// <summary>A frame of two local players, with the same buffer index.</summary>
        static void Update(player one, player two)
        {
            System.TimeSpan step = System.TimeSpan.FromMilliseconds(16);
            GameTime time = new GameTime(System.TimeSpan.Zero, step, System.TimeSpan.Zero, step);
            two.Update(time, 0);
            one.Update(time, 0);
        }

        static WorldObject Bush(float x, float z)
        {
            WorldObject e = new WorldObject();
            e.Type = WorldObject.ObjectType.Bush;
            e.transform = Matrix.CreateTranslation(new Vector3(x, 0, z));
            return e;
        }

        /// <summary>The vertices merged into all the tiles.</summary>
        static int Vertices(Foilage f)
        {
            int count = 0;
            foreach (FoilageData tile in f.GetFoilageGrid())
                count += tile == null ? 0 : tile.numVertice;
            return count;
        }
    }
}
