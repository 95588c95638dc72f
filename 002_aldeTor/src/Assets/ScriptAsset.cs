namespace aldeTor.Assets {
    using aldeTor.Scripting;

    /// <summary>
    /// A script loaded from src_filename; the asset takes the script's name.
    /// </summary>
    public class ScriptAsset : Asset {
        public string src_filename;
        public Script script;

        public ScriptAsset() {
            script = new Script();
        }

        public override bool Initialize() {
            bool ok;
            script = new Script();
            ok = script.Load(src_filename);
            name = script.name;
            return ok;
        }
    }
}
