/*
 * Script commands that fill their parent text object's text from game state. Both commands return
 * Wait and change nothing when they get no argument or the parent is not a TextObject. text_set_ui
 * builds HUD text from player record 0 and that player's local highscore table, choosing the
 * content by the first argument. text_debug shows engine counters or a frame value, but only while
 * a particular joystick button or keyboard key is held.
 */
using System;
using aldeTor;
using aldeTor.Assets;
using aldeTor.GameObjects;

namespace aldeTor.Scripting {
    public class UIScriptEngine : GameScriptEngine {
        public eScriptReturnCode text_set_ui(ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args)
        {
            TextObject obj = null;
            if (args.GetLength(0) < 1)
                return eScriptReturnCode.Wait;

            if (parent_object == null)
                return eScriptReturnCode.Wait;

            if (!(parent_object is TextObject))
                return eScriptReturnCode.Wait;

            obj = (TextObject)parent_object;

            GamePlay.PlayerRecord player = GamePlay.Game.GetPlayerRecord(0);
            // The text is rebuilt from empty on every call, so stale content from an earlier call
            // never remains.
            obj.text = "";

            if (args[0].Equals("score")) {
                // Adds exactly one character per powerup type, or a space when there is none, so
                // the text after it starts at the same position.
                switch (player.current_powerup) {
                case GamePlay.PowerUpType.Sheild:
                    obj.text += "u";
                    break;
                case GamePlay.PowerUpType.Knife:
                    obj.text += "v";
                    break;
                case GamePlay.PowerUpType.Torch:
                    obj.text += "w";
                    break;
                case GamePlay.PowerUpType.Fireball:
                    obj.text += "x";
                    break;
                case GamePlay.PowerUpType.Lightning:
                    obj.text += "y";
                    break;
                case GamePlay.PowerUpType.Teleport:
                    obj.text += "z";
                    break;
                case GamePlay.PowerUpType.None:
                default:
                    obj.text += " ";
                    break;
                }

                // AdventureMix shows quest progress in place of the score.
                switch (player.play_mode) {
                case GamePlay.PlayMode.AdventureMix:
                    obj.text += "QUEST: ";
                    string quest_str;
                    player.quest.MakeProgressString("  ", out quest_str);
                    obj.text += quest_str;
                    break;
                case GamePlay.PlayMode.WeakSauce:
                case GamePlay.PlayMode.ActionRecipe:
                case GamePlay.PlayMode.DarkRoast:
                case GamePlay.PlayMode.BossBlend:
                case GamePlay.PlayMode.SoulSuccor:
                case GamePlay.PlayMode.Practice:
                default:
                    obj.text += "$" + player.score.ToString();
                    break;
                }

                obj.text += "\n ";

                // Draws one fewer mark than the life count. Example: 3 lives draw two marks, and 1
                // or fewer draw none.
                for (int i = 0; i < player.lives-1; ++i)
                    obj.text += "\"";
            }

            if (args[0].Equals("high_score")) {
                int high_score = 0;
                string name = "";
                Highscores.HighscoreTable ht = null;

                if (GamePlay.Game.highscore_mgr.GetHighscoreTable(player.play_mode, false, out ht)) {
                    // Shows the player's own score as the high score when the table is empty (rank
                    // 0 lookup fails) or the player is strictly ahead. On a tie, the table leader
                    // is shown. If the mode has no table, nothing is added.
                    if (!ht.GetScoreByRank(0, out high_score, out name) || player.score > high_score) {
                        obj.text += "HIGH $" + player.score.ToString() + "\n";
                    } else {
                        obj.text += name.ToUpper() + " $" + high_score.ToString() + "\n";
                    }
                }

                if (player.play_mode == GamePlay.PlayMode.AdventureMix) {
                    // Plain assignment replaces the whole text, including the high score line, so
                    // AdventureMix shows only quest points.
                    obj.text = "QP " + player.quest_points.ToString();
                }
            }

            if (args[0].Equals("version")) {
                obj.text += "Instant Dungeon! v1.2 Copyright() 2014 Dana Whitfield ";
            }

            if (args[0].Equals("level")) {
                if (player.play_mode == GamePlay.PlayMode.Practice) {
                    obj.text += "ROUND " + player.practice_round.ToString() + "\n";
                } else if (player.play_mode == GamePlay.PlayMode.BossBlend) {
                    // Integer division. Example: level 12 shows ROUND 2.
                    obj.text += "ROUND " + (player.current_level / 5).ToString() + "\n";
                } else if (player.play_mode == GamePlay.PlayMode.DarkRoast) {
                    // The shown level counts from the mode's configured start level. Example:
                    // level 14 with a start of 10 shows LEVEL 4.
                    obj.text += "LEVEL " + (player.current_level - GamePlay.Game.conf.darkroast_start_level).ToString() + "\n";
                } else if (player.play_mode == GamePlay.PlayMode.SoulSuccor) {
                    obj.text += "LEVEL " + (player.current_level - GamePlay.Game.conf.soulsuccor_start_level).ToString() + "\n";
                } else {
                    obj.text += "LEVEL " + player.current_level.ToString() + "\n";
                }
            }

            return eScriptReturnCode.Wait;
        }

        public eScriptReturnCode text_debug(ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args)
        {
            TextObject obj = null;
            if (args.GetLength(0) < 1)
                return eScriptReturnCode.Wait;

            if (parent_object == null)
                return eScriptReturnCode.Wait;

            if (!(parent_object is TextObject))
                return eScriptReturnCode.Wait;

            obj = (TextObject)parent_object;

            // Unless either of the two given inputs is held, the text is cleared.
            if (Engine.input.hw_input.joysticks[0].buttons[4].held <= 0 && Engine.input.hw_input.keyboard.keys[292].held <= 0) {
                obj.text = "";
                return eScriptReturnCode.Wait;
            }

            if (args[0].Equals("loop_delta")) {
                obj.text = "";
                Engine.GetDebugCounters(ref obj.text);
            }

            if (args[0].Equals("fps")) {
                // Integer division, so any fraction is dropped.
                obj.text = (elapsed_time / 16).ToString();
            }

            return eScriptReturnCode.Wait;
        }
    }
}
