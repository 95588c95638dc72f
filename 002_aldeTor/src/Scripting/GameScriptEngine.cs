//------------------------------------------------------------------------
// GameScriptEngine.cs
//
// This file provides additional script handlers for the daldatix.
//------------------------------------------------------------------------

using System;
using System.Collections.Generic;
using aldeTor.Mathematics;
using aldeTor.GameObjects;
using aldeTor.Sound;
using aldeTor.Scenes;
using aldeTor.Helpers;
using SoundChannels = GamePlay.GameSoundChannels;

namespace aldeTor.Scripting
{
	public class GameScriptEngine : ScriptEngine
	{
		public GameObject		parent_object;
		public ScriptObject		script_object;

		//-----------------------------------------------------------------------
		// killself
		//
		// Kills the current script object.  This is useful for creating a
		// 'script only' object, that takes arbitrary action through it's
		// script constructor, and then deletes itself.
		//-----------------------------------------------------------------------
		public eScriptReturnCode killself( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			if( script_object != null )
			{
				script_object.Kill();
			}

			// Exit ends this script at once, since its own object has just been killed.
			return eScriptReturnCode.Exit;
		}

		//-----------------------------------------------------------------------
		// killparent
		//
		// Kills the parent of the current script object.  This is useful for
		// creating scripts that can control the lifetimes of objects in a 
		// specified way.
		//-----------------------------------------------------------------------
		public eScriptReturnCode killparent( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			if( parent_object != null )
			{
				parent_object.Kill();
			}

			// Unlike killself, the script carries on with its next instruction after killing the
			// parent.
			return eScriptReturnCode.NextInstruction;
		}

		//-------------------------------------------------------------------------
		// sound_play
		//
		// Plays the specified sound effect.
		//-------------------------------------------------------------------------
		public eScriptReturnCode sound_play( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			// confirm there are enough arguments.
			if( args.GetLength(0) < 4 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			//pan is 0.0
			Engine.sound.SoundPlay( (uint)Enum.Parse(typeof(SoundChannels),args[0]), args[1], 0, Convert.ToSingle( args[2] ),0.0f,Convert.ToBoolean( args[3] ) );
			return eScriptReturnCode.NextInstruction;
		}

		//-------------------------------------------------------------------------
		// sound_stop_channel
		//
		// Stops all sounds currently playing in the specified channels.
		//-------------------------------------------------------------------------
		public eScriptReturnCode sound_stop_channel( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			// confirm there are enough arguments.
			if( args.GetLength(0) < 1 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			// The channel name is parsed as a SoundChannels value and passed on as a mask.
			Engine.sound.SoundStopByChannelMask( (uint)Enum.Parse(typeof(SoundChannels),args[0]) );
			return eScriptReturnCode.NextInstruction;
		}

		//-------------------------------------------------------------------------
		// sprite_image
		//
		// Changes the displayed frame in the parant object's spritesheet.
		//-------------------------------------------------------------------------
		public eScriptReturnCode sprite_image( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			if( args.GetLength(0) < 2 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			if( parent_object == null )
			{
				return eScriptReturnCode.NextInstruction;
			}

			// Parents that are not SpriteObjects are left untouched, and the script still moves
			// on.
			if( parent_object is SpriteObject )
			{
				SpriteObject temp_obj = (SpriteObject)parent_object;

				// The first argument is the column and the second the row.
				temp_obj.image.colomn = Convert.ToInt32( args[0] );
				temp_obj.image.row = Convert.ToInt32( args[1] );
			}

			return eScriptReturnCode.NextInstruction;
		}

		//-------------------------------------------------------------------------
		// sprite_flip_x
		//
		// Toggles the flipped status of this spritesheet in the x axis. The bool
		// argument should evaluate to a 0 or 1.  The coordinates of the image read
		// and the screen coordinates written are both reversed.
		//-------------------------------------------------------------------------
		public eScriptReturnCode sprite_flip_x( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			if( args.GetLength(0) < 1 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			if( parent_object == null )
			{
				return eScriptReturnCode.NextInstruction;
			}

			if( parent_object is SpriteObject )
			{
				SpriteObject temp_obj = (SpriteObject)parent_object;

				temp_obj.image.flip_x = Convert.ToBoolean( args[0] );
			}

			return eScriptReturnCode.NextInstruction;
		}

		//-------------------------------------------------------------------------
		// sprite_flip_y
		//
		// Toggles the flipped status of this spritesheet in the y axis. The bool
		// argument should evaluate to a 0 or 1.  The coordinates of the image read
		// and the screen coordinates written are both reversed.
		//-------------------------------------------------------------------------
		public eScriptReturnCode sprite_flip_y( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			if( args.GetLength(0) < 1 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			if( parent_object == null )
			{
				return eScriptReturnCode.NextInstruction;
			}

			if( parent_object is SpriteObject )
			{
				SpriteObject temp_obj = (SpriteObject)parent_object;

				temp_obj.image.flip_y = Convert.ToBoolean( args[0] );
			}

			return eScriptReturnCode.NextInstruction;
		}

		//-------------------------------------------------------------------------
		// spritesheet
		//
		// Changes this sprite object's spritesheet to the one specified.
		//-------------------------------------------------------------------------
		public eScriptReturnCode spritesheet( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			if( args.GetLength(0) < 1 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			if( parent_object == null )
			{
				return eScriptReturnCode.NextInstruction;
			}

			if( parent_object is SpriteObject )
			{
				SpriteObject temp_obj = (SpriteObject)parent_object;

				// we just hand the file name off to the sprite_object.
				temp_obj.SetSpriteSheet( args[0] );
			}

			return eScriptReturnCode.NextInstruction;
		}

		//-------------------------------------------------------------------------
		// fontsheet
		//
		// Changes this textsprite's fontsheet to the one specified.
		//-------------------------------------------------------------------------
		public eScriptReturnCode fontsheet( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			if( args.GetLength(0) < 1 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			if( parent_object == null )
			{
				return eScriptReturnCode.NextInstruction;
			}

			if( parent_object is TextObject )
			{
				TextObject temp_obj = (TextObject)parent_object;

				// we just hand the file name off to the text object.
				temp_obj.SetFontSheet( args[0] );
			}

			return eScriptReturnCode.NextInstruction;
		}

		//-------------------------------------------------------------------------
		// trigger_set
		//
		// Sets the specified trigger to true.  This lets the object signal another.
		//-------------------------------------------------------------------------
		public eScriptReturnCode trigger_set( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			int arg_count = args.GetLength(0);

			if( arg_count < 1 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			// Every argument names one trigger, so a single instruction can set several.
			for( int i=0; i<arg_count; i++ )
			{
				Engine.triggers.SetTrigger( args[i] );
			}

			return eScriptReturnCode.NextInstruction;
		}

		//-------------------------------------------------------------------------
		// trigger_clear
		//
		// Clears the specified trigger (sets it to false).
		//-------------------------------------------------------------------------
		public eScriptReturnCode trigger_clear( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			int arg_count = args.GetLength(0);

			if( arg_count < 1 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			// Every argument names one trigger to clear.
			for( int i=0; i<arg_count; i++ )
			{
				Engine.triggers.ClearTrigger( args[i] );
			}

			return eScriptReturnCode.NextInstruction;
		}

		//-------------------------------------------------------------------------
		// trigger_wait
		//
		// Waits until the specified trigger is set.
		//-------------------------------------------------------------------------
		public eScriptReturnCode trigger_wait( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			bool should_be_set = true;
			string current_arg;
			int arg_count = args.GetLength(0);

			if( arg_count < 1 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			// Returns on the first argument whose trigger is in the wanted state, so several
			// arguments mean "wait for any of these", not all of them.
			for( int i=0; i<arg_count; i++ )
			{
				current_arg = args[i];
				should_be_set = true;
				// A leading "!" makes this argument wait for the trigger to be clear instead of
				// set.
				if( current_arg.StartsWith("!") )
				{
					current_arg = current_arg.Remove( 0, 1 );
					should_be_set = false;
				}

				if( Engine.triggers.CheckTrigger( current_arg ) == should_be_set )
				{
					return eScriptReturnCode.NextInstruction;
				}
			}

			// No argument matched, so the script stays on this instruction and is tested again on
			// a later update.
			return eScriptReturnCode.Wait;
		}

		//-------------------------------------------------------------------------
		// trigger_branch
		//
		// Tests whether a trigger is set, and then jumps to teh specified label if
		// the status of the trigger matches the args.
		//-------------------------------------------------------------------------
		public eScriptReturnCode trigger_branch( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			bool should_be_set = true;

			if( args.GetLength(0) < 2 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			string trigger_name = args[0];
			string target_label = args[1];

			// A leading "!" makes the jump happen when the trigger is clear.
			if( trigger_name.StartsWith("!") )
			{
				should_be_set = false;
				trigger_name = trigger_name.Remove( 0, 1 );
			}

			if( Engine.triggers.CheckTrigger( trigger_name ) == should_be_set )
			{
				// The jump target is the second argument and is handed to igoto.
				return igoto( target_label );
			}

			return eScriptReturnCode.NextInstruction;
		}

		//-------------------------------------------------------------------------
		// input_wait
		//
		// waits for the specified pushbutton to become high.
		//-------------------------------------------------------------------------
		public eScriptReturnCode input_wait( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			int held = 0;

			if( args.GetLength(0) < 1 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			ObjFieldSummary field_summary = new ObjFieldSummary();

			// The first argument names a field on Engine.input, which is read as an int. Any value
			// above zero counts as pressed.
			field_summary.SetField( Engine.input, args[0] );
			field_summary.GetValue<int>( ref held );
			field_summary = null;

			// Simple wait-state handling for a single button.
			if( held > 0 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			return eScriptReturnCode.Wait;
		}

		//---------------------------------------------------------------------
		// script_run
		//
		// Begins executing the script with the specified name.
		//---------------------------------------------------------------------
		public eScriptReturnCode script_run( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			if( args.GetLength(0) < 1 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			if( parent_object == null )
			{
				return eScriptReturnCode.NextInstruction;
			}


			ScriptObject new_script = null;
			// The new script runs as a child of the parent object rather than of this script
			// object.
			parent_object.CreateKid<ScriptObject>( ref new_script, 0 );
			new_script.SetScript( args[0] );
			return eScriptReturnCode.NextInstruction;
		}

		//---------------------------------------------------------------------
		// set_field
		//
		// Sets the value of a public field within parent_object, if this is a
		// ScriptObject.
		//---------------------------------------------------------------------
		public eScriptReturnCode set_field( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			GameObject field_parent = parent_object;

			if( args.GetLength(0) < 2 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			if( parent_object == null )
			{
				return eScriptReturnCode.NextInstruction;
			}

			string field_name;
			string field_value;
			// Arguments are read as (field name, value) pairs starting at index 0, all applied to
			// the parent object.
			for( int i = 0 ; i < args.GetLength( 0 )-1 ; i+=2 )
			{
				field_name = args[ i ];
				field_value = args[ i + 1 ];
				ObjHelpers.SetFieldByString( field_parent, field_name, field_value );
			}

			return eScriptReturnCode.NextInstruction;
		}

		//---------------------------------------------------------------------
		// set_child_field
		//
		// Sets the value of a public field within parent_object's child object,
		// if this is a ScriptObject.
		//---------------------------------------------------------------------
		public eScriptReturnCode set_child_field( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			GameObject field_parent = parent_object;

			if( args.GetLength(0) < 3 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			if( parent_object == null )
			{
				return eScriptReturnCode.NextInstruction;
			}

			// On success field_parent is replaced by the named child. If no such child exists,
			// nothing is set.
			if( !parent_object.FindKid<GameObject>( args[0], ref field_parent, 0 ) )
			{
				return eScriptReturnCode.NextInstruction;
			}

			string field_name;
			string field_value;
			// Arguments after the child name are read as (field, value) pairs starting at index 1.
			for( int i = 1 ; i < args.GetLength( 0 )-1 ; i+=2 )
			{
				field_name = args[ i ];
				field_value = args[ i + 1 ];
				ObjHelpers.SetFieldByString( field_parent, field_name, field_value );
			}

			return eScriptReturnCode.NextInstruction;
		}

		//This function converts a string into an x,y, or z channel of positioning info.
		//This is a handy way to define abstract, selectable channels of positioning and
		//	activity.
		private static Vec3 vel_string_to_channel( string channel, VelocityObject vel )
		{
			Vec3 ret_val = null;

			if( channel.Equals("trans") )
			{
				ret_val = vel.trans.val;
			}
			else if( channel.Equals("tvel") )
			{
				ret_val = vel.trans.vel;
			}
			else if( channel.Equals("tacc") )
			{
				ret_val = vel.trans.acc;
			}
			else if( channel.Equals("rot") )
			{
				ret_val = vel.rot.val;
			}
			else if( channel.Equals("rvel") )
			{
				ret_val = vel.rot.vel;
			}
			else if( channel.Equals("racc") )
			{
				ret_val = vel.rot.acc;
			}
			else if( channel.Equals("scale") )
			{
				ret_val = vel.scale.val;
			}
			else if( channel.Equals("svel") )
			{
				ret_val = vel.scale.vel;
			}
			else if( channel.Equals("sacc") )
			{
				ret_val = vel.scale.acc;
			}

			return ret_val;
		}

		const int			VEL_OP_SET	= 0;
		const int			VEL_OP_ADD	= 1;
		const int			VEL_OP_MULT	= 2;

		/// <summary>
		/// Any unrecognised operation name falls back to "set".
		/// </summary>
		private static int vel_string_to_operation( string operation )
		{
			int ret_val = VEL_OP_SET;

			if( operation.Equals("set") )
			{
				ret_val = VEL_OP_SET;
			}
			else if( operation.Equals("add") )
			{
				ret_val = VEL_OP_ADD;
			}
			else if( operation.Equals("mult") )
			{
				ret_val = VEL_OP_MULT;
			}

			return ret_val;
		}

		//---------------------------------------------------------------------
		// vel
		//
		// Changes the velocity of this object.
		//
		// Examples:
		//  <op> <chan> x vec_x y vec_y z vec_z x ...
		//  vel vel set trans x 0.0 y 1.0 z 0.0
		//---------------------------------------------------------------------
		public eScriptReturnCode vel( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			Vec3 channel = null;
			string axis;
			float val;
			int op;

			if( args.GetLength(0) < 4 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			if( parent_object == null )
			{
				return eScriptReturnCode.NextInstruction;
			}

			VelocityObject vel = null;
			parent_object.FindKid<VelocityObject>( 0, ref vel );
			if(vel == null)
			{
				return eScriptReturnCode.NextInstruction;
			}

			// For example, "add tvel y 2" adds 2 to the y of the translation velocity, while
			// unknown axis names in the pairs are ignored.
			op = vel_string_to_operation( args[0] );
			channel = vel_string_to_channel( args[1], vel );
			if(channel == null)
			{
				return eScriptReturnCode.NextInstruction;
			}

			// Arguments after the operation and channel are read as (axis, value) pairs starting
			// at index 2.
			for( int i = 2; i < args.GetLength(0)-1; i+=2 )
			{
				axis = args[i];
				val = Convert.ToSingle( args[i+1] );

				switch(op)
				{
				// default shares the set branch, matching the fallback in vel_string_to_operation.
				default:
				case VEL_OP_SET:
					if( axis.Equals("x") )
						channel.x = val;
					else if( axis.Equals("y") )
						channel.y = val;
					else if( axis.Equals("z") )
						channel.z = val;
					break;
				case VEL_OP_ADD:
					if( axis.Equals("x") )
						channel.x += val;
					else if( axis.Equals("y") )
						channel.y += val;
					else if( axis.Equals("z") )
						channel.z += val;
					break;
				case VEL_OP_MULT:
					if( axis.Equals("x") )
						channel.x *= val;
					else if( axis.Equals("y") )
						channel.y *= val;
					else if( axis.Equals("z") )
						channel.z *= val;
					break;
				}
			}

			return eScriptReturnCode.NextInstruction;
		}

		//---------------------------------------------------------------------
		// vel_rand
		//
		// vel rand set trans x -50 50 y -50 50
		//---------------------------------------------------------------------
		public eScriptReturnCode vel_rand( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			Vec3 channel = null;
			string axis; 
			float low; 
			float high;
			float val;
			int op;

			if( args.GetLength(0) < 5 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			if( parent_object == null )
			{
				return eScriptReturnCode.NextInstruction;
			}

			VelocityObject vel = null;
			parent_object.FindKid<VelocityObject>( 0, ref vel );
			if(vel == null)
			{
				return eScriptReturnCode.NextInstruction;
			}

			op = vel_string_to_operation( args[0] );
			channel = vel_string_to_channel( args[1], vel );
			if(channel == null)
			{
				return eScriptReturnCode.NextInstruction;
			}

			// Arguments after the operation and channel are read as (axis, low, high) triples.
			// Each value is drawn afresh from Engine.random between low and high, so "x -50 50"
			// picks a different number on every run.
			for( int i = 2; i < args.GetLength(0); i+=3 )
			{
				axis = args[i];
				low = Convert.ToSingle( args[i+1] );
				high = Convert.ToSingle( args[i+2] );
				val = Engine.random.Rand(low, high);

				switch(op)
				{
				default:
				case VEL_OP_SET:
					if( axis.Equals("x") )
						channel.x = val;
					else if( axis.Equals("y") )
						channel.y = val;
					else if( axis.Equals("z") )
						channel.z = val;
					break;
				case VEL_OP_ADD:
					if( axis.Equals("x") )
						channel.x += val;
					else if( axis.Equals("y") )
						channel.y += val;
					else if( axis.Equals("z") )
						channel.z += val;
					break;
				case VEL_OP_MULT:
					if( axis.Equals("x") )
						channel.x *= val;
					else if( axis.Equals("y") )
						channel.y *= val;
					else if( axis.Equals("z") )
						channel.z *= val;
					break;
				}
			}

			return eScriptReturnCode.NextInstruction;
		}

		//---------------------------------------------------------------------
		// mouse_follow
		//---------------------------------------------------------------------
		public eScriptReturnCode mouse_follow( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			if( parent_object == null )
			{
				return eScriptReturnCode.NextInstruction;
			}

			VelocityObject parent_vel_obj = null;
			CameraObject camera = null;

			parent_object.FindKid<VelocityObject>( 0, ref parent_vel_obj );

			// Render objects use the camera of their own render layer. Everything else uses the
			// "main" camera.
			if(parent_object is RenderObject)
			{
				camera = Engine.render.cpu_frame.GetCamera(((RenderObject)parent_object).render_layer);
			}
			else
			{
				camera = Engine.render.cpu_frame.GetCamera("main");
			}

			if(parent_vel_obj == null)
			{
				return eScriptReturnCode.NextInstruction;
			}
			
			if( camera == null )
			{
				// Waits rather than skipping, so following starts once the camera for this layer
				// exists.
				return eScriptReturnCode.Wait;
			}

			//mouse x and y are [0,1) - normalize to [-1,1)
			Vec3 mouse_scaled = new Vec3( Engine.input.hw_input.mouse.axis[0].val, Engine.input.hw_input.mouse.axis[1].val, -0.5f  );
			// Maps the mouse axis from [0,1) to [-1,1) with x*2-1, so 0.25 becomes -0.5 and 0.5
			// becomes the screen centre at 0.
			mouse_scaled.x = ( mouse_scaled.x * 2f ) - 1f;
			mouse_scaled.y = ( mouse_scaled.y * 2f ) - 1f;
			mouse_scaled.z = -0.001f;

			//this defaults to shallow depth - allows an Origin to be used, regardless of camera position or vertex shader
			mouse_scaled = camera.iprojview_matrix.Project( mouse_scaled );
			parent_vel_obj.trans.val = mouse_scaled;
			// Always returns Wait, so the command never finishes on its own. The object keeps
			// tracking the mouse on every update for as long as the script stays on this
			// instruction.
			return eScriptReturnCode.Wait;
		}

		//---------------------------------------------------------------------
		// text_set
		//
		// Sets the string this textobject displays.
		//---------------------------------------------------------------------
		public eScriptReturnCode text_set( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			TextObject textobj = null;
			if( args.GetLength(0) < 1 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			// Only a TextObject parent is changed. Anything else skips the instruction.
			if( parent_object == null || !(parent_object is TextObject) )
			{
				return eScriptReturnCode.NextInstruction;
			}

			textobj = (TextObject)parent_object;
			textobj.text = args[0];
			return eScriptReturnCode.NextInstruction;
		}

		//---------------------------------------------------------------------
		// text_set_dbg
		//
		// Sets the string this textobject displays.
		//---------------------------------------------------------------------
		public eScriptReturnCode text_set_dbg( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			TextObject textobj = null;
			if( args.GetLength(0) < 1 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			if( parent_object == null || !(parent_object is TextObject) )
			{
				return eScriptReturnCode.NextInstruction;
			}

			textobj = (TextObject)parent_object;

			//this next check discloses debug output when the debug button is pressed
			if( Engine.input.hw_input.joysticks[0].buttons[4].held <= 0 && Engine.input.hw_input.keyboard.keys[292].held <= 0 )
			{
				textobj.text = "";
				return eScriptReturnCode.Wait;
			}
			
			if( args[0].Equals("loop_delta") )
			{
				textobj.text = "";
				// The text is cleared first because GetDebugCounters receives it by ref.
				Engine.GetDebugCounters(ref textobj.text);
			}

			if( args[0].Equals("fps") )
			{
				// Integer division of the elapsed time by 16, so an elapsed time of 33 shows 2 and
				// anything under 16 shows 0.
				textobj.text = ( elapsed_time / 16 ).ToString() ;
			}
			
			// Returns Wait on every path, so this display refreshes on each update and never moves
			// on.
			return eScriptReturnCode.Wait;
		}

		//-------------------------------------------------------------------------
		// render_hide
		//
		// Hides the render object's future draws.
		//-------------------------------------------------------------------------
		public eScriptReturnCode render_hide( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			if( parent_object == null )
			{
				return eScriptReturnCode.NextInstruction;
			}

			if( parent_object is RenderObject )
			{
				RenderObject temp_obj = (RenderObject)parent_object;

				// set hidden status
				temp_obj.hide = true;
			}

			return eScriptReturnCode.NextInstruction;
		}

		//-------------------------------------------------------------------------
		// render_show
		//
		// Shows the render object's future draws.
		//-------------------------------------------------------------------------
		public eScriptReturnCode render_show( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			if( parent_object == null )
			{
				return eScriptReturnCode.NextInstruction;
			}

			if( parent_object is RenderObject )
			{
				RenderObject temp_obj = (RenderObject)parent_object;

				// clear hidden status
				temp_obj.hide = false;
			}

			return eScriptReturnCode.NextInstruction;
		}

		//-------------------------------------------------------------------------
		// attach_actor_to_me
		//
		// Creates the actor with the name supplied as the first arg, and adds an
		// attachment to it that refers to the parent.
		//
		// I0 attach_actor_to_me baddie
		//-------------------------------------------------------------------------
		public eScriptReturnCode attach_actor_to_me( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			if( parent_object == null )
			{
				return eScriptReturnCode.NextInstruction;
			}

			if( args.GetLength(0) < 1 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			GameObject actor_to_attach = null;
			Scene.CreateSceneActor( args[0], out actor_to_attach );
			if( actor_to_attach == null ) return eScriptReturnCode.NextInstruction;

			AttachmentObject attach = null;
			actor_to_attach.CreateKid<AttachmentObject>( ref attach, 0 );
			// If the attachment cannot be created, the new actor is killed again so that no
			// unattached actor is left in the scene.
			if( attach == null ){ actor_to_attach.Kill(); return eScriptReturnCode.NextInstruction; }

			attach.target_id = parent_object.id;
			// The created actor is killed when the object running this script dies.
			attach.killparent_on_target_death = true;

			// Without at least one (axis, value) pair there is no offset, so no TransformObject is
			// added.
			if( args.GetLength(0) < 3 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			Vec3 offset_vec = new Vec3(0.0f);

			// Reads (axis, value) pairs from index 1. The bound of length-1 keeps args[i+1] in
			// range when a trailing name has no value.
			for( int i=1; i < args.GetLength( 0 )-1; i+=2 )
			{
				float temp_val = Convert.ToSingle( args[i+1] );

				if( args[i].Equals("x") )
				{
					offset_vec.x = temp_val;
				}

				if( args[i].Equals("y") )
				{
					offset_vec.y = temp_val;
				}

				if( args[i].Equals("z") )
				{
					offset_vec.z = temp_val;
				}
			}

			TransformObject transform = null;
			actor_to_attach.CreateKid< TransformObject >( ref transform, 0 );
			if( transform == null ) return eScriptReturnCode.NextInstruction;

			transform.mat.Trans(offset_vec);
	
			return eScriptReturnCode.NextInstruction;
		}

		//-------------------------------------------------------------------------
		// attach_me_to_actor
		//
		// Adds an attachment to the parent, and refers that attachment object to the
		// actor with the specified name supplied as the first arg.
		//
		// I0 attach_me_to_actor baddie x -2.0 y 0.0 z 2.0 parallax_x 1.0 parallax_y 0.0
		//-------------------------------------------------------------------------
		public eScriptReturnCode attach_me_to_actor( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			GameObject target_actor = null;

			if( parent_object == null )
			{
				return eScriptReturnCode.NextInstruction;
			}

			if( args.GetLength(0) < 1 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			Scene.FindSceneActor<GameObject>( args[0], ref target_actor );
			if( target_actor == null ) return eScriptReturnCode.NextInstruction;

			AttachmentObject attach = null;
			parent_object.CreateKid<AttachmentObject>( ref attach, 0 );
			if( attach == null ) return eScriptReturnCode.NextInstruction;

			attach.target_id = target_actor.id;

			// Without pairs, the attachment is left with only its target id: no offset, no
			// parallax and no transform.
			if( args.GetLength(0) < 3 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			Vec3 offset_vec = new Vec3(0.0f);
			// Parallax defaults to 1 on every axis. use_parallax is switched on only when a
			// parallax key is given.
			Vec3 parallax_vec = new Vec3(1.0f);

			for( int i=1; i < args.GetLength( 0 )-1; i+=2 )
			{
				float temp_val = Convert.ToSingle( args[i+1] );

				if( args[i].Equals("x") )
				{
					offset_vec.x = temp_val;
				}

				if( args[i].Equals("y") )
				{
					offset_vec.y = temp_val;
				}

				if( args[i].Equals("z") )
				{
					offset_vec.z = temp_val;
				}

				if( args[i].Equals("parallax_x") )
				{
					attach.use_parallax = true;
					parallax_vec.x = temp_val;
				}

				if( args[i].Equals("parallax_y") )
				{
					attach.use_parallax = true;
					parallax_vec.y = temp_val;
				}

				if( args[i].Equals("parallax_z") )
				{
					attach.use_parallax = true;
					parallax_vec.z = temp_val;
				}
			}

			// The parallax factor is always written once the pair loop has run, even when only
			// offsets were given.
			attach.parallax_factor.Set( parallax_vec );

			TransformObject transform = null;
			parent_object.CreateKid<TransformObject>( ref transform, 0 );
			if( transform == null ) return eScriptReturnCode.NextInstruction;

			transform.mat.Trans(offset_vec);
	
			return eScriptReturnCode.NextInstruction;
		}

		//-------------------------------------------------------------------------
		// anim_set
		//
		// Sets the name of the animation to run.  This does not actually run it,
		//	just sets the spline underlying an AnimationObject.
		//-------------------------------------------------------------------------
		public eScriptReturnCode anim_set( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			if( parent_object == null )
			{
				return eScriptReturnCode.NextInstruction;
			}

			if( args.GetLength(0) < 1 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			AnimationObject anim = null;

			if( parent_object.FindKid<AnimationObject>( 0, ref anim ) )
			{
				anim.SetAnimation( args[0] );
			}

			return eScriptReturnCode.NextInstruction;
		}

		//-------------------------------------------------------------------------
		// anim_loop
		//
		// Sets whether or not the current animation should loop, or run once.
		// Sometimes it's good to know - this is settable by the animation file as
		// well.
		//-------------------------------------------------------------------------
		public eScriptReturnCode anim_loop( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			if( parent_object == null )
			{
				return eScriptReturnCode.NextInstruction;
			}

			if( args.GetLength(0) < 1 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			AnimationObject anim = null;
			if( parent_object.FindKid<AnimationObject>( 0, ref anim ) )
			{
				anim.loop = Convert.ToBoolean( args[0] );
			}

			return eScriptReturnCode.NextInstruction;
		}

		//-------------------------------------------------------------------------
		// anim_watch
		//
		// Waits until an animation reaches a certain point (in ms).
		//-------------------------------------------------------------------------
		public eScriptReturnCode anim_watch( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			if( parent_object == null )
			{
				return eScriptReturnCode.NextInstruction;
			}

			if( args.GetLength(0) < 1 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			AnimationObject anim = null;
			if( !parent_object.FindKid<AnimationObject>( 0, ref anim ) )
			{
				return eScriptReturnCode.NextInstruction;
			}

			uint time = Convert.ToUInt32( args[0] );

			// A finished or idle animation never blocks. This check comes before the zero test, so
			// a time of 0 means "wait until done" instead of waiting forever.
			if( anim.done ) //don't wait if its not playin'
			{
				return eScriptReturnCode.NextInstruction;
			}

			if( time == 0 ) //t==0 indicates "wait until done"
			{
				return eScriptReturnCode.Wait;
			}

			// Compares against anim_time in ms, so a watch of 500 passes on the first update where
			// the animation has reached 500 ms or more.
			if( anim.anim_time >= time )
			{
				return eScriptReturnCode.NextInstruction;
			}
			
			return eScriptReturnCode.Wait;
		}

		//-------------------------------------------------------------------------
		// anim_speed
		//
		//	Changes the speed multiplier of the animation playin' on the
		//	parent object.
		//-------------------------------------------------------------------------
		public eScriptReturnCode anim_speed( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			if( parent_object == null )
			{
				return eScriptReturnCode.NextInstruction;
			}

			if( args.GetLength(0) < 1 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			AnimationObject anim = null;

			if( parent_object.FindKid<AnimationObject>( 0, ref anim ) )
			{
				anim.SetSpeed( Convert.ToSingle( args[0] ) );
			}

			return eScriptReturnCode.NextInstruction;
		}

		//-------------------------------------------------------------------------
		// spline_set
		//
		// Sets the name of the animation to run.  This does not actually run it,
		//	just sets the spline underlying an AnimationObject.
		//	
		// For now, loop, and target, must be set individually.
		//-------------------------------------------------------------------------
		public eScriptReturnCode spline_set( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			if( parent_object == null )
			{
				return eScriptReturnCode.NextInstruction;
			}

			if( args.GetLength(0) < 1 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			VelocityObject vel_obj = null;
			parent_object.FindKid<VelocityObject>( 0, ref vel_obj );
			if( vel_obj == null )
			{
				return eScriptReturnCode.NextInstruction;
			}

			// Spline animations live under the velocity object rather than under the parent
			// itself. A missing AnimationObject is created here, so the later calls always have
			// one to act on.
			AnimationObject anim = null;
			if( !vel_obj.FindKid<AnimationObject>( 0, ref anim ) )
			{
				vel_obj.CreateKid<AnimationObject>( ref anim, 0 );
			}

			anim.SetAnimation( args[0] );

			return eScriptReturnCode.NextInstruction;
		}

		//-------------------------------------------------------------------------
		// spline_loop
		//
		// Sets whether or not the current animation should loop, or run once.
		// Sometimes it's good to know - this is settable by the animation file as
		// well.
		//-------------------------------------------------------------------------
		public eScriptReturnCode spline_loop( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			if( parent_object == null )
			{
				return eScriptReturnCode.NextInstruction;
			}

			if( args.GetLength(0) < 1 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			VelocityObject vel_obj = null;
			parent_object.FindKid<VelocityObject>( 0, ref vel_obj );
			if( vel_obj == null )
			{
				return eScriptReturnCode.NextInstruction;
			}

			AnimationObject anim = null;
			// Creates the animation holder if absent, so the loop flag can be set before
			// spline_set names a spline.
			if( !vel_obj.FindKid<AnimationObject>( 0, ref anim ) )
			{
				vel_obj.CreateKid<AnimationObject>( ref anim, 0 );
			}

			anim.loop = Convert.ToBoolean( args[0] );

			return eScriptReturnCode.NextInstruction;
		}

		//-------------------------------------------------------------------------
		// spline_watch
		//
		// Waits until an animation reaches a certain point (in ms).
		//-------------------------------------------------------------------------
		public eScriptReturnCode spline_watch( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			if( parent_object == null )
			{
				return eScriptReturnCode.NextInstruction;
			}

			if( args.GetLength(0) < 1 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			VelocityObject vel_obj = null;
			parent_object.FindKid<VelocityObject>( 0, ref vel_obj );
			if( vel_obj == null )
			{
				return eScriptReturnCode.NextInstruction;
			}

			AnimationObject anim = null;
			// A missing AnimationObject is created under the velocity object, so anim is non-null
			// below. A freshly created one is tested against its own done state.
			if( !vel_obj.FindKid<AnimationObject>( 0, ref anim ) )
			{
				vel_obj.CreateKid<AnimationObject>( ref anim, 0 );
			}

			uint time = Convert.ToUInt32( args[0] );

			// Same order as anim_watch: a done animation passes at once, and 0 waits for
			// completion.
			if( anim.done ) //don't wait if its not playin'
			{
				return eScriptReturnCode.NextInstruction;
			}

			if( time == 0 ) //t==0 indicates "wait until done"
			{
				return eScriptReturnCode.Wait;
			}

			if( anim.anim_time >= time )
			{
				return eScriptReturnCode.NextInstruction;
			}
			
			return eScriptReturnCode.Wait;
		}

		//-------------------------------------------------------------------------
		// spline_speed
		//
		//	Changes the speed multiplier of the animation playin' on the
		//	child velocity object.
		//-------------------------------------------------------------------------
		public eScriptReturnCode spline_speed( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			if( parent_object == null )
			{
				return eScriptReturnCode.NextInstruction;
			}

			if( args.GetLength(0) < 1 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			VelocityObject vel_obj = null;
			parent_object.FindKid<VelocityObject>( 0, ref vel_obj );
			if( vel_obj == null )
			{
				return eScriptReturnCode.NextInstruction;
			}

			AnimationObject anim = null;
			// Creates the animation holder if absent, so the speed can be set ahead of spline_set.
			if( !vel_obj.FindKid<AnimationObject>( 0, ref anim ) )
			{
				vel_obj.CreateKid<AnimationObject>( ref anim, 0 );
			}

			anim.SetSpeed( Convert.ToSingle( args[0] ) );

			return eScriptReturnCode.NextInstruction;
		}

		//-------------------------------------------------------------------------
		// clock_set_speed
		//-------------------------------------------------------------------------
		public eScriptReturnCode clock_set_speed( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			if( parent_object == null )
			{
				return eScriptReturnCode.NextInstruction;
			}

			if( args.GetLength(0) < 2 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			// The first argument names the clock and the second is its speed multiplier.
			Engine.clocks.SetSpeed( args[0], Convert.ToSingle( args[1] ) );

			return eScriptReturnCode.NextInstruction;
		}

		//-------------------------------------------------------------------------
		// platform_branch
		//
		// Tests whether the engine runs on the named platform, and then jumps to
		// the specified label if the result matches the args.
		//-------------------------------------------------------------------------
		public eScriptReturnCode platform_branch( ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args )
		{
			bool case_matches = true;

			if( args.GetLength(0) < 2 )
			{
				return eScriptReturnCode.NextInstruction;
			}

			string platform_name = args[0];
			string target_label = args[1];

			// A leading "!" makes the jump happen when the platform is not the one named.
			if( platform_name.StartsWith("!") )
			{
				case_matches = false;
				platform_name = platform_name.Remove( 0, 1 );
			}

			if( Engine.platform.Equals( platform_name ) == case_matches )
			{
				return igoto( target_label );
			}

			return eScriptReturnCode.NextInstruction;
		}

	}
}
