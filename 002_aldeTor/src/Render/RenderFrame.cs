/*
 * Collects what one frame draws, sorted into named render layers. Add takes a game object, drops
 * dead ones and routes it by type: render objects and lights are appended to their layer, while
 * cameras and post-effect objects replace that layer's camera or settings. An object whose
 * render_layer name has no entry in render_layers is silently ignored. Adding a sprite or tilemap
 * can also switch its layer's palette texture. Clear and Purge pass through to every layer and put
 * the frame back to Idle.
 */
using System.Collections.Generic;

using aldeTor.GameObjects;
using aldeTor.Assets;

namespace aldeTor.Render
{
    public enum RenderFrameState
    {
        Idle,
        InProgress,
        Complete,
        Rendering,
    }

    public class RenderFrame
    {
        public RenderFrameState state;
        public uint id;

        /// <summary>
        /// Static, so ids are unique across all frames: AssignId hands out 0, 1, 2 and so on in
        /// call order.
        /// </summary>
        public static uint next_id = 0;

        public Dictionary<string, RenderLayer> render_layers;

        public RenderFrame()
        {
            render_layers = new Dictionary<string, RenderLayer>();
        }

        public void AssignId()
        {
            id = next_id;
            next_id++;
        }

        public void Clear()
        {
            foreach (KeyValuePair<string, RenderLayer> e in render_layers)
            {
                e.Value.Clear();
            }

            state = RenderFrameState.Idle;
        }

        public void Purge()
        {
            foreach (KeyValuePair<string, RenderLayer> e in render_layers)
            {
                e.Value.Purge();
            }

            state = RenderFrameState.Idle;
        }

        public void Add(GameObject obj)
        {
            // The type checks below run in order, so an object that passes more than one of them
            // only takes the first matching branch.
            if (obj.dead == true) return;

            if (obj is RenderObject)
            {
                Add((RenderObject)obj);
            }
            else if (obj is LightObject)
            {
                Add((LightObject)obj);
            }
            else if (obj is CameraObject)
            {
                SetCamera((CameraObject)obj);
            }
            else if (obj is PostFxObject)
            {
                SetPostFxSettings((PostFxObject)obj);
            }
        }

        public void Add(RenderObject render_object)
        {
            // Hidden objects are skipped before the layer lookup, so they never reach any layer.
            if (render_object.hide == true) return;

            RenderLayer layer = null;

            if (render_layers.TryGetValue(render_object.render_layer, out layer) == false)
                return;

            layer.Add(render_object);

            // The layer's palette follows the latest added object whose spritesheet asks for a
            // different one: with the layer on palette id 3, a sprite with pallete_id 5 switches
            // it to 5, and a later id-3 sprite switches it back. A pallete_id of 0 leaves the
            // palette untouched.
            if (render_object is SpriteObject)
            {
                if (((SpriteObject)render_object).spritesheet_asset != null)
                {
                    if (((SpriteObject)render_object).spritesheet_asset.pallete_id != 0)
                    {
                        if (layer.pallete == null || ((SpriteObject)render_object).spritesheet_asset.pallete_id != layer.pallete.id)
                        {
                            Asset.Find<TextureAsset>(((SpriteObject)render_object).spritesheet_asset.pallete_id, ref layer.pallete);
                        }
                    }
                }
            }
            else if (render_object is TileMapObject)
            {
                if (((TileMapObject)render_object).spritesheet_asset != null)
                {
                    if (((TileMapObject)render_object).spritesheet_asset.pallete_id != 0)
                    {
                        if (layer.pallete == null || ((TileMapObject)render_object).spritesheet_asset.pallete_id != layer.pallete.id)
                        {
                            Asset.Find<TextureAsset>(((TileMapObject)render_object).spritesheet_asset.pallete_id, ref layer.pallete);
                        }
                    }
                }
            }
        }

        public void Add(LightObject light_object)
        {
            // Lights that are off are not added to any layer.
            if (light_object.off == true) return;

            RenderLayer layer = null;

            if (render_layers.TryGetValue(light_object.render_layer, out layer) == false)
                return;

            layer.Add(light_object);
        }

        public void SetCamera(CameraObject camera_object)
        {
            RenderLayer layer = null;

            if (render_layers.TryGetValue(camera_object.render_layer, out layer) == false)
                return;

            layer.SetCamera(camera_object);
        }

        public CameraObject GetCamera(string layer)
        {
            RenderLayer render_layer = null;

            // Returns null when no layer has that name.
            if (render_layers.TryGetValue(layer, out render_layer) == false)
                return null;

            return render_layer.camera;
        }

        public void SetPostFxSettings(PostFxObject pobj)
        {
            RenderLayer layer = null;

            if (render_layers.TryGetValue(pobj.render_layer, out layer) == false)
                return;

            layer.SetPostFxSettings(pobj.settings);
        }

        /// <summary>
        /// Unlike the palette switch in Add, this sets the layer's palette without comparing ids.
        /// </summary>
        public void SetPallete(string render_layer, TextureAsset pallete)
        {
            RenderLayer layer = null;

            if (render_layers.TryGetValue(render_layer, out layer) == false)
                return;

            layer.SetPallete(pallete);
        }
    }
}
