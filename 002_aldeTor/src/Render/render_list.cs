/*
 * Holds the data the renderer works from. RenderListNode is a per-frame snapshot of a sprite, tile
 * map or text object filled by Setup. The comparers order those nodes by culled state and
 * camera-space position. RenderLayer routes render objects into its named render lists and lights
 * into named light groups. RenderListNodePersistantDataStore keeps per-object data, such as a tile
 * map's quad batch, across frames keyed by object id; it stamps each entry with the current GPU
 * frame id on use and disposes entries not used in the current frame when Clean runs.
 * BuildPointLightShadMap2d marches rays from a 2D point light through a tile map to fill a
 * byte-per-ray shadow distance table.
 */
using System;
using System.Collections.Generic;
using aldeTor;
using aldeTor.GameObjects;
using aldeTor.Helpers;
using aldeTor.Mathematics;
using aldeTor.Assets;

using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace aldeTor.Render
{
	/// <summary>
	/// Resolution ordered by width, then by height, so 1280x720 sorts before 1280x1024, and both
	/// sort before 1920x1080. ToString prints the same values in that form.
	/// </summary>
	public class DisplayMode : IComparable<DisplayMode>
	{
		public int width;
		public int height;

		public DisplayMode(int w, int h)
		{
			width = w;
			height = h;
		}

		public override string ToString()
		{
			return width.ToString() + "x" + height.ToString();
		}

		public int CompareTo(DisplayMode mode)
		{
			if (mode == null) return 0;

			int c = width.CompareTo(mode.width);
			if (c == 0) c = height.CompareTo(mode.height);
			return c;
		}
	}

    public class RenderProperties
    {
        public bool blend;
        public bool light3d;
        public bool light2d;
        public bool shadow_cast;
        public bool shadow_recieve;
        public bool texture0;
        public bool normalmap;
        public bool specmap;
		public bool vert_colors;

        public bool normals;
        public bool tangents;
        public bool skeleton_anim;

        public RenderProperties()
        {
        }

        /// <summary>
        /// MemberwiseClone copies every bool flag, so changing the clone leaves this instance
        /// unchanged.
        /// </summary>
        public RenderProperties Clone()
        {
            return (RenderProperties)MemberwiseClone();
        }

        /// <summary>
        /// Copies only shadow_cast from src; the other flags of this instance keep their values.
        /// </summary>
        public void Set(RenderProperties src)
        {
            shadow_cast = src.shadow_cast;
        }
    }

    public class TileMapRenderBox
    {
		public Vec3 center;
        public int start_x;
        public int start_y;
        public int width;
        public int height;

		public TileMapRenderBox()
		{
			center = new Vec3();
		}

        /// <summary>
        /// Equal when start_x, start_y, width and height all match; center is not compared.
        /// </summary>
        public bool Compare(TileMapRenderBox b)
        {
            if (b.start_x != start_x || b.start_y != start_y || b.width != width || b.height != height) return false;
            return true;
        }

        /// <summary>
        /// Copies the same four values that Compare checks and leaves center as it is.
        /// </summary>
        public void Set(TileMapRenderBox src)
        {
            start_x = src.start_x;
            start_y = src.start_y;
            width = src.width;
            height = src.height;
        }
    }

    public class RenderListNodeComparer : IComparer<RenderListNode>
    {
        public virtual int Compare(RenderListNode x, RenderListNode y) { return 0; }
    }

    /// <summary>
    /// Sorts culled nodes after unculled ones. Unculled nodes then go by camera-space z from larger
    /// to smaller, then y from smaller to larger, then x from larger to smaller. Example: unculled
    /// nodes at z 5 and z 2 come out 5 then 2, and a culled node at z 9 comes after both.
    /// </summary>
    public class RenderListNodeComparerGreaterZ : RenderListNodeComparer
    {
        public override int Compare(RenderListNode x, RenderListNode y)
        {
			if (x.culled != y.culled)
			{
				if (x.culled) return 1;
				if (y.culled) return -1;
			}

            if (x.cam_pos.z > y.cam_pos.z) return -1;
            else if (x.cam_pos.z < y.cam_pos.z) return 1;
			else if (x.cam_pos.y < y.cam_pos.y) return -1;
			else if (x.cam_pos.y > y.cam_pos.y) return 1;
			else if (x.cam_pos.x < y.cam_pos.x) return 1;
			else if (x.cam_pos.x > y.cam_pos.x) return -1;
			return 0;
        }
    }

    /// <summary>
    /// Reverse of the greater-z order for unculled nodes: z from smaller to larger, then y from
    /// larger to smaller, then x from smaller to larger. Culled nodes still sort last.
    /// </summary>
    public class RenderListNodeComparerLesserZ : RenderListNodeComparer
    {
		public override int Compare(RenderListNode x, RenderListNode y)
		{
			if (x.culled != y.culled)
			{
				if (x.culled) return 1;
				if (y.culled) return -1;
			}

			if (x.cam_pos.z > y.cam_pos.z) return 1;
			else if (x.cam_pos.z < y.cam_pos.z) return -1;
			else if (x.cam_pos.y < y.cam_pos.y) return 1;
			else if (x.cam_pos.y > y.cam_pos.y) return -1;
			else if (x.cam_pos.x > y.cam_pos.x) return 1;
			else if (x.cam_pos.x < y.cam_pos.x) return -1;
			return 0;
		}
    }

    /// <summary>
    /// Snapshot of one render object for a frame. Setup copies the fields the renderer needs, and
    /// type records which group of fields (sprite, tile map or text) was filled.
    /// </summary>
    public class RenderListNode
    {
        public uint object_id;
        public RenderListNodeType type;
        public RenderProperties render_properties;

        public bool culled;
        public Vec3 cam_pos;
        public float cull_radius;

		public Vec3 center;

        public SpriteImage image;
        public string text;
        public SpriteSheetAsset spritesheet;
        public FontSheetAsset fontsheet;
        public TileMapAsset tilemap;
        public TileMapRenderBox tilemap_render_box;
        public TilePropertiesSheetAsset tileproperties_sheet;
        public TileLookupSheetAsset tilelookup_sheet;
        public bool force_redraw;
        public bool use_tile_animations;
        public bool draw_tile_borders;
        public uint time;
        public TextJustification justification;

		/// <summary>
		/// image and justification are created once here; Setup fills them with Set rather than
		/// replacing them.
		/// </summary>
		public RenderListNode()
		{
			culled = false;
			cam_pos = new Vec3();
			center = new Vec3();
			cull_radius = 0.0f;
			tilemap_render_box = new TileMapRenderBox();

			render_properties = new RenderProperties();
			image = new SpriteImage();
			justification = new TextJustification();
		}

		/// <summary>
		/// Copies the common fields, then dispatches on the runtime type to fill the type-specific
		/// ones. An object of none of the three types leaves type and the type-specific fields as
		/// they were.
		/// </summary>
		public void Setup(RenderObject obj)
        {
            object_id = obj.id;
            render_properties.Set(obj.render_properties);
			center.Set(obj.center);
            cull_radius = obj.cull_radius;
            time = obj.total_time;

            if (obj is SpriteObject)
            {
                Setup((SpriteObject)obj);
            }
            else if (obj is TileMapObject)
            {
                Setup((TileMapObject)obj);
            }
            else if (obj is TextObject)
            {
                Setup((TextObject)obj);
            }
        }

        public void Setup(SpriteObject sprite)
        {
            type = RenderListNodeType.Sprite;
            image.Set(sprite.image);
            spritesheet = sprite.spritesheet_asset;
        }

        public void Setup(TileMapObject tilemap)
        {
            type = RenderListNodeType.TileMap;
            this.tilemap = tilemap.tilemap_asset;
            spritesheet = tilemap.spritesheet_asset;
            tileproperties_sheet = tilemap.tileproperties_sheet_asset;
            tilelookup_sheet = tilemap.tilelookup_sheet_asset;
            force_redraw = tilemap.force_redraw;
			draw_tile_borders = tilemap.draw_tile_borders;
			use_tile_animations = tilemap.use_tile_animations;
        }

        public void Setup(TextObject text)
        {
            type = RenderListNodeType.Text;
            fontsheet = text.fontsheet_asset;
            justification.Set(text.justification);
            this.text = text.text;
        }

		/// <summary>
		/// Scratch vectors shared by every BuildPointLightShadMap2d call through these static
		/// fields, so that method must not run on two threads at once.
		/// </summary>
		static Vec3 test = new Vec3(0.0f);
		static Vec3 dir = new Vec3(0.0f);
		static Vec3 offset = new Vec3(0.0f);
		static Vec3 tile_offset = new Vec3(0.0f);

		/// <summary>
		/// Converts a point to tile coordinates on this node's tile map, treating center as the
		/// map's lowest x,y corner. The map spans center.x up to center.x + map width *
		/// sprite_width, and likewise in y. Example: center.x 100, sprite_width 16 and a map width
		/// of 10 span 100 up to 260, and point.x 140 gives x = 40 / 16 = 2. A point outside the
		/// span is clamped to the first or last column or row, and the method returns false. It
		/// also returns false, with 0, 0, when the node has no tile map or sprite sheet.
		/// </summary>
		public bool GetMapCoords(Vec3 point, out int x, out int y)
		{
			float map_x, map_y, map_width, map_height;
			bool res = false;
			x = 0; y = 0;

			if (tilemap == null || spritesheet == null) return false;
			
			map_x = center.x;
            map_width = tilemap.map.width * spritesheet.sprite_width;
			map_width += map_x;
			map_y = center.y;
            map_height = tilemap.map.height * spritesheet.sprite_height;
			map_height += map_y;
			res = true;

			if (point.x < map_x)
			{
				x = 0;
				res = false;
			}
			else if (point.x >= map_width)
			{
				x = tilemap.map.width - 1;
				res = false;
			}
			else
			{
				x = (int)((point.x - map_x) / spritesheet.sprite_width);
			}

			if (point.y < map_y)
			{
				y = 0;
				res = false;
			}
			else if (point.y >= map_height)
			{
				y = tilemap.map.height - 1;
				res = false;
			}
			else
			{
				y = (int)((point.y - map_y) / spritesheet.sprite_height);
			}

			return res;
		}

		// casts some rays (360 degrees, 2*pi radians), that start at the center of a point light (light_node.x, light_node.y), and gets distance to
		// where the ray meets the falloff of the point light (light_node.falloff_radius) or the first map tile where tile_props.block_light == true.
		// Iterate over the tiles that the ray meets to quickly determine the result. Store a distance value in output[] for each ray that was cast.
		public static void BuildPointLightShadMap2d(LightGroupNode light_node, RenderListNode map_node, byte[] output)
		{
			float angle=0, radian_dif, distance, part_distance, dist_x, dist_y;
			int map_x, map_y, i, output_count;
			SpriteSheetAsset sheet = null;
			TilePropertiesSheetAsset tile_props = null;
			TileProperties tile_prop = null;
			TileMapAsset tilemap = null;
			byte t;
			float map_center_x, map_center_y;

			output_count = output.GetLength(0);
			// Dividing by count - 1 makes the first ray (angle 0) and the last ray (2*pi) point
			// the same way. Example: 256 entries give a step of 2*pi / 255.
			radian_dif = 6.2831855f / (float)(output_count-1);

			// Every entry starts at 255, the value for a ray that reaches the full falloff radius.
			// If the node lacks a sprite sheet, tile map or tile properties, the table is returned
			// as all 255.
			ArrayHelpers.PopulateArray<byte>(output, 0xff);
			sheet = map_node.spritesheet;
			if (sheet == null) return;
			tilemap = map_node.tilemap;
			if (tilemap == null) return;
			tile_props = map_node.tileproperties_sheet;
			if (tile_props == null) return;

			map_center_x = map_node.center.x; 
			map_center_y = map_node.center.y;

			for (i = 0; i < output_count; i++)
			{
				dir.x = (float)Math.Cos(angle);
				dir.y = (float)Math.Sin(angle);
				test.Set(light_node.position);
				distance = 0.0f;
				while (distance < light_node.falloff_radius)
				{
					offset.x = test.x - map_center_x;
					offset.y = test.y - map_center_y;
					// Floor rather than a cast, so points left of or below the map origin land on
					// negative tile indices instead of tile 0.
					map_x = (int)Math.Floor(offset.x / sheet.sprite_width);
					map_y = (int)Math.Floor(offset.y / sheet.sprite_height);
					t = tilemap.map.GetTile(map_x, map_y);
					tile_prop = null;
					tile_props.GetTileProperties(t, out tile_prop);
					// A tile without properties stops the ray just like one with block_light set.
					if (tile_prop == null || tile_prop.block_light)
					{
						break;
					}

					// Position inside the current tile, from 0 up to the tile size.
					tile_offset.x = offset.x - (map_x * sheet.sprite_width);
					tile_offset.y = offset.y - (map_y * sheet.sprite_height);

					if (dir.x > 0)
					{
						// Distance along the ray to the next vertical tile edge, plus 0.01 so the
						// step lands just inside the next tile instead of on the edge. Example:
						// sprite_width 16, tile_offset.x 4 and dir.x 1 give (16 - 4 + 0.01) / 1 =
						// 12.01.
						dist_x = (sheet.sprite_width - tile_offset.x + 0.01f) / dir.x;
					}
					else if (dir.x < 0)
					{
						dist_x = -(tile_offset.x + 0.01f) / dir.x;
					}
					else
					{
						// A ray parallel to this axis never crosses its edges, so the full radius
						// stands in and the other axis decides the step.
						dist_x = light_node.falloff_radius;
					}

					if (dir.y > 0)
					{
						dist_y = (sheet.sprite_height - tile_offset.y + 0.01f) / dir.y;
					}
					else if (dir.y < 0)
					{
						dist_y = -(tile_offset.y + 0.01f) / dir.y;
					}
					else
					{
						dist_y = light_node.falloff_radius;
					}

					// The nearer edge decides the step, so the march visits each tile the ray
					// crosses, in order.
					if (dist_x < dist_y)
					{
						part_distance = dist_x;
					}
					else
					{
						part_distance = dist_y;
					}

					test.AddMult(dir, part_distance);
					distance += part_distance;
				}
				// The last step can run past the radius, so the normalized distance is clamped to
				// 0..1 before scaling to 0..255. Example: falloff 100 and a block after 50 give
				// 0.5, then 127.5, stored as 127.
				distance /= light_node.falloff_radius;
				distance = Math.Max(distance, 0.0f);
				distance = Math.Min(distance, 1.0f);
				distance *= 255.0f;
				// Keeps the smaller of the new and the existing value.
				if ((byte)distance < output[i]) output[i] = (byte)distance;
				angle += radian_dif;
			}
			angle = 0.0f;
		}
	}

	/// <summary>
	/// Per-object data kept across frames. Only tile map nodes get a previous render box and a quad
	/// batch; other node types leave both null, which Dispose allows for.
	/// </summary>
	public class RenderListNodePersistantData
	{
		public uint last_used_render_frame_id;
		public TileMapRenderBox prev_renderbox;
		public QuadBatch quad_batch;

		public RenderListNodePersistantData(RenderListNode node)
		{
			switch (node.type)
			{
				case RenderListNodeType.TileMap:
				{
					prev_renderbox = new TileMapRenderBox();
					quad_batch = new QuadBatch();
					quad_batch.InitForSprites(32);
					break;
				}
			}
		}

		public void Dispose()
		{
			if (quad_batch != null) quad_batch.Dispose();
		}
	}

	public class RenderListNodePersistantDataStore
	{
		Dictionary<uint, RenderListNodePersistantData> store;
		List<uint> dead;

		public RenderListNodePersistantDataStore()
		{
			store = new Dictionary<uint, RenderListNodePersistantData>();
			dead = new List<uint>();
		}

		/// <summary>
		/// Returns the existing entry for node.object_id, or creates one from this node, and marks
		/// it used in the current GPU frame. It returns true on both paths. What an entry holds is
		/// fixed by the node type seen at creation, so a later node with the same id but another
		/// type receives the earlier data.
		/// </summary>
		public bool GetData(RenderListNode node, out RenderListNodePersistantData data)
		{
			if (!store.TryGetValue(node.object_id, out data))
			{
				data = new RenderListNodePersistantData(node);
				store[node.object_id] = data;
			}
			data.last_used_render_frame_id = Engine.render.gpu_frame.id;

			return true;
		}

		/// <summary>
		/// Disposes and drops every entry not marked by GetData during the current GPU frame, so
		/// GetData must be called for each node still drawn before Clean runs in that frame. Ids
		/// are collected into dead first because removing from the dictionary while enumerating it
		/// would throw.
		/// </summary>
		public void Clean()
		{
			uint frame_id = Engine.render.gpu_frame.id;
			foreach (KeyValuePair<uint, RenderListNodePersistantData> pair in store)
			{
				if (pair.Value.last_used_render_frame_id < frame_id) dead.Add(pair.Key);
			}
			foreach (uint dead_object_id in dead)
			{
				store[dead_object_id].Dispose();
				store.Remove(dead_object_id);
			}
			dead.Clear();
		}

		/// <summary>
		/// Disposes and drops every entry, whenever it was last used.
		/// </summary>
		public void Purge()
		{
			foreach (KeyValuePair<uint, RenderListNodePersistantData> pair in store)
			{
				pair.Value.Dispose();
			}
			store.Clear();
			dead.Clear();
		}
	}

	public class RenderOptions_Deferred2d
	{
		public float lightscale;
		public string normals_rendertarget;
		public string normals_surface;

		public RenderOptions_Deferred2d()
		{
			lightscale = 4.0f;
		}
	}

    /// <summary>
    /// A named layer with its own cameras, render lists and light groups. camera refers to
    /// ortho_cam or proj_cam and starts as ortho_cam.
    /// </summary>
    public class RenderLayer
    {
        public string name;
        public CameraObject camera { get; private set; }
        public OrthoCameraObject ortho_cam;
        public ProjCameraObject proj_cam;
        public Dictionary<string, RenderList> render_lists;
        public Dictionary<string, LightGroup> light_groups;
        public Shader.PostFxSettings postfx_settings;
        public TextureAsset pallete;
		public RenderOptions_Deferred2d deferred2d_options;

        public RenderLayer()
        {
            name = "render_layer";
            render_lists = new Dictionary<string, RenderList>();
            postfx_settings = new Shader.PostFxSettings();
            light_groups = new Dictionary<string, LightGroup>();
            ortho_cam = new OrthoCameraObject();
            proj_cam = new ProjCameraObject();
            camera = ortho_cam;
			deferred2d_options = new RenderOptions_Deferred2d();
        }

        /// <summary>
        /// Clear and Purge pass the call on to every render list and light group; the dictionaries
        /// keep their entries.
        /// </summary>
        public void Clear()
        {
            foreach (KeyValuePair<string, RenderList> pair in render_lists)
            {
                pair.Value.Clear();
            }

            foreach (KeyValuePair<string, LightGroup> pair in light_groups)
            {
                pair.Value.Clear();
            }
        }

		public void Purge()
		{
			foreach (KeyValuePair<string, RenderList> pair in render_lists)
			{
				pair.Value.Purge();
			}

			foreach (KeyValuePair<string, LightGroup> pair in light_groups)
			{
				pair.Value.Purge();
			}
		}

        /// <summary>
        /// The first Add of an object decides which lists accept it through their
        /// CheckRenderProperties and caches those names on the object. Later Adds reuse the cached
        /// names without checking again, so render lists added afterwards or changed render
        /// properties do not change where the object goes.
        /// </summary>
        public void Add(RenderObject render_object)
        {
            if (render_object.render_lists == null)
            {
                render_object.render_lists = new List<string>();

                foreach (KeyValuePair<string, RenderList> pair in render_lists)
                {
                    if (pair.Value.CheckRenderProperties(render_object.render_properties))
                    {
                        render_object.render_lists.Add(pair.Key);
                    }
                }
            }

            foreach (string list_name in render_object.render_lists)
            {
                render_lists[list_name].Add(render_object);
            }
        }

        /// <summary>
        /// Light groups are created on first use and named after the light's light_group.
        /// </summary>
        public void Add(LightObject light_object)
        {
            LightGroup lgroup = null;
            if (!light_groups.TryGetValue(light_object.light_group, out lgroup))
            {
                lgroup = new LightGroup();
                lgroup.name = light_object.light_group;
                light_groups[lgroup.name] = lgroup;
            }

            lgroup.Add(light_object);
        }

        /// <summary>
        /// Only ortho and projection cameras are recognised; any other camera type leaves the
        /// layer's camera unchanged. camera is pointed at the layer's own instance, not at
        /// camera_object.
        /// </summary>
        public void SetCamera(CameraObject camera_object)
        {
            if (camera_object is OrthoCameraObject)
            {
                camera_object.Copy(ortho_cam);
                camera = ortho_cam;
            }
            else if (camera_object is ProjCameraObject)
            {
                camera_object.Copy(proj_cam);
                camera = proj_cam;
            }
        }

        public void SetPostFxSettings(Shader.PostFxSettings src)
        {
            postfx_settings.Set(src);
        }

        public void SetPallete(TextureAsset pallete)
        {
            this.pallete = pallete;
        }
    }
}
