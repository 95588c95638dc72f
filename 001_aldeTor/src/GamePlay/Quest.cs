/*
 * Tracks quests made of up to six subquests, each counting matching game events toward a randomly
 * rolled target. Events go to Quest.UpdateProgress, which hands them to every live SubQuest; each
 * SubQuest counts only events whose type and target match its own. Quest then merges the
 * per-subquest results into one code and refreshes its completed flag through UpdateStatus.
 * SubQuestDefinition holds the ranges a SubQuest is rolled from when it is constructed.
 */
using System;

using aldeTor;
using aldeTor.Assets;

namespace GamePlay
{
	public enum QuestType
	{
		CollectTreasures = 0,
		KillMonsters,
		CollectMonsterHides,
	};

	public enum QuestUpdateReturnCode
	{
		NoChange = 0,
		Progress,
		Completed,
	};

	//--------------------------------------------------------------------------------------------------------------
	public class SubQuestDefinition
	{
		public QuestType	type;
		public int		min_count;
		public int		max_count;
		public int		start_level_min;
		public int		start_level_max;
		public string		target;
		public string		progress_marker;

		public string		name;
		public string		descr;
		public SpriteImage	target_image;
	}

	//--------------------------------------------------------------------------------------------------------------
	public class SubQuest
	{
		public QuestType	type;	// type of quest value to monitor
		public int		count;	// most needed to complete quest
		public string		target;	// item to count toward progress

		public int		progress;	// progress towards completion
		public bool		completed;	// has progress meet or exceeded count

		public string		progress_marker;

		public int		start_level;	// the level at which this quest is active

		public string		name;
		public string		descr;
		public SpriteImage	target_image;

		public SubQuest(SubQuestDefinition definition)
		{
			if (definition == null)	 return;

			this.type = definition.type;
			this.target = definition.target;
			this.progress_marker = definition.progress_marker;
			// count and start_level are rolled with RandSmall from the definition's min and max
			// values.
			this.count = Engine.random.RandSmall(definition.min_count, definition.max_count);
			this.start_level = Engine.random.RandSmall(definition.start_level_min, definition.start_level_max);
			this.progress = 0;

			this.name = definition.name;
			this.descr = definition.descr;
			this.target_image = new SpriteImage();
			this.target_image.Set(definition.target_image);
		}

		public QuestUpdateReturnCode UpdateProgress(QuestType quest_type, string quest_target)
		{
			QuestUpdateReturnCode	code = QuestUpdateReturnCode.NoChange;

			// already done
			if (this.completed == true) return code;

			// wrong type
			if (this.type != quest_type) return code;

			// wrong target
			if (quest_target.Equals(this.target) == false) return code;

			// progress in the quest, don't overflow type, and check for completion
			this.progress += 1;
			code = QuestUpdateReturnCode.Progress;
			// Progress is clamped to count. With count 3, matches return Progress, Progress,
			// Completed, and later matches stop at the completed check; with count 0 the first
			// match clamps 1 to 0 and completes at once.
			if (this.progress > this.count) this.progress = this.count;
			if (this.progress == this.count && this.completed == false)
			{
				this.completed = true;
				code = QuestUpdateReturnCode.Completed;
			}

			return code;
		}

		public void MakeProgressString(ref string output)
		{
			// Appends marker then progress/count, e.g. marker + "2/5", to whatever output already
			// holds.
			output += (this.progress_marker + this.progress.ToString("0") + "/" + this.count.ToString("0"));
		}
	}

	//--------------------------------------------------------------------------------------------------------------
	public class Quest
	{
		/// <summary>
		/// Slots are fixed at six; subquest_count says how many leading slots are live.
		/// </summary>
		public const int	MAX_SUBQUESTS = 6;

		public int		subquest_count;
		public SubQuest []	subquests;
		public int		rand_seed;
		public bool		completed;

		public Quest()
		{
			this.subquest_count = 0;
			this.subquests = new SubQuest[MAX_SUBQUESTS];
		}

		public QuestUpdateReturnCode UpdateProgress(QuestType type, string target)
		{
			int			i;
			QuestUpdateReturnCode	subcode, code = QuestUpdateReturnCode.NoChange;

			// The merged code is Completed if any subquest completed this call, else Progress if
			// any advanced, else NoChange; e.g. NoChange, Progress, Completed gives Completed.
			for (i=0; i<this.subquest_count; ++i)
			{
				subcode = this.subquests[i].UpdateProgress(type, target);
				// one of these matched, the Quest changed at all
				if (code == QuestUpdateReturnCode.NoChange) code = subcode;
				// one of these matched, and one of them is completed, return completed
				else if (code == QuestUpdateReturnCode.Progress && subcode == QuestUpdateReturnCode.Completed) code = subcode;
			}

			this.UpdateStatus();

			return code;
		}

		public bool UpdateStatus()
		{
			int	i;

			// Starts true and stays true for a quest with no subquests.
			this.completed = true;
			for (i=0; i<this.subquest_count; ++i)
			{
				if (this.subquests[i].completed == false) { this.completed = false; break; }
			}

			return this.completed;
		}

		public void MakeProgressString(string seperator, out string output)
		{
			int	i;

			output = "";
			for (i=0; i<this.subquest_count; ++i)
			{
				this.subquests[i].MakeProgressString(ref output);
				// The separator follows every entry, including the last: "a1/3, b0/2, " for
				// separator ", ".
				output += seperator;
			}
		}
	}
}
