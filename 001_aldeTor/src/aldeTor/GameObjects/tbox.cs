/*
 * Shows a paged dialogue box that pauses play and reveals each page one character at a time, and
 * provides vertical text menus driven by player 0's input and by named engine triggers.
 * UiTextBoxObject builds its frame, portrait and text children one at a time, then stops the
 * default clock and sets player_pause every frame until its pages run out.
 * SimpleTextMenuLayoutObject tracks a selected index, swapping font sheets and setting triggers as
 * it moves. Its subclasses run that base loop first, then load settings on their first update,
 * edit local copies and write them back.
 */
using System;
using GamePlay;
using aldeTor.Assets;
using aldeTor.Helpers;
using aldeTor.Input;
using aldeTor.Mathematics;
using aldeTor.Render;

// ############################################################################

namespace aldeTor.GameObjects {
	// ------------------------------------------------------------------------
	public class UiTextBoxObject : GameObject {
		
		/// <summary>
		/// Pages are shown in array order starting at index 0. The first null entry, or the end of
		/// the 10 slots, ends the box.
		/// </summary>
		public UiTextBoxPage[] pages = new UiTextBoxPage[10];
		/// <summary>
		/// Index into pages of the page being shown.
		/// </summary>
		int    current_page;
		/// <summary>
		/// Number of characters of the current page revealed so far, from 0 up to the page length.
		/// </summary>
		int    current_char;
		public Vec3   start_pos;
		public string done_trigger;
		public string image_spritesheet;
		public string border_spritesheet;
		public string fontsheet;
		public string render_layer;
		public int    width         = 20;
		public int    height        = 8;
		/// <summary>
		/// Milliseconds of time_delta per revealed character. Holding action drains the countdown
		/// twice as fast, which halves the effective delay.
		/// </summary>
		public int    char_delay    = 250;
		TileFrameObject tileframe_obj  = null;
		TextObject      text_obj       = null;
		SpriteObject    image_obj      = null;
		/// <summary>
		/// Starts at 0, so the first loop already reaches zero and reveals the first character
		/// without waiting a full char_delay.
		/// </summary>
		public int      char_countdown;
		
		// --------------------------------------------------------------------
		public void Finish() {
			Engine.clocks.SetSpeed("default", 1.0f);
			Engine.triggers.ClearTrigger("player_pause");
			if (!string.IsNullOrEmpty(done_trigger)) {
				Engine.triggers.SetTrigger(done_trigger);
			}
			Kill();
		}
		
		// --------------------------------------------------------------------
		override public void Loop(uint time_delta) {
			base.Loop(time_delta);
			
			// position
			if (updates == 1) {
				// On the first update only, moves the box to start_pos by writing it into the
				// first VelocityObject child's transform. Running that child once with a zero
				// delta lets the new position take effect immediately.
				VelocityObject vel_obj = null;
				FindKid<VelocityObject>(0, ref vel_obj);
				if (vel_obj != null && start_pos != null) {
					vel_obj.trans.val.Set(start_pos);
					vel_obj.Loop(0);
				}
			}

			// tile frame
			if (tileframe_obj == null) {
				// Created only once, on the first loop. The fixed "textbox_frame" tile layout is
				// sized in tiles by width and height.
				CreateKid<TileFrameObject>(ref tileframe_obj);
				tileframe_obj.spritesheet     = border_spritesheet;
				tileframe_obj.tileframesheet  = "textbox_frame";
				tileframe_obj.width           = width;
				tileframe_obj.height          = height;
				tileframe_obj.render_layer    = render_layer;
				
				AttachmentObject attach_obj = null;
				// The attachment makes the frame follow this box, and the transform pushes it to z
				// -10 relative to the box.
				tileframe_obj.CreateKid<AttachmentObject>(ref attach_obj);
				attach_obj.target_id = this.id;
				// get maked to parent
				TransformObject trans_obj = null;
				tileframe_obj.CreateKid<TransformObject>(ref trans_obj);
				trans_obj.mat.Trans(new Vec3(0, 0, -10));
				// Running the new child's loops here, with a zero delta, gives it a chance to set
				// up this same frame. The image step below waits until the frame's
				// spritesheet_asset is non-null.
				tileframe_obj.KidsLoop(0);
				tileframe_obj.Loop(0);
			}
			
			// image
			if (image_obj == null
			    && tileframe_obj != null
			    && tileframe_obj.spritesheet_asset != null
			    ) {
				SpriteSheetAsset image_spritesheet_asset = null;
				// If the portrait sheet cannot be found, nothing is created and the whole check
				// repeats on every later loop. The text step also waits for the portrait, so it is
				// held up too.
				Engine.assets.Find<SpriteSheetAsset>(image_spritesheet, ref image_spritesheet_asset);
				if (image_spritesheet_asset != null) {
					CreateKid<SpriteObject>(ref image_obj);
					image_obj.spritesheet = image_spritesheet;
					
					AttachmentObject attach_obj = null;
					image_obj.CreateKid<AttachmentObject>(ref attach_obj);
					attach_obj.target_id = this.id;
					// get maked to parent
					TransformObject trans_obj = null;
					image_obj.CreateKid<TransformObject>(ref trans_obj);
					
					// Centres the portrait vertically in the frame and puts it one border tile in
					// from the left edge. For example, with 8x8 border tiles, height 8 and a
					// 32-wide portrait: y = 8*8/2 = 32 and x = 8 + 16 = 24.
					float y = tileframe_obj.spritesheet_asset.sprite_height * height;
					y /= 2f;
					
					float x = tileframe_obj.spritesheet_asset.sprite_width;
					x += image_spritesheet_asset.sprite_width / 2f;
					
					trans_obj.mat.Trans(new Vec3(x, y, 0));
					
					image_obj.render_layer = render_layer;
					image_obj.KidsLoop(0);
					image_obj.Loop(0);
				}
			}
			
			// text
			if (text_obj == null
			    && image_obj != null && image_obj.spritesheet_asset != null
			    && tileframe_obj != null && tileframe_obj.spritesheet_asset != null
			    ) {
				FontSheetAsset font_asset = null;
				Engine.assets.Find<FontSheetAsset>(fontsheet, ref font_asset);
				if (font_asset != null) {
					CreateKid<TextObject>(ref text_obj);
					text_obj.fontsheet = fontsheet;
					
					AttachmentObject attach_obj = null;
					text_obj.CreateKid<AttachmentObject>(ref attach_obj);
					attach_obj.target_id = this.id;
					// get maked to parent
					TransformObject trans_obj = null;
					text_obj.CreateKid<TransformObject>(ref trans_obj);
					
					// Puts the first text line one border tile below the top of the frame and
					// starts the text one and a half portrait widths past the border. With 8x8
					// tiles, height 8, an 8x8 font and a 32-wide portrait: y = 64 - 8 - 4 = 52 and
					// x = 8 + 4 + 48 = 60.
					float y = tileframe_obj.spritesheet_asset.sprite_height * height;
					y -= tileframe_obj.spritesheet_asset.sprite_height;
					y -= font_asset.sprite_height / 2f;
					
					float x = tileframe_obj.spritesheet_asset.sprite_width;
					x += font_asset.sprite_width  / 2f;
					x += image_obj.spritesheet_asset.sprite_width * 1.5f;
					
					trans_obj.mat.Trans(new Vec3(x, y, 0));
					
					text_obj.render_layer = render_layer;
					text_obj.KidsLoop(0);
					text_obj.Loop(0);
				}
			}
			
			// pause game
			Engine.triggers.SetTrigger("player_pause");
			Engine.clocks.SetSpeed("default", 0.0f);
			
			// show text
			if (pages[current_page] == null
			    || string.IsNullOrEmpty(pages[current_page].text)
			    ) {
				Finish();
				return;
			}
			// len is taken before a possible page advance below, so for the rest of this loop it
			// still holds the previous page's length.
			var len = pages[current_page].text.Length;
			
			// The box only advances when the page is fully revealed, so a press while text is
			// still appearing does not skip the page; it only speeds up the reveal through held.
			if (current_char == len
			    && Engine.input.game_input.player_input[0].action.pressed > 0
			) {
				current_page++;
				current_char = 0;
				char_countdown = char_delay;
				// Finishes after the last slot or at the first null page. Resetting the countdown
				// gives the new page a full char_delay before its first character.
				if (current_page >= pages.GetLength(0)
				    || pages[current_page] == null
				) {
					Finish();
					return;
				}
			}
			
			// reveal next character
			char_countdown -= (int)time_delta;
			if (Engine.input.game_input.player_input[0].action.held > 0) {
				char_countdown -= (int)time_delta;
			}
			if (char_countdown <= 0) {
				current_char++;
				char_countdown = char_delay;
				// The sound is for the character just revealed, at index current_char-1. Spaces,
				// newlines and the final character of a page play nothing, and the two sounds
				// alternate on even and odd counts.
				if (current_char < len) {
					var ch = pages[current_page].text.Substring(current_char-1, 1);
					if (!ch.Equals(" ") && !ch.Equals("\n")) {
						if (current_char % 2 == 0) {
							Engine.sound.SoundPlay(1, "text1", 0, Game.save_data.sfx_volume, 0, false);
						}
						else {
							Engine.sound.SoundPlay(1, "text2", 0, Game.save_data.sfx_volume, 0, false);
						}
					}
				}
				// Keeps current_char at or below len, so the fully-revealed check above can match
				// exactly.
				current_char = Math.Min(current_char, len);
			}

			// text
			if (text_obj != null) {
				// The text child shows only the revealed prefix of the page, and the portrait
				// follows the current page's image whenever one is given.
				text_obj.text = pages[current_page].text.Substring(0, current_char);
			}
			
			// image
			if (image_obj != null && pages[current_page].image != null) {
				image_obj.image.Set(pages[current_page].image);
			}
			
		}
		
		// --------------------------------------------------------------------
		public UiTextBoxObject() {
		}
	}

	// ------------------------------------------------------------------------
	public class SimpleTextMenuItem {
		/// <summary>
		/// Name of the TextObject child that shows this entry. It is also the trigger set on
		/// activation when set_trigger is empty.
		/// </summary>
		public string item;
		public string set_trigger;
		public string select_trigger;
		public string unselect_trigger;
		/// <summary>
		/// Copies all four fields from src; TopMenuObject uses this to shift entries down the
		/// array.
		/// </summary>
		public void Set(SimpleTextMenuItem src) {
			this.item             = src.item;
			this.set_trigger      = src.set_trigger;
			this.select_trigger   = src.select_trigger;
			this.unselect_trigger = src.unselect_trigger;
		}
	}
	
	// ------------------------------------------------------------------------
	public class SimpleTextMenuLayoutObject : LayoutObject {
		/// <summary>
		/// Filled either by the scene or, on the first loop, from the TextObject children.
		/// item_count counts only the leading non-null entries.
		/// </summary>
		public SimpleTextMenuItem[] menu_items = new SimpleTextMenuItem[16];
		public string selected_fontsheet;
		public string unselected_fontsheet;
		public int    selected_item    =  0;
		/// <summary>
		/// -1 means nothing has been highlighted yet. SelectMenuItem checks it to skip the
		/// menu-wide select_trigger on the first highlight.
		/// </summary>
		public int    prev_selected_item = -1;
		public int    item_count = 0;
		public string select_trigger = "menu_select";
		public string set_trigger    = "menu_set";
		/// <summary>
		/// When set, the menu only reads input while this trigger is on, which lets several menus
		/// share a screen.
		/// </summary>
		public string active_trigger;
		public bool   back_on_escape;
		
		// --------------------------------------------------------------------
		public SimpleTextMenuLayoutObject() {
			// The pause button acts as "back" only when the engine platform string is "sdl".
			back_on_escape = Engine.platform.Equals("sdl");
		}
		
		// --------------------------------------------------------------------
		void UnSelectMenuItem(int index) {
			if (index < 0 || index > item_count) {
				return;
			}
			var mi = menu_items[index];
			Engine.triggers.ClearTrigger(mi.select_trigger);
			Engine.triggers.SetTrigger(mi.unselect_trigger);
			TextObject text_obj = null;
			FindKid(mi.item, ref text_obj);
			if (text_obj == null) {
				return;
			}
			text_obj.SetFontSheet(unselected_fontsheet);
		}
		
		// --------------------------------------------------------------------
		void SelectMenuItem(int index) {
			if (index < 0 || index > item_count) {
				return;
			}
			if (prev_selected_item != -1) {
				Engine.triggers.SetTrigger(select_trigger);
			}
			var mi = menu_items[index];
			Engine.triggers.ClearTrigger(mi.unselect_trigger);
			Engine.triggers.SetTrigger(mi.select_trigger);
			TextObject text_obj = null;
			FindKid(mi.item, ref text_obj);
			if (text_obj == null) {
				return;
			}
			text_obj.SetFontSheet(selected_fontsheet);
		}
		
		// --------------------------------------------------------------------
		void SetMenuItem(int index) {
			if (index < 0 || index > item_count) {
				return;
			}
			Engine.triggers.SetTrigger(set_trigger);
			var mi = menu_items[index];
			if (!string.IsNullOrEmpty(mi.set_trigger)) {
				Engine.triggers.SetTrigger(mi.set_trigger);
			}
			else {
				Engine.triggers.SetTrigger(mi.item);
			}
		}
		
		// --------------------------------------------------------------------
		void AutoAddTextItems() {
			// Adds one item per TextObject child, in child index order, each named after that
			// child, until FindKid finds no child at the next index.
			TextObject next_text = null;
			while (FindKid<TextObject>(this.item_count, ref next_text)) {
				this.menu_items[item_count] = new SimpleTextMenuItem();
				this.menu_items[item_count].item = next_text.name;
				item_count++;
			}
		}
		
		// --------------------------------------------------------------------
		override public void Loop(uint time_delta) {
			
			// Runs on every loop while the count is still zero. It first counts the leading
			// non-null entries, and only if there are none falls back to the text children.
			if (item_count == 0) {
				for (var i = 0; i < menu_items.GetLength(0); i++) {
					if (menu_items[i] == null) {
						break;
					}
					item_count++;
				}
				if (item_count == 0) {
					AutoAddTextItems();
				}
			}
			
			// Runs after the item setup, so the base layout sees a counted menu, and before the
			// active check, so layout still updates while inactive.
			base.Loop(time_delta);
			
			// make sure we are active
			if (!string.IsNullOrEmpty(active_trigger)
			    && !Engine.triggers.CheckTrigger(active_trigger)) {
				return;
			}
			
			// manage selected item
			if (item_count <= 0) {
				return;
			}
			var pir = Engine.input.game_input.player_input[0];
			if (pir.down.pressed > 0) {
				// Down moves to the next item and up to the previous one, without wrapping. For
				// example, with 3 items, down at index 2 gives 3, which is clamped back to 2.
				selected_item++;
			}
			if (pir.up.pressed > 0) {
				selected_item--;
			}
			selected_item = Math.Max(0, selected_item);
			selected_item = Math.Min(selected_item, item_count-1);
			
			// The unselect/select pair fires only on a change, so triggers are not set again every
			// frame while the selection stays put.
			if (selected_item != prev_selected_item) {
				UnSelectMenuItem(prev_selected_item);
				SelectMenuItem(selected_item);
			}
			prev_selected_item = selected_item;
			
			// menu selection
			if (pir.action.pressed > 0) {
				SetMenuItem(selected_item);
			}
			
			// escape
			if (back_on_escape && Engine.input.game_input.player_input[0].pause.pressed > 0) {
				// Pause activates every item named "back" or "next", stopping at the first null
				// entry.
				for (var i = 0; i < item_count; i++) {
					if (menu_items[i] == null) {
						return;
					}
					if (menu_items[i].item.Equals("back")
					    || menu_items[i].item.Equals("next")
					    ) {
						SetMenuItem(i);
					}
				}
			}
		}
	}
	
	// ------------------------------------------------------------------------
	public class TopMenuObject : SimpleTextMenuLayoutObject {
		override public void Loop(uint time_delta) {
			base.Loop(time_delta);
			// On the "sdl" platform, pause on an active top menu also sets the "quit" trigger, in
			// addition to the base class's back handling.
			if (Engine.platform.Equals("sdl")
			    && Engine.triggers.CheckTrigger(active_trigger)
			    && Engine.input.game_input.player_input[0].pause.pressed > 0
			    ) {
				Engine.triggers.SetTrigger("quit");
			}
			if (this.updates == 1
			    && !Game.save_data.continue_data.valid
			) {
				// The dropped item's text goes too, and the highlight moves to the new first item.
				TextObject text_obj = null;
				if (FindKid(menu_items[0].item, ref text_obj)) {
					text_obj.Kill();
				}
				// Resetting to -1 makes the next base loop highlight item 0 afresh without firing
				// the menu-wide select_trigger.
				prev_selected_item = -1;
				item_count--;
				// Shifts entries 1 and 2 down by one by copying their fields. Entry 2 keeps its
				// old contents but lies past the reduced item_count when the menu had three items.
				menu_items[0].Set(menu_items[1]);
				menu_items[1].Set(menu_items[2]);
			}
		}
	}

	// ------------------------------------------------------------------------
	public class GameSelectMenuItem {
		/// <summary>
		/// Trigger set when this mode is chosen while unlocked.
		/// </summary>
		public string play_trigger;
		public SpriteImage image;
		public string label;
		public string description;
		/// <summary>
		/// A mode counts as unlocked when save_data.deepest_levels for unlock_mode is at least
		/// unlock_level. It defaults to PlayMode.ActionRecipe.
		/// </summary>
		public PlayMode unlock_mode;
		public int    unlock_level;
		public string locked_descr;
		public GameSelectMenuItem() {
			image = new SpriteImage();
			unlock_mode = PlayMode.ActionRecipe;
		}
	}
	
	// ------------------------------------------------------------------------
	public class GameSelectMenuObject : SimpleTextMenuLayoutObject {
		public string                advance_trigger;
		public GameSelectMenuItem[]  game_modes;
		/// <summary>
		/// Number of filled entries in game_modes. It sets the upper bound of left/right stepping
		/// and which mode hides the right arrow.
		/// </summary>
		public int                   num_game_modes;
		public int                   current_game_mode;
		public GameSelectMenuObject() {
			game_modes = new GameSelectMenuItem[10];
			current_game_mode = 0;
			advance_trigger = "advance";
		}
		
		// --------------------------------------------------------------------
		public void UpdateItems() {
			TextObject     text_obj   = null;
			SpriteObject   sprite_obj = null;
			
			var mode = game_modes[current_game_mode];
			
			// input label
			if (FindKid<TextObject>("gmode_advance", ref text_obj)) {
				text_obj.text = mode.label;
			}
			// input description
			if (FindKid<TextObject>("gmode_descr", ref text_obj)) {
				if (Game.save_data.deepest_levels[mode.unlock_mode] >= mode.unlock_level) {
					text_obj.text = mode.description;
				}
				else {
					text_obj.text = mode.locked_descr;
				}
			}
			// input image;
			if (FindKid<SpriteObject>("gmode_plaque", ref sprite_obj)) {
				sprite_obj.image.Set(mode.image);
			}
			// input prev arrow
			if (FindKid<SpriteObject>("gmode_left", ref sprite_obj)) {
				if (current_game_mode == 0) {
					sprite_obj.hide = true;
				}
				else {
					sprite_obj.hide = false;
				}
			}
			// input next arrow
			if (FindKid<SpriteObject>("gmode_right", ref sprite_obj)) {
				if (current_game_mode == num_game_modes-1) {
					sprite_obj.hide = true;
				}
				else {
					sprite_obj.hide = false;
				}
			}
		}
		
		// --------------------------------------------------------------------
		override public void Loop(uint time_delta) {
			base.Loop(time_delta);

			// initial values
			if (updates == 1) {
				UpdateItems();
			}
			
			// mode selection through horiztonal arrows
			if (selected_item == 0) {
				PlayerInputRecord     pir   = Engine.input.game_input.player_input[0];
				var current = current_game_mode;
				if (pir.left.pressed > 0) {
					current_game_mode = MathHelpers.StepThruRange(current_game_mode, -1, 0, num_game_modes-1, false);
				}
				if (pir.right.pressed > 0) {
					current_game_mode = MathHelpers.StepThruRange(current_game_mode, 1, 0, num_game_modes-1, false);
				}
				// Sets the shared "menu_select" trigger and refreshes the display only when the
				// index actually moved.
				if (current != current_game_mode) {
					Engine.triggers.SetTrigger("menu_select");
					UpdateItems();
				}
			}
			
			// game mode specific
			var mode = game_modes[current_game_mode];
			// advance on correct mode
			if (Engine.triggers.CheckTrigger(advance_trigger)) {
				// The advance trigger is always consumed, but the mode's play trigger is set only
				// if that mode is unlocked.
				Engine.triggers.ClearTrigger(advance_trigger);
				if (Game.save_data.deepest_levels[mode.unlock_mode] >= mode.unlock_level) {
					Engine.triggers.SetTrigger(game_modes[current_game_mode].play_trigger);
				}
			}
			
			// hilight selected game mode plaque
			SpriteObject sprite_obj = null;
			if (FindKid<SpriteObject>("gmode_plaque", ref sprite_obj)) {
				// Row 0 of the plaque image is used only when the plaque row has focus and the
				// mode is unlocked; otherwise row 1.
				if (selected_item == 0
				    && Game.save_data.deepest_levels[mode.unlock_mode] >= mode.unlock_level) {
					sprite_obj.image.row = 0;
				}
				else {
					sprite_obj.image.row = 1;
				}
			}
		}
	}
	
	// ------------------------------------------------------------------------
	public class PracticeMenuObject : SimpleTextMenuLayoutObject {
		/// <summary>
		/// Integer copies of player 0's practice enums. They are used as indexes into the names
		/// from Enum.GetNames.
		/// </summary>
		int    size;
		int    lights;
		int    monsters;
		bool   update_required;
		
		// --------------------------------------------------------------------
		void PushValues() {
			// Writes the three settings into player 0's record, casting them back to their enum
			// types.
			var record = Game.GetPlayerRecord(0);
			record.practice_info.size     = (PracticeSizes)    this.size;
			record.practice_info.monsters = (PracticeMonsters)this.monsters;
			record.practice_info.lights   = (PracticeLights)  this.lights;
		}
		
		// --------------------------------------------------------------------
		void PullValues() {
			var record = Game.GetPlayerRecord(0);
			this.size      = (int)record.practice_info.size;
			this.monsters  = (int)record.practice_info.monsters;
			this.lights    = (int)record.practice_info.lights;
			// Marks an update so the first loop writes the loaded values straight back and
			// refreshes the labels.
			this.update_required = true;
		}
		
		// --------------------------------------------------------------------
		void UpdateValueStrings() {
			TextObject text = null;
			string[] names;
			
			// The names array is indexed by the stored int. It matches the enum member only when
			// the values run 0, 1, 2, ... in declaration order, since GetNames orders by value.
			names = Enum.GetNames(typeof(PracticeSizes));
			FindKid<TextObject>("size_val", ref text);
			text.text = names[this.size];
			
			names = Enum.GetNames(typeof(PracticeMonsters));
			FindKid<TextObject>("monsters_val", ref text);
			text.text = names[this.monsters];

			names = Enum.GetNames(typeof(PracticeLights));
			FindKid<TextObject>("lights_val", ref text);
			text.text = names[this.lights];
		}
		
		// --------------------------------------------------------------------
		override public void Loop(uint time_delta) {
			// Cleared before each loop and set by any change below, so the record and labels are
			// rewritten only on frames with an edit (and on the first frame).
			update_required = false;
			base.Loop(time_delta);
			
			// initial values
			if (updates == 1) {
				PullValues();
				UpdateValueStrings();
			}

			// make sure we are active
			if (!string.IsNullOrEmpty(active_trigger)
			    && !Engine.triggers.CheckTrigger(active_trigger)) {
				return;
			}
			
			// left/right key triggers
			if (Engine.triggers.CheckTrigger("size")) {
				size = ObjHelpers.StepEnumInt(typeof(PracticeSizes), size, 1, true);
				update_required = true;
			}
			if (Engine.triggers.CheckTrigger("monsters")) {
				monsters = ObjHelpers.StepEnumInt(typeof(PracticeMonsters), monsters, 1, true);
				update_required = true;
			}
			if (Engine.triggers.CheckTrigger("lights")) {
				lights = ObjHelpers.StepEnumInt(typeof(PracticeLights), lights, 1, true);
				update_required = true;
			}
			
			// manage item decriment/increment
			PlayerInputRecord     pir   = Engine.input.game_input.player_input[0];
			// Rows 0, 1 and 2 map to size, monsters and lights. Left and right step the value and
			// set the row's trigger.
			switch (selected_item)	 {
			case 0:
				if (pir.left.pressed > 0) {
					size = ObjHelpers.StepEnumInt(typeof(PracticeSizes), size, -1, false);
					update_required = true;
					Engine.triggers.SetTrigger("size");
				}
				if (pir.right.pressed > 0) {
					size = ObjHelpers.StepEnumInt(typeof(PracticeSizes), size, 1, false);
					update_required = true;
					Engine.triggers.SetTrigger("size");
				}
				break;
			case 1:	
				if (pir.left.pressed > 0) {
					monsters = ObjHelpers.StepEnumInt(typeof(PracticeMonsters), monsters, -1, false);
					update_required = true;
					Engine.triggers.SetTrigger("monsters");
				}
				if (pir.right.pressed > 0) {
					monsters = ObjHelpers.StepEnumInt(typeof(PracticeMonsters), monsters, 1, false);
					update_required = true;
					Engine.triggers.SetTrigger("monsters");
				}
				break;
			case 2:	
				if (pir.left.pressed > 0) {
					lights = ObjHelpers.StepEnumInt(typeof(PracticeLights), lights, -1, false);
					update_required = true;
					Engine.triggers.SetTrigger("lights");
				}
				if (pir.right.pressed > 0) {
					lights = ObjHelpers.StepEnumInt(typeof(PracticeLights), lights, 1, false);
					update_required = true;
					Engine.triggers.SetTrigger("lights");
				}
				break;
			}
			
			// clear key triggers
			Engine.triggers.ClearTrigger("size");
			Engine.triggers.ClearTrigger("monsters");
			Engine.triggers.ClearTrigger("lights");
			
			// push values if needed
			if (update_required) {
				PushValues();
				UpdateValueStrings();
			}
			
			// start/back triggers
			var record = Game.GetPlayerRecord(0);
			// Starting sets player 0's play mode to Practice, and backing out sets it back to
			// ActionRecipe.
			if (Engine.triggers.CheckTrigger("start")) {
				record.play_mode = PlayMode.Practice;
			}
			if (Engine.triggers.CheckTrigger("back")) {
				record.play_mode = PlayMode.ActionRecipe;
			}
		}
	}
	
	// ------------------------------------------------------------------------
	public class VolumeMenuObject : SimpleTextMenuLayoutObject {
		/// <summary>
		/// Menu volumes run from 0 to 10. Save data stores ten times that value.
		/// </summary>
		int    sfx_vol;
		int    music_vol;
		bool   update_required;
		
		// --------------------------------------------------------------------
		void PushValues() {
			// Scales back up and applies the volumes at once through Game.UpdateVolumes, for
			// example 7 becoming 70.
			Game.save_data.sfx_volume   = this.sfx_vol*10;
			Game.save_data.music_volume = this.music_vol*10;
			Game.UpdateVolumes();
		}
		
		// --------------------------------------------------------------------
		void PullValues() {
			// Integer division drops the ones digit, for example a stored 75 becomes 7. The forced
			// update on the first frame then writes 70 back.
			this.sfx_vol   = (int)(Game.save_data.sfx_volume/10);
			this.music_vol = (int)(Game.save_data.music_volume/10);
			this.update_required = true;
		}
		
		// --------------------------------------------------------------------
		void UpdateValueStrings() {
			TextObject text = null;
			
			FindKid<TextObject>("sfx_val", ref text);
			text.text = sfx_vol.ToString();
			
			FindKid<TextObject>("music_val", ref text);
			text.text = music_vol.ToString();
		}
		
		// --------------------------------------------------------------------
		override public void Loop(uint time_delta) {
			update_required = false;
			base.Loop(time_delta);
			
			// initial values
			if (updates == 1) {
				PullValues();
				UpdateValueStrings();
			}

			// make sure we are active
			if (!string.IsNullOrEmpty(active_trigger)
			    && !Engine.triggers.CheckTrigger(active_trigger)) {
				return;
			}
			
			// decrement/increment triggers
			if (Engine.triggers.CheckTrigger("music")) {
				// Activating a row steps its volume up by one within 0..10.
				music_vol = MathHelpers.StepThruRange(music_vol, 1, 0, 10, true);
				update_required = true;
			}
			if (Engine.triggers.CheckTrigger("sfx")) {
				sfx_vol = MathHelpers.StepThruRange(sfx_vol, 1, 0, 10, true);
				update_required = true;
			}
			if (Engine.triggers.CheckTrigger("restoredefaults")) {
				// Restoring defaults gives sfx 10 and music 7, which is stored as 100 and 70.
				this.sfx_vol   = 10;
				this.music_vol = 7;
				update_required = true;
			}
			
			// manage item decriment/increment
			PlayerInputRecord     pir   = Engine.input.game_input.player_input[0];
			switch (selected_item) {
			case 0:
				if (pir.left.pressed > 0) {
					sfx_vol = MathHelpers.StepThruRange(sfx_vol, -1, 0, 10, false);
					update_required = true;
					Engine.triggers.SetTrigger("sfx");
				}
				if (pir.right.pressed > 0) {
					sfx_vol = MathHelpers.StepThruRange(sfx_vol, 1, 0, 10, false);
					update_required = true;
					Engine.triggers.SetTrigger("sfx");
				}
				break;
			case 1:	
				if (pir.left.pressed > 0) {
					music_vol = MathHelpers.StepThruRange(music_vol, -1, 0, 10, false);
					update_required = true;
					Engine.triggers.SetTrigger("music");
				}
				if (pir.right.pressed > 0) {
					music_vol = MathHelpers.StepThruRange(music_vol, 1, 0, 10, false);
					update_required = true;
					Engine.triggers.SetTrigger("music");
				}
				break;
			}
			
			// back trigger
			if (Engine.triggers.CheckTrigger("back")
			    && !Game.save_data.Save()
			    ) {
				Engine.triggers.SetTrigger("save_error_on");
			}
			
			// clear key triggers
			Engine.triggers.ClearTrigger("sfx");
			Engine.triggers.ClearTrigger("music");
			Engine.triggers.ClearTrigger("restoredefaults");
			
			// push values if needed
			if (update_required) {
				PushValues();
				UpdateValueStrings();
			}
		}
	}
	
	// ------------------------------------------------------------------------
	public class VideoMenuObject : SimpleTextMenuLayoutObject {
		/// <summary>
		/// initial_values is the settings snapshot taken at construction and compared against on
		/// apply. menu_values is the copy being edited.
		/// </summary>
		VideoSetttings    initial_values;
		VideoSetttings    menu_values;
		int               display_mode_index;
		int               max_display_mode;
		bool              update_required;
		
		public VideoMenuObject() {
			initial_values = new VideoSetttings();
			menu_values    = new VideoSetttings();
			// Starts the resolution cursor at the display mode that matches the engine's current
			// screen size, or at mode 0 if none matches.
			if (!Display.GetMode(Engine.ScreenWidth
			                      ,Engine.ScreenHeight
			                      ,out display_mode_index)) {
				display_mode_index = 0;
			}
			max_display_mode = Display.GetNumModes()-1;
			
			initial_values.Set(Game.video_settings);
		}
		
		// --------------------------------------------------------------------
		void PushValues() {
			// Stores and saves the edited settings. If fullscreen or the resolution differs from
			// the construction-time snapshot, it sets restart_on_exit and presses the hardware
			// quit input; a change to keep_aspect alone does neither.
			Game.video_settings.Set(menu_values);
			Game.video_settings.Save();
			
			if (initial_values.fullscreen != Game.video_settings.fullscreen
			    || initial_values.screen_width != Game.video_settings.screen_width
			    || initial_values.screen_height != Game.video_settings.screen_height
			    ) {
				Game.restart_on_exit = true;
				Engine.input.hw_input.quit.Press();
			}
		}
		
		// --------------------------------------------------------------------
		void PullValues() {
			menu_values.Set(Game.video_settings);
		}
		
		// --------------------------------------------------------------------
		void UpdateValueStrings() {
			TextObject text = null;
			
			if (FindKid<TextObject>("fullscreen_val", ref text)) {
				if (menu_values.fullscreen) {
					text.text = "Fullscreen";
				}
				else {
					text.text = "Window";
				}
			}
			
			if (FindKid<TextObject>("stretch_val", ref text)) {
				if (menu_values.keep_aspect) {
					text.text =  "Keep Aspect";
				}
				else {
					text.text = "Fill Screen";
				}
			}
			
			if (FindKid<TextObject>("resolution_val", ref text)) {
				// A resolution of 0x0 is shown as "Default" rather than as a size.
				if (menu_values.screen_width == 0 && menu_values.screen_height == 0) {
					text.text = "Default";
				}
				else {
					text.text = menu_values.screen_width.ToString() + "x" + menu_values.screen_height.ToString();
				}
			}
		}
		
		// --------------------------------------------------------------------
		void update_resolution_values() {
			DisplayMode mode;
			// Copies the width and height of the mode at display_mode_index into the edited
			// settings.
			Display.GetMode(this.display_mode_index, out mode);
			menu_values.screen_width  = mode.width;
			menu_values.screen_height = mode.height;
		}
		
		// --------------------------------------------------------------------
		override public void Loop(uint time_delta) {
			// In this menu update_required only refreshes the labels. Settings are pushed only
			// when "applychanges" is set.
			update_required = false;
			base.Loop(time_delta);
			
			// initial values
			if (updates == 1) {
				PullValues();
				UpdateValueStrings();
			}

			// make sure we are active
			if (!string.IsNullOrEmpty(active_trigger)
			    && !Engine.triggers.CheckTrigger(active_trigger)) {
				return;
			}
			
			// decrement/increment triggers
			if (Engine.triggers.CheckTrigger("fullscreen")) {
				menu_values.fullscreen = !menu_values.fullscreen;
				update_required = true;
			}
			if (Engine.triggers.CheckTrigger("stretch")) {
				menu_values.keep_aspect = !menu_values.keep_aspect;
				update_required = true;
			}
			if (Engine.triggers.CheckTrigger("resolution")) {
				// Activation cycles through the display modes with wraparound. For example, with 4
				// modes (max 3), index 3 becomes (3+1) % 4 = 0.
				display_mode_index = (display_mode_index + 1) % (max_display_mode + 1);
				update_resolution_values();
				update_required = true;
			}
			if (Engine.triggers.CheckTrigger("restoredefaults")) {
				this.menu_values.Default();
				update_required = true;
			}
			
			// manage item decriment/increment
			PlayerInputRecord     pir   = Engine.input.game_input.player_input[0];
			switch (selected_item) {
			case 0:
				// Left and right set fullscreen and keep_aspect to a fixed side, so a press is
				// ignored when the value is already on that side.
				if (pir.left.pressed > 0 && menu_values.fullscreen) {
					update_required = true;
					menu_values.fullscreen = false;
					Engine.triggers.SetTrigger("fullscreen");
				}
				if (pir.right.pressed > 0 && !menu_values.fullscreen) {
					update_required = true;
					menu_values.fullscreen = true;
					Engine.triggers.SetTrigger("fullscreen");
				}
				break;
			case 1:	
				if (pir.left.pressed > 0 && menu_values.keep_aspect) {
					update_required = true;
					menu_values.keep_aspect = false;
					Engine.triggers.SetTrigger("stretch");
				}
				if (pir.right.pressed > 0 && !menu_values.keep_aspect) {
					update_required = true;
					menu_values.keep_aspect = true;
					Engine.triggers.SetTrigger("stretch");
				}
				break;
			case 2:	
				// Left and right step the resolution cursor within 0..max_display_mode and copy
				// the chosen mode's size into menu_values.
				if (pir.left.pressed > 0) {
					display_mode_index = MathHelpers.StepThruRange(display_mode_index, -1, 0, max_display_mode, false);
					update_required = true;
					update_resolution_values();
					Engine.triggers.SetTrigger("resolution");
				}
				if (pir.right.pressed > 0) {
					display_mode_index = MathHelpers.StepThruRange(display_mode_index, 1, 0, max_display_mode, false);
					update_required = true;
					update_resolution_values();
					Engine.triggers.SetTrigger("resolution");
				}
				break;
			}
			
			// back trigger
			if (Engine.triggers.CheckTrigger("applychanges")) {
				this.PushValues();
			}
			Engine.triggers.CheckTrigger("back");
			
			// clear key triggers
			Engine.triggers.ClearTrigger("brightness");
			Engine.triggers.ClearTrigger("stretch");
			Engine.triggers.ClearTrigger("resolution");
			Engine.triggers.ClearTrigger("fullscreen");
			Engine.triggers.ClearTrigger("restoredefaults");
			Engine.triggers.ClearTrigger("applychanges");
			
			// push values if needed
			if (update_required) {
				UpdateValueStrings();
			}
		}
	}
	
}
