/*
 * Represents a world object that registers with the physics world and, when its callback fires as
 * TriggerOn or TriggerOff, marks itself Done and asks the current level to spawn a wave.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.DataStructures;
using Microsoft.Xna.Framework.Input;

namespace Engine{
    public class TriggerObject : WorldObject{

        public override WorldObject CreatObject(WorldObject e)
        {
            // The cast throws if e is another WorldObject type, while a null e stays null and is
            // replaced by a new trigger.
            TriggerObject trigger = (TriggerObject) e;
            if (trigger == null)
            {
                trigger = new TriggerObject();
            }
            // The base setup runs first; only then is the trigger marked Ready, added to physics
            // and given a bounding sphere.
            base.CreatObject(trigger);
            trigger.State = WorldObject.ObjectState.Ready;
            AddToPhysicsWorld(trigger);
            SetBoundingSphere(trigger, modelTransforms);
            return trigger;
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
            base.Draw(playerRef, qIndex, editable, pass);
        }


        /// <summary>
        /// Fires for both TriggerOn and TriggerOff types, marks itself Done and spawns a wave; always
        /// returns false.
        /// </summary>
        public override bool Callback(WorldObject e)
        {
            // The check uses this object's Type, not that of the object passed in.
            if(Type == WorldObject.ObjectType.TriggerOn || Type == ObjectType.TriggerOff)
            {
                State = ObjectState.Done;
                GameplayScreen.currentLevel.SpawnWave();
            }


            return false;
        }


    }

}
