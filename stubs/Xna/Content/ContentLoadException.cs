// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Content.ContentLoadException (headless; written from the game's calls).
using System;

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>An asset is missing or cannot be read.</summary>
    public class ContentLoadException : Exception
    {
        /// <summary>With a message.</summary>
        public ContentLoadException(string message) : base(message)
        {
        }

        /// <summary>With a message and the error behind it.</summary>
        public ContentLoadException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
