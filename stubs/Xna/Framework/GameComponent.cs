// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.GameComponent and GameComponentCollection (headless; written from the game's calls).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework
{
    /// <summary>A part of the game that Game.Update updates.</summary>
    public class GameComponent : IDisposable
    {
        /// <summary>Builds a component of game (add it to game.Components to have it run).</summary>
        public GameComponent(Game game)
        {
            Game = game;
            Enabled = true;
        }

        /// <summary>The owning game.</summary>
        public Game Game { get; private set; }

        /// <summary>Whether Game.Update updates this component.</summary>
        public bool Enabled { get; set; }

        /// <summary>Called once by Game.Initialize, or on Add once the game is initialized.</summary>
        public virtual void Initialize()
        {
        }

        /// <summary>Called each frame while enabled.</summary>
        public virtual void Update(GameTime gameTime)
        {
        }

        /// <summary>Releases the component.</summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>Override to release resources.</summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>The components of a game, in the order added.</summary>
    public class GameComponentCollection : IEnumerable<GameComponent>
    {
        private readonly List<GameComponent> items = new List<GameComponent>();
        private readonly Game owner;

        internal GameComponentCollection(Game owner)
        {
            this.owner = owner;
        }

        /// <summary>Adds a component; it is initialized at once if the game already is.</summary>
        public void Add(GameComponent component)
        {
            items.Add(component);
            if (owner.IsInitialized)
            {
                component.Initialize();
            }
        }

        /// <summary>Removes a component.</summary>
        public bool Remove(GameComponent component)
        {
            return items.Remove(component);
        }

        /// <summary>Enumerates a copy, so components may be added or removed while being updated.</summary>
        public IEnumerator<GameComponent> GetEnumerator()
        {
            return new List<GameComponent>(items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
