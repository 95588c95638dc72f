/*
 * Collects quads in a CPU-side array of interleaved vertex floats, uploads them to OpenGL buffers
 * through OpenTK, and draws them with one indexed triangle call. Init or InitForSprites must run
 * first: it records the attribute layout, creates the vertex array and both buffers, and sizes the
 * arrays. Each Add method asks CheckSpace for room, writes four vertices at the next free slot,
 * bumps the counters and marks the batch uncommitted. Draw uploads only when the data changed,
 * binds the texture if one is set, issues the draw, updates the engine counters and optionally
 * clears. The sprite, text and tile map helpers take positions and UVs from the current sprite
 * sheet and walk a shared scratch vector as a cursor.
 */
using System;
using System.Linq;

namespace aldeTor.Render
{
    public class QuadBatch
    {
        const int VERTS_PER_QUAD = 4;
        /// <summary>
        /// Six indices describe the two triangles of each quad; the pattern is built in
        /// hw_setmaxquads.
        /// </summary>
        const int INDICES_PER_QUAD = 6;
                
        /// <summary>
        /// Vertices and indices written since the last Clear; they grow by 4 and 6 per quad.
        /// CommitData uploads this much, and Draw renders current_indices indices. Both are public,
        /// so a caller can set current_indices directly, as SpriteBatch does.
        /// </summary>
        public int current_verts;
        public int current_indices;

        /// <summary>
        /// Interleaved vertex floats, floats_per_vert per vertex and four vertices per quad, sized
        /// for max_quads.
        /// </summary>
        float[] verts;
        /// <summary>
        /// Rebuilt for the full capacity by hw_setmaxquads. Entries are ushort, so they hold vertex
        /// numbers up to 65535, which covers 16384 quads.
        /// </summary>
        ushort[] indices;

        int vao;  // vertex array object
        int vbo;  // vertex buffer object
        int vio;  // vertex indices object

        // using a bunch of ints instead of a Vertex class kind of
        // contradicts object oriented programming, but it avoids
        // needing to call opengl to tell it the strides every Draw()
        //
        // in return you have to call opengl to tell it the strides every Init()
        
        int floats_per_vert;
        /// <summary>
        /// Bytes per vertex, passed as the stride of every attribute pointer.
        /// </summary>
        int vert_stride;
        int vert_attr_count;
        /// <summary>
        /// Shader locations and float counts per attribute, copied from Init's arguments; entry i
        /// of both arrays describes the same attribute.
        /// </summary>
        int[] floats_per_vert_attr;
        int[] vert_attr_indices;
        
        /// <summary>
        /// Capacity in quads; it is set only through SetMaxQuads, which turns zero or negative into
        /// 64.
        /// </summary>
        public int max_quads { get; private set; }
        /// <summary>
        /// Quads added since the last Clear. Draw does nothing while it is zero, and CheckSpace
        /// compares it with max_quads.
        /// </summary>
        public int current_quads;
        /// <summary>
        /// Policy flags read by CheckSpace, Draw and SetSpriteSheet. auto_draw flushes a full batch
        /// or one about to switch sheets, auto_grow doubles capacity when auto_draw is off, and
        /// auto_clear empties the batch after each Draw.
        /// </summary>
        public bool auto_grow;
        public bool auto_draw;
        public bool auto_clear;
        /// <summary>
        /// False whenever the CPU arrays changed since the last upload; Draw uploads first when it
        /// is false.
        /// </summary>
        bool committed;


        // for back-ends that require a single SpriteSheet
        Assets.SpriteSheetAsset sprite_sheet;

        // for back-ends that require a single texture
        Assets.TextureAsset texture;

        // used when the caller doesn't have a vec3 ready to pass in
        Mathematics.Vec3 scratch;

        /// <summary>
        /// Creates no GL objects or arrays; Init must run before any Add or Draw, because verts is
        /// still null.
        /// </summary>
        public QuadBatch()
        {
            this.sprite_sheet = null;
            this.texture = null;
            this.committed = false;

            this.scratch = new Mathematics.Vec3();
        }

        /// <summary>
        /// Binds the vertex array, unbinds both buffer targets, then unbinds the vertex array and
        /// deletes it and both buffers.
        /// </summary>
        void hw_dispose()
        {
            OpenTK.Graphics.OpenGL.GL.BindVertexArray(vao);

            OpenTK.Graphics.OpenGL.GL.BindBuffer(OpenTK.Graphics.OpenGL.BufferTarget.ArrayBuffer, 0);
            OpenTK.Graphics.OpenGL.GL.BindBuffer(OpenTK.Graphics.OpenGL.BufferTarget.ElementArrayBuffer, 0);

            OpenTK.Graphics.OpenGL.GL.BindVertexArray(0);
            OpenTK.Graphics.OpenGL.GL.DeleteVertexArrays(1, ref vao);

            OpenTK.Graphics.OpenGL.GL.DeleteBuffers(1, ref vbo);
            OpenTK.Graphics.OpenGL.GL.DeleteBuffers(1, ref vio);
        }

        /// <summary>
        /// Copies the layout arrays so later changes by the caller don't alter this batch, and sums
        /// the float counts into floats_per_vert. It then creates the vertex array with each
        /// attribute enabled, generates both buffers and allocates the CPU arrays through
        /// SetMaxQuads. Example: the sprite layout {3, 2} gives 5 floats per vertex and a 20-byte
        /// stride.
        /// </summary>
        void hw_init(int max_quads, int[] vert_attr_indices, int[] floats_per_attr)
        {
            int i;

            this.sprite_sheet = null;
            this.texture = null;

            this.vert_attr_indices = (int[])vert_attr_indices.Clone();
            this.floats_per_vert_attr = (int[])floats_per_attr.Clone();

            // The attribute count comes from the index array, so floats_per_attr needs at least
            // this many entries.
            this.vert_attr_count = vert_attr_indices.GetLength(0);
            this.floats_per_vert = 0;
            for (i = 0; i < this.vert_attr_count; i++)
                this.floats_per_vert += this.floats_per_vert_attr[i];
            // Four bytes per float.
            this.vert_stride = this.floats_per_vert * 4;

            OpenTK.Graphics.OpenGL.GL.GenVertexArrays(1, out vao);
            // Attribute enables are stored in the bound vertex array, so they must follow this
            // bind.
            OpenTK.Graphics.OpenGL.GL.BindVertexArray(vao);

            // enable vertex attributes
            for (i = 0; i < this.vert_attr_count; i++)
                OpenTK.Graphics.OpenGL.GL.EnableVertexAttribArray(vert_attr_indices[i]);

            // generate buffers
            OpenTK.Graphics.OpenGL.GL.GenBuffers(1, out vbo);
            OpenTK.Graphics.OpenGL.GL.GenBuffers(1, out vio);

            // allocate data
            SetMaxQuads(max_quads);
        }

        /// <summary>
        /// Reallocates both arrays for a new capacity. The vertex data of quads already added is
        /// copied over, so growing keeps them. The index array is rebuilt from scratch because its
        /// contents depend only on capacity.
        /// </summary>
        void hw_setmaxquads(int max_quads)
        {
            int i,index_start, vert_start;

            // A zero or negative capacity falls back to 64 quads, so the arrays are never empty.
            if (max_quads <= 0)
                max_quads = 64; // allocate some stuff

            this.max_quads = max_quads;            

            float[] new_verts = new float[VERTS_PER_QUAD * max_quads * floats_per_vert];
            this.indices = new ushort[max_quads * INDICES_PER_QUAD];

            if (this.verts != null && this.current_quads > 0)
            {
                // BlockCopy counts bytes, hence the sizeof(float) factor: 3 quads of 5-float
                // vertices copy 3 * 4 * 5 * 4 = 240 bytes.
                Buffer.BlockCopy(this.verts, 0, new_verts, 0, this.current_quads * VERTS_PER_QUAD * floats_per_vert * sizeof(float));
            }
            this.verts = new_verts;

            // Quad i uses vertices 4i to 4i+3 as triangles (0,1,2) and (3,2,1). With the corner
            // order the Add methods write (top-left, bottom-left, top-right, bottom-right), both
            // triangles share the 1-2 diagonal and both are counter-clockwise in x/y. For quad 2
            // the indices are 8, 9, 10, 11, 10, 9.
            for (i = 0; i < max_quads; i++)
            {
                index_start = i * INDICES_PER_QUAD;
                vert_start = i * VERTS_PER_QUAD;

                // tri 1
                indices[index_start] = (ushort)vert_start;
                indices[index_start + 1] = (ushort)(vert_start + 1);
                indices[index_start + 2] = (ushort)(vert_start + 2);

                // tri 2.
                indices[index_start + 3] = (ushort)(vert_start + 3);
                indices[index_start + 4] = (ushort)(vert_start + 2);
                indices[index_start + 5] = (ushort)(vert_start + 1);
            }
        }

        /// <summary>
        /// Uploads only the used part of each array, current_verts * stride bytes of vertices and
        /// current_indices * 2 bytes of indices, with StreamDraw. It then points every attribute at
        /// its offset in the interleaved vertex. The attribute pointers and the element buffer
        /// binding are recorded in the vertex array, which is why that is bound first.
        /// </summary>
        void hw_commitdata()
        {
            int i, offset;

            OpenTK.Graphics.OpenGL.GL.BindVertexArray(vao);

            OpenTK.Graphics.OpenGL.GL.BindBuffer(OpenTK.Graphics.OpenGL.BufferTarget.ArrayBuffer, vbo);
            OpenTK.Graphics.OpenGL.GL.BufferData(OpenTK.Graphics.OpenGL.BufferTarget.ArrayBuffer, (IntPtr)(current_verts * vert_stride), verts, OpenTK.Graphics.OpenGL.BufferUsageHint.StreamDraw);

            // update attribs - we have to do this because sizeof(int) != sizeof(vertex),
            // this way allows us to prevent needing to call these every Draw() or Clear()
            offset = 0;
            // Offsets add up in bytes: for layout {3, 2}, attribute 0 starts at 0 and attribute 1
            // at 12.
            for (i = 0; i < vert_attr_count; i++)
            {
                // VertexAttribPointer captures whichever buffer is bound to ArrayBuffer at this
                // moment, so it must come after the bind above.
                OpenTK.Graphics.OpenGL.GL.VertexAttribPointer(this.vert_attr_indices[i], this.floats_per_vert_attr[i], OpenTK.Graphics.OpenGL.VertexAttribPointerType.Float, false, this.vert_stride, offset);
                offset += this.floats_per_vert_attr[i] * 4;
            }

            // Binding the element buffer while the vertex array is bound stores it there, so
            // hw_draw only has to bind the vertex array.
            OpenTK.Graphics.OpenGL.GL.BindBuffer(OpenTK.Graphics.OpenGL.BufferTarget.ElementArrayBuffer, vio);
            OpenTK.Graphics.OpenGL.GL.BufferData(OpenTK.Graphics.OpenGL.BufferTarget.ElementArrayBuffer, (IntPtr)(current_indices * sizeof(ushort)), indices, OpenTK.Graphics.OpenGL.BufferUsageHint.StreamDraw);
        }

        /// <summary>
        /// Binds a texture to unit 0 only when one is set; otherwise whatever texture is already
        /// bound is sampled. It then draws current_indices ushort indices from the element buffer
        /// stored in the vertex array.
        /// </summary>
        void hw_draw()
        {
            if (texture != null)
            {
                OpenTK.Graphics.OpenGL.GL.ActiveTexture(OpenTK.Graphics.OpenGL.TextureUnit.Texture0);
                OpenTK.Graphics.OpenGL.GL.BindTexture(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, texture.texgen);
            }
            OpenTK.Graphics.OpenGL.GL.BindVertexArray(vao);
            OpenTK.Graphics.OpenGL.GL.DrawElements(OpenTK.Graphics.OpenGL.BeginMode.Triangles, current_indices, OpenTK.Graphics.OpenGL.DrawElementsType.UnsignedShort, 0);
        }

        /// <summary>
        /// Resets only the two counters. The arrays and GL buffers keep their old contents until
        /// later adds and the next upload overwrite them; Clear resets current_quads.
        /// </summary>
        void hw_clear()
        {
            this.current_verts = 0;
            this.current_indices = 0;
        }

        /// <summary>
        /// Writes four vertices at the next free slot: the sheet fills the first three floats of
        /// each vertex with position and the UVs from float 3 onward, stepping by floats_per_vert.
        /// This needs position before UV in the layout, as InitForSprites sets up. The caller
        /// increments current_quads.
        /// </summary>
        void hw_addsprites(int col, int row, bool flip_x, bool flip_y, Mathematics.Vec3 center)
        {
            int offset;
            offset = floats_per_vert * current_verts;

            sprite_sheet.GetSpriteVerts(center.x, center.y, center.z, this.verts, offset, floats_per_vert);
            sprite_sheet.GetSpriteUVs(col, row, flip_x, flip_y, this.verts, offset + 3, floats_per_vert);

            current_verts += VERTS_PER_QUAD;
            current_indices += INDICES_PER_QUAD;
        }

        /// <summary>
        /// Copies 4 * floats_per_vert floats from data in order; data needs at least that many, and
        /// extra entries are ignored. The caller increments current_quads.
        /// </summary>
        void hw_addquad(float[] data)
        {
            int i;
            int copy_count, start;

            start = floats_per_vert * current_verts;
            copy_count = floats_per_vert * VERTS_PER_QUAD;
            for (i = 0; i < copy_count; i++)
            {
                verts[start] = data[i];
                start++;
            }
            current_verts += VERTS_PER_QUAD;
            current_indices += INDICES_PER_QUAD;
        }

        /// <summary>
        /// Writes an axis-aligned quad for a layout whose first five floats per vertex are x, y, z,
        /// u and v. Corners go top-left, bottom-left, top-right, bottom-right to match the index
        /// pattern, and v rises with y. Example: start (10, 20) with size 4 by 2 puts the corners
        /// at x 10 and 14 and y 22 and 20.
        /// </summary>
        public bool AddQuad(float start_x, float start_y, float z, float width, float height, float start_u, float start_v, float uv_width, float uv_height)
        {
            int start;
            if (!CheckSpace())
                return false;

            start = floats_per_vert * current_verts;

            verts[start] = start_x;
            verts[start + 1] = start_y + height;
            verts[start + 2] = z;
            verts[start + 3] = start_u;
            verts[start + 4] = start_v + uv_height;

            start += floats_per_vert;
            verts[start] = start_x;
            verts[start + 1] = start_y;
            verts[start + 2] = z;
            verts[start + 3] = start_u;
            verts[start + 4] = start_v;

            start += floats_per_vert;
            verts[start] = start_x + width;
            verts[start + 1] = start_y + height;
            verts[start + 2] = z;
            verts[start + 3] = start_u + uv_width;
            verts[start + 4] = start_v + uv_height;

            start += floats_per_vert;
            verts[start] = start_x + width;
            verts[start + 1] = start_y;
            verts[start + 2] = z;
            verts[start + 3] = start_u + uv_width;
            verts[start + 4] = start_v;

            this.current_quads++;
            this.current_verts += VERTS_PER_QUAD;
            this.current_indices += INDICES_PER_QUAD;
            this.committed = false;

            return true;
        }

        /// <summary>
        /// Builds a square around the light's position, 2r on each side, so it covers the falloff
        /// radius. Each vertex has 8 floats: x, y, a corner coordinate in -1..1 on both axes, the
        /// scaled color and the falloff exponent. Example: r 5 at (10, 10) spans (5, 5) to (15,
        /// 15). The layout needs at least 8 floats per vertex.
        /// </summary>
        public bool AddPointLight2D(LightGroupNode node)
        {
            if (!CheckSpace())
                return false;

            int start;
            float light_scale, r_scaled, g_scaled, b_scaled;
            float start_x, start_y, width, height;
            float x, y, r, falloff;

            x = node.position.x;
            y = node.position.y;
            r = node.falloff_radius;
            falloff = node.falloff_exp;

            start = floats_per_vert * current_verts;

            // the division is a move of lightscale from the shader to the CPU
            light_scale = 1.0f / Engine.render.active_render_layer.deferred2d_options.lightscale;
            // With lightscale 2, a diffuse red of 0.8 is stored as 0.4; a lightscale of zero makes
            // light_scale infinite.
            r_scaled = node.diffuse.r * light_scale;
            g_scaled = node.diffuse.g * light_scale;
            b_scaled = node.diffuse.b * light_scale;
            start_x = x - r;
            start_y = y - r;
            width = 2 * r;
            height = 2 * r;

            verts[start] = start_x;
            verts[start + 1] = start_y + height;
            // Floats 2 and 3 hold the corner in -1..1; here (-1, 1) for the top-left corner. The
            // color and falloff are the same on all four vertices.
            verts[start + 2] = -1.0f;
            verts[start + 3] = 1.0f;
            verts[start + 4] = r_scaled;
            verts[start + 5] = g_scaled;
            verts[start + 6] = b_scaled;
            verts[start + 7] = falloff;

            start += floats_per_vert;
            verts[start] = start_x;
            verts[start + 1] = start_y;
            verts[start + 2] = -1.0f;
            verts[start + 3] = -1.0f;
            verts[start + 4] = r_scaled;
            verts[start + 5] = g_scaled;
            verts[start + 6] = b_scaled;
            verts[start + 7] = falloff;

            start += floats_per_vert;
            verts[start] = start_x + width;
            verts[start + 1] = start_y + height;
            verts[start + 2] = 1.0f;
            verts[start + 3] = 1.0f;
            verts[start + 4] = r_scaled;
            verts[start + 5] = g_scaled;
            verts[start + 6] = b_scaled;
            verts[start + 7] = falloff;

            start += floats_per_vert;
            verts[start] = start_x + width;
            verts[start + 1] = start_y;
            verts[start + 2] = 1.0f;
            verts[start + 3] = -1.0f;
            verts[start + 4] = r_scaled;
            verts[start + 5] = g_scaled;
            verts[start + 6] = b_scaled;
            verts[start + 7] = falloff;

            this.current_quads++;
            this.current_verts += VERTS_PER_QUAD;
            this.current_indices += INDICES_PER_QUAD;
            this.committed = false;

            return true;
        }

        /// <summary>
        /// Uses the same square and the same first eight floats as AddPointLight2D, plus four more
        /// per vertex: direction x and y, spot exponent and minimum intensity. The layout therefore
        /// needs at least 12 floats per vertex.
        /// </summary>
        public bool AddSpotLight2D(LightGroupNode node)
        {
            if (!CheckSpace())
                return false;

            int start;
            float light_scale, r_scaled, g_scaled, b_scaled;
            float start_x, start_y, width, height;
            float x, y, r, falloff, minintensity, spot_exp;
            float dirx, diry;

            x = node.position.x;
            y = node.position.y;
            r = node.falloff_radius;
            falloff = node.falloff_exp;
            minintensity = node.spot_min_intensity;
            spot_exp = node.spot_exp;
            dirx = node.direction.x;
            diry = node.direction.y;

            start = floats_per_vert * current_verts;

            // the division is a move of lightscale from the shader to the CPU
            light_scale = 1.0f / Engine.render.active_render_layer.deferred2d_options.lightscale;
            r_scaled = node.diffuse.r * light_scale;
            g_scaled = node.diffuse.g * light_scale;
            b_scaled = node.diffuse.b * light_scale;
            start_x = x - r;
            start_y = y - r;
            width = 2 * r;
            height = 2 * r;

            verts[start] = start_x;
            verts[start + 1] = start_y + height;
            verts[start + 2] = -1.0f;
            verts[start + 3] = 1.0f;
            verts[start + 4] = r_scaled;
            verts[start + 5] = g_scaled;
            verts[start + 6] = b_scaled;
            verts[start + 7] = falloff;
            verts[start + 8] = dirx;
            verts[start + 9] = diry;
            verts[start + 10] = spot_exp;
            verts[start + 11] = minintensity;

            start += floats_per_vert;
            verts[start] = start_x;
            verts[start + 1] = start_y;
            verts[start + 2] = -1.0f;
            verts[start + 3] = -1.0f;
            verts[start + 4] = r_scaled;
            verts[start + 5] = g_scaled;
            verts[start + 6] = b_scaled;
            verts[start + 7] = falloff;
            verts[start + 8] = dirx;
            verts[start + 9] = diry;
            verts[start + 10] = spot_exp;
            verts[start + 11] = minintensity;

            start += floats_per_vert;
            verts[start] = start_x + width;
            verts[start + 1] = start_y + height;
            verts[start + 2] = 1.0f;
            verts[start + 3] = 1.0f;
            verts[start + 4] = r_scaled;
            verts[start + 5] = g_scaled;
            verts[start + 6] = b_scaled;
            verts[start + 7] = falloff;
            verts[start + 8] = dirx;
            verts[start + 9] = diry;
            verts[start + 10] = spot_exp;
            verts[start + 11] = minintensity;

            start += floats_per_vert;
            verts[start] = start_x + width;
            verts[start + 1] = start_y;
            verts[start + 2] = 1.0f;
            verts[start + 3] = -1.0f;
            verts[start + 4] = r_scaled;
            verts[start + 5] = g_scaled;
            verts[start + 6] = b_scaled;
            verts[start + 7] = falloff;
            verts[start + 8] = dirx;
            verts[start + 9] = diry;
            verts[start + 10] = spot_exp;
            verts[start + 11] = minintensity;

            this.current_quads++;
            this.current_verts += VERTS_PER_QUAD;
            this.current_indices += INDICES_PER_QUAD;
            this.committed = false;

            return true;
        }

        /// <summary>
        /// Covers the fixed -1..1 square; no world position of the light is used. Each vertex has 8
        /// floats: x, y, direction x and y, color and an alpha of 1. The top vertices take
        /// intensity_top and the bottom ones intensity_bottom. Both stay 1 unless the node asks for
        /// y attenuation and the camera is orthographic.
        /// </summary>
        public bool AddDirLight2D(GameObjects.CameraObject camera, LightGroupNode node)
        {
            if (!CheckSpace())
                return false;

            int start;
        
            float intensity_top, intensity_bottom;
            float alpha, light_scale;
            float start_x, start_y, width, height;
            float dirx, diry;

        
            GameObjects.OrthoCameraObject ocam;
            float edge_y;

            alpha = 1.0f;

            start = floats_per_vert * current_verts;

            intensity_top = 1.0f;
            intensity_bottom = 1.0f;

            // Samples the attenuation curve at element 13 of the inverse view matrix plus the
            // camera's top, then plus its bottom. Example: with element 13 at 100 and top at 50,
            // the curve is read at 150.
            if (node.y_attenuate && camera is GameObjects.OrthoCameraObject)
            {
                ocam = ((GameObjects.OrthoCameraObject)camera);
                edge_y = ocam.iview_matrix.matrix[13] + ocam.top;
                intensity_top = node.y_attenuation.GetOutputVal(edge_y);
                edge_y = ocam.iview_matrix.matrix[13] + ocam.bottom;
                intensity_bottom = node.y_attenuation.GetOutputVal(edge_y);
            }

            // the division is a move of lightscale from the shader to the CPU
            light_scale = (1.0f / Engine.render.active_render_layer.deferred2d_options.lightscale);
            float r1 = node.diffuse.r * light_scale * intensity_top;
            float g1 = node.diffuse.g * light_scale * intensity_top;
            float b1 = node.diffuse.b * light_scale * intensity_top;
            float r2 = node.diffuse.r * light_scale * intensity_bottom;
            float g2 = node.diffuse.g * light_scale * intensity_bottom;
            float b2 = node.diffuse.b * light_scale * intensity_bottom;
            start_x = -1.0f;
            start_y = -1.0f;
            width = 2.0f;
            height = 2.0f;
            dirx = node.direction.x;
            diry = node.direction.y;

            verts[start] = start_x;
            verts[start + 1] = start_y + height;
            verts[start + 2] = dirx;
            verts[start + 3] = diry;
            verts[start + 4] = r1;
            verts[start + 5] = g1;
            verts[start + 6] = b1;
            verts[start + 7] = alpha;

            start += floats_per_vert;
            verts[start] = start_x;
            verts[start + 1] = start_y;
            verts[start + 2] = dirx;
            verts[start + 3] = diry;
            verts[start + 4] = r2;
            verts[start + 5] = g2;
            verts[start + 6] = b2;
            verts[start + 7] = alpha;

            start += floats_per_vert;
            verts[start] = start_x + width;
            verts[start + 1] = start_y + height;
            verts[start + 2] = dirx;
            verts[start + 3] = diry;
            verts[start + 4] = r1;
            verts[start + 5] = g1;
            verts[start + 6] = b1;
            verts[start + 7] = alpha;

            start += floats_per_vert;
            verts[start] = start_x + width;
            verts[start + 1] = start_y;
            verts[start + 2] = dirx;
            verts[start + 3] = diry;
            verts[start + 4] = r2;
            verts[start + 5] = g2;
            verts[start + 6] = b2;
            verts[start + 7] = alpha;

            this.current_quads++;
            this.current_verts += VERTS_PER_QUAD;
            this.current_indices += INDICES_PER_QUAD;
            this.committed = false;
            return true;
        }
        
        // for the common public case where the user just wants to add some stuff

        public void Init(int max_quads, int[] vert_attr_indices, int[] floats_per_attr)
        {
            // Attribute locations and float counts are matched by position.
            hw_init(max_quads, vert_attr_indices, floats_per_attr);
        }

        /// <summary>
        /// Sets up the 5-float layout that AddQuad and the sprite, text and tile map helpers write:
        /// location 0 gets 3 floats of position and location 1 gets 2 floats of UV.
        /// </summary>
        public void InitForSprites(int max_sprites)
        {
            int[] indices, attr_counts;
            
            indices = new int[] { 
                0, 
                1, 
            };
            attr_counts = new int[] {
                3, 
                2,
            };

            this.Init(max_sprites, indices, attr_counts);
        }

        public void Dispose()
        {
            // Deletes the GL objects and drops the asset references; the CPU arrays stay
            // allocated.
            hw_dispose();

            this.sprite_sheet = null;
            this.texture = null;
        }

        public void SetMaxQuads(int max_quads)
        {
            // The quads already added survive the resize.
            hw_setmaxquads(max_quads);
        }

        public void CommitData()
        {
            // Draw calls this itself whenever the data changed since the last upload.
            hw_commitdata();
            committed = true;
        }       

        public void Draw()
        {
            // An empty batch returns before any upload, draw or counter change.
            if (current_quads <= 0)
                return;

            // A batch drawn again without new adds reuses its earlier GPU copy.
            if (!committed)
                CommitData();

            hw_draw();

            Engine.render.counters.draw_calls++;
            // Counts two triangles per quad from current_quads: 10 quads add 20.
            Engine.render.counters.triangles += this.current_quads * 2;
            
            // Without auto_clear the quads stay, and the next Draw renders them again.
            if (this.auto_clear)
                Clear();
        }

        public void Clear()
        {
            // Also marks the batch uncommitted, so the next Draw after new adds uploads them.
            hw_clear();
            this.current_quads = 0;

            committed = false;
        }

        public void SetTexture(Assets.TextureAsset asset)
        {
            // Setting only the texture leaves any sprite sheet in place; SetSpriteSheet replaces
            // the texture again.
            this.texture = asset;
        }

        public void SetSpriteSheet(Assets.SpriteSheetAsset asset)
        {            
            // Passing a sheet with the same id changes nothing. Switching away from a sheet first
            // draws the pending quads when auto_draw is set, since one draw binds one texture. The
            // texture then becomes the new sheet's texture, or null when asset is null.
            if (this.sprite_sheet != null)
            {
                if (asset != null)
                    if (this.sprite_sheet.id == asset.id)
                        return; // no change
                // switching to a differnet sprite sheet... draw the current batches if we can
                if (this.auto_draw)
                    Draw();
            }
            this.sprite_sheet = asset;
            this.texture = null;

            if (this.sprite_sheet != null)
            {
                SetTexture(this.sprite_sheet.texture_asset);
            }
        }
        
        public bool CheckSpace()
        {
            // The quad, light and sprite adders all call this before writing. When full: with
            // auto_draw it draws and returns true; otherwise with auto_grow it doubles capacity
            // (64 becomes 128) and returns true; with neither it returns false. auto_draw takes
            // precedence over auto_grow.
            if (this.current_quads >= this.max_quads)
            {
                if (this.auto_draw)
                {
                    // Draw empties the batch only when auto_clear is set.
                    Draw();
                }
                else if (this.auto_grow)
                {
                    SetMaxQuads(this.max_quads * 2);
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        public bool AddQuad(float[] data)
        {
            // A raw add for custom layouts: data supplies four whole vertices, already
            // interleaved.
            if (!CheckSpace())
                return false;
            hw_addquad(data);
            current_quads++;

            committed = false;
            return true;
        }

        public bool AddSprite(int col, int row, bool flip_x, bool flip_y, Mathematics.Vec3 center)
        {
            // Fails without a sprite sheet, because positions and UVs come from it.
            if (sprite_sheet == null)
                return false;

            if (!CheckSpace())
                return false;

            hw_addsprites(col, row, flip_x, flip_y, center);
            current_quads++;

            committed = false;
            return true;
        }

        public bool AddSprite(int col, int row, Mathematics.Vec3 center)
        {
            return AddSprite(col, row, false, false, center);
        }

        public bool AddSprite(Assets.SpriteImage sprite, Mathematics.Vec3 center)
        {
            // Passes the image's own flip flags on.
            return AddSprite(sprite.colomn, sprite.row, sprite.flip_x, sprite.flip_y, center);
        }

        /// <summary>
        /// Places one glyph quad per character, starting at center and moving a cursor right by
        /// each glyph's width. Spaces, newlines and unknown characters only move the cursor. Each
        /// line starts at center.x plus the font's justification offset for that line. A null text
        /// counts as success, and a sheet that is not a font sheet fails. AddSprite results are not
        /// checked, so the method returns true even if some glyphs were not added.
        /// </summary>
        public bool AddText(string text, GameObjects.eTextHorzJustify justify, Mathematics.Vec3 center)
        {
            char[] chars;
            int text_count;
            char c;
            int i;

            Assets.FontChar font_char;
            Assets.FontSheetAsset font_sheet = null;

            if (text == null)
                return true;
            if (!(sprite_sheet is Assets.FontSheetAsset))
                return false;

            font_sheet = (Assets.FontSheetAsset)sprite_sheet;

            chars = text.ToCharArray();
            text_count = chars.GetLength(0);

            // The cursor lives in the shared scratch vector and is moved instead of center.
            this.scratch.Set(center);
            this.scratch.x += font_sheet.GetTextLineJustificationOffset(chars, text_count, 0, justify);
            for (i = 0; i < text_count; i++)
            {
                c = chars[i];
                if (c == ' ')
                {                    
                    this.scratch.x += font_sheet.space_width;
                    continue;
                }

                if (c == '\n')
                {
                    // A newline moves down by one char_height, since y decreases, and recomputes
                    // the justification for the text that starts at index i + 1.
                    this.scratch.y -= font_sheet.char_height;
                    this.scratch.x = center.x;
                    this.scratch.x += font_sheet.GetTextLineJustificationOffset(chars, text_count, i + 1, justify);
                    continue;
                }

                font_char = font_sheet.GetSprite(c);

                // Missing glyphs, and glyphs with a negative row or column, advance the cursor by
                // default_char_width.
                if (font_char == null || font_char.row < 0 || font_char.colomn < 0)
                {
                    this.scratch.x += font_sheet.default_char_width;
                    continue;
                }

                AddSprite(font_char.colomn, font_char.row, this.scratch);
                this.scratch.x += font_char.width;
            }
            return true;
        }

        /// <summary>
        /// Walks count_x by count_y tiles row by row from (start_x, start_y) and places each sprite
        /// at its cell center. The cursor starts half a sprite in from center, steps one sprite
        /// width per column and one sprite height per row, with y increasing. Tile 0 is skipped
        /// unless the map renders it, values at or above total_sprites are skipped, and skipped
        /// cells still advance the cursor.
        /// </summary>
        public bool AddTileMap(TileMaps.TileMap map, int start_x, int start_y, int count_x, int count_y,  Mathematics.Vec3 center)
        {
            int x, y;
            byte tile;
            int tex_row, tex_col;

            if (this.sprite_sheet == null)
                return false;

            this.scratch.Set(center);
            this.scratch.x += this.sprite_sheet.half_sprite_width;
            this.scratch.y += this.sprite_sheet.half_sprite_height;


            // The counts become exclusive end coordinates: start 2 with count 3 visits 2, 3 and 4.
            count_x += start_x;
            count_y += start_y;
            for (y = start_y; y < count_y; y++)
            {
                for (x = start_x; x < count_x; x++)
                {
                    tile = map.GetTile(x, y);
                    if(tile != 0 || map.render_tile_zero)
                    {
                        // boundary check in case there are invalid tiles on the map!
                        if (tile < this.sprite_sheet.total_sprites)
                        {
                            // Tile numbers run row-major across the sheet: with 8 sprites per row,
                            // tile 19 is row 2, column 3.
                            tex_row = tile / this.sprite_sheet.sprite_cols_per_row;
                            tex_col = tile % this.sprite_sheet.sprite_cols_per_row;

                            AddSprite(tex_col, tex_row, this.scratch);
                        }
                    }
                    this.scratch.x += sprite_sheet.sprite_width;
                }
                this.scratch.x = center.x + this.sprite_sheet.half_sprite_width;
                this.scratch.y += this.sprite_sheet.sprite_height;
            }
            return true;
        }

        /// <summary>
        /// Follows the same walk as the other AddTileMap. Each cell's image, flip flags included,
        /// comes from the lookup sheet for the given time. Cells where the lookup returns false
        /// stay empty but still advance the cursor.
        /// </summary>
        public bool AddTileMap(uint time, TileMaps.TileMap map, Assets.TileLookupSheetAsset lookup, int start_x, int start_y, int count_x, int count_y, Mathematics.Vec3 center)
        {
            int x, y;
        
            if (this.sprite_sheet == null)
                return false;

            this.scratch.Set(center);
            this.scratch.x += this.sprite_sheet.half_sprite_width;
            this.scratch.y += this.sprite_sheet.half_sprite_height;


            count_x += start_x;
            count_y += start_y;
            for (y = start_y; y < count_y; y++)
            {
                for (x = start_x; x < count_x; x++)
                {
                    Assets.SpriteImage image;
                    if(lookup.GetSpriteImage(map, x, y, time, out image))
                    {
                        AddSprite(image, this.scratch);
                    }
                    this.scratch.x += sprite_sheet.sprite_width;
                }
                this.scratch.x = center.x + this.sprite_sheet.half_sprite_width;
                this.scratch.y += this.sprite_sheet.sprite_height;
            }
            return true;
        }                
    }
}
