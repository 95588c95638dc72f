namespace aldeTor.Assets {
    using aldeTor.Scenes;

    /// <summary>
    /// A scene folder (src_filename). Its scripts go into the scene's own bank, not the global one.
    /// </summary>
    public class SceneAsset : Asset {
        public string src_filename;
        public Scene scene;
        public AssetBank assets;

        public SceneAsset() { }

        public override bool Initialize() {
            bool ok;
            scene = new Scene();
            assets = new AssetBank();
            ok = scene.Load(src_filename, assets);
            name = scene.name;
            return ok;
        }

        public bool GetScript(string script_name, out ScriptAsset script) {
            script = null;
            return assets.Find<ScriptAsset>(script_name, ref script);
        }

        public bool Find<T>(string asset_name, ref T asset) where T : Asset {
            return assets.Find<T>(asset_name, ref asset);
        }
    }
}
