/*
 * Plays a scene asset. It registers one trigger event per actor, which creates that actor when its
 * trigger fires, and then fires this instance's start trigger. SetScene must run first to load the
 * asset and scene_name. Stop removes the registered events and kills every child, and Dispose
 * calls it.
 */
using System;
using System.Collections.Generic;
using aldeTor.Assets;
using aldeTor.Scenes;
using aldeTor.Triggers;
using aldeTor.Scripting;

namespace aldeTor.GameObjects
{
    public class SceneObject : GameObject
    {
        public Dictionary<string, List<UInt32>> actors_created;
        public int scene_state;
        public string scene_name;
        public SceneAsset scene_asset;
        public List<uint> trigger_event_ids;

        public SceneObject()
        {
            this.actors_created = new Dictionary<string, List<uint>>();
            this.trigger_event_ids = new List<uint>();
        }

        public override void Dispose()
        {
            this.Stop();
            this.scene_asset = null;
        }

        public Boolean SetScene(String name)
        {
            if (!Engine.assets.Find<SceneAsset>(name, ref this.scene_asset))
            {
                return false;
            }

            // An unnamed object takes the asset name it was loaded from.
            if (this.name == null || this.name.Equals(""))
            {
                this.name = name;
            }

            this.scene_name = this.scene_asset.scene.name;
            return true;
        }

        public Boolean Play()
        {
            if (this.scene_asset == null)
            {
                return false;
            }

            Scene scene = this.scene_asset.scene;
            
            string trigger;
            uint trigger_event_id;
            // The start trigger includes the scene name and this object's id, so instances of the
            // same scene start independently: scene "intro" on id 7 gives "start_intro.7".
            string start_trigger = "start_" + this.scene_name + "." + this.id;
            SceneActor actor;
            CreateActorEventArgs args;

            //add trigger events to create scene actors
            foreach (KeyValuePair<string, SceneActor> actor_kvp in scene.actors)
            {                
                actor = actor_kvp.Value;
                args = new CreateActorEventArgs();
                args.actor_name = actor.name;
                args.scene_object_id = this.id;
                trigger = actor.create_trigger;
                // Actors set to appear at scene_start are tied to this instance's start trigger
                // instead.
                if (trigger.Equals("scene_start"))
                {
                    trigger = start_trigger;
                }
                // Event ids are kept so Stop can remove them. The args carry this object's id and
                // the actor name for the create delegate.
                trigger_event_id = Engine.triggers.AddTriggerEvent(trigger, 0, aldeTor.Triggers.TriggerEventDelegates.CreateActorTriggerEventDelegate, args);
                this.trigger_event_ids.Add(trigger_event_id);
            }

            //run starting triggers
            Engine.triggers.SetTrigger(start_trigger);
            return true;
        }

        public Boolean Stop()
        {
            for (int i = 0; i < this.trigger_event_ids.Count; i++)
            {
                Engine.triggers.RemoveTriggerEvent(this.trigger_event_ids[i]);
            }
            this.trigger_event_ids.Clear();

            //kill kids
            foreach (GameObject kid in this.kids)
            {
                kid.Kill();
            }

            return true;
        }
    }
}
