namespace aldeTor.Assets {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using aldeTor.Helpers;
    using aldeTor.Render;

    /// <summary>
    /// Named assets. One name may stand for assets of several types (a texture and a sprite sheet
    /// "tiles"), so each name holds a list; names ignore case. Add and Find are locked because the
    /// render thread uses them while the CPU thread loads.
    /// </summary>
    public class AssetBank {
        private Dictionary<string, List<Asset>> assets;

        // Runs inside Engine's static constructor, so it must not touch Engine.
        public AssetBank() {
            assets = new Dictionary<string, List<Asset>>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Replaces an asset of the same type and name.
        /// </summary>
        public void Add(Asset asset) {
            List<Asset> list;
            lock (assets) {
                if (assets.TryGetValue(asset.name, out list) == false) {
                    list = new List<Asset>();
                    assets[asset.name] = list;
                }
                list.RemoveAll(a => a.GetType() == asset.GetType());
                list.Add(asset);
            }
        }

        /// <summary>
        /// Sets asset to the first asset of the name that is a T, or to null (and returns false) on a
        /// miss or a null or empty name.
        /// </summary>
        public bool Find<T>(string name, ref T asset) where T : Asset {
            List<Asset> list;
            asset = null;

            if (String.IsNullOrEmpty(name))
                return false;

            lock (assets) {
                if (assets.TryGetValue(name, out list) == false)
                    return false;

                foreach (Asset a in list) {
                    if (a is T) {
                        asset = (T)a;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Loads &lt;root&gt;/&lt;bank&gt;: its sounds, Texture/ first, then every folder named after
        /// an asset class (SpriteSheet/ holds SpriteSheetAssets), then scripts/ and scenes/. In a
        /// class folder a .txt file is the asset's fields as key = value, any other file becomes its
        /// src_filename; the asset is named after the file, lower-cased.
        /// </summary>
        public bool LoadAssetBank(string bank) {
            string dir = Asset.root_path + "/" + bank;
            string folder;
            Type type;
            float step;
            SceneAsset scene;

            if (FileHelpers.IsDir(dir) == false)
                return false;

            Engine.ResetLoadProgress();
            step = 1f / Math.Max(1, CountFiles(dir));

            Engine.sound.SoundBankLoad(bank);
            Engine.UpdateLoadProgress(step * CountFiles(dir + "/sounds"));

            // sheets find their textures by name, so textures go first
            LoadTypeDir(dir + "/Texture", typeof(TextureAsset), step);

            foreach (string d in Directory.GetDirectories(dir)) {
                folder = Path.GetFileName(d);
                if (folder.Equals("Texture") || folder.Equals("sounds") || folder.Equals("scripts") || folder.Equals("scenes"))
                    continue;

                type = ObjHelpers.GetType("aldeTor.Assets." + folder + "Asset");
                if (type == null) {
                    Engine.DebugConsoleWriteLine("No asset class for folder: " + d);
                    continue;
                }
                LoadTypeDir(d, type, step);
            }

            // global scripts, one level of subfolders
            if (FileHelpers.IsDir(dir + "/scripts")) {
                LoadScriptAssets(dir + "/scripts");
                foreach (string d in Directory.GetDirectories(dir + "/scripts"))
                    LoadScriptAssets(d);
                Engine.UpdateLoadProgress(step * CountFiles(dir + "/scripts"));
            }

            if (FileHelpers.IsDir(dir + "/scenes")) {
                foreach (string d in Directory.GetDirectories(dir + "/scenes")) {
                    try {
                        scene = new SceneAsset();
                        scene.src_filename = d;
                        scene.Initialize();
                        Add(scene);
                    }
                    catch (Exception e) {
                        Engine.DebugConsoleWriteLine("Scene load failed: " + d + ": " + e.Message);
                    }
                    Engine.UpdateLoadProgress(step * CountFiles(d));
                }
            }

            return true;
        }

        /// <summary>
        /// Loads every file of one folder (no subfolders) as a ScriptAsset named by its script.
        /// </summary>
        public bool LoadScriptAssets(string dir) {
            ScriptAsset script;

            if (FileHelpers.IsDir(dir) == false)
                return false;

            foreach (string file in Directory.GetFiles(dir)) {
                try {
                    script = new ScriptAsset();
                    script.src_filename = file;
                    script.Initialize();
                    Add(script);
                }
                catch (Exception e) {
                    Engine.DebugConsoleWriteLine("Script load failed: " + file + ": " + e.Message);
                }
            }
            return true;
        }

        /// <summary>
        /// Runs the asset's Initialize on the render thread and waits for it. In non-threaded mode
        /// the queue runs it at once. Must not be called from the render thread's command handlers.
        /// </summary>
        public static void CreateRenderThreadResourceAsset(Asset asset) {
            uint id;
            Engine.render.render_thread_command_queue.AddCommand(out id, true, true, RenderThreadCommandType.InitializeAsset, asset);
        }

        /// <summary>
        /// A file that fails to load is skipped; the others still load.
        /// </summary>
        private void LoadTypeDir(string dir, Type type, float step) {
            Asset asset;

            if (FileHelpers.IsDir(dir) == false)
                return;

            foreach (string file in Directory.GetFiles(dir)) {
                try {
                    asset = (Asset)Activator.CreateInstance(type);
                    if (Path.GetExtension(file).ToLower().Equals(".txt"))
                        FileHelpers.LoadKeyValuePairs(file, "=", asset);
                    else
                        ObjHelpers.SetFieldByString(asset, "src_filename", file);

                    asset.name = Path.GetFileNameWithoutExtension(file).ToLower();

                    if (asset is TextureAsset)
                        CreateRenderThreadResourceAsset(asset);
                    else if (asset.Initialize() == false)
                        Engine.DebugConsoleWriteLine("Asset did not initialize: " + file);

                    Add(asset);
                }
                catch (Exception e) {
                    Engine.DebugConsoleWriteLine("Asset load failed: " + file + ": " + e.Message);
                }
                Engine.UpdateLoadProgress(step);
            }
        }

        private static int CountFiles(string dir) {
            if (FileHelpers.IsDir(dir) == false)
                return 0;
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Length;
        }
    }
}
