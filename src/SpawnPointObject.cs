/*
 * Spawns bots from a placed point while a pair of trigger events keeps it running. CreatObject
 * files the point in its group, marks it Ready and adds it to the physics world. Callback moves it
 * from Ready to Active on a TriggerOn sender and from Active to Done on a TriggerOff sender,
 * adding it to or removing it from the shared ActiveWorldObjectList. While it is Active, Update
 * counts Timer down by elapsed milliseconds and asks the current level to spawn a bot each time
 * Timer goes negative. Base drawing runs only in editor mode.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
using BEPUphysics;
using BEPUphysics.Entities;


namespace Engine
{
    // object responding to collider events and will spawn the enemy
    [XmlRootAttribute]
    public class SpawnPointObject : WorldObject
    {
        public override WorldObject CreatObject(WorldObject e)
        {
            // This is a plain cast, so a non-null object of another type throws
            // InvalidCastException; only a null argument reaches the fallback below.
            SpawnPointObject spawnPoint = (SpawnPointObject)e;
            if (spawnPoint == null)
            {
                spawnPoint = new SpawnPointObject();
            }
            // The base call loads the shared assets on first use and files the point under its
            // GroupId.
            base.CreatObject(spawnPoint);
            spawnPoint.State = WorldObject.ObjectState.Ready;
            AddToPhysicsWorld(spawnPoint);
            return spawnPoint;
        }

        public override void AddToPhysicsWorld(WorldObject e)
        {
            PhysicsWorld.AddObjectToWorld(e);
        }

        public override void Update(GameTime gameTime, bool editable)
        {
            base.Update(gameTime, editable);

            if (State == WorldObject.ObjectState.Active)
            {
                // Fractional milliseconds are truncated. With the default Timer of 0, the first
                // frame with nonzero elapsed time after activation, for example 16 ms giving -16,
                // spawns at once; after that a bot spawns about every 2000 ms.
                Timer -= (int)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (Timer < 0)
                {
                    Timer = 2000;
                    GameplayScreen.currentLevel.SpawnBot(this);
                }
            }
        }

        public override void Draw(player playerRef, int qIndex, bool editable, RenderPass pass)
        {
            if (GameplayScreen.currentLevel.IsEditorMode)
            {
                base.Draw(playerRef, qIndex, editable, pass);
            }
        }


        public override bool Callback(WorldObject e)
        {
            // Only the Ready-to-Active and Active-to-Done transitions are accepted, so once Done
            // the point ignores every later trigger. Every branch returns false.
            if (State == WorldObject.ObjectState.Ready && e.Type == WorldObject.ObjectType.TriggerOn)
            {
                State = WorldObject.ObjectState.Active;

                WorldObject.ActiveWorldObjectList.Add(this);
            }
            else if (State == WorldObject.ObjectState.Active && e.Type == WorldObject.ObjectType.TriggerOff)
            {
                State = WorldObject.ObjectState.Done;

                WorldObject.ActiveWorldObjectList.Remove(this);
            }
            return false;
        }

    }

}
