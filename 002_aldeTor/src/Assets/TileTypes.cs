namespace aldeTor.Assets {
    using System;

    /// <summary>
    /// Shared properties of one tile type, filled from TilePropertiesSheetAsset data.
    /// </summary>
    public class TileProperties {
        public bool block_motion;
        public bool block_light;
        public bool is_platform;
    }

    /// <summary>
    /// Platform surface of a tile: y = sprite_height * y_intercept + x * slope, thickness in tiles.
    /// </summary>
    public class TileSlope {
        public float slope;
        public float y_intercept;
        public float thickness;
    }

    public enum TileBorderType {
        None,
        Edge,
        InternalTrim,
        ExternalTrim
    }

    /// <summary>
    /// Which neighbours of a cell are set. Map y grows upward, so Top is y+1. Every combination the
    /// mask builders in TileLookups.cs can produce is declared, because AddTileToTrimCombinations
    /// only files tiles under declared values; a corner bit never appears with either of its sides.
    /// </summary>
    [Flags]
    public enum TileBorderMask : uint {
        Center = 0,
        Left = 0x01,                // x-1
        Right = 0x02,               // x+1
        Top = 0x04,                 // y+1
        Bottom = 0x08,              // y-1
        BottomLeftCorner = 0x10,    // x-1, y-1
        BottomRightCorner = 0x20,   // x+1, y-1
        TopLeftCorner = 0x40,       // x-1, y+1
        TopRightCorner = 0x80,      // x+1, y+1

        Left_Right = Left | Right,
        Left_Top = Left | Top,
        Right_Top = Right | Top,
        Left_Right_Top = Left | Right | Top,
        Left_Bottom = Left | Bottom,
        Right_Bottom = Right | Bottom,
        Left_Right_Bottom = Left | Right | Bottom,
        Top_Bottom = Top | Bottom,
        Left_Top_Bottom = Left | Top | Bottom,
        Right_Top_Bottom = Right | Top | Bottom,
        Left_Right_Top_Bottom = Left | Right | Top | Bottom,
        Right_BottomLeftCorner = Right | BottomLeftCorner,
        Top_BottomLeftCorner = Top | BottomLeftCorner,
        Right_Top_BottomLeftCorner = Right | Top | BottomLeftCorner,
        Left_BottomRightCorner = Left | BottomRightCorner,
        Top_BottomRightCorner = Top | BottomRightCorner,
        Left_Top_BottomRightCorner = Left | Top | BottomRightCorner,
        BottomLeftCorner_BottomRightCorner = BottomLeftCorner | BottomRightCorner,
        Top_BottomLeftCorner_BottomRightCorner = Top | BottomLeftCorner | BottomRightCorner,
        Right_TopLeftCorner = Right | TopLeftCorner,
        Bottom_TopLeftCorner = Bottom | TopLeftCorner,
        Right_Bottom_TopLeftCorner = Right | Bottom | TopLeftCorner,
        BottomLeftCorner_TopLeftCorner = BottomLeftCorner | TopLeftCorner,
        Right_BottomLeftCorner_TopLeftCorner = Right | BottomLeftCorner | TopLeftCorner,
        BottomRightCorner_TopLeftCorner = BottomRightCorner | TopLeftCorner,
        BottomLeftCorner_BottomRightCorner_TopLeftCorner = BottomLeftCorner | BottomRightCorner | TopLeftCorner,
        Left_TopRightCorner = Left | TopRightCorner,
        Bottom_TopRightCorner = Bottom | TopRightCorner,
        Left_Bottom_TopRightCorner = Left | Bottom | TopRightCorner,
        BottomLeftCorner_TopRightCorner = BottomLeftCorner | TopRightCorner,
        BottomRightCorner_TopRightCorner = BottomRightCorner | TopRightCorner,
        Left_BottomRightCorner_TopRightCorner = Left | BottomRightCorner | TopRightCorner,
        BottomLeftCorner_BottomRightCorner_TopRightCorner = BottomLeftCorner | BottomRightCorner | TopRightCorner,
        TopLeftCorner_TopRightCorner = TopLeftCorner | TopRightCorner,
        Bottom_TopLeftCorner_TopRightCorner = Bottom | TopLeftCorner | TopRightCorner,
        BottomLeftCorner_TopLeftCorner_TopRightCorner = BottomLeftCorner | TopLeftCorner | TopRightCorner,
        BottomRightCorner_TopLeftCorner_TopRightCorner = BottomRightCorner | TopLeftCorner | TopRightCorner,
        BottomLeftCorner_BottomRightCorner_TopLeftCorner_TopRightCorner = BottomLeftCorner | BottomRightCorner | TopLeftCorner | TopRightCorner
    }
}
