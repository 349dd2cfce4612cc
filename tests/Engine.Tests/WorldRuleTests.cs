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
