namespace aldeTor.Assets {
    using System.Collections.Generic;

    /// <summary>
    /// Channels that are not discrete are interpolated between keys; int fields must be discrete.
    /// </summary>
    public class AnimationChannelProperties {
        public bool discrete;
    }

    /// <summary>
    /// One key: how long it lasts and the channel values (field paths of the target) it sets.
    /// </summary>
    public class AnimationKey {
        public uint length;
        public Dictionary<string, float> values;
        public Dictionary<string, string> svalues;

        public AnimationKey() {
            values = new Dictionary<string, float>();
            svalues = new Dictionary<string, string>();
        }
    }

    /// <summary>
    /// Keys are numbered from 0 and played in order; length is the sum of the key lengths.
    /// </summary>
    public class AnimationAsset : Asset {
        public Dictionary<int, AnimationKey> keys;
        public Dictionary<string, AnimationChannelProperties> channel_properties;
        public uint length;
        public int key_count;

        public AnimationAsset() {
            keys = new Dictionary<int, AnimationKey>();
            channel_properties = new Dictionary<string, AnimationChannelProperties>();
        }

        /// <summary>
        /// Also declares every float channel the keys use, since undeclared channels are not
        /// played.
        /// </summary>
        public override bool Initialize() {
            key_count = keys.Count;
            length = 0;
            foreach (KeyValuePair<int, AnimationKey> kvp in keys) {
                length += kvp.Value.length;
                foreach (KeyValuePair<string, float> channel in kvp.Value.values) {
                    if (channel_properties.ContainsKey(channel.Key) == false)
                        channel_properties[channel.Key] = new AnimationChannelProperties();
                }
            }
            return true;
        }

        /// <summary>
        /// Finds the key playing at time t and the time into it; past the end it stays on the last
        /// key.
        /// </summary>
        public void GetKeyNum(uint t, out int key, out uint t_in_key) {
            uint key_length;
            for (key = 0; key < key_count - 1; key++) {
                key_length = keys[key].length;
                if (t < key_length)
                    break;
                t -= key_length;
            }

            t_in_key = t;
            if (key_count > 0 && t_in_key > keys[key].length)
                t_in_key = keys[key].length;
        }
    }
}
