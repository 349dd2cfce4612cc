namespace Engine
{
    /// <summary>
	/// The main class.
	/// </summary>
    static class Program
    {
        /// <summary>
        /// Created when the class is first used, before Main runs, so other code can reach the game
        /// through this field.
        /// </summary>
        public static EngineGame MyGame = new EngineGame();
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // No "using" needed here, the declared object is already the using block object.
            using (MyGame)
            {
                // Run blocks until the game exits; the using block then disposes the game and its
                // graphics resources.
                MyGame.Run();
            }
        }
    }
}
