/*
 * Runs a script on a script engine chosen by name, and binds the script's trigger names to engine
 * trigger events that call back into this object. The SetScript overloads take an asset name, a
 * scene script or a ScriptAsset and all end in the Script overload. That overload builds the
 * engine, drops previously registered events and registers new ones. Each Loop refreshes the
 * engine's links to this object and its parent before stepping it.
 */
using System;
using System.Collections.Generic;
using aldeTor.Assets;
using aldeTor.Scripting;
using aldeTor.Helpers;
using aldeTor.Triggers;

namespace aldeTor.GameObjects
{
    public class ScriptObject : GameObject
    {
        public GameScriptEngine script_engine;
        public List<UInt32> trigger_event_ids;

        public ScriptObject()
        {
            this.trigger_event_ids = new System.Collections.Generic.List<uint>();
        }

        public override void Dispose()
        {
            this.ClearTriggerEvents();
        }

        public Boolean SetScript(String name)
        {
            ScriptAsset script_asset = null;
            Engine.assets.Find<ScriptAsset>(name, ref script_asset);
            return this.SetScript(script_asset);
        }

        public Boolean SetScript(String name, SceneAsset scene)
        {
            ScriptAsset script_asset = null;
            // Looks the script up in the given scene rather than in the engine's asset store.
            if (!scene.GetScript(name, out script_asset))
            {
                return false;
            }
            return this.SetScript(script_asset);
        }

        public Boolean SetScript(ScriptAsset script_asset)
        {
            if (script_asset == null)
            {
                return false;
            }
            return this.SetScript(script_asset.script);
        }

        public void ClearTriggerEvents()
        {
            foreach (UInt32 trig_id in this.trigger_event_ids)
            {                
                Engine.triggers.RemoveTriggerEvent(trig_id);
            }
            this.trigger_event_ids.Clear();
        }

        public Boolean SetScript(Script script)
        {
            // An engine type named by the script is resolved within aldeTor.Scripting; a null name
            // or unknown type falls back to GameScriptEngine. The resolved type must derive from
            // GameScriptEngine, or the cast throws.
            Type eng_type = null;
            if (script.ScriptEngine != null)
            {
                eng_type = ObjHelpers.GetType("aldeTor.Scripting." + script.ScriptEngine);
            }

            if (eng_type == null)
            {
                eng_type = typeof(GameScriptEngine);
            }

            this.script_engine = (GameScriptEngine)Activator.CreateInstance(eng_type);
            this.name = script.name;

            // Events from any earlier script are removed before the new ones are added.
            this.ClearTriggerEvents();

            UInt32 trigger_event_id;
            Dictionary<string, int> uniq_trigger_names = new Dictionary<string,int>();
            int tmp_int;
            this.script_engine.SetScript(script);

            for (int i = 0; i < script.trigger_events.Count; i++)
            {
                tmp_int = 0;
                // One engine event is registered per distinct trigger name, and later events with
                // the same name are covered by it. Disabled events neither register nor reserve a
                // name.
                if (!script.trigger_events[i].disabled && !uniq_trigger_names.TryGetValue(script.trigger_events[i].trigger_name, out tmp_int))
                {
                    DoScriptTriggerEventArgs args = new DoScriptTriggerEventArgs();
                    // The args carry only this object's id; DoTriggerEvents then hands the trigger
                    // name to the engine.
                    args.script_object_id = this.id;
                    trigger_event_id = Engine.triggers.AddTriggerEvent(script.trigger_events[i].trigger_name, 0, aldeTor.Triggers.TriggerEventDelegates.DoScriptTriggerEventDelegate, args);
                    uniq_trigger_names[script.trigger_events[i].trigger_name] = 1;
                    this.trigger_event_ids.Add(trigger_event_id);
                }
            }
            return true;
        }

        public void DoTriggerEvents(string trigger_name)
        {
            if (this.script_engine == null)
            {
                return;
            }
            this.script_engine.DoTriggerEvents(trigger_name);
        }

        public override void  Loop(uint time_delta)
        {
            base.Loop(time_delta);
            if (this.script_engine == null)
            {
                return;
            }
            // These links are set every frame, so a changed parent is picked up on the next Loop.
            this.script_engine.script_object = this;
            GameObject.FindObject<GameObject>(this.parent_id, ref this.script_engine.parent_object);
            this.script_engine.Loop(time_delta);
        }
    }
}
