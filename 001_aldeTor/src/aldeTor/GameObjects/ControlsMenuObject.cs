/*
 * Holds the border padding setting as a menu value from 0 to 3, stored in border_pad and mirrored
 * into the save data's border_pad. On the first loop PullValues reads the saved value. After that,
 * each loop steps the value from the "oscadjust" trigger or from left and right on the first menu
 * row, pushes it back and relabels the "oscadjust_val" text. The "back" trigger writes the save
 * data to disk and raises "save_error_on" if that fails.
 */
using System;
using aldeTor;
using aldeTor.GameObjects;
using GamePlay;
using aldeTor.Assets;
using aldeTor.Mathematics;
using aldeTor.Scenes;
using aldeTor.Input;

namespace aldeTor.GameObjects
{
    public class ControlsMenuObject : SimpleTextMenuLayoutObject
    {
        /// <summary>
        /// Highest padding step; UpdateValueStrings has a label for each step from 0 up to this
        /// value.
        /// </summary>
        int max_border_pad = 3;

        int border_pad;
        /// <summary>
        /// Reset at the top of every Loop and set by any change during it; when still true at the
        /// end, the value is pushed to save data and the label is redrawn.
        /// </summary>
        bool update_required = false;

        private void PushValues()
        {
            GamePlay.Game.save_data.border_pad = border_pad;
            return;
        }

        private void PullValues()
        {
            // pull values from save data
            border_pad = (int)GamePlay.Game.save_data.border_pad;
            // Makes the first Loop push and relabel, so the on-screen text matches the loaded
            // value.
            update_required = true;
            return;
        }

        private void UpdateValueStrings()
        {
            TextObject obj = null;

            if (base.FindKid<TextObject>("oscadjust_val", ref obj, 0) == true)
            {
                // Values outside 0 to 3 leave the previous text in place.
                switch (border_pad)
                {
                    case 0:
                        obj.text = "Disabled";
                        break;
                    case 1:
                        obj.text = "Small";
                        break;
                    case 2:
                        obj.text = "Medium";
                        break;
                    case 3:
                        obj.text = "Large";
                        break;
                    default:
                        break;
                }

            }

            return;
        }


        public override void Loop(uint time_delta)
        {
            update_required = false;


            base.Loop(time_delta);


            // even on the first loop, do a sync up with config data
            if (base.updates == 1)
            {
                PullValues();
                UpdateValueStrings();
                // selected last item by default
                selected_item = item_count - 1;
            }


            // While active_trigger is named but not raised, the menu ignores input and nothing is
            // pushed that loop.
            if (String.IsNullOrEmpty(active_trigger) == false)
            {
                if (Engine.triggers.CheckTrigger(active_trigger) == false)
                {
                    return;
                }
            }


            // oscadjust
            if (Engine.triggers.CheckTrigger("oscadjust") == true)
            {

                // cycle through choices, looping
                border_pad = Helpers.MathHelpers.StepThruRange(border_pad, 1, 0, this.max_border_pad, true);

                // The trigger path passes true as the last StepThruRange argument, while left and
                // right pass false; in both cases the new value must be pushed.
                update_required = true;

            }

            PlayerInputRecord ir = Engine.input.game_input.player_input[0];

            switch (selected_item)
            {
                case 0:
                    // left
                    if (ir.left.pressed > 0)
                    {
                        border_pad = Helpers.MathHelpers.StepThruRange(border_pad, -1, 0, this.max_border_pad, false);
                        update_required = true;
                        // The trigger check above has already run this loop, and the trigger is
                        // cleared below, so this set does not step border_pad a second time here.
                        Engine.triggers.SetTrigger("oscadjust");
                    }

                    // right
                    if (ir.right.pressed > 0)
                    {
                        border_pad = Helpers.MathHelpers.StepThruRange(border_pad, 1, 0, this.max_border_pad, false);
                        update_required = true;
                        Engine.triggers.SetTrigger("oscadjust");
                    }
                    break;
                default:
                    // no option, do nothing
                    break;
            }

            if (Engine.triggers.CheckTrigger("back") == true)
            {
                // save configs to disk
                if (GamePlay.Game.save_data.Save() == false)
                {
                    Engine.triggers.SetTrigger("save_error_on");
                }
            }


            // Clearing here means a raised "oscadjust" steps the value once rather than on every
            // loop.
            Engine.triggers.ClearTrigger("oscadjust");


            if (update_required == true)
            {
                PushValues();
                UpdateValueStrings();
            }


            return;
        }
    }
}
