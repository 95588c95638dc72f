namespace aldeTor.Assets {
    using System;
    using aldeTor.TileMaps;

    /// <summary>
    /// A tile map, either made in code or loaded from a binary map file (src_filename).
    /// </summary>
    public class TileMapAsset : Asset {
        public string src_filename;
        public TileMap map;

        public TileMapAsset() { }

        public override bool Initialize() {
            if (String.IsNullOrEmpty(src_filename) == false)
                map = new TileMap(src_filename);
            return map != null;
        }
    }
}
