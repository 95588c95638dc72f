/*
 * Shows one highscore table as a scrolling list of rank, name and score rows, built once from
 * layout templates and refilled as the view scrolls. Loop sets up on its first pass, then moves
 * y_offset by held up or down input or by the auto-scroll timer, folds whole rows of offset into
 * current_rank, and redraws when either one changed. ChangeTable picks the table from player 0's
 * hscore_view_mode, centres the view on the player's rank and restarts auto-scroll; on the title
 * screen left and right step that mode. Each loop the player's own row blinks and the network
 * status line is refreshed.
 */
using System;

using aldeTor.Helpers;
using aldeTor.Mathematics;
using aldeTor.Assets;
using aldeTor.Scenes;
using aldeTor.GameObjects;
using aldeTor.Collision;
using aldeTor.Scripting;
using aldeTor.Input;
using aldeTor;
using GamePlay;

namespace aldeTor.GameObjects
{
	public class HighscoreTableViewerObject : SimpleTextMenuLayoutObject
	{
		bool setup = false;

		/// <summary>
		/// Negative, so each later row sits 12 units lower; many tests below compare against
		/// y_spacing or its negation, so the sign matters.
		/// </summary>
		public float y_spacing = -12;
		public float y_start = -8;
		/// <summary>
		/// Both speeds are multiplied by time_delta, so they are units of offset per unit of
		/// time_delta.
		/// </summary>
		public float scroll_speed = 0.075f;
		public float auto_scroll_speed = 0.025f;

		bool update_required = false;

        /// <summary>
        /// Rows shown; one extra row is built and filled so a partly scrolled view has no gap.
        /// </summary>
        int scores_per_page;
        PlayMode table;

		/// <summary>
		/// Partial-row scroll, which Loop keeps strictly between y_spacing and -y_spacing (-12 and
		/// 12).
		/// </summary>
		public float y_offset = 0;
		public bool auto_scroll = false;
		public MoveDir auto_scroll_dir = MoveDir.Up;
		public int scroll_pause_timer = 0;
		MoveDir scroll_dir = MoveDir.Up;
		int scroll_pause = 0;

		/// <summary>
		/// Rank drawn in the top row when y_offset is zero or positive; Loop keeps it between 0 and
		/// last_rank.
		/// </summary>
		int current_rank = 0;
		int prev_rank = 0;

		// 0 index
		int last_rank = 0;

		// 0 index
		int player_rank;

        /// <summary>
        /// Selects the network table, the psn_ row templates, the net_scores_label layout and the
        /// rank lookup by network_id.
        /// </summary>
        public bool network_scores;

		/// <summary>
		/// The on argument is written straight to hide, so true hides the rank, name and score
		/// texts of row num.
		/// </summary>
		private void FlashEntry(int num, bool on)
		{
			String str;

			TextObject text_obj = null;

				str = "rank_" + num.ToString();
				base.FindKid<TextObject>(str, ref text_obj);
				if (text_obj != null)
				{
					text_obj.hide = on;
				}

				str = "name_" + num.ToString();
				base.FindKid<TextObject>(str, ref text_obj);
				if (text_obj != null)
				{
					text_obj.hide = on;
				}

				str = "score_" + num.ToString();
				base.FindKid<TextObject>(str, ref text_obj);
				if (text_obj != null)
				{
					text_obj.hide = on;
				}
		}

		private void FlashPlayerEntry()
		{
			int i;
			int cr;

			// With a negative offset the top row shows the rank above current_rank, matching
			// UpdateValueStrings, so each row index lines up with the rank drawn in it.
			if (y_offset >= 0f)
			{
				cr = current_rank;
			}
			else
			{
				cr = current_rank - 1;
			}

			int pos;

			bool on = false;

			// The player's row is hidden while total_time modulo 650 is under 125, giving a short
			// blink each cycle; for example total_time 1400 gives 100, so the row is hidden.
			if ((total_time % (2 * 325)) < 125)
			{
				on = true;
			}

			// Every built row is visited, so rows that no longer hold the player's rank after
			// scrolling are shown again.
			for (i = 0, pos = cr; i < (scores_per_page + 1); i++, pos++)
			{
				if (pos == player_rank)
				{
					FlashEntry(i, on);
				}
				else
				{
					FlashEntry(i, false);
				}
			}
		}

		private void FlashRefreshText()
		{
			PlayerRecord pr = Game.GetPlayerRecord(0);

			String net_status;

			TextObject text_obj = null;

			// Nothing happens without this text object; for local tables it stays hidden.
			base.FindKid<TextObject>("psn_scores_refresh_text", ref text_obj);
			if (text_obj == null)
			{
				return;
			}

			if (this.network_scores == false)
			{
				text_obj.hide = true;
				return;
			}

			net_status = Game.highscore_mgr.GetNetworkHighscoreStatus(pr.hscore_view_mode);
			text_obj.text = "Network Status - " + net_status;
			text_obj.hide = false;

			return;

		}

		private void PlaceItem(int num, TextObject item)
		{
			// Example with y_start -8 and spacing -12: row 2 at offset 3 lands at -24 - 8 + 3 =
			// -29.
			float y = num * y_spacing + y_start + y_offset;
			TransformObject trans = null;

			// adjust for bad behavior at the wrap-around
			if (y_offset < 0)
			{
				// A negative offset means row 0 holds current_rank - 1, so every row moves back up
				// one row; at offset -3, row 1 (current_rank) sits at -12 - 8 - 3 + 12 = -11,
				// three below where it sits at offset 0.
				y -= y_spacing;
			}

			// The item's transform is its child at index 1; element 13 of its matrix receives y,
			// and UpdateObjMatrix applies the change.
			item.FindKid<TransformObject>(1, ref trans);

			trans.mat.matrix[13] = y;
			item.UpdateObjMatrix();

			return;
		}

		private void UpdateValueString(int num, int rank, String name, int score)
		{
			String str;

			TextObject text_obj = null;

				str = "rank_" + num.ToString();
				base.FindKid<TextObject>(str, ref text_obj, 0);
				if (text_obj != null)
				{
					// Ranks are stored from 0, so rank 4 prints as " 5.", padded to two
					// characters.
					text_obj.text = ((rank + 1).ToString()).PadLeft(2) + "."; // format for num of significant digits

					PlaceItem(num, text_obj);
				}

				str = "name_" + num.ToString();
				base.FindKid<TextObject>(str, ref text_obj);
				if (text_obj != null)
				{
					text_obj.text = name;

					PlaceItem(num, text_obj);
				}

				str = "score_" + num.ToString();
				base.FindKid<TextObject>(str, ref text_obj);
				if (text_obj != null)
				{
					PlayerRecord pr = Game.GetPlayerRecord(0);
					// AdventureMix scores get a "QP " prefix and all other modes "$", for example
					// "$1200".
					if (pr.hscore_view_mode == PlayMode.AdventureMix)
					{
						text_obj.text = "QP ";
					}
					else
					{
						text_obj.text = "$";
					}
					text_obj.text += score.ToString();

					PlaceItem(num, text_obj);
				}
		}

		private void UpdateValueStrings()
		{
			String name;
			int score;

			Highscores.HighscoreTable ht;
			
			// If the table is not available, the rows keep their previous text.
			if (Game.highscore_mgr.GetHighscoreTable(table, network_scores, out ht) == false)
			{
				return;
			}

			int cr;

			if (y_offset >= 0f)
			{
				cr = current_rank;
			}
			else
			{
				cr = current_rank - 1;
			}

			int i;
			// Fills scores_per_page + 1 rows starting at cr, each with the score stored at that
			// rank.
			for (i = 0; i < (scores_per_page + 1); i++, cr++)
			{
				ht.GetScoreByRank(cr, out score, out name);
				UpdateValueString(i , cr, name, score);
			}

			LayoutObject lo = null;
			TextObject text_obj = null;
			if (network_scores == true)
			{
				Scene.FindSceneActor<LayoutObject>("net_scores_label", ref lo);
			}
			else
			{
				Scene.FindSceneActor<LayoutObject>("scores_label", ref lo);
			}

			if (lo != null)
			{
				// The label goes into the first text child of the scene's label layout.
				if (lo.FindKid<TextObject>(0, ref text_obj) == true)
				{
					text_obj.text = ht.label;
				}
			}

			SpriteObject cursor_left_sp = null;
			SpriteObject cursor_right_sp = null;

            // NO cursors if this is a post-play list
			if (Game.state == GameState.TitleScreen)
			{
				// The left arrow is hidden at WeakSauce and the right arrow at SoulSuccor; any
				// other mode shows both.
				PlayerRecord pr = Game.GetPlayerRecord(0);

				if (base.FindKid<SpriteObject>("scores_left", ref cursor_left_sp) == true)
				{
					// singleplayer only
					if (pr.hscore_view_mode == PlayMode.WeakSauce)
					{
						cursor_left_sp.hide = true;
					}
					else
					{
						cursor_left_sp.hide = false;
					}
				}

				if (base.FindKid<SpriteObject>("scores_right", ref cursor_right_sp) == true)
				{
					if (pr.hscore_view_mode == PlayMode.SoulSuccor)
					{
						// soul_succor is the last mode with a table
						cursor_right_sp.hide = true;
					}
					else
					{
						cursor_right_sp.hide = false;
					}
				}
			}
			else
			{
				if (base.FindKid<SpriteObject>("scores_left", ref cursor_left_sp) == true)
				{
					cursor_left_sp.hide = true;
				}
				if (base.FindKid<SpriteObject>("scores_right", ref cursor_right_sp) == true)
				{
					cursor_right_sp.hide = true;
				}
			}

			return;
		}


		private void SetupStrings()
		{
			Vec3 placement = new Vec3();

			GameObject go = null;

			TextObject to = null;

			LayoutItem key = null;

			int i;

			String rank_template = "scores_rank_template";
			String name_template = "scores_name_template";
			String score_template = "scores_score_template";

			// Network tables use the same template names with a "psn_" prefix.
			if (this.network_scores == true)
			{
				rank_template = "psn_" + rank_template;
				name_template = "psn_" + name_template;
				score_template = "psn_" + score_template;
			}

			// Without a layout asset no rows are built, but ChangeTable still runs and marks setup
			// done.
			if (this.layout_asset == null)
			{
				return;
			}

			// Templates are nested: a row gets a name only if its rank template exists, and a
			// score only if its name template exists too.
			for (i = 0; i < (scores_per_page + 1); i++)
			{
				if (this.layout_asset.items.TryGetValue(rank_template, out key) == true)
				{
					if (this.CreateLayoutItem(this, key, out go) == true)
					{
						to = (TextObject)go;
						to.name = "rank_" + i.ToString();

						placement.Set(key.trans);
						// Only y is set per row, as row index times y_spacing from y_start; the
						// other coordinates come from the template.
						placement.y = i * y_spacing + y_start;

						this.AddKids(this, to, placement, key.script);
					}

					if (this.layout_asset.items.TryGetValue(name_template, out key) == true)
					{
						if (this.CreateLayoutItem(this, key, out go) == true)
						{
							to = (TextObject)go;
							to.name = "name_" + i.ToString();
							to.text = i.ToString();

							placement.Set(key.trans);
							placement.y = i * y_spacing + y_start;

							this.AddKids(this, to, placement, key.script);
						}

						if (this.layout_asset.items.TryGetValue(score_template, out key) == true)
						{
							if (this.CreateLayoutItem(this, key, out go) == true)
							{
								to = (TextObject)go;
								to.name = "score_" + i.ToString();
								to.text = i.ToString();

								placement.Set(key.trans);
								placement.y = i * y_spacing + y_start;

								this.AddKids(this, to, placement, key.script);
							}
						}
					}
				}
			}
		}

		public void ChangeTable()
		{
			Highscores.HighscoreTable ht = null;

            current_rank = 0;
            prev_rank = 0;

            PlayerRecord pr = Game.GetPlayerRecord(0);
            table = pr.hscore_view_mode;
			// Fallback when the table is missing: last_rank equals scores_per_page.
			last_rank = scores_per_page;

			if (Game.highscore_mgr.GetHighscoreTable(table, network_scores, out ht) == true)
			{
				// last_rank is the highest top rank; with 5 per page and 20 entries it is 15,
				// showing ranks 15 to 19. Small tables still get at least 5.
				last_rank = Math.Max(scores_per_page, ht.current_entries - scores_per_page);
			}

			player_rank = pr.last_rank;

			int net_rank;
			if (this.network_scores == true && ht != null)
			{
				int score;
				// For network tables the player's rank is looked up by network_id instead.
				ht.GetScoreByName(Game.save_data.network_id, out net_rank, out score);
				player_rank = net_rank;
			}
			
			// A negative rank skips centring, and the view starts at rank 0.
			if (player_rank >= 0)
			{
				current_rank = player_rank;
				// Centres the player: rank 10 with 5 per page gives current_rank 8, putting the
				// player in the third row; the result is then clamped to 0 through last_rank.
				current_rank -= scores_per_page / 2;

				current_rank = Math.Max(current_rank, 0);
				current_rank = Math.Min(current_rank, last_rank);
			}

            TextObject tmp_txt = null;

            // A player who just ranked sees CONTINUE on both buttons.
            if (pr.last_rank >= 0)
            {
                if (base.FindKid<TextObject>("back", ref tmp_txt) == true)
                {
                    tmp_txt.text = "CONTINUE";
                }

                if (base.FindKid<TextObject>("next", ref tmp_txt) == true)
                {
                    tmp_txt.text = "CONTINUE";
                }
            }
            else
            {
                if (Game.conf.use_network_scoreboards == false)
                {
                    // only back
                    if (base.FindKid<TextObject>("next", ref tmp_txt) == true)
                    {
                        tmp_txt.text = "BACK";
                    }
                }
            }

			// Each table change restarts auto-scroll upward from a zero offset after a 2000 pause.
			scroll_dir = MoveDir.Up;
			auto_scroll = true;
			scroll_pause = 2000;
			y_offset = 0f;

			// Set even when no rows were built, so this setup runs only once.
			setup = true;

			UpdateValueStrings();
		}

        public override void Loop(uint time_delta)
        {
            update_required = false;

            base.Loop(time_delta);



            if (setup == false)
            {
                // Must be set before SetupStrings and ChangeTable, since both use it.
                scores_per_page = 5;
                SetupStrings();
                ChangeTable();
            }

            if (String.IsNullOrEmpty(active_trigger) == false)
            {
                if (Engine.triggers.CheckTrigger(active_trigger) == false)
                {
                    return;
                }
            }

            PlayerInputRecord ir = Engine.input.game_input.player_input[0];

            float speed = scroll_speed;

            PlayerRecord pr;

            int mode;

            if (Game.state == GameState.TitleScreen)
            {
                if (ir.left.pressed > 0)
                {
                    pr = Game.GetPlayerRecord(0);
                    mode = (int)pr.hscore_view_mode;
                    mode--;
                    // Mode steps are clamped to WeakSauce through Practice - 1; if clamping leaves
                    // the mode unchanged, no trigger fires and the table is kept.
                    if (mode < (int)PlayMode.WeakSauce)
                    {
                        mode = (int)PlayMode.WeakSauce; // a NO-OP
                    }

                    if (pr.hscore_view_mode != (PlayMode)mode)
                    {
                        Engine.triggers.SetTrigger("menu_select");
                        pr.hscore_view_mode = (PlayMode)mode;
                        ChangeTable();
                    }
                }

                if (ir.right.pressed > 0)
                {
                    pr = Game.GetPlayerRecord(0);
                    mode = (int)pr.hscore_view_mode;
                    mode++;
                    if (mode >= (int)PlayMode.Practice)
                    {
                        mode = (int)PlayMode.Practice - 1; // a NO-OP
                    }

                    if (pr.hscore_view_mode != (PlayMode)mode)
                    {
                        Engine.triggers.SetTrigger("menu_select");
                        pr.hscore_view_mode = (PlayMode)mode;
                        ChangeTable();
                    }
                }

                if (Engine.debug == true)
                {
                    // check for highscore table updates?
                    if (ir.pause.pressed > 0)
                    {
                        pr = Game.GetPlayerRecord(0);
                        Game.highscore_mgr.RefeshNetworkHighscoreTable(pr.hscore_view_mode);
                        Engine.DebugConsoleWrite("Start pressed -> Highscore table viewer requesting a refresh!\n");
                    }
                }
            }

            float scroll_dist;
            float prev_off = y_offset;
            // Holding up or down scrolls at scroll_speed and turns auto-scroll off until the next
            // ChangeTable.
            if (ir.up.held > 0)
            {
                y_offset -= time_delta * speed;
                auto_scroll = false;
            }
            if (ir.down.held > 0)
            {
                y_offset += time_delta * speed;
                auto_scroll = false;
            }

            if (auto_scroll == true)
            {

                speed = auto_scroll_speed;

                if (scroll_pause > 0)
                {
                    // scroll_pause counts down by time_delta before auto-scroll moves again.
                    scroll_pause = (int)(scroll_pause - time_delta);
                }
                else
                {
                    if (scroll_dir == MoveDir.Up)
                    {
                        y_offset -= time_delta * speed;
                    }
                    if (scroll_dir == MoveDir.Down)
                    {
                        y_offset += time_delta * speed;
                    }

                    // With y_spacing -12 this turns positive once the offset passes a full row;
                    // for example -12.5 gives 0.5, which snaps the offset to -12 and pauses for
                    // 500, and the row folding below then turns that into one rank step.
                    scroll_dist = Math.Abs(y_offset) + y_spacing;

                    if (scroll_dist > 0)
                    {
                        scroll_pause = 500;

                        // adjust
                        if (y_offset < 0)
                        {
                            y_offset += scroll_dist;
                        }
                        else
                        {
                            y_offset -= scroll_dist;
                        }
                    }

                    // These checks use current_rank from before this loop's row folding;
                    // auto-scroll turns round with a 1000 pause at rank 0 going up and at
                    // last_rank going down.
                    if (current_rank == 0 && scroll_dir == MoveDir.Up)
                    {
                        scroll_dir = MoveDir.Down;
                        scroll_pause = 1000;
                    }
                    if (current_rank == last_rank && scroll_dir == MoveDir.Down)
                    {
                        scroll_dir = MoveDir.Up;
                        scroll_pause = 1000;
                    }
                }
            }

            // Folds whole rows into the rank: offset 13 becomes current_rank + 1 with offset 1,
            // and offset -12 becomes current_rank - 1 with offset 0.
            while (y_offset >= (-1 * y_spacing))
            {
                current_rank++;
                y_offset += y_spacing;
            }

            // this allows for bad behavior at the wrap-around
            while (y_offset <= y_spacing)
            {
                current_rank--;
                y_offset -= y_spacing;
            }

            // At either end the offset may not point past the table, so scrolling stops there.
            if (current_rank == 0)
            {
                if (y_offset < 0)
                {
                    y_offset = 0;
                }
            }
            if (current_rank == last_rank)
            {
                if (y_offset > 0)
                {
                    y_offset = 0;
                }
            }

            if (prev_off != y_offset)
            {
                update_required = true;
            }

            if (prev_rank != current_rank)
            {
                update_required = true;
            }

            prev_off = y_offset;
            prev_rank = current_rank;

            if (update_required == true)
            {
                UpdateValueStrings();
            }

            // The blink and the status text update on every loop, even when nothing was redrawn.
            FlashPlayerEntry();

            FlashRefreshText();



            return;
        }
	}
}
