/*
 * Holds nine byte tile numbers, one for each side, each corner and the center of a framed area.
 * There is no logic of its own.
 */
namespace aldeTor.Assets {
	public class TileFrameSheetAsset : Asset {
        public byte top_tile;
        public byte bottom_tile;
        public byte left_tile;
        public byte right_tile;
        public byte top_left_tile;
        public byte top_right_tile;
        public byte bottom_left_tile;
        public byte bottom_right_tile;
        public byte center_tile;

        public TileFrameSheetAsset() { }
    }


}
