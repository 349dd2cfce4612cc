/*
 * Holds one outgoing link from a waypoint: the linked object, its id, and a list of destination
 * ids. The object reference is skipped by content serialization and is restored from nextId
 * through SetNext.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace Engine
{
    public class DestinationLinks
    {
        [ContentSerializerIgnore]
        public WorldObject next;

        public int nextId;

        public List<int> destId;

        /// <summary>
        /// Leaves destId null; only the WorldObject constructor creates the list that
        /// AddDestinationId appends to.
        /// </summary>
        public DestinationLinks()
        {
        }

        public DestinationLinks(WorldObject e)
        {
            next = e;
            nextId = e.Id;
            destId = new List<int>();
        }

        public void SetNext(WorldObject e)
        {
            next = e;
        }

        public void AddDestinationId(int id)
        {
            destId.Add(id);
        }
    }
}
