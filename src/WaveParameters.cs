/*
 * Plain data for one wave: its start time, bot totals and cap, and which bot kinds may spawn.
 */
namespace Engine
{
    public class WaveParameters
    {
        public float startTime;
        public int numBotsThisWave;
        public int maxSpawnedBots;
        public bool spawnCowboy;
        public bool spawnTank;
        public bool spawnJumper;
        public bool spawnFlyer;
    }
}
