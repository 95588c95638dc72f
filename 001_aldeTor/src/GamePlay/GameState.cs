/*
 * Defines the game's state and option enums and PlayerRecord, which carries one player's progress
 * across levels: mode, lives, score, level counters, power-up, movement tuning, entry and current
 * positions, and the active Quest. Reset returns a record to the start of a run, reading Game.conf
 * for a starting level and random seed. NextQuest replaces the quest with a single random subquest
 * drawn from the "subquests" asset.
 */
using System.Linq;

using aldeTor;
using aldeTor.Mathematics;
using aldeTor.GameObjects;
using aldeTor.Assets;


namespace GamePlay
{
	public enum PlayerState
	{
		Walking = 0,		// alive
		Dying,			// just hit by a weapon/enemy, the faller is working, but keep him from walking
		Dead,			// done, fall is done, he's gone
		Sheilding		// sheilding from enemy/magic
	};

	public enum PowerUpType
	{
		None = 0,
		Knife,
		Sheild,
		Torch,
		Fireball,
		Lightning,
		Teleport,
	};

	public enum GameState
	{
		TitleScreen = 0,
		PlayingGame,
		HighScoreEntry,
		QuitingGame,
		GameOver,
		Credits,
	};

	public enum LevelType
	{
		Dungeon = 0,
		Dragon,
		Snake,
		Wizard,
	};

	public enum PlayMode
	{
		WeakSauce = 0,
		ActionRecipe,
		AdventureMix,
		DarkRoast,
		BossBlend,
		SoulSuccor,
		Practice,
	};

	public enum PracticeSizes
	{
		Tiny = 0,
		Small,
		Medium,
		Large,
		Giant,
		Enormous,
	};

	public enum PracticeMonsters
	{
		On = 0,
		Off,
	};

	public enum PracticeLights
	{
		Bright = 0,
		Dim,
		Dark,
		Off,
	};

	//--------------------------------------------------------------------------------------------------------------
	public class PracticeGameInfo
	{
		public PracticeSizes	size;
		public PracticeMonsters	monsters;
		public PracticeLights	lights;
	}

	//--------------------------------------------------------------------------------------------------------------
	public class continue_data
	{
		public bool		valid;
		public PlayMode		mode;
		public int		score;
		public int		current_level;
		public PowerUpType	current_powerup;
		public int		lives;

		public int		quests_completed;
		public int		quest_points;
	};

	//--------------------------------------------------------------------------------------------------------------
	public class PlayerRecord
	{
		public PlayerState	state;

		public string		player_name;
		public int		lives;

		public PlayMode		play_mode;
		public PlayMode		hscore_view_mode;
		public PracticeGameInfo	practice_info;
		public int		practice_round;

		public int		current_level;

		public int		boss_level;
		public int		dungeon_level;

		public LevelType	level_type;
		public MazeMaterial	maze_material;
		public PowerUpType	current_powerup;

		public float		dragon_speed;
		public float		fireball_speed;
		public int		dragon_pause_time;

		public float		snake_speed;
		public int		snake_parts;

		public int		wizard_appear_time;
		public int		wizard_attack_time;
		public int		wizard_lightning_length;

		public float		speed_max;
		public float		speed_acc;
		public float		speed_max_with_sheild;

		public int		keys;
		public int		score;

		public int		last_rank;

		public MoveDir		entry_dir;
		public Vec3		entry_pos;
		public iVec2		entry_map_pos;

		public Vec3		player_pos;
		public iVec2		player_map_pos;

		public Quest		quest;
		public int		quest_points;
		public int		quests_completed;
		public bool		quest_mode_extra_life_awarded;
		
		public int resets;

		//------------------------------------------------------------------------------------------------------
		public bool new_network_score;

		//------------------------------------------------------------------------------------------------------
		public PlayerRecord()
		{
			this.practice_info = new PracticeGameInfo();
			this.state = PlayerState.Walking;
			this.current_powerup = PowerUpType.None;
			this.player_pos = new Vec3();
			this.player_map_pos = new iVec2();
			this.quest = new Quest();
			this.last_rank = -1;

			this.entry_pos = new Vec3();
			this.entry_map_pos = new iVec2();

			// Defaults work out to 0.085 top speed, 0.05 top speed while shielding, and 0.001
			// acceleration.
			this.speed_max = (8.5f / 100.0f);
			this.speed_max_with_sheild = (5.0f / 100.0f);
			this.speed_acc = (0.1f / 100.0f);

			this.new_network_score = false;

			// Starts on ActionRecipe rather than the first PlayMode value.
			this.hscore_view_mode = PlayMode.ActionRecipe;
			
			this.resets = 0;
		}

		public void NextQuest()
		{
			SubQuestDefinitionsAsset	asset = null;
			// Find fills asset through the ref argument, looking it up by the name "subquests".
			Engine.assets.Find< SubQuestDefinitionsAsset >("subquests", ref asset);
			
			this.quest.completed = false;
			// Only slot 0 is replaced; older entries in later slots stay in the array but fall
			// outside subquest_count, which every Quest loop honours.
			this.quest.subquest_count = 1;
			SubQuestDefinition	def =  asset.PickRandDefinition();
			// The new SubQuest rolls its own count and start level from the definition's ranges.
			this.quest.subquests[0] = new SubQuest(def);
		}

		public int RecordMonsterKill(string monster)
		{
			return 0;
		}

		public int RecordTreasureGrab(string treasure)
		{
			return 0;
		}

		public void Reset()
		{
			// Incremented here rather than zeroed, so it counts resets over the record's whole
			// life.
			++this.resets;

			this.state = PlayerState.Walking;
			this.score = 0;
			this.current_level = 0;

			// WeakSauce starts with 3 lives, every other mode with 1.
			if (this.play_mode == PlayMode.WeakSauce)
			{
				this.lives = 3;
			}
			else
			{
				this.lives = 1;
			}

			if (Game.conf.start_level > 0)
			{
				// A configured start level of 5 puts current_level at 4; zero or negative leaves
				// it at 0.
				this.current_level = Game.conf.start_level-1;
			}

			if (Game.conf.start_seed != 0)
			{
				// A zero seed skips SetSeed, keeping whatever sequence the generator is already
				// on.
				Engine.random.SetSeed(Game.conf.start_seed);
			}

			this.boss_level = 0;
			this.dungeon_level = 0;
			this.practice_round = 0;

			this.keys = 0;

			this.current_powerup = PowerUpType.None;

			this.quest_points = 0;
			this.quests_completed = 0;
			// With a count of 0 the quest's loops do nothing, and Quest.UpdateStatus would report
			// it completed.
			this.quest.subquest_count = 0;
			this.quest.completed = false;
		}
	}
}
