// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Content.ContentSerializerIgnoreAttribute (headless; written from the game's calls).
using System;

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>Marks a field or property that content does not read.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ContentSerializerIgnoreAttribute : Attribute
    {
    }
}
