/*
 * Plays level music as layered loops: a baseline track on one channel plus frill tracks on further
 * channels, all started together and then shaped by volume alone. PlayDungeonMusic maps a level to
 * one of three area music sets and a number of audible frill layers. It restarts the song with a
 * freshly shuffled DungeonSong only when the area set changes or the dungeon song is not playing;
 * otherwise it only adjusts volumes. UpdateVolume mutes every music channel, then raises the
 * baseline and the first active_frill_tracks frill channels to the saved music volume.
 */
using aldeTor;
using aldeTor.Assets;


namespace GamePlay
{
	/// <summary>
	/// Bit flags, one bit per channel; group values are ORs of their members, e.g. MonsterSFX 0x180
	/// = 0x80|0x100 and MusicChannels 0xF8000 covers the five MusicLevel bits, so any of them can
	/// be passed as a channel mask.
	/// </summary>
	public enum GameSoundChannels : uint
	{
		WeaponSFX		= 0x00000001,
		CoinSFX			= 0x00000002,
		QuestPointSFX		= 0x00000004,
		FanfareSFX		= 0x00000008,
		DoorSFX			= 0x00000010,
		PickUpSFX		= 0x00000020,
		FootSteps		= 0x00000040,
		PlayerSFX		= 0x0000007f,

		MonsterSounds		= 0x00000080,
		MonsterGrunts		= 0x00000100,
		MonsterSFX		= 0x00000180,

		MenuSFX1		= 0x00000200,
		MenuSFX2		= 0x00000400,
		MenuSFX			= 0x00000600,

		SFXChannels		= 0x000007FF,

		MusicLevel1		= 0x00008000,
		MusicLevel2		= 0x00010000,
		MusicLevel3		= 0x00020000,
		MusicLevel4		= 0x00040000,
		MusicLevel5		= 0x00080000,
		MusicChannels		= 0x000F8000,
	};

	public class GameMusicPlayer
	{
		private DungeonSong	dungeon_song;
		private GameMusicAsset	music_asset;

		private bool dungeon_song_playing;

		private GameLevelMusic	active_music;
		private int		active_frill_tracks;

		//------------------------------------------------------------------------------------------------------
		private GameSoundChannels	baseline_channel = GameSoundChannels.MusicLevel1;
		private GameSoundChannels []	frill_channels = new GameSoundChannels [] {
							GameSoundChannels.MusicLevel2,
							GameSoundChannels.MusicLevel3,
							GameSoundChannels.MusicLevel4,
							GameSoundChannels.MusicLevel5,
						   };

		public GameMusicPlayer(GameMusicAsset asset)
		{
			music_asset = asset;

			dungeon_song = new DungeonSong();

			this.dungeon_song_playing = false;
		}

		private void StartDungeonSong()
		{
			Engine.sound.SoundStopByChannelMask((uint)GameSoundChannels.MusicChannels);

			Engine.sound.SoundPlay((uint)this.baseline_channel, this.active_music.baseline_tracks[this.dungeon_song.baseline_track], 0, Game.save_data.music_volume, 0.0f, true );
			for (int i=0; i<3; ++i)
			{
				// Frill tracks start at volume 0 beside the baseline; UpdateVolume later raises
				// only the ones the level calls for, without restarting them.
				Engine.sound.SoundPlay((uint)this.frill_channels[i], this.active_music.frill_tracks[this.dungeon_song.frill_tracks[i]], 0, 0.0f, 0.0f, true);
			}

			this.dungeon_song_playing = true;
		}

		private void StartBossSong()
		{
			Engine.sound.SoundStopByChannelMask((uint)GameSoundChannels.MusicChannels);

			Engine.sound.SoundPlay((uint)this.baseline_channel, this.active_music.boss_track, 0, 0.0f, 0.0f, true );

			// Cleared so UpdateVolume keeps frills silent and the next PlayDungeonMusic restarts
			// the dungeon song.
			this.dungeon_song_playing = false;
		}

		public void UpdateVolume()
		{
			// Everything is muted first so frill channels past the active count stay silent.
			Engine.sound.SoundSetVolByChannelMask((uint)GameSoundChannels.MusicChannels, 0.0f, 0);
			Engine.sound.SoundSetVolByChannelMask((uint)this.baseline_channel, Game.save_data.music_volume, 0);
			if (this.dungeon_song_playing)
			{
				for (int i=0; i<this.active_frill_tracks; ++i)
				{
					Engine.sound.SoundSetVolByChannelMask((uint)this.frill_channels[i], Game.save_data.music_volume, 0);
				}
			}
		}

		public void PlayDungeonMusic(int level)
		{
			--level;
			// Levels are 1-based: level 7 gives index 6, chunk (6/5)%3 = 1 and 6%5 = 1 audible
			// frill; level 16 wraps back to chunk 0 with 0 frills.
			int music_chunk = (level / 5) % 3;
			this.active_frill_tracks = level % 5;

			// if we are playing boss level music or this is a new section of levels, swap music
			if (!this.dungeon_song_playing || this.active_music != this.music_asset.area_music[music_chunk])
			{
				this.active_music = this.music_asset.area_music[music_chunk];
				this.dungeon_song.GenerateNewSong();
				this.StartDungeonSong();
			}

			// adjust the volume
			UpdateVolume();
		}

		public void PlayBossMusic(int level)
		{
			--level;
			int music_chunk = ((level / 5) % 3);
			this.active_music = this.music_asset.area_music[music_chunk];

			// no need to swap, just play the boss song
			StartBossSong();

			// adjust the volume
			UpdateVolume();
		}

		public void StopMusic()
		{
			Engine.sound.SoundStopByChannelMask((uint)GameSoundChannels.MusicChannels);
			this.dungeon_song_playing = false;
			this.active_frill_tracks = 0;
			this.active_music = null;
		}
	}
}
