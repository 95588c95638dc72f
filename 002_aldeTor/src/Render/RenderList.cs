using System;
using System.Collections.Generic;

namespace aldeTor.Render
{
	/// <summary>
	/// Defines node sort order, by Z distance.
	/// </summary>
	public enum RenderListSortOrder
	{
		/// <summary>
		/// Greater Z sorting. From largest to smallest.
		/// </summary>
		GreaterZ,

		/// <summary>
		/// Lesser Z sorting. From smallest to largest.
		/// </summary>
		LesserZ
	}

	/// <summary>
	/// A 'list'-style render queue.
	/// </summary>
	public class RenderList
	{
		/// <summary>
		/// Custom render list identification name.
		/// </summary>
		public string name;

		/// <summary>
		/// The sort order.
		/// </summary>
		public RenderListSortOrder sortorder;

		/// <summary>
		/// The collection of nodes in the list.
		/// </summary>
		public List<RenderListNode> nodes;

		/// <summary>
		/// Whether or not render properties should be (de)activated by default.
		/// </summary>
		public bool default_accept;

		/// <summary>
		/// List of render properties to (de)activate when defaults are not accepted...
		/// </summary>
		public Dictionary<string, bool> accept_properties;

		/// <summary>
		/// List of render properties to (de)activate when defaults are accepted...
		/// </summary>
		public Dictionary<string, bool> reject_properties;

		/// <summary>
		/// Number of nodes in the list.
		/// </summary>
		public int total_nodes;

		/// <summary>
		/// Number of active nodes in the list.
		/// </summary>
		public int active_nodes;

		/// <summary>
		/// Comparer for nodes.
		/// Will be initialized within Sort operation.
		/// </summary>
		private RenderListNodeComparer comparer;

		/// <summary>
		/// CTOR
		/// </summary>
		public RenderList()
		{
			name = "render_list";
			nodes = new List<RenderListNode>();
			sortorder = RenderListSortOrder.GreaterZ;
			accept_properties = new Dictionary<string, bool>();
			reject_properties = new Dictionary<string, bool>();
			total_nodes = 0;
			active_nodes = 0;

			sortorder = RenderListSortOrder.GreaterZ;
		}


		/// <summary>
		/// Returns a whether or not a certain RenderObject should be accepted by this list.
		/// Render properties are typical RenderProperties value fields, the acceptance criteria in this list.
		/// </summary>
		/// <param name="rp"></param>
		/// <returns></returns>
		public bool CheckRenderProperties(RenderProperties rp)
		{
			bool val;

			System.Reflection.FieldInfo fieldInfo;
			System.Type renderprops_type = typeof(RenderProperties);

			// Reject entries are checked first, so a reject match returns false even when an
			// accept entry would also match. Keys that don't name a public bool field of
			// RenderProperties are ignored.
			foreach (KeyValuePair<string, bool> reject_val in this.reject_properties)
			{
				fieldInfo = renderprops_type.GetField(reject_val.Key);

				if (fieldInfo == null)
					continue;

				if (fieldInfo.FieldType != typeof(Boolean))
					continue;

				val = (bool)fieldInfo.GetValue(rp);

				if (val == reject_val.Value)
					return false;
			}

			// The first accept match wins. If nothing matches, including when both dictionaries
			// are empty, default_accept decides.
			foreach (KeyValuePair<string, bool> accept_val in this.accept_properties)
			{
				fieldInfo = renderprops_type.GetField(accept_val.Key);

				if (fieldInfo == null)
					continue;

				if (fieldInfo.FieldType != typeof(Boolean))
					continue;

				val = (bool)fieldInfo.GetValue(rp);

				if (val == accept_val.Value)
					return true;
			}

			return this.default_accept;

		}


		/// <summary>
		/// Sets up the comparer to use for sorting.
		/// </summary>
		private void SetupComparer()
		{
			switch (this.sortorder)
			{
				case RenderListSortOrder.GreaterZ:
					comparer = new RenderListNodeComparerGreaterZ();
					break;
				case RenderListSortOrder.LesserZ:
					comparer = new RenderListNodeComparerLesserZ();
					break;
			}
		}


		/// <summary>
		/// Sort and cull the nodes within the list.
		/// </summary>
		public void SortAndCull(aldeTor.GameObjects.CameraObject camera)
		{
			RenderListNode node;

			// cull
			for( int i = 0; i < this.active_nodes; i++ )
			{
				node = this.nodes[i];

				// initialize
				node.culled = false;

				// Floor changes the stored center, so the snapped position is also what Render
				// draws.
				if (camera.force_int_trans)
					node.center.Floor();

				camera.view_matrix.Mult(node.center, ref node.cam_pos);

				if (!node.culled)
				{
					if (node.type == RenderListNodeType.Sprite)
					{
						// Only sprites are culled. Text is never culled here, and tile maps get a
						// render box instead of a cull test.
						node.culled = camera.CullTest(node.cam_pos, node.cull_radius);
					}
					else if (node.type == RenderListNodeType.TileMap)
					{
						camera.ComputeTileMapRenderBox(node, ref node.tilemap_render_box);
					}
				}
			}

			// The comparer is built on the first sort only, so a later change to sortorder is not
			// picked up.
			if (comparer == null)
				this.SetupComparer();

			// Only the active range is sorted. Entries past active_nodes are spare storage for
			// Add.
			this.nodes.Sort(0, active_nodes, comparer);
		}


		public void Clear()
		{
			// Node objects are kept for reuse by Add. Purge is what drops them.
			active_nodes = 0;
		}


		public void Purge()
		{
			active_nodes = 0;
			total_nodes = 0;
			nodes.Clear();
		}


		/// <summary>
		/// Adds a render object to the list.
		/// Only node-relevent information is copied from the render object to the node.
		/// Hence, the render object passed does not need to be persistant after the 
		/// list has been rendered, as long as assets within the object are persistant...
		/// </summary>
		/// <param name="render_object"></param>
		public bool Add(GameObjects.RenderObject render_object)
		{
			// Nodes up to total_nodes are reused, and a new one is allocated only when all of them
			// are active, so total_nodes stays equal to nodes.Count.
			bool added = true;

			// get new node, add it if we need more than active count
			if (active_nodes >= total_nodes)
			{
				this.nodes.Add(new RenderListNode());
				total_nodes++;
			}


			// setup node from target.
			this.nodes[active_nodes].Setup(render_object);
			active_nodes++;


			return added;
		}


		private void drawtilemap(RenderListNode node)
		{
			TileMapRenderBox rbox = node.tilemap_render_box;
			aldeTor.Assets.TileMapAsset tilemap = node.tilemap;
			RenderListNodePersistantData data = null;

			if (tilemap == null)
				return;

			// Per-node persistent data holds the quad batch between frames, so tile quads are
			// rebuilt only when the render box changes or force_redraw is set.
			Engine.render.renderlistnode_data_store.GetData(node, out data);
			Engine.render.counters.tilemaps++;

			// only rebuild if the render box changes...
			if (node.force_redraw || rbox.Compare(data.prev_renderbox) == false)
			{
				// The box is saved before rebuilding so the next frame compares against it. Quad
				// capacity only grows: a 20 x 12 box needs 240 quads, and a smaller box later
				// reuses that batch.
				data.prev_renderbox.Set(rbox);

				// make sure we have enough quads to draw the render box
				if (data.quad_batch.max_quads < rbox.width * rbox.height)
					data.quad_batch.SetMaxQuads(rbox.width * rbox.height);

				data.quad_batch.SetSpriteSheet(node.spritesheet);
				data.quad_batch.Clear();
				// With a lookup sheet, tiles are resolved through it using node.time. Without one,
				// map values are used directly.
				if (node.tilelookup_sheet != null)
					data.quad_batch.AddTileMap(node.time, tilemap.map, node.tilelookup_sheet, rbox.start_x, rbox.start_y, rbox.width, rbox.height, rbox.center);
				else
					data.quad_batch.AddTileMap(tilemap.map, rbox.start_x, rbox.start_y, rbox.width, rbox.height, rbox.center);
				
				Engine.render.counters.tilemap_rebuilds++;
			}

			data.quad_batch.Draw();
		}


		/// <summary>
		/// Executes the renderlist.
		/// </summary>
		public void Render()
		{
			// clear sprite batch
			Engine.render.sprite_batch.Clear();

			RenderListNode node;

			// loop through nodes and draw them all...
			for (int i = 0; i < this.active_nodes; i++)
			{
				node = this.nodes[i];

				// The culled flags come from the last SortAndCull, so that must run before Render.
				if (node.culled)
					continue;

				if (node.type == RenderListNodeType.Sprite)
				{
					Engine.render.sprite_batch.SetSpriteSheet(node.spritesheet);
					Engine.render.sprite_batch.AddSprite(
						node.image.colomn,
						node.image.row,
						node.image.flip_x,
						node.image.flip_y,
						node.center
					);
				}
				else if (node.type == RenderListNodeType.Text)
				{
					Engine.render.sprite_batch.SetSpriteSheet(node.fontsheet);
					Engine.render.sprite_batch.AddText(
						node.text,
						node.justification.horz,
						node.center
					);
				}
				else if (node.type == RenderListNodeType.TileMap)
				{
					Engine.render.sprite_batch.SetSpriteSheet(null);

					drawtilemap(node);
				}



			}

			// the last batch need to be drawn for the renderlist,
			// since transient batches might be flushed too late...
			Engine.render.sprite_batch.Draw();
			// The batch is left empty and without a sheet, so nothing carries into the next list.
			Engine.render.sprite_batch.Clear();
			Engine.render.sprite_batch.SetSpriteSheet(null);
		}


	}
}
