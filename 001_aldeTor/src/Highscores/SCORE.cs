/*
 * Keeps ranked score lists for each play mode, highest first, and stores each list in its own
 * file. Each Highscore gets an id from a counter that only grows, and the id breaks ties between
 * equal scores. HighscoreTable holds a capped list and sorts it again after every insert or score
 * change, so a list index is the entry's 0-based rank. HighscoreManager builds a local table of 10
 * and a network table of 100 for each of six modes, seeds the local tables, and maps each table to
 * a file name. Save writes only player entries, encoded by platform; Load decodes them and adds
 * them back through AddScore.
 */
using System.Collections.Generic;
using System;
using System.IO;
using aldeTor;
using aldeTor.Helpers;
using GamePlay;

namespace Highscores {
    public class Highscore : IComparable<Highscore> {
        /// <summary>
        /// Counter shared by every table. It is pre-incremented, so the first id is 1. Ids are
        /// never reused, and Set keeps an entry's existing id.
        /// </summary>
        private static uint next_id;

        public uint id;
        public string name;
        public int score;
        public bool player_score;

        private void assignid() {
            ++next_id;
            this.id = next_id;
        }

        public Highscore() {
            this.assignid();
            this.name = "";
            this.score = 0;
        }

        public Highscore(string name, int score, bool player_score) {
            this.assignid();
            this.name = name;
            this.score = score;
            this.player_score = player_score;
        }

        public void Set(string name, int score, bool player_score) {
            this.name = name;
            this.score = score;
            this.player_score = player_score;
        }

        /// <summary>
        /// Sorts by score, highest first, then by id, lowest first, so the older of two equal
        /// scores ranks ahead. Example: (500, id 3), (500, id 7), (900, id 9) sort as 900, then id
        /// 3, then id 7. A null argument compares as equal.
        /// </summary>
        public int CompareTo(Highscore hscore) {
            if (hscore == null)
                return 0;

            int ret = this.score.CompareTo(hscore.score);
            ret *= -1;

            if (ret == 0)
                ret = this.id.CompareTo(hscore.id);

            return ret;
        }
    }

    public class HighscoreTable {
        public int max_entries { get; private set; }
        public int current_entries { get { return scores.Count; } }

        /// <summary>
        /// List.Sort with CompareTo keeps this ordered, so GetScoreByRank and CheckRank can read a
        /// rank directly as an index.
        /// </summary>
        private List<Highscore> scores;

        public string label;
        public DateTime last_update;
        // encryption key for the save file
        private static string highscore_key = "<HIGHSCORE_XOR_KEY>";
        /// <summary>
        /// Chosen once in init from the platform. Save and Load both branch on it, so a file is
        /// read back only with the same setting that wrote it.
        /// </summary>
        private bool xor_save_data = false;

        private void init()
        {
            scores = new List<Highscore>();
            max_entries = 0;
            label = "HIGH SCORES";
            last_update = DateTime.Now;

            if (Engine.platform.Equals("PSM")) {
                xor_save_data = false;
            } else {
                xor_save_data = true;
            }
        }

        public HighscoreTable() {
            init();
        }

        public HighscoreTable(int max_entries, string label) {
            init();
            this.label = label;
            SetMaxEntries(max_entries);
        }

        public void Clear() {
            scores.Clear();
        }

        /// <summary>
        /// Shrinking drops entries from the tail, which holds the lowest ranks. Example: 12 entries
        /// with max 10 runs RemoveRange(10, 2). A max of 0 or less trims nothing. Always returns
        /// true.
        /// </summary>
        public bool SetMaxEntries(int max) {
            max_entries = max;

            if (max_entries > 0 && max_entries < scores.Count) {
                scores.RemoveRange(max_entries, scores.Count - max_entries);
            }

            return true;
        }

        // returns the rank the score was placed at, or -1 on failure
        public int AddScore(string name, int score, bool player_score) {
            Highscore insert_score;

            // When the table is full, a new score must be strictly higher than the last entry, so
            // a tie with the lowest score is rejected. The last entry's object is rewritten in
            // place and keeps its id. Example: full table of 3 holding 900, 700, 500; adding 800
            // rewrites the 500 entry, sorting gives 900, 800, 700, and the method returns 1.
            if (scores.Count >= max_entries) {
                if (scores[scores.Count - 1].score < score) {
                    insert_score = scores[scores.Count - 1];
                    insert_score.Set(name, score, player_score);
                } else {
                    return -1;
                }
            } else {
                insert_score = new Highscore(name, score, player_score);
                scores.Add(insert_score);
            }

            // Sorting may move the inserted entry, so its rank is looked up afterward by id and
            // not by where it was placed.
            scores.Sort();
            return GetRankByID(insert_score.id);
        }

        /// <summary>
        /// Linear search by id. If no entry has the id, the loop ends and the count is returned.
        /// </summary>
        private int GetRankByID(uint id) {
            int i = 0;
            for (i = 0; i < scores.Count; ++i) {
                if (scores[i].id == id)
                    return i;
            }
            return i;
        }

        // returns the rank if this score would appear in the table, -1 if this score would not
        // appear in the table
        public int CheckRank(int score) {
            int i = 0;
            // Returns the index of the first entry scoring strictly lower, so an equal score is
            // placed after existing equal scores.
            for (i = 0; i < scores.Count; ++i) {
                if (scores[i].score < score)
                    return i;
            }
            // No lower entry was found, so the score can only go at the end. Example with max 10
            // and every entry above 300: CheckRank(300) gives -1 with 10 entries and 7 with 7
            // entries.
            if (scores.Count >= max_entries) {
                // no space in table
                return -1;
            }
            return i;
        }

        // includes NPCs in ranking
        public bool GetScoreByRank(int rank, out int score, out string name) {
            score = 0;
            name = "";

            if (rank < 0 || rank >= scores.Count)
                return false;

            score = scores[rank].score;
            name = scores[rank].name;
            return true;
        }

        // optionally exclude NPCs in ranking
        public bool GetScoreByRank(int rank, bool player_score, out int score, out string name, out int table_rank) {

            table_rank = -1;
            score = 0;
            name = "";

            // This range check uses the full count. A rank past the last matching entry gets
            // through here and ends at the final return false.
            if (rank < 0 || rank >= scores.Count)
                return false;

            score = 0;

            // Each entry whose player_score matches uses up one rank, and the entry that takes
            // rank below 0 is the answer. Example: [npc, player, npc, player] with player_score
            // true and rank 1 returns index 3, so table_rank is 3.
            for (int i = 0; i < scores.Count; ++i) {
                if (scores[i].player_score == player_score) {
                    //ranks count only mathcing players
                    --rank;
                }

                if (rank < 0) {
                    score = scores[i].score;
                    name = scores[i].name;
                    table_rank = i;
                    return true;
                }
            }

            return false;
        }

        // returns the rank and score of the entry with the given name in the table, does not
        // exclude NPCs in ranking.
        public bool GetScoreByName(string name, out int rank, out int score) {
            rank = -1;
            score = 0;

            // Ordinal, case-sensitive match. Names need not be unique, and only the first (highest
            // ranked) match is reported.
            for (int i = 0; i < scores.Count; ++i) {
                if (scores[i].name.Equals(name)) {
                    rank = i;
                    score = scores[i].score;
                    return true;
                }
            }
            return false;
        }

        //force will update score always, or else score will be updated if higher that name's current score, does not
        //exclude NPCs in ranking
        public bool SetScoreByName(string name, int score, bool force) {
            int i;

            // Only the first entry with the name is updated. Without force, the score changes only
            // if higher; with force, it can also go down. The list is sorted again either way, and
            // the result is true even when nothing changed.
            for (i = 0; i < scores.Count; ++i) {
                if (scores[i].name.Equals(name)) {
                    if (force || score > scores[i].score) {
                        scores[i].score = score;
                    }
                    scores.Sort();
                    return true;
                }
            }

            // name not found, so add it
            int new_rank = AddScore(name, score, true);
            if (new_rank < 0)
                return false;

            return true;
        }

        /// <summary>
        /// Writes one "name,score,flag" line per entry in rank order. bool.ToString gives "True" or
        /// "False", which Convert.ToBoolean accepts on import. Names must not contain a comma or
        /// newline, since nothing is escaped and import splits on both. Always returns true.
        /// </summary>
        public bool ExportToString(out string output, bool player_scores_only) {
            output = "";
            for (int i = 0; i < scores.Count; ++i) {
                if (player_scores_only && !scores[i].player_score)
                    continue;

                output += scores[i].name;
                output += ",";
                output += scores[i].score.ToString();
                output += ",";
                output += scores[i].player_score.ToString();
                output += "\n";
            }
            return true;
        }

        /// <summary>
        /// Adds entries through AddScore without clearing first, so imported lines merge with the
        /// current contents and compete for slots in a full table. Lines that are blank, start with
        /// '#' or '/', or have fewer than three fields are skipped, and fields after the third are
        /// ignored. A non-numeric score or a bad flag makes Convert throw, and nothing here catches
        /// it.
        /// </summary>
        public bool ImportFromString(string input) {
            char[] delims = {'\n'};
            string[] lines = input.Split(delims);
            char[] delims2 = {','};
            
            foreach (string line in lines) {
                string[] entries;
                string s_line = line.Trim();

                if (s_line.Length < 1)
                    continue;

                if (s_line[0] == '#' || s_line[0] == '/')
                    continue;

                entries = s_line.Split(delims2);
                if (entries.GetLength(0) < 3)
                    continue;

                entries[0] = entries[0].Trim();
                entries[1] = entries[1].Trim();
                entries[2] = entries[2].Trim();

                this.AddScore(entries[0], Convert.ToInt32(entries[1]), Convert.ToBoolean(entries[2]));
            }
            return true;
        }

        public bool Save(string filename) {
            byte[] buffer;
            string export_string;

            // Only player entries are written, so seeded entries never reach the file and are
            // rebuilt by InitialPopulate.
            ExportToString(out export_string, true);

            if (xor_save_data) {
                EncryptionHelpers.XorBytes(highscore_key, export_string, out buffer, true, false);
            } else {
                DataHelpers.prepend_crc(export_string, out buffer);
            }

            // A write failure returns false and leaves the table in memory unchanged.
            try {
                File.WriteAllBytes(filename, buffer);
            } catch (Exception) {
                return false;
            }

            return true;
        }

        public bool Load(string filename) {
            string s;
            byte[] in_bytes;

            try {
                // A missing or unreadable file returns false before anything is added, so the
                // table keeps its current entries.
                in_bytes = File.ReadAllBytes(filename);
            } catch (Exception) {
                return false;
            }
            
            if (xor_save_data) {
                if (!EncryptionHelpers.XorBytes(highscore_key, in_bytes, out s, false, true)) {
                    return false;
                }
            } else if (!DataHelpers.unprepend_crc(ref in_bytes, out s)) {
                return false;
            }

            ImportFromString(s);
            return true;
        }
    }

    public class HighscoreManager {
        /// <summary>
        /// Static, and replaced each time a manager is constructed, so every instance uses the
        /// dictionaries from the most recent constructor.
        /// </summary>
        public static Dictionary<PlayMode, HighscoreTable> highscores;
        public static Dictionary<PlayMode, HighscoreTable> network_highscores;

        #region filenames
        /// <summary>
        /// Stays "./" until hw_init runs, so filenames built before Init point at the working
        /// directory.
        /// </summary>
        private string save_path;   //path to save dir, determined at init depending on hardware;
        private string post_fix = ".scr";
        private string net_prefix = "n";
        #endregion

        public HighscoreManager() {
            highscores = new Dictionary<PlayMode, HighscoreTable>();
            network_highscores = new Dictionary<PlayMode, HighscoreTable>();

            highscores[PlayMode.ActionRecipe] = new HighscoreTable(10, "ACTION RECIPE\nHIGH SCORES");
            highscores[PlayMode.BossBlend] = new HighscoreTable(10, "BOSS BLEND\nHIGH SCORES");
            highscores[PlayMode.AdventureMix] = new HighscoreTable(10, "ADVENTURE MIX\nHIGH SCORES");
            highscores[PlayMode.DarkRoast] = new HighscoreTable(10, "DARK ROAST\nHIGH SCORES");
            highscores[PlayMode.WeakSauce] = new HighscoreTable(10, "WEAK SAUCE\nHIGH SCORES");
            highscores[PlayMode.SoulSuccor] = new HighscoreTable(10, "SOUL SUCCOR\nHIGH SCORES");

            network_highscores[PlayMode.ActionRecipe] = new HighscoreTable(100, "ACTION RECIPE\nSEN SCOREBOARD");
            network_highscores[PlayMode.BossBlend] = new HighscoreTable(100, "BOSS BLEND\nSEN SCOREBOARD");
            network_highscores[PlayMode.AdventureMix] = new HighscoreTable(100, "ADVENTURE MIX\nSEN SCOREBOARD");
            network_highscores[PlayMode.DarkRoast] = new HighscoreTable(100, "DARK ROAST\nSEN SCOREBOARD");
            network_highscores[PlayMode.WeakSauce] = new HighscoreTable(100, "WEAK SAUCE\nSEN SCOREBOARD");
            network_highscores[PlayMode.SoulSuccor] = new HighscoreTable(100, "SOUL SUCCOR\nSEN SCOREBOARD");

            save_path = "./";
        }

        /// <summary>
        /// hw_init must run first so save_path is set before any filename is built. Calling Load
        /// after Init merges saved player scores with the seeded entries through AddScore, which
        /// pushes out the lowest seeded ones.
        /// </summary>
        public void Init() {
            hw_init();

            InitialPopulate();
        }

        /// <summary>
        /// Each seeded list has exactly 10 entries, filling a table of 10, so a later player score
        /// must beat the tenth to enter. The entries are flagged as non-player, so Save skips them.
        /// </summary>
        public void InitialPopulate() {
            PlayMode mode = PlayMode.ActionRecipe;
            highscores[mode].AddScore("ABE", 3000, false);      // Lincoln
            highscores[mode].AddScore("WSH", 2750, false);      // Washington
            highscores[mode].AddScore("HST", 2500, false);      // Truman
            highscores[mode].AddScore("JQA", 2000, false);      // Adams
            highscores[mode].AddScore("USG", 1750, false);      // Grant
            highscores[mode].AddScore("TRJ", 1500, false);      // Jefferson
            highscores[mode].AddScore("FDR", 1250, false);      // DRoosevelt
            highscores[mode].AddScore("DDE", 1000, false);      // Eisenhower
            highscores[mode].AddScore("LBJ", 750, false);      // Johnson
            highscores[mode].AddScore("RWR", 500, false);      // Reagan

            mode = PlayMode.WeakSauce;
            highscores[mode].AddScore("ABE", 10000, false);      // Lincoln
            highscores[mode].AddScore("WSH", 7500, false);      // Washington
            highscores[mode].AddScore("HST", 5000, false);      // Truman
            highscores[mode].AddScore("JQA", 3000, false);      // Adams
            highscores[mode].AddScore("USG", 2500, false);      // Grant
            highscores[mode].AddScore("TRJ", 2000, false);      // Jefferson
            highscores[mode].AddScore("FDR", 1750, false);      // DRoosevelt
            highscores[mode].AddScore("DDE", 1500, false);      // Eisenhower
            highscores[mode].AddScore("LBJ", 1250, false);      // Johnson
            highscores[mode].AddScore("RWR", 1000, false);      // Reagan

            mode = PlayMode.BossBlend;
            highscores[mode].AddScore("ABE", 7500, false);      // Lincoln
            highscores[mode].AddScore("WSH", 5000, false);      // Washington
            highscores[mode].AddScore("HST", 4000, false);      // Truman
            highscores[mode].AddScore("JQA", 3000, false);      // Adams
            highscores[mode].AddScore("USG", 2500, false);      // Grant
            highscores[mode].AddScore("TRJ", 2000, false);      // Jefferson
            highscores[mode].AddScore("FDR", 1500, false);      // DRoosevelt
            highscores[mode].AddScore("DDE", 1250, false);      // Eisenhower
            highscores[mode].AddScore("LBJ", 1000, false);      // Johnson
            highscores[mode].AddScore("RWR", 750, false);      // Reagan

            mode = PlayMode.AdventureMix;
            highscores[mode].AddScore("ABE", 50, false);      // Lincoln
            highscores[mode].AddScore("WSH", 40, false);      // Washington
            highscores[mode].AddScore("HST", 30, false);      // Truman
            highscores[mode].AddScore("JQA", 25, false);      // Adams
            highscores[mode].AddScore("USG", 22, false);      // Grant
            highscores[mode].AddScore("TRJ", 20, false);      // Jefferson
            highscores[mode].AddScore("FDR", 18, false);      // DRoosevelt
            highscores[mode].AddScore("DDE", 15, false);      // Eisenhower
            highscores[mode].AddScore("LBJ", 12, false);      // Johnson
            highscores[mode].AddScore("RWR", 10, false);      // Reagan

            mode = PlayMode.DarkRoast;
            highscores[mode].AddScore("ABE", 5000, false);      // Lincoln
            highscores[mode].AddScore("WSH", 3500, false);      // Washington
            highscores[mode].AddScore("HST", 2500, false);      // Truman
            highscores[mode].AddScore("JQA", 2000, false);      // Adams
            highscores[mode].AddScore("USG", 1750, false);      // Grant
            highscores[mode].AddScore("TRJ", 1500, false);      // Jefferson
            highscores[mode].AddScore("FDR", 1250, false);      // DRoosevelt
            highscores[mode].AddScore("DDE", 1000, false);      // Eisenhower
            highscores[mode].AddScore("LBJ", 750, false);      // Johnson
            highscores[mode].AddScore("RWR", 500, false);      // Reagan

            mode = PlayMode.SoulSuccor;
            highscores[mode].AddScore("ABE", 3500, false);      // Lincoln
            highscores[mode].AddScore("WSH", 2500, false);      // Washington
            highscores[mode].AddScore("HST", 2000, false);      // Truman
            highscores[mode].AddScore("JQA", 1750, false);      // Adams
            highscores[mode].AddScore("USG", 1500, false);      // Grant
            highscores[mode].AddScore("TRJ", 1200, false);      // Jefferson
            highscores[mode].AddScore("FDR", 1000, false);      // DRoosevelt
            highscores[mode].AddScore("DDE", 800, false);      // Eisenhower
            highscores[mode].AddScore("LBJ", 500, false);      // Johnson
            highscores[mode].AddScore("RWR", 300, false);      // Reagan
        }

        /// <summary>
        /// The enum member name becomes the file name. Example: DarkRoast with network true and
        /// save_path "./" gives ".//nDarkRoast.scr".
        /// </summary>
        public string GetFilename(PlayMode mode, bool network) {
            string filename;

            filename = mode.ToString();
            filename += post_fix;

            if (network) {
                filename = net_prefix + filename;
            }

            filename = save_path + '/' + filename;

            return filename;
        }

        /// <summary>
        /// Return values are ignored. A table whose file is missing or fails to decode keeps its
        /// current contents.
        /// </summary>
        public void Load() {

            highscores[PlayMode.ActionRecipe].Load(GetFilename(PlayMode.ActionRecipe, false));
            highscores[PlayMode.AdventureMix].Load(GetFilename(PlayMode.AdventureMix, false));
            highscores[PlayMode.BossBlend].Load(GetFilename(PlayMode.BossBlend, false));
            highscores[PlayMode.DarkRoast].Load(GetFilename(PlayMode.DarkRoast, false));
            highscores[PlayMode.WeakSauce].Load(GetFilename(PlayMode.WeakSauce, false));
            highscores[PlayMode.SoulSuccor].Load(GetFilename(PlayMode.SoulSuccor, false));

            network_highscores[PlayMode.ActionRecipe].Load(GetFilename(PlayMode.ActionRecipe, true));
            network_highscores[PlayMode.AdventureMix].Load(GetFilename(PlayMode.AdventureMix, true));
            network_highscores[PlayMode.BossBlend].Load(GetFilename(PlayMode.BossBlend, true));
            network_highscores[PlayMode.DarkRoast].Load(GetFilename(PlayMode.DarkRoast, true));
            network_highscores[PlayMode.WeakSauce].Load(GetFilename(PlayMode.WeakSauce, true));
            network_highscores[PlayMode.SoulSuccor].Load(GetFilename(PlayMode.SoulSuccor, true));
        }

        public void Save() {

            highscores[PlayMode.ActionRecipe].Save(GetFilename(PlayMode.ActionRecipe, false));
            highscores[PlayMode.AdventureMix].Save(GetFilename(PlayMode.AdventureMix, false));
            highscores[PlayMode.BossBlend].Save(GetFilename(PlayMode.BossBlend, false));
            highscores[PlayMode.DarkRoast].Save(GetFilename(PlayMode.DarkRoast, false));
            highscores[PlayMode.WeakSauce].Save(GetFilename(PlayMode.WeakSauce, false));
            highscores[PlayMode.SoulSuccor].Save(GetFilename(PlayMode.SoulSuccor, false));

            network_highscores[PlayMode.ActionRecipe].Save(GetFilename(PlayMode.ActionRecipe, true));
            network_highscores[PlayMode.AdventureMix].Save(GetFilename(PlayMode.AdventureMix, true));
            network_highscores[PlayMode.BossBlend].Save(GetFilename(PlayMode.BossBlend, true));
            network_highscores[PlayMode.DarkRoast].Save(GetFilename(PlayMode.DarkRoast, true));
            network_highscores[PlayMode.WeakSauce].Save(GetFilename(PlayMode.WeakSauce, true));
            network_highscores[PlayMode.SoulSuccor].Save(GetFilename(PlayMode.SoulSuccor, true));
        }

        public void SaveHighscoreTable(PlayMode mode, bool network) {
            HighscoreTable ht;

            // If a network table is requested but the mode has none, this falls through and saves
            // the local table under the local filename.
            if (network && network_highscores.TryGetValue(mode, out ht)) {
                ht.Save(GetFilename(mode, true));
            } else if (highscores.TryGetValue(mode, out ht)) {
                ht.Save(GetFilename(mode, false));
            }
        }

        public bool GetHighscoreTable(PlayMode mode, bool network, out HighscoreTable table) {
            if (network) {
                return network_highscores.TryGetValue(mode, out table);
            } else {
                return highscores.TryGetValue(mode, out table);
            }
        }

        public int CheckLocalRank(PlayMode mode, int score) {
            int rank = -1;
            HighscoreTable ht = null;

            // A score of 0 or less returns -1 without checking the table.
            if (score > 0 && highscores.TryGetValue(mode, out ht)) {
                rank = ht.CheckRank(score);
            }

            return rank;
        }

        public int AddScore(PlayMode mode, string name, int score) {
            int rank = -1;
            HighscoreTable ht = null;

            if (highscores.TryGetValue(mode, out ht)) {
                // Entries added here are always player entries, so Save writes them.
                rank = ht.AddScore(name, score, true);
            }

            return rank;
        }

        public bool SubmitNetworkScore(PlayMode mode, int score) {
            bool success = false;
            HighscoreTable ht = null;

            if (network_highscores.TryGetValue(mode, out ht)) {
                // The saved network id is used as the entry name, and the stored score rises only
                // if the new one is higher. The change stays in memory until Save or
                // SaveHighscoreTable writes the table.
                success = ht.SetScoreByName(GamePlay.Game.save_data.network_id, score, false);
            }

            return success;
        }

        public void RefeshNetworkHighscoreTable(PlayMode mode) {
        }

        public bool CheckNetworkHighscoreTableRefeshing(PlayMode mode) {
            return false;
        }

        public string GetNetworkHighscoreStatus(PlayMode mode) {
            string status = "";
            hw_get_network_status(mode, ref status);
            return status;
        }
	    
        public void Loop(uint time_delta) {
        }

        //Hardware specific functions
        private void hw_init() {
            save_path = GamePlay.Game.usrdir + "/scores/";
            try {
                // A failure to create the directory is ignored. Each table's Save then returns
                // false.
                Directory.CreateDirectory(save_path);
            } catch {
            }
        }

        private void hw_get_network_status(PlayMode mode, ref string status) {
            status = "There is no network!";
        }
    }
}
