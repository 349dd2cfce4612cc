// Stand-in for XNA Game Studio 3.1: the look-up by name that the effect and model collections share (headless).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>A read-only list whose items are also found by their name.</summary>
    public abstract class NamedCollection<T> : ReadOnlyCollection<T> where T : class
    {
        private readonly Func<T, string> m_Name;

        internal NamedCollection(IList<T> list, Func<T, string> name) : base(list)
        {
            m_Name = name;
        }

        /// <summary>The first item of that name, or null.</summary>
        protected T Find(string name)
        {
            foreach (T item in this)
            {
                if (m_Name(item) == name)
                {
                    return item;
                }
            }
            return null;
        }
    }
}
