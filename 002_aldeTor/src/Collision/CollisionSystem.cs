/*
 * Sorts collision objects into named groups and runs pairwise overlap tests between groups that
 * have at least one registered callback. Add(CollisionObject) files an object under its group
 * name. Add(group_a, group_b, delegate) registers a callback and raises a reference count in
 * tests_requested for that ordered pair. Each Loop walks tests_requested and runs an all-pairs
 * test inside one group or between two groups, handing each overlapping box pair to
 * ResolveCollision, which calls the callbacks registered for that ordered pair. Objects are held
 * by id and looked up through GameObject.FindObject at test time, so ids that no longer resolve
 * are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aldeTor;
using aldeTor.GameObjects;

namespace aldeTor.Collision
{
	public class CollisionSystem
	{
		/// <summary>
		/// Groups by name, created on the first Add of an object in that group and kept even after
		/// their last object is removed.
		/// </summary>
		public Dictionary<string, CollisionGroup> groups;
		/// <summary>
		/// Lookup for Remove(uint); holds the same CollisionCallback instances as callbacks.
		/// </summary>
		public Dictionary<uint, CollisionCallback> callbacks_by_id;
		/// <summary>
		/// Registration order, which is the order in which ResolveCollision invokes matching
		/// callbacks.
		/// </summary>
		public List<CollisionCallback> callbacks;
		/// <summary>
		/// Number of callbacks per ordered pair (first group, second group). An entry exists only
		/// while its count is above zero, and Loop tests exactly the pairs present here.
		/// </summary>
		public Dictionary<string, Dictionary<string, int>> tests_requested;
		/// <summary>
		/// Starts at 1 and grows by one per registered callback.
		/// </summary>
		uint next_callback_id;


		public CollisionSystem()
		{
			next_callback_id = 1;
			groups = new Dictionary<string, CollisionGroup>();
			callbacks = new List<CollisionCallback>();
			callbacks_by_id = new Dictionary<uint, CollisionCallback>();
			tests_requested = new Dictionary<string, Dictionary<string, int>>();
		}

		public void Add(CollisionObject obj)
		{
			// Objects without a group name are not tracked and never take part in tests.
			if (obj.collision_group == null) return;

			CollisionGroup group;
			if (!groups.TryGetValue(obj.collision_group, out group))
			{
				group = new CollisionGroup(obj.collision_group);
				groups[obj.collision_group] = group;
			}
			groups[obj.collision_group].Add(obj);
		}

		public void Remove(CollisionObject obj)
		{
			if (obj.collision_group == null) return;

			CollisionGroup group;
			// An unknown group leaves nothing to remove. A group emptied here stays in groups.
			if (!groups.TryGetValue(obj.collision_group, out group)) return;

			group.Remove(obj);
		}

		/// <summary>
		/// Adjusts the count for the ordered pair (group_a, group_b) by inc, creating entries on
		/// demand and dropping them at zero or below. Example: two callbacks for (player, wall)
		/// give a count of 2. Removing one leaves 1, and the pair is still tested. Removing the
		/// second deletes the wall entry and, if player had no other partner, the player key too.
		/// (wall, player) is counted separately.
		/// </summary>
		private void IncTestsRequested(string group_a, string group_b, int inc)
		{
			Dictionary<string, int> col_set_a = null;
			if (!tests_requested.TryGetValue(group_a, out col_set_a))
			{
				col_set_a = new Dictionary<string, int>();
				tests_requested[group_a] = col_set_a;
			}

			// Stays 0 when the pair is new, so the first increment yields inc.
			int c = 0;
			if (!col_set_a.TryGetValue(group_b, out c))
			{
				col_set_a[group_b] = 0;
			}

			col_set_a[group_b] = c + inc;
			if (tests_requested[group_a][group_b] <= 0)
			{
				tests_requested[group_a].Remove(group_b);
				if (tests_requested[group_a].Count <= 0)
				{
					tests_requested.Remove(group_a);
				}
			}
		}

		/// <summary>
		/// Registers a callback for hits where an object of group_a meets one of group_b in that
		/// order, and returns the id to pass to Remove(uint). Registering makes Loop start testing
		/// the pair. The same pair registered twice is still tested once per Loop, but both
		/// callbacks fire on each hit.
		/// </summary>
		public uint Add(string group_a, string group_b, CollisionCallbackDelegate callback_delegate)
		{
			CollisionCallback call_back = new CollisionCallback();
			call_back.group_a = group_a;
			call_back.group_b = group_b;
			call_back.callback = callback_delegate;
			call_back.id = next_callback_id;
			next_callback_id += 1;
 
			callbacks_by_id[call_back.id] = call_back;
			callbacks.Add(call_back);
			IncTestsRequested(group_a, group_b, 1);
			
			return call_back.id;
		}

		public void Remove(uint callback_id)
		{
			CollisionCallback call_back = null;
			// Unknown or already removed ids are ignored, so the pair count drops at most once per
			// id.
			if (!callbacks_by_id.TryGetValue(callback_id, out call_back)) return;

			IncTestsRequested(call_back.group_a, call_back.group_b, -1);
			callbacks_by_id.Remove(callback_id);
			callbacks.Remove(call_back);
		}

		/// <summary>
		/// Only two box objects can collide, and only when both use the same mode: 2D boxes against
		/// 2D boxes, others against others. Any other object type, or a mixed pair, reports no hit.
		/// </summary>
		bool CollisionTestObjs(CollisionObject colobj_a, CollisionObject colobj_b)
		{
			if (colobj_a is CollisionBoxObject && colobj_b is CollisionBoxObject)
			{
				CollisionBoxObject box_a = (CollisionBoxObject)colobj_a;
				CollisionBoxObject box_b = (CollisionBoxObject)colobj_b;

				if (box_a.test2d != box_b.test2d) return false;
				if (box_a.test2d) return CollisionRect.CollisionTest2D(box_a.rect, box_b.rect);
				return CollisionRect.CollisionTest(box_a.rect, box_b.rect);
			}

			return false;
		}

		/// <summary>
		/// Callbacks match on the exact order of the groups. A callback registered as (b, a) does
		/// not fire for a hit reported as (a, b). The callbacks registered when the hit is resolved
		/// run, so a callback may add or remove callbacks.
		/// </summary>
		void ResolveCollision(string group_a, GameObject parent_a, CollisionObject colobj_a, string group_b, GameObject parent_b, CollisionObject colobj_b)
		{
			// One CollisionData is built per hit and handed to every matching callback.
			CollisionData col_data = new CollisionData(parent_a, colobj_a, parent_b, colobj_b);

			foreach (CollisionCallback c in callbacks.ToArray())
			{
				if (c.group_a.Equals(group_a) && c.group_b.Equals(group_b)) c.callback(col_data);
			}
		}

		/// <summary>
		/// Tests every unordered pair of active objects within one group. Because j starts at i +
		/// 1, each pair is tested once and no object is tested against itself. The lower-indexed
		/// object is reported on the a side.
		/// </summary>
		public void CollisionTestGroup(string group_name)
		{
			CollisionGroup group = null;
			GameObject parent_a = null;
			GameObject parent_b = null;
			CollisionObject colobj_a = null;
			CollisionObject colobj_b = null;
			if (!groups.TryGetValue(group_name, out group)) return;

			for (int i = 0; i < group.object_ids.Count; i++)
			{
				// Ids that no longer resolve to a CollisionObject are skipped.
				if (!GameObject.FindObject<CollisionObject>(group.object_ids[i], ref colobj_a)) continue;

				// Reset for each outer object so that its parent is looked up only once, on the
				// first hit involving colobj_a.
				parent_a = null;
				if (!colobj_a.active) continue;

				for (int j = i + 1; j < group.object_ids.Count; j++)
				{
					if (!GameObject.FindObject<CollisionObject>(group.object_ids[j], ref colobj_b)) continue;

					if (!colobj_b.active) continue;
					if (!CollisionTestObjs(colobj_a, colobj_b)) continue;

					if (parent_a == null) GameObject.FindObject<GameObject>(colobj_a.parent_id, ref parent_a);
					GameObject.FindObject<GameObject>(colobj_b.parent_id, ref parent_b);

					ResolveCollision(group_name, parent_a, colobj_a, group_name, parent_b, colobj_b);
				}
			}
		}

		/// <summary>
		/// Tests each active object of group_a against each active object of group_b, n times m
		/// pairs. Hits are reported with the group_a object on the a side, which is what
		/// ResolveCollision matches on. Nothing is tested if either group has never had an object
		/// added.
		/// </summary>
		public void CollisionTestGroups(string group_name_a, string group_name_b)
		{
			CollisionGroup group_a = null;
			CollisionGroup group_b = null;
			GameObject parent_a = null;
			GameObject parent_b = null;
			CollisionObject colobj_a = null;
			CollisionObject colobj_b = null;
			if (!groups.TryGetValue(group_name_a, out group_a)) return;
			if (!groups.TryGetValue(group_name_b, out group_b)) return;

			for (int i = 0; i < group_a.object_ids.Count; i++)
			{
				if (!GameObject.FindObject<CollisionObject>(group_a.object_ids[i], ref colobj_a)) continue;

				parent_a = null;
				if (!colobj_a.active) continue;

				for (int j = 0; j < group_b.object_ids.Count; j++)
				{
					if (!GameObject.FindObject<CollisionObject>(group_b.object_ids[j], ref colobj_b)) continue;

					if (!colobj_b.active) continue;
					if (!CollisionTestObjs(colobj_a, colobj_b)) continue;

					if (parent_a == null) GameObject.FindObject<GameObject>(colobj_a.parent_id, ref parent_a);
					GameObject.FindObject<GameObject>(colobj_b.parent_id, ref parent_b);

					ResolveCollision(group_name_a, parent_a, colobj_a, group_name_b, parent_b, colobj_b);
				}
			}
		}

		/// <summary>
		/// A key equal to itself means a test within one group. Any other pair is tested in the
		/// registered order. The pairs requested when the loop starts are tested, so callbacks may
		/// add or remove callbacks.
		/// </summary>
		public void Loop(uint time_delta)
		{
			// Snapshotting both the outer map and each inner map keeps enumeration valid when a
			// callback registers or removes callbacks and so changes tests_requested.
			foreach (KeyValuePair<string, Dictionary<string, int>> first_group in tests_requested.ToArray())
			{
				foreach (KeyValuePair<string, int> second_group in first_group.Value.ToArray())
				{
					if (first_group.Key.Equals(second_group.Key))
					{
						CollisionTestGroup(first_group.Key);
					}
					else
					{
						CollisionTestGroups(first_group.Key, second_group.Key);
					}
				}
			}
		}

	}
}
