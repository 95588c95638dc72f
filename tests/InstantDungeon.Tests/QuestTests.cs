using aldeTor;
using aldeTor.Assets;
using aldeTor.GameObjects;
using aldeTor.Input;
using aldeTor.Scenes;
using GamePlay;
using Xunit;

namespace InstantDungeon.Tests
{
    /// <summary>
    /// QUEST (AdventureMix) from the title's game select menu, played through the program's own loop
    /// (GameFixture): the quest box, and a quest of each type counted by the collision callbacks. The
    /// quest is set to a known definition of "subquests" after the level starts (the pick is random).
    /// </summary>
    [Collection("game")]
    public class QuestTests
    {
        readonly GameFixture game;

        public QuestTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// Action until the quest box is gone (it types its text first).
        /// </summary>
        void Confirm()
        {
            for (int i = 0; i < 400 && Engine.triggers.CheckTrigger("new_quest"); i++)
                game.Key(SceptreeKeyCode.Return);
            Assert.False(Engine.triggers.CheckTrigger("new_quest"));
        }

        static SubQuest SetQuest(PlayerRecord pr, string name)
        {
            SubQuestDefinitionsAsset asset = null;
            Assert.True(Engine.assets.Find<SubQuestDefinitionsAsset>("subquests", ref asset));
            pr.quest.subquests[0] = new SubQuest(asset.definitions_by_name[name]);
            pr.quest.subquests[0].count = 2;
            return pr.quest.subquests[0];
        }

        /// <summary>
        /// A new dungeon actor, placed by its first frame.
        /// </summary>
        T Spawn<T>(string name) where T : GameObject
        {
            GameObject obj;
            Assert.True(Scene.CreateSceneActor(name, out obj), name);
            game.Frames(1);
            return (T)obj;
        }

        /// <summary>
        /// A thrown knife, held still just right of the monster (so it can't reach a wall first).
        /// </summary>
        void Knife(MonsterObject monster)
        {
            GameObject obj;
            Assert.True(Scene.CreateSceneActor("knife_left", out obj));
            ProjectileObject knife = (ProjectileObject)obj;
            knife.placed = true;
            knife.speed = 0;
            knife.mat.Trans(monster.mat.x + 6, monster.mat.y, 21);
            game.Frames(2);
        }

        [Fact]
        public void TheQuestBoxShowsTheQuestAndHoldsPlayAndPauseUntilConfirmed()
        {
            PlayerRecord pr = game.NewGame(1);
            Assert.Equal(PlayMode.AdventureMix, pr.play_mode);
            Assert.True(Engine.triggers.CheckTrigger("quest_intro"));
            game.Frames(5);
            SubQuest sq = pr.quest.subquests[0];
            Assert.Equal(2, sq.count);
            QuestViewerObject viewer = GameFixture.Actor<QuestViewerObject>("quest_viewer");
            TextObject text = null;
            Assert.True(viewer.FindKid<TextObject>("quest_name", ref text));
            Assert.Equal(sq.name, text.text);
            Assert.True(viewer.FindKid<TextObject>("quest_descr", ref text));
            Assert.Equal(sq.descr, text.text);
            Assert.True(viewer.FindKid<TextObject>("quest_target_count", ref text));
            Assert.Equal("x 2", text.text);
            Assert.Equal(sq.type == QuestType.KillMonsters, viewer.FindKid<TextObject>("quest_target_kill", ref text));
            Assert.Equal(sq.type != QuestType.KillMonsters, viewer.FindKid<TextObject>("quest_target_collect", ref text));

            // play is frozen and the pause refused while the box is up
            Assert.True(Engine.triggers.CheckTrigger("player_pause"));
            Assert.Equal(0u, Engine.clocks.GetLoopDelta("default"));
            game.Key(SceptreeKeyCode.p);
            Assert.False(Engine.triggers.CheckTrigger("paused"));

            Confirm();
            game.Frames(2);
            Assert.False(Engine.triggers.CheckTrigger("quest_intro"));
            Assert.False(Engine.triggers.CheckTrigger("player_pause"));
            Assert.False(Scene.FindSceneActor<QuestViewerObject>("quest_viewer", ref viewer));
            game.Key(SceptreeKeyCode.p);
            Assert.True(Engine.triggers.CheckTrigger("paused"));
            Engine.triggers.SetTrigger("pause_done");
            game.Frames(2);
            Assert.False(Engine.triggers.CheckTrigger("paused"));
        }

        [Fact]
        public void ATreasureQuestCountsItsTreasuresAndTheNextLevelBringsTheNextQuest()
        {
            PlayerRecord pr = game.NewGame(1);
            Confirm();
            SubQuest sq = SetQuest(pr, "rubies");
            for (int n = 1; n <= 2; n++)
            {
                game.MovePlayerOnto(Spawn<GameSpriteObject>("ruby"));
                Assert.Equal(n, sq.progress);
                Assert.Equal(n, pr.quest_points);
                game.Frames(1);
                Assert.Contains("QUEST: c" + n + "/2", GameFixture.Actor<TextObject>("hud_score").text);
            }
            Assert.True(pr.quest.completed);
            Assert.Equal(1, pr.quests_completed);
            GameFixture.Actor<TextObject>("quest_complete");

            // through the door: the next level and the next quest, one target more
            game.MovePlayerOnto(GameFixture.Actor<GameSpriteObject>("key"));
            game.Frames(1);
            game.MovePlayerOnto(GameFixture.Actor<DoorObject>("door"));
            Assert.True(game.FramesUntil("new_quest", 300));
            Assert.Equal(6, pr.current_level);
            Assert.NotSame(sq, pr.quest.subquests[0]);
            Assert.Equal(3, pr.quest.subquests[0].count);
            Assert.False(pr.quest.completed);
            Confirm();
        }

        [Fact]
        public void KillAndHideQuestsCountTheirMonstersAndTheGameOverScoreIsTheQuestPoints()
        {
            PlayerRecord pr = game.NewGame(1);
            Confirm();
            SubQuest sq = SetQuest(pr, "skeletons");
            for (int n = 1; n <= 2; n++)
            {
                WandererObject skeleton = Spawn<WandererObject>("skeleton");
                Knife(skeleton);
                Assert.True(skeleton.is_dead);
                Assert.Equal(n, sq.progress);
            }
            Assert.True(pr.quest.completed);

            // a killed goblin is left as a hide, which counts when the player takes it
            sq = SetQuest(pr, "goblin_hides");
            for (int n = 1; n <= 2; n++)
            {
                WandererObject goblin = Spawn<WandererObject>("goblin");
                Knife(goblin);
                Assert.Equal("hide", goblin.colbox.collision_group);
                Assert.Equal(n - 1, sq.progress);
                game.MovePlayerOnto(goblin);
                Assert.True(goblin.dead);
                Assert.Equal(n, sq.progress);
            }
            Assert.True(pr.quest.completed);
            Assert.Equal(4, pr.quest_points);

            Game.save_data.pbests.Remove(PlayMode.AdventureMix);
            game.MovePlayerOnto(Spawn<WandererObject>("zombie"));
            Assert.Equal(GameState.GameOver, Game.state);
            for (int i = 0; i < 400 && Game.state == GameState.GameOver; i++)
                game.Key(SceptreeKeyCode.Return);
            Assert.Equal(4, Game.save_data.pbests[PlayMode.AdventureMix]);
            // the same mode again, with the short quest box
            Assert.Equal(GameState.PlayingGame, Game.state);
            Confirm();
        }
    }
}
