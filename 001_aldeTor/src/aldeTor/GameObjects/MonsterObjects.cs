/*
 * Runs four kinds of tile-walking monsters, each a MonsterObject subclass whose Loop calls the
 * base loop, stops when the monster is dead or the "paused" trigger is set, then runs one
 * per-frame routine and refreshes the object matrix and collision box. The walking routines share
 * one pattern: move mat by time_delta * speed, measure the offset inside the tile found from the
 * center before the move, snap to the tile center when close, clamp at blocked tiles or the outer
 * ring of the map, then choose a new direction. Map y grows upward, so Up adds to y and Down
 * subtracts. Per-player tuning such as speeds, timings and part counts is read from
 * Game.GetPlayerRecord(0). The snake records its turn tiles so its body parts can be laid along
 * that path, and the wizard runs a timed appear, attack and disappear cycle that teleports near
 * the player and fires lightning.
 */
using System;
using System.Collections.Generic;

using aldeTor.Mathematics;
using aldeTor.Assets;
using aldeTor.Helpers;
using aldeTor.Scenes;
using GamePlay;

namespace aldeTor.GameObjects
{
	/// <summary>
	/// Maze walker that keeps going straight until it reaches a tile center it has not turned on
	/// yet, or hits a wall, and then picks a new direction that is never a U-turn unless it has no
	/// other way out.
	/// </summary>
	public class WandererObject : MonsterObject
	{
        /// <summary>
        /// Weight passed to Engine.random.CoinFlipWeighted against 1000 when choosing a turn; zero
        /// or less skips steering and leaves the choice fully random.
        /// </summary>
        public int smarts;
        /// <summary>
        /// When true, steering aims at placed_map_pos instead of player 0's map position.
        /// </summary>
        public bool seek_start_place;
		public Dictionary<MoveDir, string> walk_animations;
        public string die_animation;
        public string die_sound;
        public string treasure_drop_low;
        public string treasure_drop_high;
        public int treasure_drop_high_odds;
        public SpriteImage die_image;

		public WandererObject()
            : base()
        {
            walk_animations = new Dictionary<MoveDir, string>();
            
            treasure_drop_low = "small_coin";
            treasure_drop_high = "large_coin";
            treasure_drop_high_odds = 300;
            die_image = new SpriteImage();
        }
        /// <summary>
        /// Death and pause both return before Wander, so a dead or paused wanderer keeps its
        /// position, matrix and collision rectangle from the last active frame.
        /// </summary>
        public override void Loop(uint time_delta)
        {
            base.Loop(time_delta);

            if (is_dead)
                return;

            if (Engine.triggers.CheckTrigger("paused"))
                return;

            Wander(time_delta);
            UpdateObjMatrix();
            colbox.UpdateRect();
        }
        /// <summary>
        /// Does nothing until the object is placed on a map. Each call moves one step, snaps or
        /// clamps to the tile center when a turn is due, and if it turned, rebuilds available_dirs
        /// and picks the new dir. It ends by choosing the walk frame for the sprite sheet.
        /// </summary>
        public void Wander(uint time_delta)
        {
            if (placed == false || map == null)
                return;

            int mapx, mapy;
            // The tile is read from center before the move below, so dx and dy are measured
            // against the tile the monster was in at the start of the frame and can go past that
            // tile's edges.
            map.GetMapCoords(center, out mapx, out mapy);

            float dx, dy;
            bool turned = false;

            switch (dir)
            {
                case MoveDir.Left: mat.x -= (time_delta * speed); break;
                case MoveDir.Right: mat.x += (time_delta * speed); break;
                case MoveDir.Down: mat.y -= (time_delta * speed); break;
                case MoveDir.Up: mat.y += (time_delta * speed); break;
            }

            // Offset of mat from the tile's lower-left corner; the tile center is at
            // half_sprite_width, half_sprite_height.
            dx = mat.x - (mapx * map.spritesheet_asset.sprite_width);
            dy = mat.y - (mapy * map.spritesheet_asset.sprite_height);

            // last_turn_map_pos is only set after a turn, so this snap happens at most once per
            // tile visit; without that check the monster would keep re-snapping to the same
            // center.
            if (mapx != last_turn_map_pos.x || mapy != last_turn_map_pos.y)
            {
                // The snap window scales with speed, so faster monsters, which jump farther per
                // frame, still land inside it. For example, a speed of 0.05 gives a window of 0.8
                // on each axis around the center.
                float range = speed * 16.0f;
                if (Math.Abs(map.spritesheet_asset.half_sprite_width - dx) <= range)
                {
                    if (Math.Abs(map.spritesheet_asset.half_sprite_height - dy) <= range)
                    {
                        turned = true;
                        mat.x -= dx;
                        mat.x += map.spritesheet_asset.half_sprite_width;
                        mat.y -= dy;
                        mat.y += map.spritesheet_asset.half_sprite_height;
                    }
                }
            }

            // The ± 0.0f leaves all four borders at the tile center, so clamping below puts the
            // monster exactly on the center of its tile.
            float left_border = (map.spritesheet_asset.sprite_width / 2.0f) - 0.0f;
            float right_border = (map.spritesheet_asset.sprite_width / 2.0f) + 0.0f;
            float bot_border = (map.spritesheet_asset.sprite_height / 2.0f) - 0.0f;
            float top_border = (map.spritesheet_asset.sprite_height / 2.0f) + 0.0f;

            TileProperties tile_props = null;

            // Undo overshoot!
            switch (dir)
            {
                // Moving left: once past the center, the monster is clamped back to it if the tile
                // to the left blocks motion or the current column is 1 or less, which treats
                // columns 0 and width - 1 as walls.
                case MoveDir.Left:
                    map.GetTileProps(mapx - 1, mapy, out tile_props);
                    if (dx < left_border)
                        if (tile_props.block_motion || mapx <= 1)
                        {
                            mat.x -= dx;
                            mat.x += left_border;
                            turned = true;
                        }
                    break;
                case MoveDir.Right:
                    map.GetTileProps(mapx + 1, mapy, out tile_props);
                    // Same rule to the right, with column width - 2 as the last walkable column.
                    if (dx > right_border)
                        if (tile_props.block_motion || mapx >= map.tilemap_asset.map.width - 2)
                        {
                            mat.x -= dx;
                            mat.x += right_border;
                            turned = true;
                        }
                    break;
                case MoveDir.Down:
                    // For vertical moves the tile in front is only looked up once the monster is
                    // past the center, whereas the horizontal cases look it up every frame.
                    if (dy < bot_border)
                    {
                        map.GetTileProps(mapx, mapy - 1, out tile_props);
                        if (tile_props.block_motion || mapy <= 1)
                        {
                            mat.y -= dy;
                            mat.y += bot_border;
                            turned = true;
                        }
                    }
                    break;
                case MoveDir.Up:
                    if (dy > top_border)
                    {
                        map.GetTileProps(mapx, mapy + 1, out tile_props);
                        if (tile_props.block_motion || mapy >= map.tilemap_asset.map.height - 2)
                        {
                            mat.y -= dy;
                            mat.y += top_border;
                            turned = true;
                        }
                    }
                    break;
            }

            if (turned)
            {
                // available_dirs is refilled from scratch on every turn, and available_dirs_count
                // says how many of its entries are valid.
                available_dirs_count = 0;

                // Each check leaves out the reverse of the current dir and any neighbour outside
                // the inner area (columns 2 to width - 3, rows 2 to height - 3 for the neighbour
                // itself), and only adds tiles that do not block motion.
                if (dir != MoveDir.Right && mapx > 1)
                {
                    map.GetTileProps(mapx - 1, mapy, out tile_props);
                    if (!tile_props.block_motion)
                        available_dirs[available_dirs_count++] = MoveDir.Left;
                }
                if (dir != MoveDir.Left && mapx < map.tilemap_asset.map.width - 2)
                {
                    map.GetTileProps(mapx + 1, mapy, out tile_props);
                    if (!tile_props.block_motion)
                        available_dirs[available_dirs_count++] = MoveDir.Right;
                }
                if (dir != MoveDir.Up && mapy > 1)
                {
                    map.GetTileProps(mapx, mapy - 1, out tile_props);
                    if (!tile_props.block_motion)
                        available_dirs[available_dirs_count++] = MoveDir.Down;
                }
                if (dir != MoveDir.Down && mapy < map.tilemap_asset.map.height - 2)
                {
                    map.GetTileProps(mapx, mapy + 1, out tile_props);
                    if (!tile_props.block_motion)
                        available_dirs[available_dirs_count++] = MoveDir.Up;
                }

                // Dead end: with no forward or side exit, the monster reverses.
                if (available_dirs_count == 0)
                {
                    // We have a problem.
                    switch (dir)
                    {
                        case MoveDir.Left: dir = MoveDir.Right; break;
                        case MoveDir.Right: dir = MoveDir.Left; break;
                        case MoveDir.Down: dir = MoveDir.Up; break;
                        case MoveDir.Up: dir = MoveDir.Down; break;
                    }
                }
                else if (available_dirs_count == 1)
                {
                    dir = available_dirs[0];
                }
                else
                {
                    // Dir_Count marks "not chosen yet", which both steering loops test to stop and
                    // which the random fallback below tests.
                    dir = MoveDir.Dir_Count;
                    // A successful weighted flip makes the monster prefer a direction that brings
                    // it closer to its target on that direction's axis.
                    if (smarts > 0 && Engine.random.CoinFlipWeighted(1000, smarts))
                    {
                        PlayerRecord rec = Game.GetPlayerRecord(0);
                        int tgt_x = rec.player_map_pos.x, tgt_y = rec.player_map_pos.y;
                        int i;
                        if (seek_start_place)
                        {
                            tgt_x = placed_map_pos.x;
                            tgt_y = placed_map_pos.y;
                        }
                        // The coin flip picks whether available_dirs is scanned from the front or
                        // the back, so when two exits both lead toward the target, either can win.
                        // Example: at (5,5) with target (2,8) and exits [Left, Up], the forward
                        // scan takes Left and the backward scan takes Up.
                        if (Engine.random.CoinFlip())
                        {
                            for (i = 0; i < available_dirs_count && dir == MoveDir.Dir_Count; i++)
                            {
                                if (available_dirs[i] == MoveDir.Down && mapy > tgt_y)
                                    dir = available_dirs[i];
                                if (available_dirs[i] == MoveDir.Up && mapy < tgt_y)
                                    dir = available_dirs[i];
                                if (available_dirs[i] == MoveDir.Left && mapx > tgt_x)
                                    dir = available_dirs[i];
                                if (available_dirs[i] == MoveDir.Right && mapx < tgt_x)
                                    dir = available_dirs[i];
                            }
                        }
                        else
                        {
                            for (i = (available_dirs_count - 1); i >= 0 && dir == MoveDir.Dir_Count; i--)
                            {
                                if (available_dirs[i] == MoveDir.Down && mapy > tgt_y)
                                    dir = available_dirs[i];
                                if (available_dirs[i] == MoveDir.Up && mapy < tgt_y)
                                    dir = available_dirs[i];
                                if (available_dirs[i] == MoveDir.Left && mapx > tgt_x)
                                    dir = available_dirs[i];
                                if (available_dirs[i] == MoveDir.Right && mapx < tgt_x)
                                    dir = available_dirs[i];
                            }
                        }
                    }
                    // Reached when steering was skipped or no exit leads toward the target;
                    // RandSmall(0, available_dirs_count) is used as an index into the filled part
                    // of available_dirs.
                    if (dir == MoveDir.Dir_Count)
                    {
                        int r = Engine.random.RandSmall(0, available_dirs_count);
                        dir = available_dirs[r];
                    }
                }

                // Recording the tile stops a second turn in the same tile before the monster moves
                // on.
                last_turn_map_pos.Set(mapx, mapy);
            }

            // Alternates between 0 and 1 every 200 units of total_time; for example, 650 gives 650
            // % 400 = 250 and 250 / 200 = 1. Each direction owns two adjacent columns: Down 0 and
            // 1, Up 2 and 3, Right 4 and 5, Left 6 and 7.
            int frame = (int)((total_time % 400) / 200);
            switch (dir)
            {
                case MoveDir.Down: image.colomn = (0 + frame); break;
                case MoveDir.Up: image.colomn = (2 + frame); break;
                case MoveDir.Right: image.colomn = (4 + frame); break;
                case MoveDir.Left: image.colomn = (6 + frame); break;
            }
        }
    }
	/// <summary>
	/// Dragon that paces left and right along its row, pausing at each end and shooting a fireball
	/// each time it crosses the center of an even-numbered column.
	/// </summary>
	public class DragonObject : MonsterObject
	{
        /// <summary>
        /// Set once a fireball has been fired on the current center pass; it is cleared when the
        /// dragon leaves the center window or turns, so each column center yields at most one shot.
        /// </summary>
        bool shot_fireball;
        /// <summary>
        /// Time left in the pause after a turn; while it is positive the dragon plays its idle
        /// animation and does not move.
        /// </summary>
        int move_delay;
        /// <summary>
        /// Time left on the open-mouth shooting animation before the walk animation is set again.
        /// </summary>
        int mouth_open;

		public DragonObject()
            : base()
        {
            shot_fireball = false;
            move_delay = 0;
            mouth_open = 0;
        }
        public override void Loop(uint time_delta)
        {
            base.Loop(time_delta);

            if (is_dead)
            {
                colbox.active = false;
                return;
            }

            if (Engine.triggers.CheckTrigger("paused"))
                return;

            Dragon(time_delta);
            UpdateObjMatrix();
            colbox.UpdateRect();
        }
        /// <summary>
        /// Needs a placed object and a map. The pause countdown runs first, then horizontal
        /// movement, the fireball check, wall clamping and turning, sprite facing and the mouth
        /// timer, in that order.
        /// </summary>
        public void Dragon(uint time_delta)
        {
            if (placed == false || map == null)
                return;

            int mapx, mapy;
            map.GetMapCoords(center, out mapx, out mapy);

            float dx, dy;
            bool turned = false;

            PlayerRecord rec = Game.GetPlayerRecord(0);

            // Speed is read from the player record every frame, so changes to dragon_speed take
            // effect at once.
            speed = rec.dragon_speed;
            float move_amt = speed;

            // time_delta is subtracted before the check. For example, a pause of 1000 with 16-unit
            // frames lasts about 63 frames, and the overshoot is dropped by resetting to 0.
            move_delay -= (int)time_delta;
            if (move_delay > 0)
            {
                SetAnim("dragon_idle", true, true);
                return;
            }
            move_delay = 0;

            // Only Left and Right move the dragon; any vertical dir is changed to a horizontal one
            // at the end of this method.
            switch (dir)
            {
                case MoveDir.Left: mat.x -= (time_delta * move_amt); break;
                case MoveDir.Right: mat.x += (time_delta * move_amt); break;
            }

            dx = mat.x - (mapx * map.spritesheet_asset.sprite_width);
            dy = mat.y - (mapy * map.spritesheet_asset.sprite_height);

            // Same window as the wanderer's snap, speed * 16, used here only to find when the
            // dragon is near the horizontal center of its tile.
            move_amt *= 16.0f;
            if (Math.Abs(map.spritesheet_asset.half_sprite_width - dx) <= move_amt)
            {
                // Shoot a fireball!
                if (!shot_fireball)
                {
                    // Only even columns fire, which spaces the shots one tile apart as the dragon
                    // walks.
                    if (mapx % 2 == 0)
                    {
                        ProjectileObject fire_obj = null;
                        GameObject obj;
                        Scene.CreateSceneActor("dragon_fireball", out obj);
                        fire_obj = (ProjectileObject)obj;
                        fire_obj.placed = true;

                        // The fireball starts at the dragon's center, 2 units lower, and then has
                        // its x set to the tile center shifted 16 units in the facing direction.
                        // With 16-unit tiles at column 4 facing left, that is 72 - 16 = 56.
                        fire_obj.mat.Trans(center);
                        fire_obj.mat.y -= 2.0f;
                        fire_obj.speed = rec.fireball_speed;
                        fire_obj.mat.x = ((mapx + 0.5f) * map.spritesheet_asset.sprite_width);
                        switch (dir)
                        {
                            case MoveDir.Left: fire_obj.mat.x -= 16.0f; break;
                            case MoveDir.Right: fire_obj.mat.x += 16.0f; break;
                        }
                        shot_fireball = true;

                        SetAnim("dragon_shoot", true, false);
                        // Keeps the shooting animation for 150 time units before the mouth-timer
                        // code below switches back to walking.
                        mouth_open = 150;

                        Engine.sound.SoundPlay((uint)GameSoundChannels.MonsterSounds, "shoot_fireball", 0, Game.save_data.sfx_volume, 0.0f, false);
                    }
                }
            }
            else
            {
                shot_fireball = false;
            }

            float left_border = (map.spritesheet_asset.sprite_width / 2.0f) - 0.0f;
            float right_border = (map.spritesheet_asset.sprite_width / 2.0f) + 0.0f;
            float bot_border = (map.spritesheet_asset.sprite_height / 2.0f) - 0.0f;
            float top_border = (map.spritesheet_asset.sprite_height / 2.0f) + 0.0f;

            TileProperties tile_props = null;

            // Undo overshoot!
            switch (dir)
            {
                // The dragon checks the tile two columns ahead instead of the neighbour, so it
                // turns one tile before a blocking tile; it also turns at column 1 or less.
                case MoveDir.Left:
                    map.GetTileProps(mapx - 2, mapy, out tile_props);
                    if (tile_props.block_motion || mapx <= 1)
                    {
                        if (dx < left_border)
                        {
                            mat.x -= dx;
                            mat.x += left_border;
                            turned = true;
                        }
                    }
                    break;
                case MoveDir.Right:
                    map.GetTileProps(mapx + 2, mapy, out tile_props);
                    if (tile_props.block_motion || mapx >= map.tilemap_asset.map.width - 2)
                    {
                        if (dx > right_border)
                        {
                            mat.x -= dx;
                            mat.x += right_border;
                            turned = true;
                        }
                    }
                    break;
            }

            // After each turn the next center pass may fire again, and the pause length comes from
            // dragon_pause_time.
            if (turned)
            {
                shot_fireball = false;
                TurnAround();
                move_delay = rec.dragon_pause_time;
            }

            // The sprite faces left by default and is mirrored to face right. A vertical dir is
            // forced to horizontal, Down to Left and Up to Right, without setting the flip on this
            // frame.
            switch (dir)
            {
                case MoveDir.Left: image.flip_x = false; break;
                case MoveDir.Right: image.flip_x = true; break;
                case MoveDir.Down: dir = MoveDir.Left; break;
                case MoveDir.Up: dir = MoveDir.Right; break;
            }

            // Counts down from 150 after a shot. Once it drops below zero the walk animation is
            // set and the timer stays at 0, so SetAnim is called every later frame until the next
            // shot.
            mouth_open -= (int)time_delta;
            if (mouth_open < 0)
            {
                SetAnim("dragon_walk", true, false);
                mouth_open = 0;
            }
        }
    }
    /// <summary>
    /// Snake that runs along the outer rows and columns of the map, steering vertically toward the
    /// player's row, and drags a chain of separate body-part actors along the path of its past
    /// turns.
    /// </summary>
    public class SnakeObject : MonsterObject
    {
        /// <summary>
        /// Tiles where the head turned, newest first, because each turn is inserted at index 0; the
        /// body parts are laid back along these points.
        /// </summary>
        public List<iVec2> turn_history;
        /// <summary>
        /// Scene ids of the body-part actors, in order from the part nearest the head to the tail.
        /// </summary>
        public List<uint> body_parts;
        /// <summary>
        /// Preferred horizontal and vertical directions, updated at each turn from the snake's
        /// position near the map edges and the player's row.
        /// </summary>
        MoveDir horz_tgt, vert_tgt=MoveDir.Up;

        public SnakeObject()
            : base()
        {
            turn_history = new List<iVec2>();
            body_parts = new List<uint>();
        }
        public override void Loop(uint time_delta)
        {
            // Starts the looping movement sound only on the object's first update, before
            // base.Loop runs.
            if (updates == 0)
                Engine.sound.SoundPlay((uint)GameSoundChannels.MonsterSounds, "snake_move", 0, Game.save_data.sfx_volume, 0.0f, true);

            base.Loop(time_delta);

            if (is_dead)
            {
                colbox.active = false;
                return;
            }

            if (Engine.triggers.CheckTrigger("paused"))
                return;

            PlayerRecord rec = Game.GetPlayerRecord(0);
            // Speed is read from snake_speed every frame before moving.
            speed = rec.snake_speed;
            Snake(time_delta);
            UpdateObjMatrix();
            colbox.UpdateRect();

            // Body parts are placed after the head has moved and turned, so they follow this
            // frame's position and any turn just added to turn_history.
            UpdateBodyParts();
        }
        /// <summary>
        /// Moves the head like the wanderer, with the same once-per-tile snap and wall clamping,
        /// but chooses turns with its own edge-following rules.
        /// </summary>
        public void Snake(uint time_delta)
        {
            if (placed == false || map == null)
                return;

            int mapx, mapy;
            map.GetMapCoords(center, out mapx, out mapy);

            float dx, dy;
            bool turned = false;

            switch (dir)
            {
                case MoveDir.Left: mat.x -= (time_delta * speed); break;
                case MoveDir.Right: mat.x += (time_delta * speed); break;
                case MoveDir.Down: mat.y -= (time_delta * speed); break;
                case MoveDir.Up: mat.y += (time_delta * speed); break;
            }

            dx = mat.x - (mapx * map.spritesheet_asset.sprite_width);
            dy = mat.y - (mapy * map.spritesheet_asset.sprite_height);

            // The snap to the tile center needs both axes within speed * 16 and only happens in a
            // tile other than last_turn_map_pos.
            if (mapx != last_turn_map_pos.x || mapy != last_turn_map_pos.y)
            {
                float range = speed * 16.0f;
                if (Math.Abs(map.spritesheet_asset.half_sprite_width - dx) <= range)
                {
                    if (Math.Abs(map.spritesheet_asset.half_sprite_height - dy) <= range)
                    {
                        turned = true;
                        mat.x -= dx;
                        mat.x += map.spritesheet_asset.half_sprite_width;
                        mat.y -= dy;
                        mat.y += map.spritesheet_asset.half_sprite_height;
                    }
                }
            }

            float left_border = (map.spritesheet_asset.sprite_width / 2.0f) - 0.0f;
            float right_border = (map.spritesheet_asset.sprite_width / 2.0f) + 0.0f;
            float bot_border = (map.spritesheet_asset.sprite_height / 2.0f) - 0.0f;
            float top_border = (map.spritesheet_asset.sprite_height / 2.0f) + 0.0f;

            TileProperties tile_props = null;

            // Undo overshoot!
            switch (dir)
            {
                case MoveDir.Left:
                    map.GetTileProps(mapx - 1, mapy, out tile_props);
                    if (tile_props.block_motion || mapx <= 1)
                    {
                        if (dx < left_border)
                        {
                            mat.x -= dx;
                            mat.x += left_border;
                            turned = true;
                        }
                    }
                    break;
                case MoveDir.Right:
                    map.GetTileProps(mapx + 1, mapy, out tile_props);
                    if (tile_props.block_motion || mapx >= map.tilemap_asset.map.width - 2)
                    {
                        if (dx > right_border)
                        {
                            mat.x -= dx;
                            mat.x += right_border;
                            turned = true;
                        }
                    }
                    break;
                case MoveDir.Down:
                    map.GetTileProps(mapx, mapy - 1, out tile_props);
                    if (tile_props.block_motion || mapy <= 1)
                    {
                        if (dy < bot_border)
                        {
                            mat.y -= dy;
                            mat.y += bot_border;
                            turned = true;
                        }
                    }
                    break;
                case MoveDir.Up:
                    map.GetTileProps(mapx, mapy + 1, out tile_props);
                    if (tile_props.block_motion || mapy >= map.tilemap_asset.map.height - 2)
                    {
                        if (dy > top_border)
                        {
                            mat.y -= dy;
                            mat.y += top_border;
                            turned = true;
                        }
                    }
                    break;
            }

            if (turned)
            {
                available_dirs_count = 0;
                // The open flags are only computed on the outer ring. In the edge columns it tests
                // up, down and the inward side; in the edge rows it tests left and right.
                // Elsewhere all four flags stay false, so dir cannot change.
                bool left_open = false, right_open = false, top_open = false, bot_open = false;
                if (mapx >= map.tilemap_asset.map.width - 2 || mapx <= 1)
                {
                    map.GetTileProps(mapx, mapy - 1, out tile_props);
                    if (!tile_props.block_motion)
                        bot_open = true;

                    map.GetTileProps(mapx, mapy + 1, out tile_props);
                    if (!tile_props.block_motion)
                        top_open = true;

                    if (mapx >= map.tilemap_asset.map.width - 2)
                    {
                        map.GetTileProps(mapx - 1, mapy, out tile_props);
                        if (!tile_props.block_motion)
                            left_open = true;
                    }

                    if (mapx <= 1)
                    {
                        map.GetTileProps(mapx + 1, mapy, out tile_props);
                        if (!tile_props.block_motion)
                            right_open = true;
                    }
                }
                if (mapy >= map.tilemap_asset.map.height - 2 || mapy <= 1)
                {
                    map.GetTileProps(mapx - 1, mapy, out tile_props);
                    if (!tile_props.block_motion)
                        left_open = true;

                    map.GetTileProps(mapx + 1, mapy, out tile_props);
                    if (!tile_props.block_motion)
                        right_open = true;
                }

                // vert_tgt points toward the player's row when that way is open; if the player is
                // on the same row it keeps its previous value.
                PlayerRecord rec = Game.GetPlayerRecord(0);
                if (bot_open && rec.player_map_pos.y < mapy)
                    vert_tgt = MoveDir.Down;
                if (top_open && rec.player_map_pos.y > mapy)
                    vert_tgt = MoveDir.Up;
                // Being near the top or bottom edge overrides the player-based choice and points
                // back into the map; near the side edges horz_tgt points inward the same way.
                if (mapy <= 1) // Close to the bottom?
                    vert_tgt = MoveDir.Up;
                if (mapy >= map.tilemap_asset.map.height - 2) // Close to the top?
                    vert_tgt = MoveDir.Down;
                if (mapx <= 1) // Close to the left?
                    horz_tgt = MoveDir.Right;
                if (mapx >= map.tilemap_asset.map.width - 2) // Close to the right?
                    horz_tgt = MoveDir.Left;

                MoveDir last_dir = dir;

                // The snake only turns at right angles: moving vertically it may switch to the
                // horizontal target, and moving horizontally to the vertical target, each only if
                // that side is open.
                if (dir == MoveDir.Down || dir == MoveDir.Up)
                {
                    if (left_open && horz_tgt == MoveDir.Left)
                        dir = MoveDir.Left;
                    if (right_open && horz_tgt == MoveDir.Right)
                        dir = MoveDir.Right;
                }
                else
                {
                    if (top_open && vert_tgt == MoveDir.Up)
                        dir = MoveDir.Up;
                    if (bot_open && vert_tgt == MoveDir.Down)
                        dir = MoveDir.Down;
                }
                // The rattle sound plays only when a turn starts vertical movement, and it uses
                // channel 1024 directly instead of the monster sound channel.
                if (last_dir != dir)
                {
                    if (dir == MoveDir.Up || dir == MoveDir.Down)
                        Engine.sound.SoundPlay(1024, "snake_rattle", 0, Game.save_data.sfx_volume, 0.0f, false);
                }

                last_turn_map_pos.Set(mapx, mapy);
                // A clone is stored because last_turn_map_pos is changed in place by Set on later
                // turns, which would otherwise move this history entry too.
                turn_history.Insert(0, last_turn_map_pos.Clone());
            }

            // Two head animations cover four directions through flips: snake_head_right is
            // mirrored for Left and snake_head_down is flipped vertically for Up.
            switch (dir)
            {
                case MoveDir.Left: image.flip_x = true; image.flip_y = false; SetAnim("snake_head_right", true, false); break;
                case MoveDir.Right: image.flip_x = false; image.flip_y = false; SetAnim("snake_head_right", true, false); break;
                case MoveDir.Up: image.flip_x = false; image.flip_y = true; SetAnim("snake_head_down", true, false); break;
                case MoveDir.Down: image.flip_x = false; image.flip_y = false; SetAnim("snake_head_down", true, false); break;
            }
        }
        /// <summary>
        /// Walks back from the floored head center through the turn points, measuring Manhattan
        /// distance, and writes into result the point that lies dist along that path. Example: head
        /// at (40,8), turns at (24,8) then (24,24), dist 20: the first leg is 16, leaving 4, and
        /// the second leg gives t = 4 / 16 = 0.25, so the result is (24,12). If the history runs
        /// out first, result is the oldest turn point.
        /// </summary>
        public void GetCoordsFromHistory(float dist, Vec3 result)
        {
            test.Set(center);
            test.Floor();

            int i;
            float sprite_width = map.spritesheet_asset.sprite_width;
            float sprite_height = map.spritesheet_asset.sprite_height;

            for (i = 0; i < turn_history.Count; i++)
            {
                iVec2 p = turn_history[i];
                test2.x = sprite_width * (p.x + 0.5f);
                test2.y = sprite_height * (p.y + 0.5f);

                float dx = Math.Abs(test.x - test2.x);
                float dy = Math.Abs(test.y - test2.y);

                float d = dx + dy;
                if (d < dist)
                {
                    dist -= d;
                    test.Set(test2);
                }
                else
                {
                    // The target falls inside this leg, so the point is interpolated at fraction t
                    // of the way to the turn point.
                    float t = dist / d;
                    test.x = MathHelpers.LinearInterp(test.x, test2.x, t);
                    test.y = MathHelpers.LinearInterp(test.y, test2.y, t);
                    break;
                }
            }

            result.Set(test);
        }
        /// <summary>
        /// Moves body part p to the given position and picks its image from the direction. Left and
        /// unknown directions use column 9 mirrored, Right uses 9, Up uses 13 flipped vertically
        /// and Down uses 13. An index out of range, or an id that FindObject does not resolve, does
        /// nothing.
        /// </summary>
        public void SetBodyPartPos(int p, float x, float y, float z, MoveDir dir)
        {
            GameSpriteObject obj = null;
            if (p < 0 || p >= body_parts.Count)
                return;

            FindObject(body_parts[p], ref obj);
            if (obj != null)
            {
                obj.mat.x = x;
                obj.mat.y = y;
                obj.mat.z = z;
                switch (dir)
                {
                    case MoveDir.Left:
                    default: obj.image.Set(9, 0, true, false); break;
                    case MoveDir.Right: obj.image.Set(9, 0, false, false); break;
                    case MoveDir.Up: obj.image.Set(13, 0, false, true); break;
                    case MoveDir.Down: obj.image.Set(13, 0, false, false); break;
                }
                // The last part is the tail, so its image colomn is moved back by one, to 8 for
                // horizontal or 12 for vertical.
                if (p == (body_parts.Count - 1))
                {
                    obj.image.colomn--;
                }
            }
        }
        /// <summary>
        /// Spaces the body parts turn_len apart along the path from the head back through
        /// turn_history, with the same Manhattan walk as GetCoordsFromHistory, but keeps walking
        /// after each placement instead of stopping at the first.
        /// </summary>
        public void PlaceBodyPartsFromHistory()
        {
            int i;
            MoveDir last_dir = dir;

            test.Set(center);
            test.Floor();

            // Distance between consecutive body parts along the path.
            float turn_len = 12.0f;
            float sprite_width = map.spritesheet_asset.sprite_width;
            float sprite_height = map.spritesheet_asset.sprite_height;

            float dx, dy, d;
            float rem = turn_len;
            int body_pos = 0;
            for (i = 0; i < turn_history.Count; i++)
            {
                iVec2 p = turn_history[i];
                test2.x = sprite_width * (p.x + 0.5f);
                test2.y = sprite_height * (p.y + 0.5f);

                dx = Math.Abs(test.x - test2.x);
                dy = Math.Abs(test.y - test2.y);

                d = dx + dy;
                if (d < rem)
                {
                    rem -= d;
                    test.Set(test2);
                }
                else
                {
                    // Example: head at x 60 with the next turn at x 24 on the same row gives d =
                    // 36, so t = 12 / 36 and the first part lands at x 48. The next passes place
                    // parts at 36 and then 24.
                    float t = rem / d;
                    test.x = MathHelpers.LinearInterp(test.x, test2.x, t);
                    test.y = MathHelpers.LinearInterp(test.y, test2.y, t);
                    // Each part sits 0.1 lower in z than the one before it, starting 0.1 below the
                    // head's z.
                    test.z = mat.z - ((body_pos + 1) * 0.1f);


                    // The direction comes from where the part lies relative to the turn point
                    // ahead of it on the path back; a vertical difference overrides a horizontal
                    // one. For example, a part at x 48 with the turn at x 24 gets Right.
                    if (test.x > test2.x)
                        last_dir = MoveDir.Right;
                    if (test.x < test2.x)
                        last_dir = MoveDir.Left;
                    if (test.y > test2.y)
                        last_dir = MoveDir.Up;
                    if (test.y < test2.y)
                        last_dir = MoveDir.Down;

                    SetBodyPartPos(body_pos, test.x, test.y, test.z, last_dir);

                    // Stepping i back re-reads the same turn point from the new position, so
                    // several parts can be placed along one long leg before moving on to the next
                    // turn.
                    i--;
                    body_pos++;
                    rem = turn_len;
                    if (body_pos >= body_parts.Count)
                        break;
                }
            }
            // Parts left over when the history runs out are stacked on the last point reached with
            // the last direction found. With an empty history, that is the head's floored center
            // and the head's dir.
            if (body_pos < body_parts.Count)
            {
                for (; body_pos < body_parts.Count; body_pos++)
                {
                    SetBodyPartPos(body_pos, test.x, test.y, test.z, last_dir);
                }
            }
        }

        /// <summary>
        /// Creates rec.snake_parts body actors the first time it finds the list empty, then lays
        /// out all parts each frame.
        /// </summary>
        public void UpdateBodyParts()
        {
            if (body_parts.Count == 0)
            {
                GameObject tmp;
                PlayerRecord rec = Game.GetPlayerRecord(0);
                int parts = rec.snake_parts;
                for (int i = 0; i < parts; i++)
                {
                    Scene.CreateSceneActor("snake_part", out tmp);
                    body_parts.Add(tmp.id);
                }
            }

            // The head's z is pinned to 30, so part n always sits at 30 - 0.1 * (n + 1).
            mat.z = 30.0f;

            PlaceBodyPartsFromHistory();
        }
    }
    /// <summary>
    /// Wizard that cycles through Appearing, Attacking and Disappearing on countdown timers. It
    /// teleports to a spot near the player before each appearance and fires lightning in four
    /// directions once per attack.
    /// </summary>
    public class WizardObject : MonsterObject
    {
        /// <summary>
        /// Current phase, which Wizard uses to choose Appear, Attack or Disappear each frame.
        /// </summary>
        WizardState state;
        /// <summary>
        /// Countdown for the current phase in time units; the phase ends when it goes below zero.
        /// </summary>
        int state_timer;
        /// <summary>
        /// Ensures only one volley of lightning is fired per Attacking phase.
        /// </summary>
        bool shot_lightning;
        public int appear_time, attack_time, lightning_length;
        /// <summary>
        /// Last teleport tile; Teleport never picks the same tile twice in a row.
        /// </summary>
        public iVec2 last_map_pos;
        /// <summary>
        /// Set once the player has been above row 1 and never cleared here; until then Teleport
        /// moves row 1 picks to row 5.
        /// </summary>
        bool teleport_to_bottom_row;
        int teleport_count;

        public WizardObject()
            : base()
        {
            shot_lightning = false;
            state = WizardState.Disappearing;
            // Starting values only: on the first update Loop replaces them with the player
            // record's timings and sets the timer to half the attack time.
            state_timer = 1000;
            appear_time = 5000;
            attack_time = 2000;
            last_map_pos = new iVec2();
            lightning_length = 8;
            teleport_to_bottom_row = false;
            teleport_count = 0;
        }
        public override void Loop(uint time_delta)
        {
            base.Loop(time_delta);

            // The tuning values are copied from the player record on the update where updates
            // equals 1, not when the object is constructed.
            if (updates == 1)
            {
                PlayerRecord rec = Game.GetPlayerRecord(0);
                appear_time = rec.wizard_appear_time;
                attack_time = rec.wizard_attack_time;
                lightning_length = rec.wizard_lightning_length;
                state_timer = attack_time / 2;
            }

            // The chant animation is set every frame, before the death and pause checks.
            SetAnim("wizard_chant", true, false);

            if (is_dead)
            {
                colbox.active = false;
                return;
            }

            if (Engine.triggers.CheckTrigger("paused"))
                return;

            Wizard(time_delta);
            UpdateObjMatrix();
            colbox.UpdateRect();
        }
        /// <summary>
        /// Does nothing until placed on a map. Any state other than the three known ones resets to
        /// Appearing through a teleport.
        /// </summary>
        public void Wizard(uint time_delta)
        {
            if (placed == false || map == null)
                return;

            switch (state)
            {
                case WizardState.Appearing: Appear(time_delta); break;
                case WizardState.Attacking: Attack(time_delta); break;
                case WizardState.Disappearing: Disappear(time_delta); break;
                default: state = WizardState.Appearing; Teleport(); break;
            }
        }
        /// <summary>
        /// Creates three cloud actors in a vertical column at y - 4, y and y + 4, 5 above the
        /// wizard's z, each with small random x jitter and a random mirror. It stops early if an
        /// actor cannot be created.
        /// </summary>
        public void SpawnTeleportCloud()
        {
            GameObject obj = null;
            for (int i = 0; i < 3; i++)
            {
                if (!Scene.CreateSceneActor("teleport_cloud", out obj))
                    return;
                SpriteObject sobj = (SpriteObject)obj;
                sobj.mat.Trans(mat.x, mat.y, mat.z + 5.0f);
                sobj.mat.y = mat.y - 4.0f + (i * 4.0f);
                sobj.mat.x += Engine.random.Rand(-2.0f, 2.0f);
                sobj.image.flip_x = Engine.random.CoinFlip();
            }
        }
        /// <summary>
        /// Picks a new tile in the player's neighbourhood on a 4-tile grid, moves the wizard to
        /// that tile's center and starts the Appearing phase with clouds and a sound.
        /// </summary>
        public void Teleport()
        {
            int xpos, ypos;

            int min_x = 1;
            int min_y = 1;
            int max_h = map.tilemap_asset.map.height;
            int max_w = map.tilemap_asset.map.width;
            int max_x = min_x + max_w - 1;
            int max_y = min_y + max_h - 1;

            max_h = max_y - min_y;
            max_w = max_x - min_x;

            int sx, sy;

            PlayerRecord rec = Game.GetPlayerRecord(0);
            // Finds the 4-tile block holding the player, counted from tile 1. Example: player
            // column 10 gives sx = 9 / 4 = 2, so min_x = 9, and candidate columns are 9 plus four
            // times RandSmall(0, 2).
            sx = (rec.player_map_pos.x - min_x) / 4;
            sy = (rec.player_map_pos.y - min_y) / 4;

            min_x = min_x + (sx * 4);
            min_y = min_y + (sy * 4);

            // Once the player has left row 1 the wizard may also appear on row 1, since this flag
            // is never cleared.
            if (rec.player_map_pos.y > 1)
                teleport_to_bottom_row = true;

            do
            {
                xpos = (Engine.random.RandSmall(0, 2) * 4) + min_x;
                ypos = (Engine.random.RandSmall(0, 2) * 4) + min_y;

                // Until the flag is set, a pick of row 1 is moved up to row 5.
                if (!teleport_to_bottom_row && ypos == 1)
                    ypos = 5;

                // Candidates are clamped to the last inner column and row, so blocks near the
                // right or top edge fold onto width - 2 or height - 2.
                xpos = Math.Min(xpos, map.tilemap_asset.map.width - 2);
                ypos = Math.Min(ypos, map.tilemap_asset.map.height - 2);
            } while (xpos == last_map_pos.x && ypos == last_map_pos.y);

            // Places the wizard on the tile center in world units.
            mat.x = (xpos + 0.5f) * map.spritesheet_asset.sprite_width;
            mat.y = (ypos + 0.5f) * map.spritesheet_asset.sprite_height;
            state = WizardState.Appearing;
            SpawnTeleportCloud();

            Engine.sound.SoundPlay((uint)GameSoundChannels.MonsterSounds, "wizard_appear", 0, Game.save_data.sfx_volume, 0.0f, false);
            state_timer = appear_time;

            last_map_pos.x = xpos;
            last_map_pos.y = ypos;

            teleport_count++;
        }
        /// <summary>
        /// Hides or shows the wizard by halves of appear_time. With on true (Appear) it is hidden
        /// while state_timer is above half and shown after; with on false (Disappear) the reverse.
        /// Example with appear_time 5000: while appearing, the wizard is hidden for timer values
        /// 5000 to 2501 and shown from 2500 down.
        /// </summary>
        public void Flash(bool on, uint time_delta)
        {
            if (state_timer > (appear_time / 2))
                hide = on;
            else
                hide = !on;
        }
        /// <summary>
        /// Collision stays off while appearing and is only turned on when the Attacking phase
        /// begins, with the timer set to attack_time.
        /// </summary>
        public void Appear(uint time_delta)
        {
            colbox.active = false;
            state_timer -= (int)time_delta;
            if (state_timer < 0)
            {
                state = WizardState.Attacking;
                hide = false;
                colbox.active = true;
                state_timer = attack_time;
            }
            else
                Flash(true, time_delta);
        }
        /// <summary>
        /// Disappearing also lasts appear_time. When it ends, Teleport moves the wizard and starts
        /// Appearing, and then the wizard is forced hidden with collision off.
        /// </summary>
        public void Disappear(uint time_delta)
        {
            colbox.active = false;
            state_timer -= (int)time_delta;
            if (state_timer < 0)
            {
                Teleport();
                state = WizardState.Appearing;
                hide = true;
                colbox.active = false;
                state_timer = appear_time;
            }
            else
                Flash(false, time_delta);
        }
        /// <summary>
        /// Keeps the wizard visible and collidable. The first frame of each attack fires lightning
        /// left, right, up and down; after attack_time the wizard switches to Disappearing with
        /// clouds and a sound.
        /// </summary>
        public void Attack(uint time_delta)
        {
            hide = false;
            colbox.active = true;
            state_timer -= (int)time_delta;
            if (!shot_lightning)
            {
                FireLightning(MoveDir.Left);
                FireLightning(MoveDir.Right);
                FireLightning(MoveDir.Up);
                FireLightning(MoveDir.Down);
                shot_lightning = true;
                Engine.sound.SoundPlay((uint)GameSoundChannels.MonsterSounds, "wizard_shoot_electricity", 0, Game.save_data.sfx_volume, 0.0f, false);
            }
            // shot_lightning is cleared here so the next Attacking phase fires again.
            if (state_timer < 0)
            {
                state = WizardState.Disappearing;
                state_timer = appear_time;
                shot_lightning = false;
                SpawnTeleportCloud();
                Engine.sound.SoundPlay((uint)GameSoundChannels.MonsterSounds, "wizard_disappear", 0, Game.save_data.sfx_volume, 0.0f, false);
            }
        }
        /// <summary>
        /// Spawns one lightning actor in the tile next to the wizard in ldir, at the wizard's z.
        /// The actor gets lightning_length as its generation and fixed lifetime and growth values.
        /// </summary>
        public void FireLightning(MoveDir ldir)
        {
            int mapx, mapy;
            map.GetMapCoords(center, out mapx, out mapy);

            // Any direction other than Right, Up and Down is treated as Left. Up adds to mapy
            // because map y grows upward.
            switch (ldir)
            {
                case MoveDir.Left:
                default: mapx--; break;
                case MoveDir.Right: mapx++; break;
                case MoveDir.Up: mapy++; break;
                case MoveDir.Down: mapy--; break;
            }

            GameObject obj = null;
            LightningObject light = null;
            Scene.CreateSceneActor("lightning", out obj);
            light = (LightningObject)obj;
            light.placed = true;

            // Places the bolt from this object's own spritesheet_asset sizes, not from the map's
            // sprite sheet used elsewhere in this file.
            light.mat.x = (mapx + 0.5f) * spritesheet_asset.sprite_width;
            light.mat.y = (mapy + 0.5f) * spritesheet_asset.sprite_height;
            light.mat.z = mat.z;

            light.dir = ldir;
            light.generation = lightning_length;
            light.lifetime = 2000;
            light.growth_rate = 50;
        }

    }
}
