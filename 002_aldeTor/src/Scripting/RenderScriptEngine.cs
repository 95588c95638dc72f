/*
 * Adds render instructions to the game script engine, each a method that takes the instruction's
 * string arguments, forwards them to Engine.render and returns NextInstruction so the script moves
 * on. An instruction given too few arguments does nothing instead of failing.
 * deffered2d_palletized_loop ignores its arguments and runs a fixed sequence of passes: normals
 * into one target, lights into another, both drawn into the framebuffer, then the ui and debug
 * layers over the result.
 */
using System;


using aldeTor.Helpers;
using aldeTor.Assets;
using aldeTor.GameObjects;
using aldeTor.Render;

namespace aldeTor.Scripting
{
    public class RenderScriptEngine : GameScriptEngine
    {
        #region custom instructions

        public eScriptReturnCode set_rendertarget(ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args)
        {
            string target;
            string[] attachments = null;
            int argc = args.GetLength(0);

            // With no arguments nothing changes; the first argument is the target and the rest are
            // its attachments, so "normals normals" gives target "normals" with attachments
            // {"normals"}, and a single argument passes null attachments.
            if (argc < 1) return eScriptReturnCode.NextInstruction;

            target = args[0];
            argc--;
            if (argc > 0)
            {
                attachments = new string[argc];
                for (int i = 0; i < argc; i++)
                {
                    attachments[i] = args[i + 1];
                }
            }

            Engine.render.SetRenderTarget(target, attachments);

            return eScriptReturnCode.NextInstruction;
        }

        public eScriptReturnCode set_shader(ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args)
        {
            if (args.GetLength(0) < 1) return eScriptReturnCode.NextInstruction;

            Engine.render.SetShader(args[0]);

            return eScriptReturnCode.NextInstruction;
        }

        public eScriptReturnCode set_renderlayer(ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args)
        {
            if (args.GetLength(0) < 1) return eScriptReturnCode.NextInstruction;

            Engine.render.SetRenderLayer(args[0]);

            return eScriptReturnCode.NextInstruction;
        }

        public eScriptReturnCode set_blendmode(ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args)
        {
            if (args.GetLength(0) < 1) return eScriptReturnCode.NextInstruction;

            // Enum.Parse is case-sensitive here and throws ArgumentException for a name that is
            // not a BlendMode member.
            Engine.render.SetBlendMode((BlendMode)Enum.Parse(typeof(BlendMode), args[0]));

            return eScriptReturnCode.NextInstruction;
        }

        public eScriptReturnCode draw_renderlist(ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args)
        {
            if (args.GetLength(0) < 1) return eScriptReturnCode.NextInstruction;

            Engine.render.DrawRenderList(args[0]);

            return eScriptReturnCode.NextInstruction;
        }

        public eScriptReturnCode draw_lightgroup(ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args)
        {
            if (args.GetLength(0) < 1) return eScriptReturnCode.NextInstruction;

            Engine.render.DrawLightGroup(args[0]);

            return eScriptReturnCode.NextInstruction;
        }

        public eScriptReturnCode draw_rendertargets(ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args)
        {
            if (args.GetLength(0) < 1) return eScriptReturnCode.NextInstruction;

            // Every argument, the first included, is passed through as a render target name.
            Engine.render.DrawRenderTargets(args);

            return eScriptReturnCode.NextInstruction;
        }

        public eScriptReturnCode clear_colorbuffer(ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args)
        {
            // Fewer than four values clears to all zeros; otherwise the first four are parsed with
            // Convert.ToSingle and passed in order, extras are ignored, and text that is not a
            // number throws FormatException.
            if (args.GetLength(0) < 4)
            {
                Engine.render.ClearColorBuffer(0, 0, 0, 0);
            }
            else
            {
                Engine.render.ClearColorBuffer(Convert.ToSingle(args[0]), Convert.ToSingle(args[1]), Convert.ToSingle(args[2]), Convert.ToSingle(args[3]));
            }

            return eScriptReturnCode.NextInstruction;
        }

        public eScriptReturnCode depthmode(ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args)
        {
            // Needs a DepthTestMode name and a boolean written as "true" or "false";
            // Convert.ToBoolean throws FormatException on other text.
            if (args.GetLength(0) < 2) return eScriptReturnCode.NextInstruction;

            Engine.render.SetDepthMode((DepthTestMode)Enum.Parse(typeof(DepthTestMode), args[0]), Convert.ToBoolean(args[1]));

            return eScriptReturnCode.NextInstruction;
        }

        /// <summary>
        /// These arrays are shared by every call of the loop below, so changing their contents
        /// changes what every later call draws.
        /// </summary>
        protected string[] rndrtgts_lights = { "normals", "normals", "lightbuffer", "lights" };
        protected string[] nrmls = { "normals" };
        protected string[] diff = { "diffuse" };

        public eScriptReturnCode deffered2d_palletized_loop(ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args)
        {
            // color attachments
            Engine.render.SetRenderTarget("normals", nrmls);
            // The normals pass draws with depth testing on, into the normals target cleared first,
            // with blending off.
            Engine.render.SetDepthMode(DepthTestMode.GreaterThan, true);
            Engine.render.ClearColorBuffer(.5f, .5f, 1, 1);
            Engine.render.SetShader("model4");
            Engine.render.SetBlendMode(BlendMode.None);

            // The layer is set before each draw, so the one list "main" is drawn three times in
            // this loop, once each for the main, ui and debug layers.
            Engine.render.SetRenderLayer("main");
            Engine.render.DrawRenderList("main");

            // lights
            Engine.render.SetDepthMode(DepthTestMode.None, false);
            // Depth testing is off for this pass, so every light in the "default" group is drawn
            // into lightbuffer.
            Engine.render.SetRenderTarget("lightbuffer");
            Engine.render.DrawLightGroup("default");

            // back to backbuffer
            Engine.render.SetRenderTarget("framebuffer");
            Engine.render.SetShader("post0");
            // post0 draws the targets named in rndrtgts_lights, in that order, into the
            // framebuffer; the ui and debug layers are then drawn over that result with model0.
            Engine.render.DrawRenderTargets(rndrtgts_lights);

            // lights lit debug list
            Engine.render.SetShader("model0");
            Engine.render.SetRenderLayer("ui");
            Engine.render.DrawRenderList("main");

            // debug list
            Engine.render.SetRenderLayer("debug");
            Engine.render.DrawRenderList("main");

            return eScriptReturnCode.NextInstruction;
        }
        #endregion
    }
}
