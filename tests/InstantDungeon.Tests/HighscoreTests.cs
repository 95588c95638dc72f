/*
 * Plays the game through the shared GameFixture loop to check two things: a game over score going
 * into the high score table, and the title's score viewer. The first test starts a DarkRoast game,
 * forces a game over with a set score, types a name with the keyboard, then reads the saved file
 * back with a new HighscoreManager. The second steps the viewer through the modes and checks that
 * its label matches each table. Both tests use the one fixture of the "game" collection, so game
 * state carries over from earlier tests; each begins with Title() to get a fresh title screen.
 */
using System.Collections.Generic;
using System.IO;
using aldeTor;
using aldeTor.GameObjects;
using aldeTor.Input;
using aldeTor.Scenes;
using GamePlay;
using Highscores;
using Xunit;

namespace InstantDungeon.Tests
{
    /// <summary>
    /// The high score entry after a game over and the score tables of the title, through the
    /// program's own loop (GameFixture) and its hscore_entry and title data.
    /// </summary>
    [Collection("game")]
    public class HighscoreTests
    {
        readonly GameFixture game;

        public HighscoreTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void RankingScoreIsEnteredSavedAndLoadedBack()
        {
            game.Title();
            // The title reacts to this trigger by starting a game; the loop waits at most 200
            // frames for PlayingGame.
            Engine.triggers.SetTrigger("darkroast");
            for (int i = 0; i < 200 && Game.state != GameState.PlayingGame; i++)
                game.Frames(1);
            Assert.Equal(GameState.PlayingGame, Game.state);
            game.Frames(2);

            // a game over with $2100: 4th of DarkRoast's table (5000, 3500, 2500, 2000, ...)
            PlayerRecord pr = Game.GetPlayerRecord(0);
            pr.score = 2100;
            PlayerObject player = null;
            Assert.True(Scene.FindSceneActor<PlayerObject>("player", ref player));
            // With its collision box off, nothing in the level can act on the player during the
            // frames of the forced game over.
            player.colbox.active = false;
            Game.state = GameState.GameOver;
            game.Frames(1);
            // Setting this trigger stands in for the end of the game over display, so the state
            // moves on to HighScoreEntry.
            Engine.triggers.SetTrigger("gameover_done");
            game.Frames(3);
            Assert.Equal(GameState.HighScoreEntry, Game.state);
            // Ranks count from 0: 5000, 3500 and 2500 are above $2100, so it lands at index 3, the
            // 4th row.
            Assert.Equal(3, pr.last_rank);

            // A, B, then down to done
            game.Key(SceptreeKeyCode.Down);
            game.Key(SceptreeKeyCode.Return);
            game.Key(SceptreeKeyCode.Right);
            game.Key(SceptreeKeyCode.Return);
            for (int i = 0; i < 3; i++)
                game.Key(SceptreeKeyCode.Down);
            game.Key(SceptreeKeyCode.Return);
            Assert.True(game.FramesUntil("scores_on", 5));
            game.Frames(3);
            Assert.Equal("AB", pr.player_name);
            string file = Game.usrdir + "/scores/DarkRoast.scr";
            Assert.True(File.Exists(file));

            // CONTINUE: a new game of the same mode
            game.Key(SceptreeKeyCode.Return);
            game.Frames(2);
            Assert.Equal(GameState.PlayingGame, Game.state);

            // a new manager, as at the next start, reads the row back at its rank
            HighscoreManager mgr = new HighscoreManager();
            mgr.Init();
            mgr.Load();
            HighscoreTable table;
            Assert.True(mgr.GetHighscoreTable(PlayMode.DarkRoast, false, out table));
            int score;
            string name;
            // The same zero-based rank 3 that last_rank reported before the name was entered.
            Assert.True(table.GetScoreByRank(3, out score, out name));
            Assert.Equal("AB", name);
            Assert.Equal(2100, score);
            Assert.Equal(10, table.current_entries);
        }

        [Fact]
        public void TitleViewerStepsThroughTheModesWithTables()
        {
            game.Title();
            Engine.triggers.ClearTrigger("top_on");
            Engine.triggers.SetTrigger("scores_view_on");
            Assert.True(game.FramesUntil("scores_active", 5));
            PlayerRecord pr = Game.GetPlayerRecord(0);
            // Six steps left from any view mode must end on WeakSauce.
            for (int i = 0; i < 6; i++)
                game.Key(SceptreeKeyCode.Left);
            Assert.Equal(PlayMode.WeakSauce, pr.hscore_view_mode);

            LayoutObject label = null;
            TextObject text = null;
            Assert.True(Scene.FindSceneActor<LayoutObject>("scores_label", ref label));
            Assert.True(label.FindKid<TextObject>(0, ref text));
            List<PlayMode> seen = new List<PlayMode>();
            // Seven reads over six modes, so one mode is read twice. The Contains check keeps seen
            // in order of first visit, which must match the list below.
            for (int i = 0; i < 7; i++)
            {
                HighscoreTable table;
                Assert.True(Game.highscore_mgr.GetHighscoreTable(pr.hscore_view_mode, false, out table));
                Assert.Equal(table.label, text.text);
                if (!seen.Contains(pr.hscore_view_mode))
                    seen.Add(pr.hscore_view_mode);
                game.Key(SceptreeKeyCode.Right);
            }
            Assert.Equal(new List<PlayMode> { PlayMode.WeakSauce, PlayMode.ActionRecipe, PlayMode.AdventureMix,
                PlayMode.DarkRoast, PlayMode.BossBlend, PlayMode.SoulSuccor }, seen);

            // Esc: back to the options menu
            game.Key(SceptreeKeyCode.Escape);
            Assert.True(game.FramesUntil("options_on", 5));
            Assert.False(Engine.triggers.CheckTrigger("scores_view_on"));

            // a network viewer on a mode with no table sets up without a rank to show
            pr.hscore_view_mode = PlayMode.Practice;
            HighscoreTableViewerObject network_viewer = new HighscoreTableViewerObject();
            network_viewer.network_scores = true;
            network_viewer.ChangeTable();
            // Puts the view mode back to WeakSauce, because later tests use the same player
            // record.
            pr.hscore_view_mode = PlayMode.WeakSauce;
        }
    }
}
