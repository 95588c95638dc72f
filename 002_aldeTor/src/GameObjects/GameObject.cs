/*
 * Defines a tree of game objects that is updated by recursive KidsLoop calls, along with the
 * transform, velocity, attachment, camera, sprite, text and tile-map objects built on it. Each
 * object takes a numeric id from a static counter and sits in a static id table until Kill removes
 * it. Parents keep kids in an ordered list. Dead kids are queued and pruned after each update
 * pass, so the list is not changed while it is being iterated. A kid's descendants are updated
 * before the kid itself, so transform kids are current when a render object composes its matrix
 * from them through BuildTransform. Assets are looked up by name inside Loop and retried every
 * frame until found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aldeTor.Mathematics;

namespace aldeTor.GameObjects
{
    /*
     * Game Object stuff
     */
    public class GameObject
    {
        /// <summary>
        /// Incremented by every GameObject.Loop call, summed across all objects.
        /// </summary>
        public static uint dbg_update_calls = 0;
        public static uint dbg_update_calls_last_frame = 0;

        /// <summary>
        /// Set by AddKid to the parent's id. It stays 0 for objects never added, because real ids
        /// start at 1. AttachmentObject uses it to find and kill its parent.
        /// </summary>
        public uint parent_id = 0;
        /// <summary>
        /// Count of Loop calls. It is already 1 during the first RenderObject.Loop, which static
        /// objects rely on to build their matrix exactly once.
        /// </summary>
        public uint updates = 0;
        /// <summary>
        /// Sum of every delta passed to Loop, in the units of whichever clock supplied it.
        /// </summary>
        public uint total_time = 0;
        public uint id;
        public string name;

        /// <summary>
        /// Cached "kids list is non-empty" flag. AddKid sets it and ReapDeadKids clears it once the
        /// list empties, so loops and searches can skip childless objects.
        /// </summary>
        protected bool have_kids;
        /// <summary>
        /// List order is the order of updates, trigger events and transform composition in
        /// BuildTransform.
        /// </summary>
        protected List<GameObject> kids;
        /// <summary>
        /// Kids queued by RemoveKid. They leave kids only in ReapDeadKids, after the loop over kids
        /// has finished, so indices stay valid during KidsLoop.
        /// </summary>
        protected bool have_dead_kids;
        private List<GameObject> dead_kids;

        /// <summary>
        /// Engine clock name. When set, KidsLoop takes this object's delta from that clock instead
        /// of the parent's delta, and the object passes that delta on to its own kids.
        /// </summary>
        public string clock;
        public bool dead;

        /// <summary>
        /// Pre-incremented before use, so the first id handed out is 1 and 0 never names an object.
        /// </summary>
        private static uint next_id = 0;

        // maintain a list of all game object by ID
        private static Dictionary<uint, GameObject> objects_by_id = null;

        /* build transform helper */
        private Mat4x4 build_transform_scratch;

        /// <summary>
        /// Every object registers itself in the static id table while it is being constructed.
        /// FindObject can reach it from creation until Kill.
        /// </summary>
        public GameObject()
        {
            dead = false;
            kids = new List<GameObject>();
            dead_kids = new List<GameObject>();
            name = "";

            // zero is the "invlaid" ID
            next_id++;

            // The shared table is created by the first constructed object.
            if (objects_by_id == null)
            {
                objects_by_id = new Dictionary<uint, GameObject>();
            }
            
            id = next_id;
            // Indexer assignment, so a reused id would replace the earlier entry rather than
            // throw.
            objects_by_id[id] = this;

            have_kids = false;
        }

        /// <summary>
        /// Kill is idempotent through the dead flag. It disposes native resources, marks the object
        /// dead, kills the whole subtree, and unregisters the id. The object stays in its parent's
        /// kids list until the parent's next KidsLoop prunes it.
        /// </summary>
        public void Kill()
        {
            if (dead)
            {
                return;
            }

            // Dispose runs before dead is set, and the guard above means it runs at most once per
            // object through Kill.
            Dispose();
            dead = true;

            if(have_kids)
            {
                // Kids are killed but left in this list. Each level's KidsLoop, or a later FindKid
                // skip, treats them as dead.
                foreach (GameObject kid in kids)
                {
                    kid.Kill();
                }
            }

            // After this, FindObject and attachment lookups by this id fail.
            objects_by_id.Remove(id);
        }

        // virtual dispose function should release all native resources -- not the game object heirarchy
        public virtual void Dispose() { }

        /// <summary>
        /// Applies the removals queued by RemoveKid. It runs at the end of KidsLoop, so kids is
        /// never modified while that loop indexes it.
        /// </summary>
        private void ReapDeadKids()
        {
            if (!have_dead_kids) return;

            foreach (GameObject dead_kid in dead_kids)
            {
                // A kid queued twice is removed once; the second Remove finds nothing and returns
                // false.
                kids.Remove(dead_kid);
            }

            dead_kids.Clear();
            have_dead_kids = false;

            // Keeps have_kids in step with the list so callers can use the flag as an emptiness
            // test.
            if (kids.Count <= 0)
            {
                have_kids = false;
            }
        }

        /// <summary>
        /// Updates every living kid for one frame. Each kid's own subtree runs first, then the
        /// kid's Loop. Dead kids are queued and pruned once the loop ends.
        /// </summary>
        public void KidsLoop(uint time_delta)
        {
            GameObject game_object;
            uint delta;

            // Count is read on every pass. Queued dead kids stay in the list until ReapDeadKids,
            // so indices do not shift mid-loop.
            for (int index = 0; index < kids.Count; index++)
            {
                game_object = kids[index];

                // A kid killed earlier, or by a sibling this frame, is queued for removal and
                // skipped.
                if(game_object.dead)
                {
                    RemoveKid(game_object);
                    continue;
                }

                // are we using a different clock for this kid ?
                if (game_object.clock != null)
                {
                    // A kid on its own clock gets that clock's delta, and this delta, not the
                    // parent's, flows to its descendants.
                    delta = Engine.clocks.GetLoopDelta(game_object.clock);
                }
                else
                {
                    delta = time_delta;
                }

                // Descendants update before this kid's own Loop. That way transform kids have
                // fresh matrices when the kid builds its transform.
                if (game_object.have_kids)
                {                   
                    game_object.KidsLoop(delta);
                }

                // A descendant can kill this kid during its KidsLoop, for example an
                // AttachmentObject with killparent_on_target_death. In that case the kid's own
                // Loop is skipped and the kid is queued.
                if(game_object.dead)
                {
                    RemoveKid(game_object);
                    continue;
                }

                game_object.Loop(delta);
            }

            // Pruning happens only after every kid has been visited.
            ReapDeadKids();
        }
        
        /// <summary>
        /// Base per-frame update. Overrides shown here call it first so that updates and total_time
        /// stay correct.
        /// </summary>
        public virtual void Loop(uint time_delta)
        {
            total_time += time_delta;
            updates++;

            dbg_update_calls++;
        }

        /// <summary>
        /// Attaches a kid and records this object's id as its parent_id. The kid is not detached
        /// from any previous parent here.
        /// </summary>
        public void AddKid(GameObject game_object, int link_index = -1)
        {
            link_index = Math.Max(-(kids.Count + 1), link_index);
            link_index = Math.Min(kids.Count, link_index);

            game_object.parent_id = this.id;
            if (link_index < 0)
            {
                link_index += kids.Count + 1;
            }

            link_index = kids.Count;
            kids.Insert(link_index, game_object);

            have_kids = true;
        }

        /// <summary>
        /// Only queues the kid. It stays in kids until ReapDeadKids at the end of the next
        /// KidsLoop, and it is not killed.
        /// </summary>
        public void RemoveKid(GameObject game_object)
        {
            dead_kids.Add(game_object);
            have_dead_kids = true;
        }

        /// <summary>
        /// Builds a new T with its parameterless constructor, hands it back through the ref, and
        /// attaches it. Always returns true.
        /// </summary>
        public bool CreateKid<T>(ref T game_object, int link_index = -1) where T : GameObject, new()
        {
            game_object = new T();
            AddKid(game_object, link_index);

            return true;
        }

        /// <summary>
        /// Breadth-first search by name: all direct kids are checked before any kid's subtree. The
        /// ref is null on failure.
        /// </summary>
        public bool FindKid<T>(string name, ref T game_object, int max_depth = 0) where T : GameObject
        {
            game_object = null;

            if (!have_kids)
            {
                return false;
            }

            for (int i = 0; i < kids.Count; i++)
            {
                if (kids[i].dead)
                {
                    continue;
                }

                if (kids[i] is T)
                {
                    // Ordinal case-insensitive match, so "Door" matches "DOOR".
                    if (name.Equals(kids[i].name, StringComparison.OrdinalIgnoreCase))
                    {
                        game_object = (T)kids[i];
                        return true;
                    }
                }
            }

            // max_depth counts extra levels. With 0 only direct kids are searched. With 1 the
            // recursive call gets 0, checks grandchildren, then stops at -1.
            max_depth--;
            if (max_depth < 0)
            {
                return false;
            }

            // Each kid's subtree is searched in list order; the first match found wins.
            for (int i = 0; i < kids.Count; i++)
            {
                if (kids[i].FindKid<T>(name, ref game_object, max_depth))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the index-th living kid of type T, counting from 0 and skipping dead kids and
        /// kids of other types. It does not recurse.
        /// </summary>
        public bool FindKid<T>(int index, ref T game_object) where T : GameObject
        {
            game_object = null;
            
            if (!have_kids)
            {
                return false;
            }

            for (int i = 0; i < kids.Count; i++)
            {
                if (kids[i].dead)
                {
                    continue;
                }

                if (kids[i] is T)
                {
                    // Example: index 2 skips the first two matching kids and returns the third.
                    if (index > 0)
                    {
                        index--;
                        continue;
                    }
                    game_object = (T)kids[i];
                    return true;
                }
            }
            return false;
        }

        /* GameObject transforms */
        
        public void BuildTransform(ref Mat4x4 result)
        {
            // Composes a world matrix into result. It starts from this object's own mat when it is
            // a TransformObject, then multiplies in each TransformObject kid's mat in list order.
            // init stays true while nothing has been written into result.
            bool init = true;

            // A null result is allocated here; the ref hands the new matrix back so callers can
            // reuse it next frame.
            if (result == null)
            {
                result = new Mat4x4();
            }

            if (this is TransformObject)
            {
                result.Set(((TransformObject)this).mat);
                init = false;
            }

            // A childless object that is not a TransformObject yields identity.
            if (!have_kids)
            {
                if (init)
                {
                    result.Id();
                }
                return;
            }

            for (int index = 0; index < kids.Count; index++)
            {
                if (kids[index] is TransformObject)
                {
                    // When this object has no mat of its own, the first transform kid seeds result
                    // rather than being multiplied into it.
                    if (init)
                    {
                        result.Set(((TransformObject)kids[index]).mat);
                        init = false;
                        continue;
                    }

                    // Scratch is allocated once per object and reused on later calls.
                    if (build_transform_scratch == null)
                    {
                        build_transform_scratch = new Mat4x4();
                    }
                    // result is copied first because it is also the output of Mult. Without the
                    // copy, the product would read from the matrix being written.
                    build_transform_scratch.Set(result);
                    build_transform_scratch.Mult(((TransformObject)kids[index]).mat, result);
                }
            }
        }

        /* Trigger Events */
        // only valid for script objects with events !
        public void DoLocalTriggerEvent(string trigger_name, bool recurse_kids)
        {
            // Fires trigger_name on every living descendant that is a ScriptObject, but not on
            // this object itself.
            GameObject child;

            for (int index = 0; index < kids.Count; index++)
            {
                child = kids[index];

                if (child.dead)
                {
                    continue;
                }

                // Recursion happens before the child's own events, so deeper objects fire first
                // within each branch.
                if (recurse_kids)
                {
                    child.DoLocalTriggerEvent(trigger_name, recurse_kids);
                }

                if (child is ScriptObject)
                {
                    ((ScriptObject)child).DoTriggerEvents(trigger_name);
                }
            }
        }

        /* static id */
        public static bool FindObject<T>(uint id, ref T game_object) where T : GameObject
        {
            // Static lookup by id. It fails for unknown ids, for killed objects, which Kill
            // already unregisters, and for objects not of type T.
            GameObject result = null;
            game_object = null;

            if (objects_by_id.TryGetValue(id, out result))
            {
                if (!result.dead && result is T)
                {
                    game_object = (T)result;
                    return true;
                }
            }
            return false;
        }
    }

    public class GroupObject : GameObject
    {
        public GroupObject() : base() { }
    }

    /// <summary>
    /// Carries the local matrix that BuildTransform reads from this object and from TransformObject
    /// kids of its parent.
    /// </summary>
    public class TransformObject : GameObject
    {
        public Mat4x4 mat;

        public TransformObject() : base()
        {
            mat = new Mat4x4();
        }
    }

    /// <summary>
    /// One 3-component channel integrated under constant acceleration. tmp is reusable scratch, so
    /// Loop allocates nothing.
    /// </summary>
    public class VelocityChannel
    {
        public Vec3 val;
        public Vec3 vel;
        public Vec3 acc;
        public Vec3 tmp;

        public VelocityChannel()
        {
            val = new Vec3();
            vel = new Vec3();
            acc = new Vec3();
            tmp = new Vec3();
        }

        public void Loop(uint time_delta)
        {
            // Raw delta is used as the time step, so vel and acc must be in per-tick units of the
            // same clock.
            float t = (float)time_delta;
            float t2 = t * t;

            // Position is advanced with the old velocity before velocity changes: val += vel*t +
            // acc*t*t/2. Example: vel 2, acc 4, t 3 gives val += 6 + 18 = 24.
            tmp.SetMult(vel, t);
            val.AddTo(tmp);

            tmp.SetMult(acc, t2 * 0.5f);
            val.AddTo(tmp);

            // Velocity update comes last. In the example above, vel becomes 2 + 12 = 14.
            tmp.SetMult(acc, t);
            vel.AddTo(tmp);
        }
    }

    /// <summary>
    /// A TransformObject whose mat is rebuilt every frame from translation, rotation and scale
    /// channels.
    /// </summary>
    public class VelocityObject : TransformObject
    {
        public VelocityChannel trans;
        public VelocityChannel rot;
        public VelocityChannel scale;

        /// <summary>
        /// Both flags false selects the translation-only path in Loop.
        /// </summary>
        public bool has_rots = false;
        public bool has_scale = false;

        private Mat4x4 trans4;
        private Mat4x4 rot4;
        private Mat4x4 scale4;

        public VelocityObject()
        {
            trans = new VelocityChannel();
            rot = new VelocityChannel();
            scale = new VelocityChannel();
            // Scale value starts at 1 on each axis so that enabling has_scale does not collapse
            // the object.
            scale.val.Set(1, 1, 1);

            trans4 = new Mat4x4();
            rot4 = new Mat4x4();
            scale4 = new Mat4x4();
        }

        public override void Loop(uint time_delta)
        {
            base.Loop(time_delta);

            trans.Loop(time_delta);
            // Translation-only fast path. The rot and scale channels are not advanced here, so
            // their state stays frozen until a flag is set.
            if (!has_rots && !has_scale)
            {
                mat.Trans(trans.val);
                return;
            }

            rot.Loop(time_delta);
            scale.Loop(time_delta);

            trans4.Trans(trans.val);
            scale4.Scale(scale.val);
            // Rotation is built from the rot value with ZYX axis order.
            rot4.Rot(rot.val, eRotOrder.ZYX);

            // Matrix product in the order translation, rotation, scale, assigned to mat.
            mat = trans4 * rot4 * scale4;
        }
    }

    /// <summary>
    /// Copies another object's built transform, found by id each frame, into its own mat. It can
    /// optionally scale the translation for parallax and snap it to integers.
    /// </summary>
    public class AttachmentObject : TransformObject
    {
        public uint target_id;
        /// <summary>
        /// When true, losing the target kills the object whose id is in parent_id, which also kills
        /// this attachment with it.
        /// </summary>
        public bool killparent_on_target_death;
        public bool force_int_trans;

        // bake in parallax when attachments are built
        public bool use_parallax;
        public Vec3 parallax_factor;

        public override void Loop(uint time_delta)
        {
            base.Loop(time_delta);

            GameObject target = null;
            // The return value is ignored; target stays null when the id is unknown or the object
            // is dead.
            GameObject.FindObject<GameObject>(target_id, ref target);

            if (target == null)
            {
                if (killparent_on_target_death)
                {
                    GameObject parent = null;
                    if (GameObject.FindObject<GameObject>(parent_id, ref parent))
                    {
                        parent.Kill();
                    }
                }

                // With no target, mat keeps whatever it held from the last frame that had one.
                return;
            }
                       
            // The target's full composed transform replaces mat entirely.
            target.BuildTransform(ref mat);

            if (force_int_trans)
            {
                // Translation is floored before and after the parallax scale, so the factor
                // applies to a whole-unit position and the result is whole again. Example: x 10.7
                // floors to 10, factor 0.5 gives 5.
                mat.FloorTrans();
            }

            // Elements 12 to 14 are the translation that FloorTrans rounds, so only position is
            // scaled, not rotation or scale.
            mat.matrix[12] *= parallax_factor.x;
            mat.matrix[13] *= parallax_factor.y;
            mat.matrix[14] *= parallax_factor.z;

            if (force_int_trans)
            {
                mat.FloorTrans();
            }
        }        

        public AttachmentObject() : base()
        {
            parallax_factor = new Vec3(1);
        }
    }

    /// <summary>
    /// An attachment that also offsets mat by a named attachment point that its asset reports for
    /// the target sprite.
    /// </summary>
    public class SpriteAttachmentObject : AttachmentObject
    {
        public string spriteattachment;
        public Assets.SpriteAttachmentAsset spriteattachment_asset;
        public Mat4x4 offset;
        public Mat4x4 scratch;

        public SpriteAttachmentObject()
            : base()
        {
            spriteattachment = "";
            offset = new Mat4x4();
            scratch = new Mat4x4();
        }

        public override void Loop(uint time_delta)
        {
            // Base runs first, so mat already holds the target's transform before the offset is
            // applied.
            base.Loop(time_delta);

            // Asset is resolved by name and retried each frame until found.
            if (spriteattachment_asset == null)
            {
                Engine.assets.Find<Assets.SpriteAttachmentAsset>(spriteattachment, ref spriteattachment_asset);
            }

            if (spriteattachment_asset != null)
            {
                SpriteObject target = null;
                // This lookup needs a SpriteObject. With any other target type, mat keeps the base
                // result.
                GameObject.FindObject<SpriteObject>(target_id, ref target);
                if (target == null)
                {
                    return;
                }

                Assets.SpriteAttachmentPoint pnt;
                if (spriteattachment_asset.GetAttachmentPoint(target, out pnt))
                {
                    // The offset is a pure x/y translation taken from the attachment point.
                    offset.Trans(pnt.x, pnt.y, 0);
                    // mat is copied to scratch because it is also Mult's output.
                    scratch.Set(mat);
                    scratch.Mult(offset, mat);
                } 
            }
        }

    }
    
    /// <summary>
    /// Camera base class. It holds the projection, view and combined matrices with their inverses,
    /// which subclasses fill.
    /// </summary>
    public class CameraObject : GameObject
    {
        public Mat4x4 proj_matrix;
        public Mat4x4 iproj_matrix;
        public Mat4x4 view_matrix;
        public Mat4x4 iview_matrix;
        public Mat4x4 projview_matrix;
        public Mat4x4 iprojview_matrix;

        /// <summary>
        /// 3x3 scratch passed to every Inverse call in subclasses.
        /// </summary>
        public Mat3x3 scratch;

        public bool force_int_trans;
        public string render_layer;

        public CameraObject()
        {
            render_layer = "main";
            proj_matrix = new Mat4x4();
            iproj_matrix = new Mat4x4();
            view_matrix = new Mat4x4();
            iview_matrix = new Mat4x4();
            projview_matrix = new Mat4x4();
            iprojview_matrix = new Mat4x4();
            scratch = new Mat3x3();
        }

        /// <summary>
        /// Copies into dest's existing matrix instances through CopyTo rather than sharing
        /// references.
        /// </summary>
        public virtual void Copy(CameraObject dest)
        {
            dest.render_layer = render_layer;
            proj_matrix.CopyTo(dest.proj_matrix);
            iproj_matrix.CopyTo(dest.iproj_matrix);
            view_matrix.CopyTo(dest.view_matrix);
            iview_matrix.CopyTo(dest.iview_matrix);
            projview_matrix.CopyTo(dest.projview_matrix);
            iprojview_matrix.CopyTo(dest.iprojview_matrix);
            dest.force_int_trans = force_int_trans;
        }

        public override void Dispose()
        {
        }

        /// <summary>
        /// Default never culls: true from CullTest means the object is outside.
        /// </summary>
        public virtual bool CullTest(Vec3 cam_pos, float radius)
        {
            return false;
        }

        /// <summary>
        /// Default render box covers the whole tile map, positioned at the node's center.
        /// </summary>
        public virtual void ComputeTileMapRenderBox(Render.RenderListNode tilemap, ref Render.TileMapRenderBox box)
        {
            Assets.TileMapAsset tm = tilemap.tilemap;
            Assets.SpriteSheetAsset ss = tilemap.spritesheet;

            if(box == null)
            {
                box = new Render.TileMapRenderBox();
            }

            // With no map or sheet, box is returned unchanged: either freshly allocated or holding
            // its previous values.
            if (tm == null || ss == null)
            {
                return;
            }
            
            box.start_x = 0;
            box.start_y = 0;
            box.width = tm.map.width;
            box.height = tm.map.height;
            box.center.Set(tilemap.center);
        }
    }

    /// <summary>
    /// Orthographic camera. Each frame it derives its view from its own world transform and its
    /// projection from the six bounds.
    /// </summary>
    public class OrthoCameraObject : CameraObject
    {
        public float left;
        public float right;
        public float top;
        public float bottom;
        public float near;
        public float far;

        public string camera_asset;

        /// <summary>
        /// True once the camera asset has been applied. Until then Loop retries every frame.
        /// </summary>
        private bool setup;
        Vec3 scratch1;
        Vec3 scratch2;

        public OrthoCameraObject() : base()
        {
            left = -1f;
            right = 1f;
            top = 1f;
            bottom = -1f;
            near = -1f;
            // Default depth range runs from -1 to -1000 along the view axis.
            far = -1000f;
            setup = false;
            scratch1 = new Vec3();
            scratch2 = new Vec3();
        }

        public override void Copy(CameraObject dest)
        {
            base.Copy(dest);

            if(dest is OrthoCameraObject)
            {
                OrthoCameraObject d = (OrthoCameraObject)dest;
                d.left = left;
                d.right = right;
                d.top = top;
                d.bottom = bottom;
                d.left = left;
                d.near = near;
                d.far = far;
                d.setup = setup;
            }
        }

        /// <summary>
        /// Name lookup through the engine asset store. An unknown name leaves asset null, so false
        /// is returned.
        /// </summary>
        public bool SetFromAsset(string asset_name)
        {
            Assets.OrthoCameraAsset asset = null;
            Engine.assets.Find<Assets.OrthoCameraAsset>(asset_name, ref asset);
            return SetFromAsset(asset);
        }
        /// <summary>
        /// Same as the name overload, but the asset is found by id through the static Asset.Find.
        /// </summary>
        public bool SetFromAsset(uint asset_id)
        {
            Assets.OrthoCameraAsset asset = null;
            Assets.Asset.Find<Assets.OrthoCameraAsset>(asset_id, ref asset);
            return SetFromAsset(asset);
        }

        /// <summary>
        /// Copies bounds and integer snapping from the asset. It does not touch setup; Loop sets
        /// that from the return value.
        /// </summary>
        public bool SetFromAsset(Assets.OrthoCameraAsset asset)
        {
            if(asset == null)
            {
                return false;
            }

            left = asset.left;
            right = asset.right;
            top = asset.top;
            bottom = asset.bottom;
            near = asset.near;
            far = asset.far;
            force_int_trans = asset.force_int_trans;

            return true;
        }

        /// <summary>
        /// The camera's own transform comes from BuildTransform, so a TransformObject kid positions
        /// it. All six matrices are recomputed every frame before the camera queues itself for
        /// rendering.
        /// </summary>
        public override void Loop(uint time_delta)
        {
            base.Loop(time_delta);

            // Asset application is retried each frame until it succeeds. An empty name skips it
            // permanently.
            if (!setup)
            {
                if (!string.IsNullOrEmpty(camera_asset))
                {
                    setup = SetFromAsset(camera_asset);
                }
            }

            // iview_matrix is the camera's world transform. Snapping it keeps rendered positions
            // on whole units.
            BuildTransform(ref iview_matrix);
            if (force_int_trans)
            {
                iview_matrix.FloorTrans();
            }
            // The view matrix is the inverse of the camera's world transform.
            iview_matrix.Inverse(view_matrix, scratch);

            proj_matrix.Ortho(left, right, top, bottom, near, far);
            proj_matrix.Inverse(iproj_matrix, scratch);

            // projview is proj times view, stored together with its inverse.
            proj_matrix.Mult(view_matrix, projview_matrix);
            projview_matrix.Inverse(iprojview_matrix, scratch);

            Engine.render.render_queue.Add(this);
        }

        /// <summary>
        /// cam_pos is compared directly with the bounds, so it must already be camera-relative.
        /// Example: bounds -1..1 with x 1.5 and radius 0.4 gives 1.1 &gt; 1, so the object is
        /// culled.
        /// </summary>
        public override bool CullTest(Vec3 cam_pos, float radius)
        {
            if(cam_pos.x+ radius < left ||
               cam_pos.x - radius > right ||
               cam_pos.y + radius < bottom ||
               cam_pos.y - radius > top)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Limits tile drawing to the tiles under the visible rectangle. The box gives the first
        /// tile, the tile counts, and the world position of the first tile.
        /// </summary>
        public override void ComputeTileMapRenderBox(Render.RenderListNode tilemap, ref Render.TileMapRenderBox box)
        {
            Assets.SpriteSheetAsset ss = tilemap.spritesheet;

            if (box == null)
            {
                box = new Render.TileMapRenderBox();
            }

            if (ss == null)
            {
                return;
            }

            // Camera world position is read from the translation of its world transform.
            iview_matrix.CopyTrans(scratch1);

            scratch2.Set(scratch1);
            scratch2.x += left;
            scratch2.y += bottom;
            // Bottom-left visible corner becomes the first tile column and row.
            tilemap.GetMapCoords(scratch2, out box.start_x, out box.start_y);

            scratch2.Set(scratch1);
            scratch2.x += right;
            scratch2.y += top;
            // Top-right corner is written into width and height temporarily as end tile
            // coordinates.
            tilemap.GetMapCoords(scratch2, out box.width, out box.height);         
                        
            // Converts the end coordinates to inclusive counts. Example: start 3 and end 10 give a
            // width of 8.
            box.width -= box.start_x;
            box.height -= box.start_y;
            box.width++;
            box.height++;

            // Center moves by the skipped tiles times the sprite size, so drawing starts at the
            // first visible tile.
            box.center.Set(tilemap.center);
            box.center.x += box.start_x * ss.sprite_width;
            box.center.y += box.start_y * ss.sprite_height;
        }
    }

    public class ProjCameraObject : CameraObject
    {
        public ProjCameraObject() : base() { }
    }

    /// <summary>
    /// Base for drawable objects. Each frame it builds object_matrix and center from its transform
    /// kids and adds itself to the render queue.
    /// </summary>
    public class RenderObject : TransformObject
    {
        public Vec3 center;
        /// <summary>
        /// Local point that UpdateObjMatrix transforms into world space to produce center.
        /// </summary>
        public Vec3 pivot;
        public float cull_radius;
        public Mat4x4 object_matrix;
        public string render_layer;
        public string light_group;
        public bool hide;
        /// <summary>
        /// When true, the matrix and center are computed only on the first update.
        /// </summary>
        public bool static_position;

        public Render.RenderProperties render_properties;
        public List<string> render_lists;

        public RenderObject() : base()
        {
            center = new Vec3(0);
            pivot = new Vec3(0);
            render_layer = "main";
            light_group = "default";
            object_matrix = new Mat4x4();
            render_properties = new Render.RenderProperties();
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// object_matrix comes from BuildTransform; center is the pivot transformed by that matrix.
        /// </summary>
        public void UpdateObjMatrix()
        {
            BuildTransform(ref object_matrix);
            object_matrix.Mult(pivot, ref center);
        }

        public override void Loop(uint time_delta)
        {
            base.Loop(time_delta);

            // updates was already incremented by the base Loop, so a static object computes its
            // matrix on its first frame.
            if (updates == 1 || !static_position)
            {
                UpdateObjMatrix();
            }
            
            // Queued every frame, whether or not the matrix was recomputed.
            Engine.render.render_queue.Add(this);
        }        
    }

    /// <summary>
    /// A render object drawn from a sprite sheet asset resolved by name.
    /// </summary>
    public class SpriteObject : RenderObject
    {
        public string spritesheet;
        public Assets.SpriteSheetAsset spritesheet_asset;

        public Assets.SpriteImage image;
        
        public SpriteObject() : base() 
        {
            image = new Assets.SpriteImage();
        }

        public override void Dispose()
        {
            base.Dispose();
            spritesheet_asset = null;
        }

        /// <summary>
        /// Success is judged by the ref being non-null. The sheet's cull radius is copied so
        /// culling matches the sprite size.
        /// </summary>
        public bool SetSpriteSheet(string spritesheet)
        {
            Engine.assets.Find<Assets.SpriteSheetAsset>(spritesheet, ref spritesheet_asset);
            if (spritesheet_asset != null)
            {
                cull_radius = spritesheet_asset.cull_radius;
                this.spritesheet = spritesheet;
                return true;
            }
            return false;
        }

        public override void Loop(uint time_delta)
        {
            if (spritesheet_asset == null)
            {
                // Resolved before base.Loop, so the object is queued with its sheet already set
                // once found.
                SetSpriteSheet(spritesheet);
            }
            base.Loop(time_delta);
        }

        // does not account for rotations !!
        public bool PointTest(Vec3 point)
        {
            // Axis-aligned box test around center, with edges inclusive. Example: center x 10 and
            // half-width 4 accept x 14 and reject 14.1.
            float half_width;
            float half_height;
            Vec3 cen = this.center;

            if (spritesheet_asset == null)
            {
                return false;
            }

            half_width = spritesheet_asset.half_sprite_width;
            half_height = spritesheet_asset.half_sprite_height;

            if (point.x < (cen.x - half_width))
            {
                return false;
            }
            if (point.x > (cen.x + half_width))
            {
                return false;
            }
            if (point.y < (cen.y - half_height))
            {
                return false;
            }
            if (point.y > (cen.y + half_height))
            {
                return false;
            }

            return true;
        }    
    }

    public enum eTextHorzJustify { Left, Center, Right }
    public enum eTextVertJustify { Top, Center, Bottom }

    /// <summary>
    /// Horizontal and vertical alignment pair, Left/Top by default.
    /// </summary>
    public class TextJustification
    {
        // text justification
        public eTextHorzJustify horz;
        public eTextVertJustify vert;

        public TextJustification()
        {
            horz = eTextHorzJustify.Left;
            vert = eTextVertJustify.Top;
        }

        /// <summary>
        /// Copy writes this object's values into dst; Set reads them from src.
        /// </summary>
        public void Copy(TextJustification dst)
        {
            dst.horz = horz;
            dst.vert = vert;
        }

        public void Set(TextJustification src)
        {
            horz = src.horz;
            vert = src.vert;
        }
    }

    public class TextObject : RenderObject
    {
        public string fontsheet;
        public Assets.FontSheetAsset fontsheet_asset;

        public string text;
        public TextJustification justification;

        public TextObject() : base() 
        {
            justification = new TextJustification();
        }

        public override void Dispose()
        {
            base.Dispose();
            fontsheet_asset = null;
        }

        public void UpdatePivot()
        {

        }

        /// <summary>
        /// Unlike the sprite version, success here comes from Find's return value.
        /// </summary>
        public bool SetFontSheet(string fontsheet)
        {
            if (Engine.assets.Find<Assets.FontSheetAsset>(fontsheet, ref fontsheet_asset))
            {
                this.fontsheet = fontsheet;
                return true;
            }
            return false;
        }

        public override void Loop(uint time_delta)
        {
            if(fontsheet_asset == null)
            {
                // Retried every frame until the font sheet is found.
                SetFontSheet(fontsheet);
            }
            base.Loop(time_delta);
        }
    }

    /// <summary>
    /// A render object drawn from a tile map and a sprite sheet. It also answers point, tile
    /// property and sloped platform queries in world space, with center as the map's bottom-left
    /// corner.
    /// </summary>
    public class TileMapObject : RenderObject
    {
        public string tilemap;
        public Assets.TileMapAsset tilemap_asset;

        public string spritesheet;
        public Assets.SpriteSheetAsset spritesheet_asset;

        public string tileproperties_sheet;
        public Assets.TilePropertiesSheetAsset tileproperties_sheet_asset;

        public string tilelookup_sheet;
        public Assets.TileLookupSheetAsset tilelookup_sheet_asset;

        /// <summary>
        /// base_bounding_box is in map-local pixels. bounding_box is refreshed from it and the
        /// current center every frame.
        /// </summary>
        public Collision.CollisionRect base_bounding_box;
        public Collision.CollisionRect bounding_box;

        public bool force_redraw;
        public bool use_tile_animations;
        public bool draw_tile_borders;

        public TileMapObject()
        {
            spritesheet = "";
            tileproperties_sheet = "";
            tilemap = "";

            bounding_box = new Collision.CollisionRect();
            base_bounding_box = new Collision.CollisionRect();
        }

        public override void Dispose()
        {
            base.Dispose();
            tilemap_asset = null;
            tileproperties_sheet_asset = null;
            spritesheet_asset = null;
        }

        /// <summary>
        /// Sizes the local box from the tile count and the tile size. Both assets must already be
        /// loaded. Example: 16x16 tiles on a 20x10 map give right 320 and top 160.
        /// </summary>
        public void BuildBaseBoundingBox()
        {
            base_bounding_box.left = 0;
            base_bounding_box.bottom = 0;
            base_bounding_box.right = spritesheet_asset.sprite_width * tilemap_asset.map.width;
            base_bounding_box.top = spritesheet_asset.sprite_height * tilemap_asset.map.height;
        }

        /// <summary>
        /// Builds the base box only if the map is already loaded. Otherwise Loop builds it when the
        /// map arrives.
        /// </summary>
        public bool SetSpriteSheet(string spritesheet)
        {
            Engine.assets.Find<Assets.SpriteSheetAsset>(spritesheet, ref spritesheet_asset);
            if (spritesheet_asset != null)
            {
                if (tilemap_asset != null)
                {
                    BuildBaseBoundingBox();
                }
                this.spritesheet = spritesheet;
                return true;
            }
            return false;
        }


        public override void Loop(uint time_delta)
        {
            if(tilemap_asset == null)
            {
                // A sheet found before the map did not build the box; the map builds it.
                if (Engine.assets.Find<Assets.TileMapAsset>(tilemap, ref tilemap_asset) && spritesheet_asset != null)
                    BuildBaseBoundingBox();
            }

            // Optional sheets are skipped when their names are empty.
            if(tileproperties_sheet_asset == null && !string.IsNullOrEmpty(tileproperties_sheet))
            {
                Engine.assets.Find<Assets.TilePropertiesSheetAsset>(tileproperties_sheet, ref tileproperties_sheet_asset);
            }

            if(tilelookup_sheet_asset == null && !string.IsNullOrEmpty(tilelookup_sheet))
            {
                Engine.assets.Find<Assets.TileLookupSheetAsset>(tilelookup_sheet, ref tilelookup_sheet_asset);
            }

            if (spritesheet_asset == null)
            {
                SetSpriteSheet(spritesheet);
            }

            // This uses center as it stands before base.Loop recomputes it through
            // UpdateObjMatrix.
            this.bounding_box.Set(base_bounding_box, center);

            base.Loop(time_delta);
        }

        /// <summary>
        /// Gives the tile byte under a world point. It is false when no map is loaded or the point
        /// lies outside the map, and tile is 0 then.
        /// </summary>
        public bool PointTest(Vec3 point, out byte tile)
        {
            int tile_x;
            int tile_y;

            tile = 0;
            if(tilemap_asset == null)
            {
                return false;
            }

            if(!GetMapCoords(point, out tile_x, out tile_y))
            {
                return false;
            }

            tile = tilemap_asset.map.GetTile(tile_x, tile_y);
            return true;
        }

        /// <summary>
        /// Chains the point lookup with the properties sheet. It is false whenever the sheet, the
        /// tile or its properties are missing.
        /// </summary>
        public bool PointTest(Vec3 point, out Assets.TileProperties tile_properties)
        {
            byte tile;

            tile_properties = null;
            if (tileproperties_sheet_asset == null)
            {
                return false;
            }

            if(!PointTest(point, out tile))
            {
                return false;
            }

            return tileproperties_sheet_asset.GetTileProperties(tile, out tile_properties);
        }

        /// <summary>
        /// x and y are tile coordinates, passed straight to GetTile.
        /// </summary>
        public bool GetTileProps(int x, int y, out Assets.TileProperties tile_properties)
        {
            tile_properties = null;

            if (tileproperties_sheet_asset == null)
            {
                return false;
            }

            
            byte tile = tilemap_asset.map.GetTile(x,y);
            return tileproperties_sheet_asset.GetTileProperties(tile, out tile_properties);
        }

        /// <summary>
        /// Converts a world point to tile coordinates. An out-of-range axis is clamped to the
        /// nearest edge tile and makes the result false. Example: center.x 100 with 16-pixel tiles
        /// and a width of 20: x 133 gives tile 2; x 420 gives tile 19 and false; x 99 gives tile 0
        /// and false.
        /// </summary>
        public bool GetMapCoords(Vec3 point, out int x, out int y)
        {
            float min_x;
            float max_x;
            float min_y;
            float max_y;
            bool res = false;

            x = 0;
            y = 0;

            if (tilemap_asset == null || spritesheet_asset == null)
            {
                return false;
            }

            // Center is the map's bottom-left corner, so the map spans center to center plus its
            // size in pixels.
            min_x = center.x;
            max_x = tilemap_asset.map.width * spritesheet_asset.sprite_width;
            max_x += min_x;
            min_y = center.y;
            max_y = tilemap_asset.map.height * spritesheet_asset.sprite_height;
            max_y += min_y;
            
            res = true;
            
            if(point.x < min_x)
            {
                x = 0;
                res = false;
            }
            else if(point.x >= max_x)
            {
                x = tilemap_asset.map.width - 1;
                res = false;
            }
            else
            {
                // Truncation toward zero is a floor here because point.x >= min_x. A point exactly
                // on max_x is past the last tile.
                x = (int)((point.x - min_x) / spritesheet_asset.sprite_width);
            }

            if(point.y < min_y)
            {
                y = 0;
                res = false;
            }
            else if(point.y >= max_y)
            {
                y = tilemap_asset.map.height - 1;
                res = false;
            }
            else
            {
                y = (int)((point.y - min_y) / spritesheet_asset.sprite_height);
            }
            return res;
        }

        /// <summary>
        /// True when the tile under the point is a platform whose slope exactly equals slope_match.
        /// </summary>
        public bool PlatformTest(Vec3 point, float slope_match)
        {
            int tile_x;
            int tile_y;
            Assets.TileProperties props;
            int tile = 0;

            if (tilemap_asset == null)
            {
                return false;
            }
            
            if(tileproperties_sheet_asset == null || spritesheet_asset == null)
            {
                return false;
            }

            if (!GetMapCoords(point, out tile_x, out tile_y))
            {
                return false;
            }

            tile = tilemap_asset.map.GetTile(tile_x, tile_y);
            if(!tileproperties_sheet_asset.GetTileProperties(tile, out props))
            {
                return false;
            }

            if(!props.is_platform)
            {
                return false;
            }

            Assets.TileSlope slope;
            tileproperties_sheet_asset.GetTileSlope(tile, out slope);
            // Exact float comparison, so slope_match must be the very value stored in the sheet.
            if(slope.slope != slope_match)
            {
                return false;
            }
            return true;
        }

        /*
         * This is used by the top side of runable platforms -- returns th world
         * space platform Y if hit, or "false" if missed
         */
        public bool PlatformTest(Vec3 point, out float platform_y)
        {
            int tile_x;
            int tile_y;
            float tile_world_x;
            float tile_world_y;
            float platform_y_offset;
            float point_x;
            float point_y;
            float low_point_y;
            Assets.TileProperties props;
            int tile = 0;

            // On any miss, platform_y holds the point's own y.
            platform_y = point.y;
            if (tilemap_asset == null)
            {
                return false;
            }

            if (tileproperties_sheet_asset == null || spritesheet_asset == null)
            {
                return false;
            }

            if (!GetMapCoords(point, out tile_x, out tile_y))
            {
                return false;
            }

            tile = tilemap_asset.map.GetTile(tile_x, tile_y);

            if (!tileproperties_sheet_asset.GetTileProperties(tile, out props))
            {
                return false;
            }

            if (!props.is_platform)
            {
                return false;
            }

            Assets.TileSlope slope;
            tileproperties_sheet_asset.GetTileSlope(tile, out slope);
            
            // World position of the hit tile's bottom-left corner. The point is then made local to
            // that tile.
            tile_world_x = this.center.x + tile_x * spritesheet_asset.sprite_width;
            tile_world_y = this.center.y + tile_y * spritesheet_asset.sprite_height;
            point_x = point.x - tile_world_x;
            point_y = point.y - tile_world_y;
            // Surface height within the tile: intercept as a fraction of tile height plus local x
            // times slope. Example: 16-pixel tiles, intercept 0.5, slope 0.25, local x 8 give 8 +
            // 2 = 10.
            platform_y_offset = spritesheet_asset.sprite_height * slope.y_intercept + point_x * slope.slope;

            // A point above the surface misses.
            if (point_y > platform_y_offset)
            {
                return false;
            }

            // Thickness is a fraction of tile height measured down from the surface. Continuing
            // the example, thickness 0.25 gives a low point of 6, so local y from 6 to 10 hits.
            low_point_y = platform_y_offset - (slope.thickness * spritesheet_asset.sprite_height);

            if (point_y < low_point_y)
            {
                // on bottom of platform, not top
                return false;
            }

            // Returned in world space: tile bottom plus the surface offset.
            platform_y = tile_world_y + platform_y_offset;
            return true;
        }

        public bool PlatformFallTest(Vec3 point, Vec3 prev_point, out float platform_y)
        {
            // Landing test for a falling point. It accepts any point at or below the surface when
            // the previous point was above it, however deep it went. Otherwise it uses the same
            // thickness band as PlatformTest.
            int tile_x;
            int tile_y;
            float tile_world_x;
            float tile_world_y;
            float platform_y_offset;
            float point_x;
            float point_y;
            Assets.TileProperties props;
            int tile = 0;

            platform_y = point.y;
            if (tilemap_asset == null)
            {
                return false;
            }

            if (tileproperties_sheet_asset == null || spritesheet_asset == null)
            {
                return false;
            }

            if (!GetMapCoords(point, out tile_x, out tile_y))
            {
                return false;
            }

            tile = tilemap_asset.map.GetTile(tile_x, tile_y);

            if (!tileproperties_sheet_asset.GetTileProperties(tile, out props))
            {
                return false;
            }

            if (!props.is_platform)
            {
                return false;
            }

            Assets.TileSlope slope;
            tileproperties_sheet_asset.GetTileSlope(tile, out slope);

            tile_world_x = this.center.x + tile_x * spritesheet_asset.sprite_width;
            tile_world_y = this.center.y + tile_y * spritesheet_asset.sprite_height;
            point_x = point.x - tile_world_x;
            point_y = point.y - tile_world_y;
            platform_y_offset = spritesheet_asset.sprite_height * slope.y_intercept + point_x * slope.slope;

            // Set before the above-surface check, so platform_y holds the surface height even when
            // that check fails.
            platform_y = tile_world_y + platform_y_offset;

            if (point_y > platform_y_offset)
            {
                return false;
            }

            // The surface was crossed from above during this step. This catches falls fast enough
            // to pass the thickness band in one frame.
            if (prev_point.y > platform_y)
            {
                return true;
            }

            // the above takes the platform as for the bottom of the feet, not the top

            float low_point_y = platform_y_offset - (slope.thickness * spritesheet_asset.sprite_height);

            if (point_y < low_point_y)
            {
                // on bottom of platform, not top
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// A tile map built from a frame sheet: edge tiles along the borders, corner tiles in the
    /// corners, center tiles inside, at a configurable tile width and height.
    /// </summary>
    public class TileFrameObject : TileMapObject
    {
        public string tileframesheet;

        public Assets.TileFrameSheetAsset tileframesheet_asset;
        
        public int width;
        public int height;

        public bool setup;

        public override void Loop(uint time_delta)
        {
            // Until the frame sheet is found, Loop returns early, so the object is neither updated
            // nor rendered.
            if(tileframesheet_asset == null)
            {
                if(!Engine.assets.Find<Assets.TileFrameSheetAsset>(tileframesheet, ref tileframesheet_asset))
                {
                    return;
                }
            }

            if(!setup)
            {
                Assets.TileMapAsset tm;
                string tilemap_name;
                int x;
                int y;

                // Map name combines the sheet names and the size. Example: names "a" and "b" at
                // 5x3 give "a.b.5x3". Frames with equal inputs share one map asset.
                tilemap_name = spritesheet + "." + tileframesheet + "." + width.ToString() + "x" + height.ToString();
                // Setting tilemap lets the base Loop find the generated map by this name.
                this.tilemap = tilemap_name;
                tm = null;

                // An existing map with this name is reused as it is, without refilling.
                if (!Engine.assets.Find<Assets.TileMapAsset>(tilemap_name, ref tm))
                {
                    tm = new Assets.TileMapAsset();
                    tm.map = new TileMaps.TileMap(width, height, TileMaps.eEdgeMode.TileZero);
                    tm.map.render_tile_zero = true; // we're going to force this in order to render out of bounds badness !
                    tm.name = tilemap_name;
                    Engine.assets.Add(tm);

                    // Column tests come first, so left and right columns take precedence over top
                    // and bottom rows. Example: in 5x3, x 0 is left, x 4 is right, and x 1 to 3
                    // get bottom at y 0, top at y 2 and center at y 1.
                    for(x = 0; x < tm.map.width; x++)
                    {
                        for(y = 0; y < tm.map.height; y++)
                        {
                            if(x == 0)
                            {
                                tm.map.SetTile(x, y, tileframesheet_asset.left_tile);
                            }
                            else if(x == tm.map.width - 1)
                            {
                                tm.map.SetTile(x, y, tileframesheet_asset.right_tile);
                            }
                            else if(y == 0)
                            {
                                tm.map.SetTile(x, y, tileframesheet_asset.bottom_tile);
                            }
                            else if(y == tm.map.height - 1)
                            {
                                tm.map.SetTile(x, y, tileframesheet_asset.top_tile);
                            } 
                            else
                            {
                                tm.map.SetTile(x, y, tileframesheet_asset.center_tile);
                            }
                        }
                    }

                    // Corners are written last and overwrite the column tiles placed there.
                    tm.map.SetTile(0, 0, tileframesheet_asset.bottom_left_tile);
                    tm.map.SetTile(tm.map.width - 1, 0, tileframesheet_asset.bottom_right_tile);
                    tm.map.SetTile(0, tm.map.height-1, tileframesheet_asset.top_left_tile);
                    tm.map.SetTile(tm.map.width - 1, tm.map.height - 1, tileframesheet_asset.top_right_tile);
                }

                // Generation runs once per object. force_redraw is set whether the map was built
                // or reused.
                force_redraw = true;
                setup = true;
            }

            if(setup)
            {
                base.Loop(time_delta);
            }
        }
        
        public TileFrameObject() { }
    }
}
