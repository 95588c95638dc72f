/*
 * Parses a line-based script text file into an ordered list of instructions and a separate list of
 * trigger-event instructions, writes both back out in the same text form, and deep-copies them.
 * Each line that is not blank or a comment is split at its first run of whitespace into a
 * lowercased method name and an argument string. ScriptInstruction then splits that string on
 * commas and renames goto, do and loop to mgoto, mdo and mloop. Lines starting with trigger_event
 * carry an event name before their instruction and go to trigger_events. All other lines,
 * including the scriptengine line, go to instructions, where FindLabel finds label entries by
 * their first argument.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.IO;
using aldeTor.Helpers;

namespace aldeTor.Scripting
{
  public struct ScriptInstruction
  {
    public String method;
    /// <summary>
    /// Both constructors set this to null; nothing shown here fills it in.
    /// </summary>
    public System.Reflection.MethodInfo method_info;
    public string[] args;

    /// <summary>
    /// Copies the array so the instruction does not share it with the caller. It does not rename
    /// goto/do/loop, so it suits methods already in their stored form, as in Clone.
    /// </summary>
    public ScriptInstruction(String method, String[] args)
    {
      this.method_info = null;
      this.args = (string[])args.Clone();
      this.method = method;
    }
    public ScriptInstruction(String method, String args)
    {
      this.method_info = null;
      this.method = method;
      // goto, do and loop are handled by the methods mgoto, mdo and mloop.
      if (this.method.Equals("goto") == true)
      {
        this.method = "mgoto";
      }
      else if (this.method.Equals("do") == true)
      {
        this.method = "mdo";
      }
      else if (this.method.Equals("loop") == true)
      {
        this.method = "mloop";
      }

      // StringSplitOptions.None keeps empty pieces: "a,,b" gives ["a","","b"], and an empty args
      // string gives one empty argument, so args is never zero-length here.
      string[] delim = new string[] { "," };
      this.args = args.Split(delim, StringSplitOptions.None);
      for (int x = 0; x < this.args.GetLength(0); x++)
      {
        this.args[x] = this.args[x].Trim();
      }
    }
  }
  public class Script
  {
    public string name;
    public string ScriptEngine;

    public List<ScriptInstruction> instructions;
    public List<ScriptTriggerEvent> trigger_events;

    public Script()
    {
      this.name = "script";
      this.instructions = new List<ScriptInstruction>();
      this.trigger_events = new List<ScriptTriggerEvent>();
    }

    public bool Load(String filename)
    {
      String line;
      // Matches any whitespace run; with a count of 2 only the first run splits, so "goto   start
      // here" gives ["goto", "start here"].
      Regex rx = new Regex("\\s+");

      // Directories are rejected before name is touched. For a file, "Intro.TXT" gives the name
      // "intro".
      if (FileHelpers.IsDir(filename) == true)
      {
        return false;
      }

      this.name = Path.GetFileNameWithoutExtension(filename).ToLower();
      StreamReader file = File.OpenText(filename);
      while ((line = file.ReadLine()) != null)
      {
        line = line.Trim();
        // ignore comments
        if (line.Length < 1 || line[0] == '#' || line[0] == '/')
        {
          continue;
        }
        // break the line down into method name and arguments

        // split into method and args
        string[] line_parts = rx.Split(line, 2);
        if (line_parts.GetLength(0) < 1)
        {
          continue;
        }

        string args_text;
        string method = line_parts[0].Trim().ToLower();
        if (method.Length < 1)
        {
          continue;
        }

        // The rest of the line is kept as-is (not lowercased). There is no else here, so the line
        // also falls through to the else branch below and is stored as a "scriptengine"
        // instruction, which Save skips.
        if (method.Equals("scriptengine") == true)
        {
          if (line_parts.GetLength(0) < 2)
          {
            continue;
          }
          this.ScriptEngine = line_parts[1];
        }

        if (method.Equals("trigger_event") == true)
        {
          // trigger_events will be considered special instructions
          if (line_parts.GetLength(0) < 2)
          {
            continue;
          }
          // Example "trigger_event OnHit goto start": this split gives ["OnHit", "goto start"], so
          // the trigger name becomes "onhit". The split at 125 then gives method "goto", which the
          // constructor renames to "mgoto" with args ["start"].
          line_parts = rx.Split(line_parts[1], 2);
          // A trigger line with an event name but no instruction is dropped.
          if (line_parts.GetLength(0) < 2)
          {
            continue;
          }
          ScriptTriggerEvent new_trigger;
          new_trigger.trigger_name = line_parts[0].Trim().ToLower();
          new_trigger.disabled = false;

          // now parse out the instruction and args.
          line_parts = rx.Split(line_parts[1], 2);
          method = line_parts[0].Trim().ToLower();
          if (method.Length < 1)
          {
            continue;
          }

          if (line_parts.GetLength(0) > 1)
          {
            args_text = line_parts[1].Trim();
          }
          else
          {
            args_text = "";
          }
          new_trigger.instruction = new ScriptInstruction(method, args_text);
          this.trigger_events.Add(new_trigger);
        }
        else
        {
          if (line_parts.GetLength(0) > 1)
          {
            args_text = line_parts[1].Trim();
          }
          else
          {
            args_text = "";
          }
          this.instructions.Add(new ScriptInstruction(method, args_text));
        }
      }

      file.Close();

      return true;
    }
    /// <summary>
    /// Writes the text Load reads back: the scriptengine line, then a '#' header, the instructions,
    /// and the trigger_event lines. Args are rejoined with commas, so they survive a round trip.
    /// Renamed methods are written as mgoto/mdo/mloop, which Load keeps unchanged because only the
    /// exact names goto/do/loop are renamed.
    /// </summary>
    public bool Save(string filename)
    {
      // building the text string of this object
      string outstr = "";

      // output the script engine line first
      if (this.ScriptEngine != null && this.ScriptEngine.Length > 0)
      {
        outstr = outstr + "scriptengine " + this.ScriptEngine + "\n\n";
      }

      // output instructions
      outstr = outstr + "# Instructions\n";
      foreach (ScriptInstruction instruction in this.instructions)
      {
        // the scriptengine line is written above
        if (instruction.method.Equals("scriptengine"))
          continue;
        outstr = outstr + instruction.method;
        if (instruction.args.GetLength(0) > 0)
        {
          outstr = outstr + " ";
          outstr = outstr + String.Join(",", instruction.args);
        }
        outstr = outstr + "\n";
      }
      // output trigger events
      outstr = outstr + "\n\n";
      outstr = outstr + "# Event Actions\n";
      foreach (ScriptTriggerEvent trigger in this.trigger_events)
      {
        outstr = outstr + "trigger_event " + trigger.trigger_name;
        outstr = outstr + " ";

        outstr = outstr + trigger.instruction.method;
        if (trigger.instruction.args.GetLength(0) > 0)
        {
          outstr = outstr + " ";
          outstr = outstr + String.Join(",", trigger.instruction.args);
        }
        outstr = outstr + "\n";
      }

      // write the whole thing into the file
      try
      {
        // Overwrites any existing file. On failure Debug.Fail fires only in debug builds, and the
        // method returns false.
        File.WriteAllText(filename, outstr);
      }
      catch (Exception)
      {
        System.Diagnostics.Debug.Fail("Could not save script file: " + filename);
        return false;
      }

      return true;
    }
    /// <summary>
    /// Returns the index of the first "label" instruction whose first argument matches name exactly
    /// (case-sensitive, since Load lowercases only method names), or -1. Example: instructions
    /// [wait 1, label start] with name "start" gives 1.
    /// </summary>
    public int FindLabel(string name)
    {
      for (int x = 0; x < this.instructions.Count; x++)
      {
        if (this.instructions[x].method.Equals("label") == true && this.instructions[x].args.GetLength(0) > 0)
        {
          if (this.instructions[x].args[0].Equals(name) == true)
          {
            return x;
          }
        }
      }
      return -1;
    }
    /// <summary>
    /// Builds an independent copy of name, instructions and trigger events. Instructions go through
    /// the array-cloning constructor, so they come out with a null method_info.
    /// </summary>
    public Script Clone()
    {
      int x = 0;

      Script cpy = new Script();
      cpy.name = this.name;

      for (x = 0; x < this.instructions.Count; x++)
      {
        ScriptInstruction new_instr = new ScriptInstruction(
          this.instructions[x].method,
          this.instructions[x].args);

        cpy.instructions.Add(new_instr);
      }

      for (x = 0; x < this.trigger_events.Count; x++)
      {
        // Starting from default leaves instruction.method_info null and resets disabled to false,
        // whatever the source trigger held.
        ScriptTriggerEvent new_trigger = default(ScriptTriggerEvent);

        new_trigger.disabled = false;
        new_trigger.trigger_name = this.trigger_events[x].trigger_name;
        new_trigger.instruction.method = this.trigger_events[x].instruction.method;
        new_trigger.instruction.args = (string[])(this.trigger_events[x].instruction.args.Clone());

        cpy.trigger_events.Add(new_trigger);
      }

      return cpy;
    }
  }
  public class LoopInfo
  {
    public int return_instruction;
    public int count;

    public LoopInfo()
    {
    }
  }
}
