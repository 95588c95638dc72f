/*
 * Maps tile numbers to tiles and groups material tiles so that a map cell can be drawn as a stack
 * of sprite images. TileLookupSheetAsset.Initialize numbers each tile from its key and files each
 * material tile into a TileMaterialSet. That set indexes tiles by border type and mask and links
 * alternates. Initialize also sorts the externally trimmed sets by layer and sizes the animations.
 * GetSpriteImages then builds masks from the eight neighbouring cells and asks the sets for edge,
 * interior-trim and exterior-trim tiles. EdgeCorrect and Randomize rewrite cells with the same
 * lookups, so Initialize must run before all of these.
 */
namespace aldeTor.Assets {
    using System;
    using System.Collections.Generic;
    using aldeTor.TileMaps;

    /// <summary>
    /// One entry of the lookup sheet. TileLookupSheetAsset.Initialize overwrites number with the
    /// dictionary key, and border_type and border_mask decide where a material set files the tile.
    /// </summary>
    public class Tile {
        public int number;
        public string material;
        public SpriteImage image;
        public bool hide_from_editor;

        public TileBorderType border_type;
        public TileBorderMask border_mask;

        public Tile() {
            border_type = TileBorderType.None;
            border_mask = TileBorderMask.Center;
        }

        /// <summary>
        /// True only when both tiles carry the same non-empty material string. A null other tile
        /// gives false, and so does an empty material on this tile, so two tiles without a material
        /// never match.
        /// </summary>
        public bool CompareMaterial(Tile b) {
            if (b == null)
                return false;

            if (String.IsNullOrEmpty(material))
                return false;

            if (material.Equals(b.material) == true)
                return true;
            return false;
        }

        /// <summary>
        /// Makes the same test against a set's material name. Initialize sets that name from the
        /// set's dictionary key, so it matches the string that the tiles carry.
        /// </summary>
        public bool CompareMaterial(TileMaterialSet material) {
            if (material == null)
                return false;

            if (String.IsNullOrEmpty(this.material))
                return false;

            if (this.material.Equals(material.material) == true)
                return true;

            return false;

        }
    }

    /// <summary>
    /// Holds all tiles sharing one material string, indexed three ways: by number in tiles, by
    /// border type and then mask in tiles_by_mask, and by number into groups of alternates that
    /// share type and mask.
    /// </summary>
    public class TileMaterialSet {
        public string material;
        public int layer;
        public Dictionary<int, Tile> tiles;

        /// <summary>
        /// Within one mask list, tiles whose own masks overlap don't coexist. AddTileToMaskLookup
        /// keeps only the one with the larger numeric mask.
        /// </summary>
        public Dictionary<TileBorderType, Dictionary<TileBorderMask, List<Tile>>> tiles_by_mask;
        /// <summary>
        /// Each group includes the tile itself, so a random pick from it can leave a cell
        /// unchanged.
        /// </summary>
        public Dictionary<int, List<Tile>> alternates;

        /// <summary>
        /// When true, AddTile also files each border tile under every enum mask value that contains
        /// all of its bits.
        /// </summary>
        public bool auto_add_trim_combinations;

        /// <summary>
        /// Sets with this flag are collected into external_trim_materials, and their ExternalTrim
        /// tiles overlay lower-layer cells beside them.
        /// </summary>
        public bool use_external_trim;
        /// <summary>
        /// Adds this set's own InternalTrim overlays on cells whose neighbours are lower or unknown
        /// materials.
        /// </summary>
        public bool use_internal_trim;

        /// <summary>
        /// Makes GetSpriteImages replace the stored tile with an Edge tile chosen from the
        /// neighbour mask.
        /// </summary>
        public bool force_edge_tiles;

        public TileMaterialSet() {
            tiles = new Dictionary<int, Tile>();
            tiles_by_mask = new Dictionary<TileBorderType, Dictionary<TileBorderMask, List<Tile>>>();
            alternates = new Dictionary<int, List<Tile>>();
            auto_add_trim_combinations = true;
        }

        /// <summary>
        /// Files the tile into the list under key border_mask, which differs from tile.border_mask
        /// when called for trim combinations. Competition uses the tiles' own masks and only
        /// between masks that share a bit; the larger numeric mask wins. Example: the list holds
        /// masks 0x1 and 0x2, and a tile with 0x3 arrives. It overlaps both and is larger than
        /// each, so both are removed and it is added. A later 0x1 tile overlaps 0x3 but is smaller,
        /// so it is refused.
        /// </summary>
        public void AddTileToMaskLookup(Tile tile, TileBorderMask border_mask) {
            uint test;
            // lookup tiles by their border mask numbers..
            Dictionary<TileBorderMask, List<Tile>> border_lookup;
            if (tiles_by_mask.TryGetValue(tile.border_type, out border_lookup) == false) {
                border_lookup = new Dictionary<TileBorderMask, List<Tile>>();
                tiles_by_mask[tile.border_type] = border_lookup;
            }

            List<Tile> mask_lookup;
            if (border_lookup.TryGetValue(border_mask, out mask_lookup) == false) {
                mask_lookup = new List<Tile>();
                border_lookup[border_mask] = mask_lookup;
            }

            bool refused = false;
            List<Tile> remove = new List<Tile>();
            foreach (Tile t in mask_lookup) {
                test = (uint)t.border_mask & (uint)tile.border_mask;
                if (test != 0) {
                    // Equal masks fall into the else branch, so a second tile with the same mask
                    // is refused and the first one filed keeps the slot. This also stops
                    // AddTileToTrimCombinations from filing a tile a second time under its own
                    // mask.
                    if ((uint)t.border_mask < (uint)tile.border_mask)
                        remove.Add(t);
                    else {
                        // the new tile is refused, so the smaller ones stay
                        refused = true;
                        remove.Clear();
                        break;
                    }
                }
            }
            if (refused == false)
                mask_lookup.Add(tile);

            // Removal happens after the loop because the list can't be changed while foreach
            // enumerates it.
            foreach (Tile t in remove)
                mask_lookup.Remove(t);
            remove.Clear();
        }

        /// <summary>
        /// Selects each enum value b that shares a bit with the tile's mask and contains every bit
        /// of it. A single-bit side tile is therefore filed under its own value and under each
        /// combined value that includes that bit. A cell needing trim on several sides can then
        /// still find it. A tile with a zero mask or type None is never filed here.
        /// </summary>
        public void AddTileToTrimCombinations(Tile tile) {
            // build a list of border mask trim combinations
            if (tile.border_type == TileBorderType.None)
                return;

            // border masks
            foreach (TileBorderMask b in Enum.GetValues(typeof(TileBorderMask))) {

                // verify that we account for all bits in the mask,
                // and that the second tile accounts for at least one bit in the test
                // lets try adding these..


                if ((tile.border_mask & b) != 0 &&
                    (((uint)tile.border_mask) & ~((uint)b)) == 0) {
                    AddTileToMaskLookup(tile, b);
                }
            }
        }

        /// <summary>
        /// Ignores a tile whose number is already present. The mask lookup is filled before tiles
        /// is updated. The alternates loop then runs over tiles including the new one, so its own
        /// list gets itself plus each existing tile of the same type and mask, and each of those
        /// lists gets the new tile. Example: after adding 5 and then 9 with equal type and mask,
        /// alternates[5] and alternates[9] both hold 5 and 9.
        /// </summary>
        public void AddTile(Tile tile) {
            // do we already have this tile?
            Tile other;
            if (tiles.TryGetValue(tile.number, out other) == true)
                return;

            // lookup tiles by their border mask numbers..
            // if we auto add we need this regardless.
            AddTileToMaskLookup(tile, tile.border_mask);

            if (auto_add_trim_combinations == true) {
                AddTileToTrimCombinations(tile);
            }

            // add this to the tiles list and create a new alternate entry.
            tiles[tile.number] = tile;
            alternates[tile.number] = new List<Tile>();

            // go over all the material tiles..
            // if this is an alternate..
            foreach (KeyValuePair<int, Tile> kvp in tiles) {
                other = kvp.Value;
                if (other.border_type == tile.border_type &&
                    other.border_mask == tile.border_mask) {

                    // .. add it to the alternate list
                    alternates[tile.number].Add(other);

                    // Without this check the new tile would be added to its own list twice, since
                    // the line above already added it.
                    if (other.number != tile.number)
                        alternates[other.number].Add(tile);
                }
            }

        }

        /// <summary>
        /// Appends to the caller's list without clearing it, so several calls stack their results
        /// in one list. If the exact mask has no bucket, only the Edge type falls back to the
        /// Center bucket. An unknown border type adds nothing.
        /// </summary>
        public void GetTiles(TileBorderType border_type, TileBorderMask border_mask, List<Tile> tiles) {
            Dictionary<TileBorderMask, List<Tile>> border_lookup;
            if (tiles_by_mask.TryGetValue(border_type, out border_lookup) == false)
                return;

            List<Tile> tile_lookup;
            if (border_lookup.TryGetValue(border_mask, out tile_lookup) == true) {
                foreach (Tile t in tile_lookup)
                    tiles.Add(t);
                
            }
            else if (border_type == TileBorderType.Edge &&
                border_lookup.TryGetValue(TileBorderMask.Center, out tile_lookup) == true) {
                foreach (Tile t in tile_lookup)
                    tiles.Add(t);
            }
        }

        /// <summary>
        /// Sorts ascending by layer. Initialize passes it to List.Sort, which the object parameters
        /// allow.
        /// </summary>
        public static int TileMaterialSetCompareByLayer(object a, object b) {
            TileMaterialSet tms_a = (TileMaterialSet)a;
            TileMaterialSet tms_b = (TileMaterialSet)b;
            if (tms_a.layer > tms_b.layer)
                return 1;
            if (tms_a.layer < tms_b.layer)
                return -1;
            return 0;
        }
    }

    /// <summary>
    /// frames maps a frame index to the tile number shown for that frame.
    /// </summary>
    public class TileAnimation {
        public UInt32 frame_len;
        public UInt32 frame_count;
        public Dictionary<int, int> frames;

        public UInt32 time_offset;
        public int x_mult;
        public int y_mult;

        public TileAnimation() {
            frames = new Dictionary<int, int>();
            frame_len = 1;
            frame_count = 1;
        }

        /// <summary>
        /// Must run after frames is filled, because frame_count becomes the entry count and GetTile
        /// wraps the index at that count. Keys are therefore expected to run from 0 to count - 1.
        /// </summary>
        public void Initialize() {
            frame_count = (UInt32)frames.Count;
        }

        /// <summary>
        /// Shifts the clock by position and time_offset so that cells can run out of phase. It then
        /// divides by frame_len and wraps by frame_count. Example: time 35, x 2, x_mult 5, y_mult
        /// 0, offset 0, frame_len 10, frame_count 4 gives 45, then 4, then 0, so frames[0] is
        /// returned. A missing index returns 0.
        /// </summary>
        public int GetTile(UInt32 time, int x, int y) {
            int ret = 0;

            time += (UInt32)(x * x_mult);
            time += (UInt32)(y * y_mult);
            time += time_offset;

            time /= frame_len;
            time %= frame_count;

            frames.TryGetValue((int)time, out ret);
            return ret;
        }
    }

    public class TileLookupSheetAsset : Asset {
        public Dictionary<int, Tile> tiles;
        public Dictionary<string, TileMaterialSet> materials;
        /// <summary>
        /// Filled by Initialize with the sets that have use_external_trim, in ascending layer
        /// order. GetSpriteImages walks it in that order.
        /// </summary>
        public List<TileMaterialSet> external_trim_materials;
        /// <summary>
        /// Keyed by the animated tile number. Each entry yields the tile number to show at a given
        /// time.
        /// </summary>
        public Dictionary<int, TileAnimation> animations;

        public TileLookupSheetAsset() {
            tiles = new Dictionary<int, Tile>();
            materials = new Dictionary<string, TileMaterialSet>();
            external_trim_materials = new List<TileMaterialSet>();
            animations = new Dictionary<int, TileAnimation>();
        }

        /// <summary>
        /// tile.number is set before AddTile, because AddTile indexes tiles and alternates by
        /// number. A set already in materials keeps its own flags, while a set created here gets
        /// the constructor defaults. Tiles without a material join no set.
        /// </summary>
        public override bool Initialize() {
            Tile tile;
            TileMaterialSet material;

            // go over each tile..
            foreach (KeyValuePair<int, Tile> kvp in tiles) {

                // if this tile has a material..
                tile = kvp.Value;
                tile.number = kvp.Key;

                if (String.IsNullOrEmpty(tile.material) == false) {

                    // look up material..
                    if (materials.TryGetValue(tile.material, out material) == false) {
                        material = new TileMaterialSet();
                        material.material = tile.material;
                        materials[tile.material] = material;
                    }

                    material.AddTile(tile);
                }

            }

            // trim correction
            foreach (KeyValuePair<string, TileMaterialSet> kvp in materials) {
                kvp.Value.material = kvp.Key;

                if (kvp.Value.use_external_trim == true)
                    external_trim_materials.Add(kvp.Value);
            }
            // Ascending order means lower-layer exterior trims are appended before higher ones in
            // GetSpriteImages.
            external_trim_materials.Sort(TileMaterialSet.TileMaterialSetCompareByLayer);

            foreach (KeyValuePair<int, TileAnimation> kvp in animations) {
                kvp.Value.Initialize();
            }
            return true;
        }

        public bool GetTile(int tile_number, out Tile tile) {
            return tiles.TryGetValue(tile_number, out tile);
        }

        public bool GetTile(TileMap map, int x, int y, out Tile tile) {
            return GetTile(map.GetTile(x, y), out tile);
        }


        /// <summary>
        /// Without a map position the animation runs with x and y of 0, so no positional phase
        /// offset applies.
        /// </summary>
        public bool GetTile(int tile_number, UInt32 time, out Tile tile) {
            TileAnimation animation;
            if (animations.TryGetValue(tile_number, out animation) == true)
                tile_number = animation.GetTile(time, 0, 0);

            return tiles.TryGetValue(tile_number, out tile);
        }


        /// <summary>
        /// If the animation yields a frame number missing from tiles, the result is false with tile
        /// null, even though the cell's own number is known.
        /// </summary>
        public bool GetTile(TileMap map, int x, int y, UInt32 time, out Tile tile) {
            TileAnimation animation;
            int tile_number = map.GetTile(x, y);

            if (animations.TryGetValue(tile_number, out animation) == true)
                tile_number = animation.GetTile(time, x, y);

            return tiles.TryGetValue(tile_number, out tile);
        }

        /// <summary>
        /// A cell whose number isn't in tiles gives false, the same result as a different material.
        /// </summary>
        public bool CompareTileMaterial(TileMap map, int x, int y, Tile test_tile) {
            Tile target = null;
            if (GetTile(map, x, y, out target) == false)
                return false;
            return test_tile.CompareMaterial(target);
        }

        public bool CompareTileMaterial(TileMap map, int x, int y, TileMaterialSet material) {
            Tile target = null;
            if (GetTile(map, x, y, out target) == false)
                return false;
            return target.CompareMaterial(material);
        }

        // test the layer of the testing material against the layer of the tile in the given position.
        // > 0 = tile layer is greater than material layer
        // == 0 = tile layer is the same as material layer
        // < 0 = tile layer is less than material layer
        public int CompareTileLayer(TileMap map, int x, int y, TileMaterialSet test_material) {
            Tile target = null;

            // A cell whose number isn't in tiles counts as higher. A tile with no material, or a
            // material that has no set, counts as lower.
            if (GetTile(map, x, y, out target) == false)
                return 1; // return greater than..

            if (String.IsNullOrEmpty(target.material))
                return -1;

            TileMaterialSet material;
            if (materials.TryGetValue(target.material, out material) == false)
                return -1;

            if (material.layer > test_material.layer)
                return 1;
            if (material.layer < test_material.layer)
                return -1;

            return 0;
        }


        /// <summary>
        /// True when the neighbour's material lies on a higher layer, or on the same layer with the
        /// same material. False when test_tile's material has no set. Since an unknown cell counts
        /// as higher, the interior and edge masks put no border toward it.
        /// </summary>
        public bool CheckTileMaterialSameOrLayerGreater(TileMap map, int x, int y, Tile test_tile) {
            int comparison;
            TileMaterialSet material;

            if (materials.TryGetValue(test_tile.material, out material) == false)
                return false;

            comparison = CompareTileLayer(map, x, y, material);
            if (comparison == 0) {
                return CompareTileMaterial(map, x, y, test_tile);
            }
            if (comparison > 0) {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Bits: 0x01 left, 0x02 right, 0x04 above, 0x08 below, 0x10-0x80 corners. A corner is
        /// tested only when neither adjacent side is set, so left+below gives 0x09, never 0x19.
        /// </summary>
        private void build_exterior_trim_mask(TileMap map, int x, int y, TileMaterialSet material, out UInt32 mask) {
            // Sets a bit for each neighbour that is of the given material, the opposite sense of
            // the other two builders. In all three builders Bottom is the y - 1 neighbour and Top
            // is the y + 1 neighbour.
            mask = 0;

            if (CompareTileMaterial(map, x - 1, y, material) == true)
                mask = mask | (uint)TileBorderMask.Left;

            if (CompareTileMaterial(map, x + 1, y, material) == true)
                mask = mask | (uint)TileBorderMask.Right;

            if (CompareTileMaterial(map, x, y - 1, material) == true)
                mask = mask | (uint)TileBorderMask.Bottom;

            if (CompareTileMaterial(map, x, y + 1, material) == true)
                mask = mask | (uint)TileBorderMask.Top;

            if ((mask & (uint)TileBorderMask.Left_Bottom) == 0) {
                if (CompareTileMaterial(map, x - 1, y - 1, material) == true)
                    mask = mask | (uint)TileBorderMask.BottomLeftCorner;
            }

            if ((mask & (uint)TileBorderMask.Right_Bottom) == 0) {
                if (CompareTileMaterial(map, x + 1, y - 1, material) == true)
                    mask = mask | (uint)TileBorderMask.BottomRightCorner;
            }

            if ((mask & (uint)TileBorderMask.Left_Top) == 0) {
                if (CompareTileMaterial(map, x - 1, y + 1, material) == true)
                    mask = mask | (uint)TileBorderMask.TopLeftCorner;
            }

            if ((mask & (uint)TileBorderMask.Right_Top) == 0) {
                if (CompareTileMaterial(map, x + 1, y + 1, material) == true)
                    mask = mask | (uint)TileBorderMask.TopRightCorner;
            }
        }



        /// <summary>
        /// Sets a bit for each neighbour that is neither the same material nor on a higher layer.
        /// Example: a cell with a lower-layer material only on its left gets just Left, and the
        /// left corners aren't tested because Left is already set.
        /// </summary>
        private void build_interior_trim_mask(TileMap map, int x, int y, Tile tile, out UInt32 mask) {
            mask = 0;

            // A null tile is read from the cell itself. GetSpriteImages passes its base tile, so
            // this read is skipped there.
            if (tile == null)
                GetTile(map, x, y, out tile);

            if (CheckTileMaterialSameOrLayerGreater(map, x - 1, y, tile) == false)
                mask = mask | (uint)TileBorderMask.Left;

            if (CheckTileMaterialSameOrLayerGreater(map, x + 1, y, tile) == false)
                mask = mask | (uint)TileBorderMask.Right;

            if (CheckTileMaterialSameOrLayerGreater(map, x, y - 1, tile) == false)
                mask = mask | (uint)TileBorderMask.Bottom;

            if (CheckTileMaterialSameOrLayerGreater(map, x, y + 1, tile) == false)
                mask = mask | (uint)TileBorderMask.Top;

            if ((mask & (uint)TileBorderMask.Left_Bottom) == 0) {
                if (CheckTileMaterialSameOrLayerGreater(map, x - 1, y - 1, tile) == false)
                    mask = mask | (uint)TileBorderMask.BottomLeftCorner;
            }

            if ((mask & (uint)TileBorderMask.Right_Bottom) == 0) {
                if (CheckTileMaterialSameOrLayerGreater(map, x + 1, y - 1, tile) == false)
                    mask = mask | (uint)TileBorderMask.BottomRightCorner;
            }

            if ((mask & (uint)TileBorderMask.Left_Top) == 0) {
                if (CheckTileMaterialSameOrLayerGreater(map, x - 1, y + 1, tile) == false)
                    mask = mask | (uint)TileBorderMask.TopLeftCorner;
            }

            if ((mask & (uint)TileBorderMask.Right_Top) == 0) {
                if (CheckTileMaterialSameOrLayerGreater(map, x + 1, y + 1, tile) == false)
                    mask = mask | (uint)TileBorderMask.TopRightCorner;
            }
        }

        /// <summary>
        /// Builds the same mask as build_interior_trim_mask, with the tile argument placed first.
        /// Callers use the result to choose an Edge tile instead of InternalTrim overlays.
        /// </summary>
        private void build_edge_mask(TileMap map, Tile tile, int x, int y, out UInt32 mask) {
            mask = 0;

            if (tile == null)
                GetTile(map, x, y, out tile);

            if (CheckTileMaterialSameOrLayerGreater(map, x - 1, y, tile) == false)
                mask = mask | (uint)TileBorderMask.Left;

            if (CheckTileMaterialSameOrLayerGreater(map, x + 1, y, tile) == false)
                mask = mask | (uint)TileBorderMask.Right;

            if (CheckTileMaterialSameOrLayerGreater(map, x, y - 1, tile) == false)
                mask = mask | (uint)TileBorderMask.Bottom;

            if (CheckTileMaterialSameOrLayerGreater(map, x, y + 1, tile) == false)
                mask = mask | (uint)TileBorderMask.Top;

            if ((mask & (uint)TileBorderMask.Left_Bottom) == 0) {
                if (CheckTileMaterialSameOrLayerGreater(map, x - 1, y - 1, tile) == false)
                    mask = mask | (uint)TileBorderMask.BottomLeftCorner;
            }

            if ((mask & (uint)TileBorderMask.Right_Bottom) == 0) {
                if (CheckTileMaterialSameOrLayerGreater(map, x + 1, y - 1, tile) == false)
                    mask = mask | (uint)TileBorderMask.BottomRightCorner;
            }

            if ((mask & (uint)TileBorderMask.Left_Top) == 0) {
                if (CheckTileMaterialSameOrLayerGreater(map, x - 1, y + 1, tile) == false)
                    mask = mask | (uint)TileBorderMask.TopLeftCorner;
            }

            if ((mask & (uint)TileBorderMask.Right_Top) == 0) {
                if (CheckTileMaterialSameOrLayerGreater(map, x + 1, y + 1, tile) == false)
                    mask = mask | (uint)TileBorderMask.TopRightCorner;
            }
        }


        /// <summary>
        /// Clears the list and then fills it in order: the base or edge tile, this material's
        /// interior trims, then exterior trims from higher-layer materials by ascending layer. A
        /// cell whose number isn't in tiles gives an empty list, and a tile without a known
        /// material gives only its own image. Tile 0 is skipped unless map.render_tile_zero is set.
        /// </summary>
        public void GetSpriteImages(TileMap map, int x, int y,
                        ref List<SpriteImage> list) {

            // wipe out the given list
            list.Clear();

            UInt32 mask = 0;

            Tile base_tile;
            TileMaterialSet material;
            List<Tile> tiles = new List<Tile>();

            if (GetTile(map, x, y, out base_tile) == false)
                return;

            // is the base tile on a material?..
            if (String.IsNullOrEmpty(base_tile.material) ||
                materials.TryGetValue(base_tile.material, out material) == false) {
                if (base_tile.number != 0 || map.render_tile_zero == true) {
                    list.Add(base_tile.image);
                }
                return;
            }

            // The stored tile is replaced by whatever the Edge lookup returns, so if no Edge tile
            // matches the mask, no base image is drawn.
            if (material.force_edge_tiles) {
                build_edge_mask(map, base_tile, x, y, out mask);
                material.GetTiles(TileBorderType.Edge, (TileBorderMask)mask, tiles);
            }
            else if (base_tile.number != 0 || map.render_tile_zero == true)
                tiles.Add(base_tile);

            // add interior masks..
            if (material.use_internal_trim == true) {
                build_interior_trim_mask(map, x, y, base_tile, out mask);
                // A zero mask means no neighbour needs a border, so no overlay is looked up.
                if (mask > 0) {
                    material.GetTiles(TileBorderType.InternalTrim, (TileBorderMask)mask, tiles);
                }
            }

            // add exterior masks..
            foreach (TileMaterialSet test_material in external_trim_materials) {
                if (test_material.use_external_trim == false)
                    continue;

                // Only materials above this cell's layer trim onto it. Equal layers are skipped
                // too, so two materials on one layer never overlay each other.
                if (test_material.layer <= material.layer)
                    continue;

                // Here the mask marks neighbours made of the higher material, so the overlay
                // points toward them.
                build_exterior_trim_mask(map, x, y, test_material, out mask);
                if (mask > 0) {
                    test_material.GetTiles(TileBorderType.ExternalTrim, (TileBorderMask)mask, tiles);
                }
            }

            foreach (Tile t in tiles)
                list.Add(t.image);
            tiles.Clear();

        }

        /// <summary>
        /// Uses the same layering as the other overload, but the base tile is first resolved
        /// through its animation at this cell. Each collected tile that has an animation is then
        /// swapped for its current frame. A frame number missing from tiles adds no image.
        /// </summary>
        public void GetSpriteImages(TileMap map, int x, int y, UInt32 time,
                        ref List<SpriteImage> list) {

            // wipe out the given list
            list.Clear();

            UInt32 mask = 0;

            Tile base_tile;
            TileMaterialSet material;
            List<Tile> tiles = new List<Tile>();

            if (GetTile(map, x, y, time, out base_tile) == false)
                return;

            // is the base tile on a material?..
            if (String.IsNullOrEmpty(base_tile.material) ||
                materials.TryGetValue(base_tile.material, out material) == false) {
                if (base_tile.number != 0 || map.render_tile_zero == true) {
                    list.Add(base_tile.image);
                }
                return;
            }

            if (material.force_edge_tiles) {
                build_edge_mask(map, base_tile, x, y, out mask);
                material.GetTiles(TileBorderType.Edge, (TileBorderMask)mask, tiles);
            }
            else if (base_tile.number != 0 || map.render_tile_zero == true)
                tiles.Add(base_tile);

            // add interior masks..
            if (material.use_internal_trim == true) {
                build_interior_trim_mask(map, x, y, base_tile, out mask);
                if (mask > 0) {
                    material.GetTiles(TileBorderType.InternalTrim, (TileBorderMask)mask, tiles);
                }
            }

            // add exterior masks..
            foreach (TileMaterialSet test_material in external_trim_materials) {
                if (test_material.use_external_trim == false)
                    continue;

                if (test_material.layer <= material.layer)
                    continue;

                build_exterior_trim_mask(map, x, y, test_material, out mask);
                if (mask > 0) {
                    test_material.GetTiles(TileBorderType.ExternalTrim, (TileBorderMask)mask, tiles);
                }
            }

            if (tiles.Count > 0) {
                // amend the added tile, if it is animated!
                int anim_tile;
                TileAnimation anim;
                Tile t;

                foreach (Tile t2 in tiles) {
                    if (animations.TryGetValue(t2.number, out anim) == true) {
                        anim_tile = anim.GetTile(time, x, y);
                        if (GetTile(anim_tile, out t))
                            list.Add(t.image);
                    }
                    else
                        list.Add(t2.image);
                }

                tiles.Clear();
            }
        }


        /// <summary>
        /// Returns only the cell's single image, with no trim. The tile from GetTile is looked up
        /// in animations again, so a frame that is itself animated is resolved once more. If that
        /// frame number is missing from tiles, tile becomes null and the method returns false.
        /// </summary>
        public bool GetSpriteImage(TileMap map, int x, int y, UInt32 time, out SpriteImage image) {
            image = null;

            Tile tile;
            if (GetTile(map, x, y, time, out tile) == false)
                return false;
            if (tile.number == 0 && map.render_tile_zero == false)
                return false;

            TileAnimation animation;
            if (animations.TryGetValue(tile.number, out animation) == true) {
                // amend the added tile, if it is animated!
                int anim_tile = animation.GetTile(time, x, y);
                GetTile(anim_tile, out tile);
            }

            if (tile == null || tile.image == null)
                return false;

            image = tile.image;
            return true;
        }

        //--Tile Neighbot Trim Correction..

        public void EdgeCorrect(TileMap map, int x, int y) {
            int minx, miny, maxx, maxy;
            Tile tile;
            List<Tile> tile_list = new List<Tile>();

            minx = x - 1;
            miny = y - 1;
            maxx = x + 1;
            maxy = y + 1;

            for (x = minx; x <= maxx; x++) {
                for (y = miny; y <= maxy; y++) {
                    // An unknown number leaves tile null through TryGetValue, and the check below
                    // skips such cells.
                    GetTile(map, x, y, out tile);
                    UInt32 mask;

                    // if the tile is on a meterial
                    TileMaterialSet material;
                    if (tile != null && tile.border_type != TileBorderType.None &&
                        String.IsNullOrEmpty(tile.material) == false &&
                        materials.TryGetValue(tile.material, out material) == true) {

                        build_edge_mask(map, tile, x, y, out mask);
                        tile_list.Clear();
                        material.GetTiles(TileBorderType.Edge, (TileBorderMask)mask, tile_list);

                        // if we find one..
                        if (tile_list.Count > 0) {
                            // SetTile is given a Byte, so tile numbers used as edge tiles must fit
                            // in 0 to 255. Tiles filed by Initialize share their set's material
                            // and layer, so rewriting a cell mid-scan leaves later masks
                            // unchanged.
                            map.SetTile(x, y, (Byte)tile_list[0].number);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Applies the same correction to every cell of the map, column by column.
        /// </summary>
        public void EdgeCorrect(TileMap map) {
            int x, y, minx, miny, maxx, maxy;
            Tile tile;
            List<Tile> tile_list = new List<Tile>();

            minx = 0;
            miny = 0;
            maxx = map.width;
            maxy = map.height;

            for (x = minx; x < maxx; x++) {
                for (y = miny; y < maxy; y++) {
                    GetTile(map, x, y, out tile);
                    UInt32 mask;

                    // if the tile is on a meterial
                    TileMaterialSet material;
                    if (tile != null && tile.border_type != TileBorderType.None &&
                        String.IsNullOrEmpty(tile.material) == false &&
                        materials.TryGetValue(tile.material, out material) == true) {

                        build_edge_mask(map, tile, x, y, out mask);
                        tile_list.Clear();
                        material.GetTiles(TileBorderType.Edge, (TileBorderMask)mask, tile_list);

                        // if we find one..
                        if (tile_list.Count > 0) {
                            map.SetTile(x, y, (Byte)tile_list[0].number);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces each material tile with a random member of its alternates group, limited to
        /// material_name when that isn't empty. Each group includes the tile itself and only
        /// same-type, same-mask tiles, so a cell may keep its tile and never changes border type or
        /// mask.
        /// </summary>
        public void Randomize(TileMap map, string material_name) {
            int x, y, tile_number;
            Tile tile;
            TileMaterialSet material;
            List<Tile> alternates;

            bool filter = false;
            if (!String.IsNullOrEmpty(material_name))
                filter = true;

            for (y = 0; y < map.height; y++) {
                for (x = 0; x < map.width; x++) {
                    tile_number = map.GetTile(x, y);
                    // A number missing from tiles sets tile to null, so that cell is skipped.
                    tiles.TryGetValue(tile_number, out tile);
                    if (tile != null && !String.IsNullOrEmpty(tile.material)) {
                        if (filter) {
                            if (tile.material.Equals(material_name) == false)
                                continue;
                        }
                        if (materials.TryGetValue(tile.material, out material) == false)
                            continue;

                        if (material.alternates.TryGetValue(tile.number, out alternates) == false)
                            continue;

                        // The drawn value serves as an index into alternates and is then replaced
                        // by that alternate's number.
                        tile_number = Engine.random.RandSmall(0, alternates.Count);
                        map.SetTile(x, y, (Byte)alternates[tile_number].number);

                    }
                }
            }


        }
    }
}
