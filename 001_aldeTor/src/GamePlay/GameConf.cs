/*
 * Game-wide settings with their defaults, plus per-theme maze materials that name sprite sheets,
 * hold the byte values for wall, floor, entrance and exit tiles, and map each move direction to
 * open and closed door images.
 */
using System.Collections.Generic;

using aldeTor;

using aldeTor.Assets;


namespace GamePlay
{
	//--------------------------------------------------------------------------------------------------------------
	public class MazeMaterial
	{
		public string			spritesheet;
		public string			door_spritesheet;

		public byte			wall;
		public byte			floor;
		public byte			entrance;
		public byte			exit_horz;
		public byte			exit_vert;

		/// <summary>
		/// Keyed by MoveDir; both dictionaries start empty in the constructor, so an indexer lookup
		/// throws until the entries are filled in.
		/// </summary>
		public Dictionary< aldeTor.GameObjects.MoveDir, SpriteImage >	open_doors;
		public Dictionary< aldeTor.GameObjects.MoveDir, SpriteImage >	closed_doors;

		public MazeMaterial()
		{
			this.open_doors = new Dictionary< aldeTor.GameObjects.MoveDir, SpriteImage >();
			this.closed_doors = new Dictionary< aldeTor.GameObjects.MoveDir, SpriteImage >();
		}
	};

	//--------------------------------------------------------------------------------------------------------------
	public class GameConf
	{
		public int			start_level;
		/// <summary>
		/// PlayerRecord.Reset only calls SetSeed when this is nonzero, so the default 0 leaves the
		/// random sequence alone.
		/// </summary>
		public int			start_seed;

		public int			start_map_width;
		public int			start_map_height;

		public Dictionary< string, MazeMaterial >	maze_materials;

		public int			darkroast_start_level;
		public int			soulsuccor_start_level;

		public float			enemy_sound_dist_sqrd;
		public int			enemy_sound_min_delay; // in ms
		public int			enemy_sound_max_delay; // in ms
		public float			enemy_sound_min_vol;

		// network score boards
		public bool			use_network_scoreboards;

		public int			start_player_lives;
		public int			max_closed_path_len;

		//------------------------------------------------------------------------------------------------------
		public GameConf()
		{
			// 0 means no override: Reset only moves current_level when start_level is above zero.
			this.start_level = 0;
			this.maze_materials = new Dictionary< string, MazeMaterial >();
			this.start_map_width = 13;
			this.start_map_height = 7;

			// Works out to 1.5*1.5*4056 = 2.25*4056 = 9126.
			this.enemy_sound_dist_sqrd = 1.5f*1.5f*4056;
			this.enemy_sound_min_delay = 1500;
			this.enemy_sound_max_delay = 2500;
			this.enemy_sound_min_vol = 0.5f;

			this.use_network_scoreboards = false;

			this.darkroast_start_level = 15;
			this.soulsuccor_start_level = 30;
			this.max_closed_path_len = 8;
		}
	};
}
