/*
 * Hands out sub-quest definitions in a shuffled order that still feels random when they repeat.
 * Initialize copies the name-keyed definitions into a list, builds an index permutation over that
 * list, shuffles it, and sets how many upcoming entries are reshuffled after each pick.
 * PickRandDefinition walks the permutation and reshuffles only positions that have not been used
 * yet in the current pass, so every run of order_len picks returns each definition once.
 */
using System;
using System.Collections.Generic;
using aldeTor.Scenes;
using aldeTor.Helpers;
using aldeTor.GameObjects;
using GamePlay;

namespace aldeTor.Assets
{
	public class SubQuestDefinitionsAsset : Asset
	{
		public Dictionary<string, SubQuestDefinition> definitions_by_name;
		public List<SubQuestDefinition> definitions;
		public int[] order;
		int next_order_index;
		int order_len;
		int order_shuffle_count;

		public SubQuestDefinitionsAsset()
		{
			this.definitions_by_name = new Dictionary<string, SubQuestDefinition>();
			this.definitions = new List<SubQuestDefinition>();
		}


		public override bool Initialize()
		{
			foreach (KeyValuePair<string, SubQuestDefinition> def in this.definitions_by_name)
			{
				definitions.Add(def.Value);
			}

			order = new int[this.definitions.Count];
			order_len = order.GetLength(0);
			for (int n=0; n<order_len; n++)
			{
				order[n] = n;
			}

			next_order_index = 0;
			ArrayHelpers.ShuffleSubArray(this.order, Engine.random, next_order_index, order_len - next_order_index);
			ArrayHelpers.ShuffleSubArray(this.order, Engine.random, next_order_index, order_len - next_order_index);
			ArrayHelpers.ShuffleSubArray(this.order, Engine.random, next_order_index, order_len - next_order_index);
			// The reshuffle window is a third of the count, at least 5, and never more than the
			// count: 30 definitions give 10, and 4 give 4.
			order_shuffle_count = Math.Max(order_len / 3, 5);
			order_shuffle_count = Math.Min(order_shuffle_count, order_len);

			return base.Initialize();
		}

	
		public SubQuestDefinition PickRandDefinition()
		{
			int pos;
			SubQuestDefinition ret = null;

			// Initialize must have run with at least one definition, because order is indexed
			// directly.
			pos = order[next_order_index];
			ret = this.definitions[pos];

			//critical : presented sub quests have to feel random
			//increment our counter. If we are at the end, wrap around to 0,
			//then re-shuffle the next few remaining entries.

			next_order_index = (next_order_index + 1) % order_len;
			// Near the end the window shrinks: with 10 entries, a window of 5 and next index 8,
			// only the last 2 entries are shuffled. After wrapping to 0, the first 5 are shuffled.
			int shuffle_len = Math.Min(order_len-next_order_index, this.order_shuffle_count);
			ArrayHelpers.ShuffleSubArray(this.order, Engine.random, next_order_index, shuffle_len);

			return ret;
		}
	}

}
