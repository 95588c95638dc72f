/*
 * Builds a tree of game objects from a named item in a LayoutAsset. On the first Loop, Create
 * loads the asset and then does one of two things: it treats this object as the root of a Layout
 * item, or it creates one object of the item's type under this object. CreateSubItems then
 * recurses through each item's subitems, creating objects by reflection. Each created object gets
 * helper kids from AddKids: an attachment to its parent, a translation and a script. created is
 * set only on success, so Loop retries Create each frame until it works.
 */
using System;
using System.Collections.Generic;
using aldeTor.Assets;
using aldeTor.Helpers;
using aldeTor.Scripting;
using aldeTor.Triggers;

namespace aldeTor.GameObjects
{
    public class LayoutObject : GameObject
    {
        public String layout;
        public String item;
        public String render_layer;
        public Boolean created;
        public LayoutAsset layout_asset;

        public override void Loop(uint time_delta)
        {
            base.Loop(time_delta);
            if (!this.created)
            {
                this.Create();
            }
        }

        /// <summary>
        /// Each non-null argument adds one kid to item: an AttachmentObject targeting parent, a
        /// TransformObject translated by trans, or a ScriptObject running script. Passing null
        /// skips that kid.
        /// </summary>
        public void AddKids(GameObject parent, GameObject item, Mathematics.Vec3 trans, String script)
        {
            if (parent != null)
            {
                AttachmentObject attachment = null;
                item.CreateKid<AttachmentObject>(ref attachment);
                attachment.target_id = parent.id;
            }
            if (trans != null)
            {
                TransformObject transform = null;
                item.CreateKid<TransformObject>(ref transform);
                transform.mat.Trans(trans);
            }
            if (script != null)
            {
                ScriptObject script_obj = null;
                item.CreateKid<ScriptObject>(ref script_obj);
                script_obj.SetScript(script);
            }
        }

        /// <summary>
        /// Object type names are resolved as "aldeTor.GameObjects." + type + "Object"; e.g.
        /// "Light" becomes LightObject.
        /// </summary>
        public Boolean CreateLayoutItem(GameObject parent, LayoutItem layout_item, out GameObject item)
        {
            // The new object is added to parent before its fields are set from the layout, and its
            // render_layer is then forced to this layout's layer.
            item = null;
            if (this.layout_asset == null)
            {
                return false;
            }
            if (layout_item == null)
            {
                return false;
            }
            if (String.IsNullOrEmpty(layout_item.ObjectType))
            {
                return false;
            }
            Object tmp_obj;
            Type obj_type = ObjHelpers.GetType("aldeTor.GameObjects." + layout_item.ObjectType + "Object");

            if (obj_type == null)
            {
                return false;
            }
            tmp_obj = Activator.CreateInstance(obj_type);
            // Types that exist but do not derive from GameObject are rejected.
            if (tmp_obj == null || !(tmp_obj is GameObject))
            {
                return false;
            }
            item = (GameObject)tmp_obj;
            item.name = layout_item.name;
            parent.AddKid(item);

            ObjHelpers.KeyValuePairsToObjFields(layout_item.ObjectFields, item);
            ObjHelpers.SetFieldByString(item, "render_layer", this.render_layer);

            //set created flag for layout subobjects            
            if (layout_item.ObjectType.Equals("Layout"))
            {
                // A nested Layout object is marked created so its own Loop does not rebuild it;
                // its contents come from CreateSubItems here instead.
                ObjHelpers.SetFieldByString(item, "created", "true");
            }
            
            return true;
        }

        public Boolean CreateSubItems(GameObject parent, String item_name)
        {
            LayoutItem parent_layout_item;
            if (!this.layout_asset.items.TryGetValue(item_name, out parent_layout_item))
            {
                return false;
            }
            return this.CreateSubItems(parent, parent_layout_item);
        }

        /// <summary>
        /// Sub-item names missing from the asset and items that fail to build are skipped, so the
        /// result is true whenever the asset and item exist.
        /// </summary>
        public Boolean  CreateSubItems(GameObject parent, LayoutItem layout_item)
        {
            if (this.layout_asset == null)
            {
                return false;
            }
            if (layout_item == null)
            {
                return false;
            }
            
            GameObject item;
            LayoutItem sub_layout_item;
            foreach (KeyValuePair<string, LayoutSubItem> subkp in layout_item.subitems)
            {
                item = null;
                if (this.layout_asset.items.TryGetValue(subkp.Key, out sub_layout_item))
                {
                    if (this.CreateLayoutItem(parent, sub_layout_item, out item))
                    {
                        // The first call uses the transform and script stored on this sub-item
                        // entry and attaches the new object to parent. The second adds the item's
                        // own transform and script with no attachment. The recursion then builds
                        // the new object's children under it.
                        this.AddKids(parent, item, subkp.Value.trans, subkp.Value.script);
                        this.AddKids(null, item, sub_layout_item.trans, sub_layout_item.script);
                        this.CreateSubItems(item, sub_layout_item);
                    }
                }
            }

            return true;
        }

        public Boolean Create()
        {
            if (this.layout_asset == null)
            {
                Engine.assets.Find<LayoutAsset>(this.layout, ref this.layout_asset);
            }
            if (this.layout_asset == null)
            {
                return false;
            }

            Boolean success = false;
            GameObject item;
            LayoutItem layout_item;
            if (!this.layout_asset.items.TryGetValue(this.item, out layout_item))
            {
                return false;
            }
            // A Layout root uses this object itself as the parent, with its transform and script
            // added directly and no attachment.
            if ("Layout".Equals(layout_item.ObjectType))
            {                
                this.AddKids(null, this, layout_item.trans, layout_item.script);
                success = this.CreateSubItems(this, layout_item);
            }
            else
            {
                // Any other item type becomes a single child attached to this object, and failures
                // among its subitems do not change success.
                success = this.CreateLayoutItem(this, layout_item, out item);
                if (success)
                {
                    this.AddKids(this, item, layout_item.trans, layout_item.script);
                    this.CreateSubItems(item, layout_item);
                }
            }
            this.created = success;
            return success;
        }
    }
}
