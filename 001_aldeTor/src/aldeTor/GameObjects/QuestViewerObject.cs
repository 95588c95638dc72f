/*
 * Fills a quest panel from player 0's first subquest on the first loop: name, description, target
 * count and target image. It also kills the kill or collect label that does not match the quest
 * type.
 */
using GamePlay;

using aldeTor.Helpers;
using aldeTor.Mathematics;
using aldeTor.Assets;
using aldeTor.Scenes;
using aldeTor.GameObjects;
using aldeTor.Collision;
using aldeTor.Scripting;
using aldeTor;

namespace aldeTor.GameObjects
{
	public class QuestViewerObject : SimpleTextMenuLayoutObject
	{

		bool setup = false;

		public void Setup()
		{
			TextObject to = null;
			SpriteObject so = null;

			PlayerRecord pr = Game.GetPlayerRecord(0);

			SubQuest sq = pr.quest.subquests[0];

			base.FindKid<TextObject>("quest_name", ref to);
			// If the name text has no font sheet, setup stays false and Setup is retried on every
			// loop.
			if (to.fontsheet_asset == null)
			{
				// do not go further, bad format
				return;
			}
			to.text = sq.name;

			base.FindKid<TextObject>("quest_descr", ref to);
			to.text = sq.descr;

			base.FindKid<TextObject>("quest_target_count", ref to);
			to.text = "x " + sq.count.ToString();

			base.FindKid<TextObject>("quest_target_kill", ref to);
			if (sq.type != QuestType.KillMonsters)
			{
				to.Kill();
			}

			base.FindKid<TextObject>("quest_target_collect", ref to);
			if (sq.type != QuestType.CollectTreasures && sq.type != QuestType.CollectMonsterHides)
			{
				to.Kill();
			}

			base.FindKid<SpriteObject>("quest_target", ref so);
			so.image.Set(sq.target_image);

			setup = true;
		}

		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);

			if (setup == false)
			{
				Setup();
			}


		}
	}
}
