using System;
using System.IO;
using aldeTor;
using aldeTor.Assets;
using Xunit;

// The tests share Engine's static subsystems (triggers, clocks, assets), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InstantDungeon.Tests
{
    /// <summary>
    /// Paths of the repository's data and a small asset bank written to a temp folder and loaded
    /// once into Engine.assets the way AppMain loads its banks.
    /// </summary>
    static class TestData
    {
        public const string Bank = "testbank";
        static string data_path;

        public static string RepoRoot()
        {
            string dir = Path.GetDirectoryName(new Uri(typeof(TestData).Assembly.CodeBase).LocalPath);
            while (dir != null && !File.Exists(Path.Combine(dir, "InstantDungeon.csproj")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }

        public static string Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text.Replace("\r", ""));
            return path;
        }

        /// <summary>
        /// Builds &lt;temp&gt;/testbank and loads it; returns the bank folder.
        /// </summary>
        public static string LoadBank()
        {
            if (data_path != null)
                return data_path + "/" + Bank;

            string root = Path.Combine(Path.GetTempPath(), "idtests_" + System.Diagnostics.Process.GetCurrentProcess().Id);
            string b = root + "/" + Bank;
            if (Directory.Exists(root))
                Directory.Delete(root, true);

            // no Texture/ folder: the sheet's texture is missing, the rest must still load
            Write(b + "/SpriteSheet/Hero.txt", "texture = hero_tex\nsprite_width = 16\nsprite_height = 8\n");
            Write(b + "/Animation/Hero.txt",
                "keys[0].length = 100\nkeys[0].values[trans.val.x] = 0\n" +
                "keys[1].length = 100\nkeys[1].values[trans.val.x] = 10\n");
            Write(b + "/Animation/Broken.txt", "keys[0].length = soon\n");
            Write(b + "/Nonsense/thing.txt", "a = 1\n");
            Write(b + "/scripts/Intro.txt",
                "# waits for its cue\n" +
                "trigger_set intro_a\n" +
                "trigger_wait intro_b\n" +
                "trigger_set intro_c\n" +
                "trigger_event intro_ping trigger_set intro_pong\n");
            Write(b + "/scripts/more/Outro.txt", "exit\n");
            Write(b + "/scenes/Level1/actors/Door.txt", "ObjectType = Script\nscript = auto\ncreate_trigger = scene_start\n");
            Write(b + "/scenes/Level1/scripts/Door.txt", "trigger_set level1_door_ran\n");

            // as AppMain loads its first bank, with the root put back for the other tests
            string previous = Asset.root_path;
            Asset.SetRootPath(root);
            Engine.SetLoadingProgressCB(null);
            try
            {
                Assert.True(Engine.assets.LoadAssetBank(Bank));
            }
            finally
            {
                Asset.SetRootPath(previous);
            }
            data_path = root;
            return b;
        }
    }
}
