/*
 * Maps tile numbers to collision properties and slopes. Properties are defined per type name, and
 * Initialize resolves tile_types into a per-tile table. A lookup that misses returns a shared
 * default object together with false, so callers always get a usable value and the flag says
 * whether it was specific.
 */
namespace aldeTor.Assets {
	using System.Collections.Generic;
	using aldeTor.Collision;
	public class TilePropertiesSheetAsset : Asset {

        public Dictionary<string, TileProperties> properties_by_type;
        public Dictionary<int, string> tile_types;
        public Dictionary<int, TileSlope> tile_slopes;

        public Dictionary<int, TileProperties> properties_by_tile;

        private TileSlope default_slope;

        public TilePropertiesSheetAsset() {
            properties_by_type = new Dictionary<string, TileProperties>();
            properties_by_tile = new Dictionary<int, TileProperties>();
            tile_types = new Dictionary<int, string>();
            tile_slopes = new Dictionary<int, TileSlope>();
            default_slope = new TileSlope();

            // default definition
            properties_by_type["default"] = new TileProperties();
        }

        public override bool Initialize() {
            TileProperties type;
            foreach (KeyValuePair<int, string> kvp in tile_types) {
                // An unknown type name is skipped, which leaves that tile on the default entry.
                if (properties_by_type.TryGetValue(kvp.Value, out type))
                    properties_by_tile[kvp.Key] = type;
            }
            return true;
        }

        public bool GetTileProperties(int tile, out TileProperties properties) {
            // if the type exists..
            if (properties_by_tile.TryGetValue(tile, out properties)==true) {
                return true;
            }
            // otherwise load up the default
            properties = properties_by_type["default"];
            return false;
        }

        public bool GetTileSlope(int tile, out TileSlope slope) {
            // if the type exists..
            if (tile_slopes.TryGetValue(tile, out slope) == true) {
                return true;
            }
            // The same default_slope instance is returned on every miss, so changing it affects
            // every tile without its own slope.
            slope = default_slope;
            return false;
        }
    }
}
