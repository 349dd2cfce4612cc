using Microsoft.Xna.Framework;

namespace Engine
{
    /// <summary>
    /// Shows short notices on screen, such as a gamer joining or leaving the session.
    /// </summary>
    public interface IMessageDisplay
    {
        /// <summary>Queues a notice: a format string and its arguments.</summary>
        void ShowMessage(string format, params object[] args);

        void Update(GameTime gameTime);

        void Draw(GameTime gameTime);
    }
}
