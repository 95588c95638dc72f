/*
 * Reads simple key/value text with one pair per line and a caller-chosen separator, skipping lines
 * that start with '#' or '/'. GetKeyValue scans a file for one key and stops at the first match.
 * ParseKeyValuePairs reads a whole text into a dictionary, with line continuation and escaped
 * newlines. LoadKeyValuePairs feeds a file into that parser and can then copy the pairs onto an
 * object's fields through ObjHelpers.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace aldeTor.Helpers
{
    public class FileHelpers
    {
        public static bool IsDir(String filename)
        {
            if (Directory.Exists(filename))
            {
                return true;
            }
            return false;
        }

        public static Boolean  GetKeyValue(String filename, String separator, String key, out String value)
        {
            String readline;
            String key_str;
            String[] fields;
            String[] sep_array = new String[1] { separator};
            value = "";

            if (FileHelpers.IsDir(filename))
            {
                return false;
            }

            // The file must exist, because File.OpenText throws otherwise.
            StreamReader file = File.OpenText(filename);
            while ((readline = file.ReadLine()) != null)
            {                                
                readline = readline.Trim();
                if (readline.Length >= 1)
                {
                    if (readline[0] == '#' || readline[0] == '/')
                    {
                        continue;
                    }
                }
                // Only the text between the first and second separator is used: with '=', the line
                // a=b=c gives value b for key a.
                fields = readline.Split(sep_array, StringSplitOptions.None);                
                if (fields.GetLength(0) >= 2)
                {
                    key_str = fields[0].Trim();
                    if (key_str.Length >= 1 && key_str.Equals(key))
                    {
                        value = fields[1].Trim();
                        file.Close();
                        return true;
                    }
                }
            }

            file.Close();
            return false;
        }

        public static Boolean ParseKeyValuePairs(String text, String separator, ref Dictionary<String, String> dictionary)
        {
            // Empty text returns false, and any other text returns true even if no line parses. An
            // existing dictionary is added to, with later duplicate keys overwriting earlier ones.
            if (String.IsNullOrEmpty(text))
            {
                return false;
            }
            if (dictionary == null)
            {
                dictionary = new Dictionary<String, String>();
            }

            int i, lines_len;
            String line;
            String key_str;
            String value_str;
            String[] fields;
            String[] lines;
            String nextline;
            String[] sep_array = new String[1] { "\n" };

            char[] sep_array2 = new char[] { '\\' };

            lines = text.Split(sep_array, StringSplitOptions.None);
            lines_len = lines.GetLength(0);
            // The one-element array is reused, first for splitting on newlines and then for the
            // separator.
            sep_array[0] = separator;
            for (i = 0; i < lines_len; i++)
            {
                line = lines[i];
                // Trim also removes the carriage return left at the end of each line of CRLF text.
                line = line.Trim();
                if (line.Length >= 1)
                {
                    if (line[0] == '#' || line[0] == '/')
                    {
                        continue;
                    }
                }

                // A line ending in a backslash continues on the next line, joined with a real
                // newline, so "a = one\" followed by "two" gives a value of one, newline, two.
                // Continuation lines are not checked for comments and keep their leading spaces.
                while (line.EndsWith("\\"))
                {
                    line = line.TrimEnd(sep_array2);
                    line = line + "\n";
                    i++;
                    if (i >= lines_len)
                    {
                        break;
                    }
                    nextline = lines[i];
                    if (nextline == null)
                    {
                        break;
                    }
                    line = line + nextline.TrimEnd();
                }

                // Splitting with a limit of two keeps any further separators inside the value, so
                // url=a=b gives a=b.
                fields = line.Split(sep_array, 2, StringSplitOptions.None);
                if (fields.GetLength(0) >= 2)
                {
                    key_str = fields[0].Trim();
                    if (key_str.Length >= 1)
                    {
                        value_str = fields[1].Trim();
                        // A backslash followed by n inside a value becomes a newline.
                        value_str = value_str.Replace("\\n", "\n");
                        dictionary[key_str] = value_str;
                    }
                }
            }
            return true;
        }

        public static Boolean LoadKeyValuePairs(String filename, String separator, ref Dictionary<String, String> dictionary)
        {
            if (!File.Exists(filename))
            {
                return false;
            }
            if (FileHelpers.IsDir(filename))
            {
                return false;
            }
            if (dictionary == null)
            {
                dictionary = new Dictionary<String, String>();
            }
            String text;
            // Read errors are reported as false rather than thrown.
            try
            {
                text = File.ReadAllText(filename);
            }
            catch
            {
                return false;
            }
            return FileHelpers.ParseKeyValuePairs(text, separator, ref dictionary);
        }

        /// <summary>
        /// Returns false if the file cannot be loaded; otherwise returns the result of copying the
        /// pairs onto obj's fields.
        /// </summary>
        public static Boolean LoadKeyValuePairs(String filename, String separator, Object obj)
        {
            Dictionary<String, String> dictionary = null;
            if (!FileHelpers.LoadKeyValuePairs(filename, separator, ref dictionary))
            {
                return false;
            }
            return ObjHelpers.KeyValuePairsToObjFields(dictionary, obj);
        }
    }
}
