/*
 * Runs an initials entry grid. On the first loop Setup lays out a text item for each character,
 * then DEL, in rows of ten, and adds a "done" entry that has no object. Each loop the cursor moves
 * by row and column, which map to a menu item index; a selection change swaps font sheets and
 * triggers. The action button appends a character, deletes one or, on done, stores the name in
 * player 0's record, and the name is redrawn every loop with blinking placeholders.
 */
using System;
using System.Collections.Generic;

using aldeTor;
using aldeTor.GameObjects;
using GamePlay;
using aldeTor.Scripting;
using aldeTor.Scenes;
using aldeTor.Helpers;
using aldeTor.Mathematics;
using aldeTor.Assets;
using aldeTor.Input;

namespace aldeTor.GameObjects
{
	public class IntialsMenuObject : LayoutObject
	{
		public IntialsMenuObject() : base()
		{
			// Fixed capacity of 64 entries; Setup adds 40 of them (38 characters, DEL and done).
			this.menu_items = new SimpleTextMenuItem[64];

			// -1 lets the first selection skip raising select_trigger, and UnSelectMenuItem
			// ignores it.
			this.prev_selected_item = -1;

			this.select_trigger = "menu_select";
			this.set_trigger = "menu_set";
		}

		public SimpleTextMenuItem[] menu_items;

		public String selected_fontsheet;
		public String unselected_fontsheet;

		public int selected_row = 0;
		public int selected_col = 0;
		public int selected_item = 0;
		public int prev_selected_item;
		public int item_count = 0;

		int chars_per_row;
		int num_rows;
		int done_ret_col; // return column when going through the bottom row

		/// <summary>
		/// Name typed so far; each edit below keeps its length equal to current_index.
		/// </summary>
		string value;
		int current_index;
		int max_chars;

		private void UnSelectMenuItem(int index)
		{
			if (index < 0 || index > item_count)
			{
				return;
			}

			SimpleTextMenuItem smi = menu_items[index];

			Engine.triggers.ClearTrigger(smi.select_trigger);
			Engine.triggers.SetTrigger(smi.unselect_trigger);

			TextObject text_obj = null;
			base.FindKid<TextObject>(smi.item, ref text_obj);
			if (text_obj == null)
			{
				return;
			}
			text_obj.SetFontSheet(unselected_fontsheet);
		}

		public String select_trigger;
		public String set_trigger;

		private void SelectMenuItem(int index)
		{
			if (index < 0 || index > item_count)
			{
				return;
			}

			if (prev_selected_item != -1)
			{
				Engine.triggers.SetTrigger(this.select_trigger);
			}

			SimpleTextMenuItem smi = menu_items[index];

			Engine.triggers.ClearTrigger(smi.unselect_trigger);
			Engine.triggers.SetTrigger(smi.select_trigger);

			TextObject text_obj = null;
			base.FindKid<TextObject>(smi.item, ref text_obj);
			if (text_obj == null)
			{
				return;
			}
			text_obj.SetFontSheet(selected_fontsheet);
		}

		private void SetMenuItem(int index)
		{
			if (index < 0 || index > item_count)
			{
				return;
			}

			// Every action raises the shared set_trigger, plus either the item's own set_trigger
			// or a trigger named after the item, such as "A", "DEL" or "done".
			Engine.triggers.SetTrigger(this.set_trigger);

			SimpleTextMenuItem smi = menu_items[index];
			if (String.IsNullOrEmpty(smi.set_trigger) == false)
			{
				Engine.triggers.SetTrigger(smi.set_trigger);
				return;
			}

			Engine.triggers.SetTrigger(smi.item);
		}

		private void AutoAddTextItems()
		{
			// auto add trigger items
			TextObject text_obj = null;

			while (base.FindKid<TextObject>(this.item_count, ref text_obj) == true)
			{
				this.menu_items[item_count] = new SimpleTextMenuItem();
				this.menu_items[item_count].item = text_obj.name;
				item_count++;
			}
		}

		bool setup = false;
		private void Setup()
		{
			// Characters in grid order; its length fixes the grid: 38 characters plus DEL fill
			// rows 0 to 3, and the last of those rows holds 9 items.
			String table = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ.-";
			chars_per_row = 10;
			max_chars = 3;

			value = "";
			current_index = 0;

			int clen = table.Length;
			int i;

			float y_spacing = -12;
			float x_spacing = 12;

			float y_start = -30;
			float x_start = -58;

			Vec3 p = new Vec3();

			int x = 0;
			int y = 0;

			if (this.layout_asset == null)
			{
				return;
			}

			GameObject go = null;
			TextObject to = null;
			LayoutItem li = null;

			// Runs one pass beyond the table to add DEL; column x sits at x * 12 - 58 and row y at
			// y * -12 - 30.
			for (i = 0, x = 0; i < clen + 1; i++)
			{
				String layout_item;
				if (i < clen)
				{
					layout_item = "initials_letter";
				}
				else
				{
					layout_item = "initials_del";
				}

				if (this.layout_asset.items.TryGetValue(layout_item, out li) == false)
				{
					// A missing template also skips the column advance, so later items close up.
					continue;
				}

				if (this.CreateLayoutItem(this, li, out go) == true)
				{
					to = (TextObject)go;

					if (i < clen)
					{
						to.text = table[i].ToString();
					}
					else
					{
						to.text = "DEL";
					}
					to.name = to.text;
					p.x = x * x_spacing + x_start;
					p.y = y * y_spacing + y_start;

					this.AddKids(this, to, p, li.script);

					this.menu_items[item_count] = new SimpleTextMenuItem();
					this.menu_items[item_count].item = to.name;
					this.item_count++;
				}

				x++;
				if (x >= chars_per_row)
				{
					x = 0;
					y++;
				}
			}

			// Set only once the layout exists; without a layout asset, Setup is tried again on the
			// next loop.
			this.setup = true;

			// add the done function
			this.menu_items[item_count] = new SimpleTextMenuItem();
			this.menu_items[item_count].item = "done";
			this.item_count++;

			// After DEL, y is still the last character row (3), so num_rows is 5, with row 4
			// holding only done.
			this.num_rows = y + 2;
		}

		private void UpdateName()
		{
			int i;
			TextObject to = null;
			base.FindKid<TextObject>("initials_name", ref to);
			if (to == null)
			{
				return;
			}
			to.text = value;
			for (i = current_index; i < max_chars; i++)
			{
				if (i > current_index)
				{
					to.text += "?";
				}
				else
				{
					// The slot at current_index alternates between "?" and a space every 250 of
					// total_time; for example "A" at index 1 shows "A??" or "A ?".
					if ((total_time % 500) < 250)
					{
						to.text += "?";
					}
					else
					{
						to.text += " ";
					}
				}
			}
		}

		public String active_trigger;

		public override void Loop(uint time_delta)
		{
			if (setup == false)
			{
				// Setup runs before base.Loop here, so the created items exist when the base loop
				// first runs.
				Setup();
			}

			base.Loop(time_delta);

			if (String.IsNullOrEmpty(active_trigger) == false)
			{
				if (Engine.triggers.CheckTrigger(active_trigger) == false)
				{
					return;
				}
			}

			if (item_count <= 0)
			{
				return;
			}

			PlayerInputRecord ir = Engine.input.game_input.player_input[0];

			if (ir.left.pressed > 0)
			{
				if (selected_col > 0)
				{
					selected_col--;
				}
			}

			if (ir.right.pressed > 0)
			{
				if (selected_col < (chars_per_row - 1))
				{
					selected_col++;
				}
			}

			if (ir.down.pressed > 0)
			{
				if (selected_row < (num_rows - 1))
				{
					selected_row++;
					// Entering the bottom row remembers the column, so moving up returns to it.
					if (selected_row == (num_rows - 1))
					{
						done_ret_col = selected_col;
					}
				}
			}

			if (ir.up.pressed > 0)
			{
				if (selected_row > 0)
				{
					if (selected_row == (num_rows - 1))
					{
						selected_col = done_ret_col;
					}
					selected_row--;
					
				}
			}

			// correct last row max col
			if (selected_row == num_rows - 2)
			{
				// Row num_rows - 2 holds 9 items, so column 9 is cut to 8, the DEL slot.
				selected_col = Math.Min(selected_col, chars_per_row - 2);
			}

			// correct last row forced col
			if (selected_row == num_rows - 1)
			{
				selected_col = 0;
			}

			// Example: row 4, column 0 gives 40, clamped to 39, the done entry; row 3, column 8
			// gives 38, DEL.
			selected_item = chars_per_row * selected_row + selected_col;

			selected_item = Math.Max(0, selected_item);
			selected_item = Math.Min(selected_item, this.item_count - 1);

			if (this.selected_item != this.prev_selected_item)
			{
				// deselect last entry
				this.UnSelectMenuItem(this.prev_selected_item);
				// select the current entry
				this.SelectMenuItem(this.selected_item);
			}

			this.prev_selected_item = this.selected_item;

			if (ir.action.pressed > 0)
			{
				SetMenuItem(selected_item);

				// handle selecting item explicitly
				if (selected_item == item_count - 1)
				{
					PushName();
				}
				else if (selected_item == item_count - 2)
				{
					// do del
					if (current_index > 0)
					{
						// Remove(current_index - 1) drops the last character: "AB" at index 2
						// becomes "A".
						value = value.Remove(current_index - 1);
						current_index--;
					}
				}
				else
				{
					if (current_index < max_chars)
					{
						// take substring
						value = value.Substring(0, current_index);
						// Appends the item's name, which Setup made equal to its character.
						value += menu_items[selected_item].item;
						this.current_index++;
						if (this.current_index >= max_chars)
						{
							done_ret_col = selected_col;
							// A full name moves the cursor to the done row.
							selected_row = num_rows - 1; // normal move
						}
					}
				}
			}

			UpdateName();

			return;
		}

		private void PushName()
		{
			PlayerRecord pr = Game.GetPlayerRecord(0);

			if (String.IsNullOrEmpty(value) == false)
			{
				pr.player_name = value;
			}
			else
			{
				// An empty entry stores "???".
				pr.player_name = "???";
			}
		}
	}

}
