/*
 * Waypoint world object that keeps links to other waypoints. AddLink ignores itself, non-waypoints
 * and duplicates, and then asks the other object to link back. Its duplicate check ends that
 * mutual call after one round trip. After loading, links exist only as ids. AdjustLinkIdByBase can
 * shift those ids, and SetNextLinks then resolves them to object references. Waypoints take no
 * part in the shadow pass.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BEPUphysics;
using BEPUphysics.Entities;
using System.Xml.Serialization;

namespace Engine
{
    [XmlRoot("WayPointObject")]
    public class WayPointObject : WorldObject
    {
        List<DestinationLinks> waypointLinks = new List<DestinationLinks>();

        public List<DestinationLinks> WaypointLinks { get { return waypointLinks; } }

        private BoundingFrustum tmpFrustum = new BoundingFrustum(Matrix.Identity);
        ContainmentType tmpCT0;
        ContainmentType tmpCT1;

        public WayPointObject()
        {
        }

        /// <summary>
        /// A null e casts to null and gets a new instance; an e that is not a WayPointObject throws
        /// InvalidCastException. The object is marked Ready and added to the physics world only
        /// after base initialization.
        /// </summary>
        public override WorldObject CreatObject(WorldObject e)
        {
            WayPointObject wayPointObj = (WayPointObject)e;
            if (wayPointObj == null)
            {
                wayPointObj = new WayPointObject();
            }

            base.CreatObject(wayPointObj);

            wayPointObj.State = ObjectState.Ready;

            AddToPhysicsWorld(wayPointObj);

            return wayPointObj;
        }

        public override void AddToPhysicsWorld(WorldObject e)
        {
            PhysicsWorld.AddObjectToWorld(e);
        }

        public override void Update(GameTime gameTime, bool editable)
        {
            base.Update(gameTime, editable);
        }

        public override void Draw(player playerRef, int qIndex, bool editable, RenderPass pass)
        {
            if (pass == RenderPass.Shadow)
                return;

            base.Draw(playerRef, qIndex, editable, pass);
        }

        /// <summary>
        /// Always reports false for any object passed in.
        /// </summary>
        public override bool Callback(WorldObject e)
        {
            return false;
        }

        public override void AddLink(WorldObject e)
        {
            if (Id == e.Id)
                return;

            if (e.Type != ObjectType.Waypoint) return;

            bool toAdd = true;

            // Compares against dl.next.Id, so every link needs its object reference set; links
            // read from ids need SetNextLinks first.
            foreach (DestinationLinks dl in waypointLinks)
                if (e.Id == dl.next.Id)
                {
                    toAdd = false;
                    break;
                }

            if (toAdd == true)
            {
                DestinationLinks dl = new DestinationLinks(e);
                waypointLinks.Add(dl);
                // If e is also a WayPointObject: A.AddLink(B) stores B and calls B.AddLink(A),
                // which stores A and calls A.AddLink(B). That last call finds B already linked and
                // stops.
                e.AddLink(this);
            }
        }

        /// <summary>
        /// Matches by reference and removes only the first match; the other waypoint's link back to
        /// this one stays in place.
        /// </summary>
        public void RemoveLinkTo(WorldObject e)
        {
            for (int j = 0; j < waypointLinks.Count; j++)
            {
                if (waypointLinks[j].next == e)
                {
                    waypointLinks.RemoveAt(j);
                    return;
                }
            }
        }

        /// <summary>
        /// A link whose nextId matches nothing in waypointList keeps its previous next reference.
        /// </summary>
        public void SetNextLinks(List<WayPointObject> waypointList)
        {
            for (int j = 0; j < waypointLinks.Count; j++)
            {
                foreach (WayPointObject waypoint in waypointList)
                {
                    if (waypoint.Id == waypointLinks[j].nextId)
                    {
                        waypointLinks[j].SetNext(waypoint);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// For example, with baseId 100 a nextId of 3 becomes 103, and each destination id moves by
        /// the same amount. Object references are left unchanged, so SetNextLinks is needed to
        /// match them to the new ids.
        /// </summary>
        public void AdjustLinkIdByBase(int baseId)
        {
            for (int j = 0; j < waypointLinks.Count; j++)
            {
                waypointLinks[j].nextId += baseId;

                for (int k = 0; k < waypointLinks[j].destId.Count; k++)
                    waypointLinks[j].destId[k] += baseId;
            }
        }
    }
}
