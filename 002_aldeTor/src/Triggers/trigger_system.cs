/*
 * Keeps a set of named triggers and the events waiting on them, and runs an event's callback when
 * its trigger is set. SetTrigger records a trigger under its lower-cased name and runs every event
 * for that name. AddTriggerEvent registers an event and runs it at once if its trigger is already
 * set. Both paths go through DoTriggerEvent, which skips dead events and those that have reached
 * their repeat count. RemoveTriggerEvent only marks an event dead; Loop later drops dead events
 * from both indexes and adds the frame time to each set trigger's elapsed_time.
 */
using System;
using System.Collections.Generic;
using aldeTor;
using aldeTor.Scenes;
using aldeTor.GameObjects;
using aldeTor.Mathematics;
using aldeTor.Assets;

namespace aldeTor.Triggers
{
	/// <summary>
	/// elapsed_time grows by each Loop's time_delta for as long as the trigger stays in the set.
	/// </summary>
	public class Trigger
	{
		public string name;
		public bool on;
		public uint elapsed_time;
	}

	public class TriggerEventArgs
	{
	}

	public delegate void TriggerEventDelegate(Trigger trigger, TriggerEvent trigger_event, TriggerEventArgs args);

    /// <summary>
    /// A repeat_count of 0 or below means no limit; fired_count counts completed calls.
    /// </summary>
    public class TriggerEvent
    {
		public bool dead;
        public uint id;
        public int repeat_count;
        public uint fired_count;
        public uint last_fired_time;
        public string trigger_name;
        public TriggerEventDelegate callback;
        public TriggerEventArgs args;
    }

    public class TriggerAndEventSystem
    {
        public Dictionary<string, Trigger> triggers;
        public Dictionary<uint, TriggerEvent> events_by_id;
        /// <summary>
        /// Events per lower-cased trigger name; a list can exist before its trigger is ever set.
        /// </summary>
        public Dictionary<string, List<TriggerEvent>> events_by_trigger;
        uint next_event_id;
		/// <summary>
		/// Set by RemoveTriggerEvent so that Loop can skip the scan when nothing has been marked
		/// dead.
		/// </summary>
		bool have_dead_events;

        public TriggerAndEventSystem()
        {
            triggers = new Dictionary<string, Trigger>();
            events_by_id = new Dictionary<uint, TriggerEvent>();
            events_by_trigger = new Dictionary<string, List<TriggerEvent>>();
            next_event_id = 1;
        }

        /// <summary>
        /// Runs the event only if its trigger is currently set. The name was already lower-cased by
        /// AddTriggerEvent.
        /// </summary>
        public void DoTriggerEvent(TriggerEvent trigger_event)
        {
			Trigger trigger = null;
			if (triggers.TryGetValue(trigger_event.trigger_name, out trigger))
			{
				DoTriggerEvent(trigger, trigger_event);
			}
        }

		public void DoTriggerEvent(Trigger trigger, TriggerEvent trigger_event)
		{
			if (trigger_event.dead) return;

			// With a positive repeat_count the event stops after that many calls. Example:
			// repeat_count 3 runs at fired_count 0, 1 and 2, then returns here from then on.
			// fired_count is raised after the callback, so the callback sees the number of earlier
			// calls.
			if (trigger_event.repeat_count > 0 && trigger_event.fired_count >= trigger_event.repeat_count) return;
			
            trigger_event.callback(trigger, trigger_event, trigger_event.args);
            trigger_event.fired_count++;
		}

        public void SetTrigger(string name)
        {
            // Names are matched without regard to case, because every entry point lower-cases
            // them.
            if (string.IsNullOrEmpty(name)) return;
            name = name.ToLower();
			
            List<TriggerEvent> trigger_array;			
			Trigger trigger = null;
			// Setting a trigger that is already set keeps the existing Trigger and its
			// elapsed_time, but its events run again below, each subject to its repeat_count.
			if (!triggers.TryGetValue(name, out trigger))
			{
				trigger = new Trigger();
				trigger.name = name;
				trigger.on = true;
				triggers[name] = trigger;
			}

            if (!events_by_trigger.TryGetValue(name, out trigger_array)) return;

            // A callback may add events for this trigger; those fire when added.
            foreach (TriggerEvent trigger_event in trigger_array.ToArray())
            {
                DoTriggerEvent(trigger, trigger_event);
            }
        }

        /// <summary>
        /// Only the triggers are cleared; events stay registered and run again when their trigger
        /// is next set.
        /// </summary>
        public void ClearAllTriggers()
        {
            triggers.Clear();
        }

        public void ClearTrigger(string name)
        {
            if (string.IsNullOrEmpty(name)) return;
            name = name.ToLower();
            // Events for this name stay registered. Setting the name again creates a fresh Trigger
            // with elapsed_time 0 and runs them again.
            triggers.Remove(name);
        }

        public bool CheckTrigger(string name)
        {
			Trigger trigger = null;

            if (string.IsNullOrEmpty(name)) return false;
            return triggers.TryGetValue(name.ToLower(), out trigger) && trigger.on;
        }

        /// <summary>
        /// Returns the id for RemoveTriggerEvent. If the trigger is already set, the event runs
        /// once right here.
        /// </summary>
        public uint AddTriggerEvent(string trigger_name, int repeat_count, TriggerEventDelegate callback, TriggerEventArgs args)
        {
            List<TriggerEvent> trigger_array = null;
            TriggerEvent trigger_event = new TriggerEvent();
            trigger_event.trigger_name = trigger_name.ToLower();
            trigger_event.repeat_count = repeat_count;
            trigger_event.callback = callback; 
            trigger_event.args = args;
			trigger_event.id = next_event_id;
			trigger_event.dead = false;

            events_by_id[trigger_event.id] = trigger_event;
            if (!events_by_trigger.TryGetValue(trigger_event.trigger_name, out trigger_array))
            {
                trigger_array = new List<TriggerEvent>();
                events_by_trigger[trigger_event.trigger_name] = trigger_array;
            }
            trigger_array.Add(trigger_event);
            next_event_id += 1;

            if (CheckTrigger(trigger_event.trigger_name))
            {
                DoTriggerEvent(trigger_event);
            }

			return trigger_event.id;
        }

        public void RemoveTriggerEvent(uint id)
        {
			TriggerEvent trigger_event = null;
			if (!events_by_id.TryGetValue(id, out trigger_event)) return;

            // Removal is deferred: the event is only flagged, so it can be removed from inside a
            // callback while SetTrigger is walking the list. DoTriggerEvent ignores it from now
            // on.
            trigger_event.dead = true;
			have_dead_events = true;
        }

		/// <summary>
		/// Dead events are collected first and removed afterwards because events_by_id cannot
		/// change while it is being enumerated.
		/// </summary>
		void RemoveDeadTriggerEvents()
		{
			if (!have_dead_events) return;
			List<TriggerEvent> dead_events = new List<TriggerEvent>();

			foreach (KeyValuePair<uint, TriggerEvent> pair in events_by_id)
			{
				if (pair.Value.dead)
				{
					dead_events.Add(pair.Value);
				}
			}

			List<TriggerEvent> trigger_array = null;
			foreach (TriggerEvent trigger_event in dead_events)
			{
				events_by_id.Remove(trigger_event.id);
				if (events_by_trigger.TryGetValue(trigger_event.trigger_name, out trigger_array))
				{
					trigger_array.Remove(trigger_event);
				}
			}

			dead_events.Clear();
		}

        /// <summary>
        /// Dead events leave both indexes only here.
        /// </summary>
        public void Loop(uint time_delta)
        {
			foreach (KeyValuePair<string, Trigger> pair in triggers)
			{
				pair.Value.elapsed_time += time_delta;
			}
			RemoveDeadTriggerEvents();
        }
    }

	public class CreateSpriteEventArgs : TriggerEventArgs
	{
		public string name;
		public string spritesheet;
		public string script;
	}

	public class DoScriptTriggerEventArgs : TriggerEventArgs
	{
		public uint script_object_id;
	}

	public class CreateActorEventArgs : TriggerEventArgs
	{
		public uint scene_object_id;
		public string actor_name;
	}

	public static class TriggerEventDelegates
	{
		/// <summary>
		/// Creates a sprite with a velocity child and a script child. args must be a
		/// CreateSpriteEventArgs, or the cast throws.
		/// </summary>
		public static void CreateSpriteTriggerEventDelegate(Trigger trigger, TriggerEvent trigger_event, TriggerEventArgs args)
		{
			CreateSpriteEventArgs event_args = (CreateSpriteEventArgs)args;

			SpriteObject sprite = null; Engine.objects.CreateKid<SpriteObject>(ref sprite, -1);
			sprite.name = event_args.name;
			sprite.spritesheet = event_args.spritesheet;

			VelocityObject vel = null; sprite.CreateKid<VelocityObject>(ref vel, 0);
			vel.trans.val.z = -10.0f;
			// The x velocity cycles through five values as fired_count grows: 0 gives -1.0, then
			// -0.6, -0.2, 0.2 and 0.6, and 5 starts again at -1.0.
			vel.trans.val.x = -1.0f + (trigger_event.fired_count % 5) * 0.4f;

			ScriptObject script = null; sprite.CreateKid<ScriptObject>(ref script, 0);
			script.SetScript(event_args.script);
		}

		/// <summary>
		/// Runs the script object's own trigger handling for this trigger's name. Nothing happens
		/// if the id no longer resolves to a ScriptObject.
		/// </summary>
		public static void DoScriptTriggerEventDelegate(Trigger trigger, TriggerEvent trigger_event, TriggerEventArgs args)
		{
			DoScriptTriggerEventArgs event_args = (DoScriptTriggerEventArgs)args;
			ScriptObject script = null;
			GameObject.FindObject<ScriptObject>(event_args.script_object_id, ref script);
			if (script == null) return;

			script.DoTriggerEvents(trigger.name);
		}

		/// <summary>
		/// Asks Scene to create the named actor for the given scene object id.
		/// </summary>
		public static void CreateActorTriggerEventDelegate(Trigger trigger, TriggerEvent trigger_event, TriggerEventArgs args)
		{
			CreateActorEventArgs event_args = (CreateActorEventArgs)args;
			GameObject actor;
			Scene.CreateSceneActor(event_args.scene_object_id, event_args.actor_name, out actor);
		}

	}
}
