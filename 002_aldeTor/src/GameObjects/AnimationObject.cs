/*
 * Plays a keyframed animation asset against another game object. Each Loop advances a time
 * accumulator, finds which key the current time falls in and how far through it, interpolates or
 * holds every channel value, and writes those values onto fields of the target object. Update
 * fills current_vals and current_svals from the asset and Apply pushes them to the target, so
 * Update must run before Apply for the written values to match the clock. SetAnimation looks up
 * the asset, resets or keeps the clock, and runs both at once. ClearAnimation drops the asset and
 * every cached value.
 */
using System;
using System.Collections.Generic;
using aldeTor.Assets;
using aldeTor.Time;
using aldeTor.Helpers;
using aldeTor.Mathematics;

namespace aldeTor.GameObjects
{
    public class AnimationObject : GameObject
    {
        public TimeAccumulator time_accum;
        public string animation;
        public AnimationAsset animation_asset;
        public bool loop;
        public bool done;
        /// <summary>
        /// Id of the object whose fields are written; Loop fills it with parent_id while it is
        /// still zero.
        /// </summary>
        public UInt32 target_id;
        public Dictionary<string, float> current_vals;
        public Dictionary<string, string> current_svals;
        /// <summary>
        /// Cache of field writers keyed by channel name, created on first use in Apply and emptied
        /// by ClearAnimation.
        /// </summary>
        public Dictionary<string, ObjFieldSummary> fields;
      
        public uint anim_time;
        public uint loop_time;
        public int current_key;        

        public AnimationObject()
        {
            this.time_accum = new TimeAccumulator();
            this.current_vals = new Dictionary<string, float>();
            this.current_svals = new Dictionary<string, string>();
            this.fields = new Dictionary<string, ObjFieldSummary>();
        }

        public override void Dispose()
        {
            this.animation_asset = null;
        }

        public void SetSpeed(float speed)
        {
            this.time_accum.SetSpeed(speed);
        }

        public float GetSpeed()
        {
            return this.time_accum.GetSpeed();
        }

        /// <summary>
        /// With add_time true, time is a delta fed to the accumulator. With add_time false, it is
        /// an absolute time that replaces the accumulated total. Nothing happens until an asset is
        /// set.
        /// </summary>
        public void Update(UInt32 time, Boolean add_time)
        {
            if (this.animation_asset == null)
            {
                return;
            }

            //update time accumulator
            if (add_time)
            {
                this.time_accum.Loop(time);
            }
            else
            {
                this.time_accum.SetTotalTime(time);
            }

            // anim_time is the total elapsed time. Further down it is wrapped into loop_time
            // modulo length + 1, so a time equal to length is still reachable: length 100 and
            // anim_time 250 give 250 % 101 = 48.
            this.anim_time = this.time_accum.GetTotalTime();

            //check if end
            if (this.anim_time > this.animation_asset.length)
            {
                // A non-looping animation is held on its last moment, and the accumulator is
                // rewound to length so later deltas keep clamping here. A looping animation keeps
                // accumulating and is wrapped below, with done left as it was.
                if (!this.loop)
                {
                    this.anim_time = this.animation_asset.length;
                    this.time_accum.SetTotalTime(this.anim_time);
                    this.done = true;
                }
            }
            else
            {
                this.done = false;
            }

            //determine loop time
            this.loop_time = this.anim_time % (this.animation_asset.length + 1);
            
            
            AnimationChannelProperties channel_props;
            UInt32 time_in_key;
            float key_val, next_val;
            float prc;

            //determine current key and elapsed time through that key
            this.animation_asset.GetKeyNum(this.loop_time, out this.current_key, out time_in_key);

            //check if interpolation is requested
            if (this.animation_asset.keys[this.current_key].length > 0)
            {
                // Fraction of the way through the current key: a key of length 40 with 10 elapsed
                // in it gives 0.25. A zero-length key holds its value instead of dividing by zero.
                prc = (float)time_in_key / (float)this.animation_asset.keys[this.current_key].length;
            }
            else
            {
                prc = 0;
            }

            //fill in current_vals
            foreach (KeyValuePair<string, float> kvp in this.animation_asset.keys[this.current_key].values)
            {
                // Channels without an entry in channel_properties are skipped and keep whatever
                // value current_vals last held for them.
                if (this.animation_asset.channel_properties.TryGetValue(kvp.Key, out channel_props))
                {
                    key_val = kvp.Value;
                    // The next key must hold the same channel name, because the dictionary indexer
                    // throws on a missing key. After the last key, a looping animation blends
                    // toward key 0; otherwise the value holds.
                    if (this.current_key < this.animation_asset.key_count - 1)
                    {
                        next_val = this.animation_asset.keys[this.current_key + 1].values[kvp.Key];
                    }
                    else if (this.loop)
                    {
                        next_val = this.animation_asset.keys[0].values[kvp.Key];
                    }
                    else
                    {
                        next_val = key_val;
                    }
                    // Discrete channels jump from key to key. Other channels blend by prc, which
                    // LinearInterp clamps to 0..1.
                    if (!channel_props.discrete)
                    {
                        this.current_vals[kvp.Key] = MathHelpers.LinearInterp(key_val, next_val, prc);
                    }
                    else
                    {
                        this.current_vals[kvp.Key] = key_val;
                    }                    
                }
            }

            //string keys
            foreach (KeyValuePair<string, string> kvp in this.animation_asset.keys[this.current_key].svalues)
            {
                // String channels are never interpolated; each takes the current key's value.
                this.current_svals[kvp.Key] = kvp.Value;
            }            
        }

        /// <summary>
        /// Returns without writing when the target id does not resolve. Float values are turned
        /// into text and written through the same ObjFieldSummary path as strings.
        /// </summary>
        public void Apply()
        {
            GameObject target_obj = null;
            if (!FindObject(this.target_id, ref target_obj))
            {
                return;
            }
            ObjFieldSummary field;
            foreach (KeyValuePair<string, float> kvp in this.current_vals)
            {
                field = null;
                if (!this.fields.TryGetValue(kvp.Key, out field))
                {
                    field = new ObjFieldSummary(target_obj, kvp.Key);
                    this.fields[kvp.Key] = field;
                }
                field.SetValue(kvp.Value.ToString());
            }
            foreach (KeyValuePair<string, string> kvp in this.current_svals)
            {
                field = null;
                if (!this.fields.TryGetValue(kvp.Key, out field))
                {
                    field = new ObjFieldSummary(target_obj, kvp.Key);
                    this.fields[kvp.Key] = field;
                }
                field.SetValue(kvp.Value);
            }
        }

        public override void Loop(uint time_delta)
        {
            base.Loop(time_delta);
           
            // An animation with no explicit target drives its parent.
            if (this.target_id == 0)
            {
                this.target_id = this.parent_id;
            }

            this.Update(time_delta, true);
            this.Apply();
        }

        public Boolean ClearAnimation()
        {
            this.loop = false;
            this.done = false;
            this.animation_asset = null;
            this.animation = "";
            this.current_vals.Clear();
            this.current_svals.Clear();
            this.fields.Clear();
            return true;

        }

        public Boolean SetAnimation(String animation)
        {
            return this.SetAnimation(animation, false, true);
        }

        /// <summary>
        /// A null or empty name clears the animation and reports true. reset_clock true restarts
        /// from time zero, while false passes a zero delta so the current time is kept. Apply runs
        /// at once, so the target shows the first values before the next Loop.
        /// </summary>
        public Boolean SetAnimation(String animation, Boolean loop, Boolean reset_clock)
        {
            if (String.IsNullOrEmpty(animation))
            {
                return this.ClearAnimation();
            }
            
            this.animation = animation;
            if (!Engine.assets.Find<AnimationAsset>(animation, ref this.animation_asset))
            {
                return false;
            }
            this.done = false;

            this.loop = loop;
            this.Update(0, !reset_clock);
            this.Apply();
            return true;
        }
    }
}
