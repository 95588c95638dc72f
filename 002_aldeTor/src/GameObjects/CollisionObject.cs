/*
 * Registers objects with the engine's collision system under a named group, and keeps a box
 * collider's rect in step with its own or its parent's position. Setting collision_group removes
 * the object and adds it again so the system sees the new group; the constructor does this for
 * "default" and Dispose removes the object. A box takes its shape from a CollisionBoxAsset into
 * base_rect, and UpdateRect places that at the current center to produce rect.
 */
using System;
using System.Collections.Generic;
using aldeTor.Mathematics;
using aldeTor.Collision;
using aldeTor.Assets;

namespace aldeTor.GameObjects
{
    public class CollisionObject : GameObject
    {
        public Boolean active;
        string cgroup;
        public String collision_group
        {
            get
            {
                return this.cgroup;
            }
            set
            {
                // The object is removed while cgroup still holds the old group name.
                Engine.collision.Remove(this);
                this.cgroup = value;
                Engine.collision.Add(this);
            }
        }

        public CollisionObject()
        {
            this.collision_group = "default";
            this.active = true;

        }

        public override void Dispose()
        {
            Engine.collision.Remove(this);
        }
    }

    public class CollisionBoxObject : CollisionObject
    {
        public CollisionRect base_rect;
        public CollisionRect rect;
        public Boolean test2d;

        public Boolean use_parent_pos;
        private Mat4x4 mat;
        private Vec3 center;
       
        public Boolean static_position;

        public CollisionBoxObject()
        {
            this.base_rect = new CollisionRect();
            this.rect = new CollisionRect();
            this.mat = new Mat4x4();
            this.center = new Vec3();
        }

        /// <summary>
        /// asset starts null, so a name that is not found reaches the null check in the asset
        /// overload and returns false.
        /// </summary>
        public Boolean SetFromAsset(String asset_name)
        {
            CollisionBoxAsset asset = null;
            Engine.assets.Find<CollisionBoxAsset>(asset_name, ref asset);
            return this.SetFromAsset(asset);
        }

        public Boolean SetFromAsset(UInt32 asset_id)
        {
            CollisionBoxAsset asset = null;
            Asset.Find<CollisionBoxAsset>(asset_id, ref asset);
            return this.SetFromAsset(asset);
        }

        public Boolean SetFromAsset(CollisionBoxAsset asset)
        {
            if (asset == null)
            {
                return false;
            }
            asset.rect.Copy(this.base_rect);
            this.test2d = asset.test2d;
            // The rect is recomputed at once, so it is valid before the next Loop.
            this.UpdateRect();
            return true;
        }

        public void UpdateRect()
        {
            // A RenderObject parent supplies its center and static_position flag directly. Any
            // other parent supplies its transform, and that transform's translation becomes the
            // center.
            if (this.use_parent_pos)
            {
                GameObject obj = null;
                FindObject(this.parent_id, ref obj);
                if (obj is RenderObject)
                {
                    this.rect.Set(this.base_rect, ((RenderObject)obj).center);
                    this.static_position = ((RenderObject)obj).static_position;
                    return;
                }
                else
                {
                    obj.BuildTransform(ref this.mat);
                }
            }
            else
            {
                this.BuildTransform(ref this.mat);
            }

            this.mat.CopyTrans(this.center);
            this.rect.Set(this.base_rect, this.center);
        }

        public override void Loop(uint time_delta)
        {
            base.Loop(time_delta);
            // Recomputed on the first update, and on every later one unless static_position is
            // set, so a static box is placed once.
            if (this.updates == 1 || !this.static_position)
            {
                this.UpdateRect();
            }
        }
    }
}
