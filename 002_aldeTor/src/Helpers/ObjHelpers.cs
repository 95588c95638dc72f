/*
 * Bridges objects and flat string maps. SetFieldByString and KeyValuePairsToObjFields write string
 * values into object paths through ObjFieldSummary. ObjFieldsToKeyValuePairs walks public fields
 * and emits entries keyed by paths in the same "a.b", "a[2]" and "a[key]" forms. The text
 * overloads wrap these, reading input through FileHelpers.ParseKeyValuePairs or writing one key,
 * separator and value per line. GetType looks a type name up across loaded assemblies, and
 * StepEnumInt moves through an enum's positions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace aldeTor.Helpers {

	public class ObjHelpers {
		// set a field using a string identifier
		public static bool SetFieldByString(object obj, string field, string value) {
			bool ret;
			ObjFieldSummary ofs = new ObjFieldSummary ();
			ret = ofs.SetField(obj, field);
			if (ret) {
				ret = ofs.SetValue (value);
			}
			ofs = null;
			return ret;
		}
		
		// convert a dict of string with strings keys to an obj with given fields
		public static bool KeyValuePairsToObjFields(Dictionary<string, string> dict, object obj) {
			ObjFieldSummary ofs = new ObjFieldSummary ();

			// One ObjFieldSummary is reused because SetField resets it. Keys that do not resolve
			// are skipped, but a value that fails to convert throws out of the loop; otherwise the
			// result is true.
			foreach (var kvp in dict) {
				if (ofs.SetField(obj, kvp.Key)) {
					ofs.SetValue (kvp.Value);
				}
			}

			return true;
		}
		public static bool KeyValuePairsToObjFields(string text, string seperator, object obj) {
			bool ret = false;
			Dictionary<string, string> dict = new Dictionary<string, string> ();
			
			ret = FileHelpers.ParseKeyValuePairs (text, seperator, ref dict);
			if (ret) {
				ret = ObjHelpers.KeyValuePairsToObjFields (dict, obj);
			}
			
			dict = null;
			return ret;
		}
		
		// convert an obj with given fields to a dict of string with strings keys
		public static bool ObjFieldsToKeyValuePairs<T>(T obj, ref Dictionary<string, string> dictionary, string prefix, Type type) {
			// Recursive calls pass object as T, so the declared field or element type passed here
			// is what steers the walk.
			if (type == null) {
				type = typeof(T);
			}
			if (dictionary == null) {
				dictionary = new Dictionary<string, string> ();
			}
			
			// check if current Type 
			if (type.IsPrimitive || (type == typeof(string)) || type.IsEnum)
			{
				// Primitives, strings and enums are leaves written under the path built so far,
				// for example "pos.x" = "1.5"; a null leaf adds nothing.
				if (obj != null) {
					dictionary[prefix] = obj.ToString();
				}
				return true;
			}
			
			// Format the prefix
			if (string.IsNullOrEmpty(prefix)) {
				prefix = "";
			} else {
				prefix = prefix + ".";
			}
			
			// Iterate over all public instance fields
			var tfields = type.GetFields();
			foreach (var field in tfields)
			{
				if (!field.IsPublic) {
					continue;
				}
			    
			    // Get the field's value
			    var value = field.GetValue(obj);
			    var ftype = field.FieldType;
			    // a null field has nothing to write
			    if (value == null) {
			    	continue;
			    }
			    
				// List/array types
				if (ftype.IsArray) 
				{
			    	// iterate through elements
			    	Type elemType = ftype.GetElementType();
			    	Array elems = (Array) value;
			    	int i, l = elems.GetLength(0);
			    	for (i=0; i<l; i++) {
						object elem = elems.GetValue(i);
						// Array elements get their index in brackets: an int[] hp holding 3 and 4
						// yields "hp[0]" = "3" and "hp[1]" = "4".
						ObjFieldsToKeyValuePairs<object>(elem, ref dictionary, prefix + field.Name + "[" + i.ToString() + "]", elemType);
			    	}
				} 
				else if (ftype.IsGenericType) 
				{
					// Generic fields other than Dictionary<,> and List<> add no entries.
					var gentype = ftype.GetGenericTypeDefinition();
					if (gentype == typeof(Dictionary<,>))
					{
						object dobj = field.GetValue(obj);
						var argtypes = ftype.GetGenericArguments();
						var enumerable = (IEnumerable) dobj;
						foreach (dynamic item in enumerable) {
							// Entries use the key's ToString inside the brackets; dynamic reads
							// Key and Value from each pair without naming its types.
							string key = item.Key.ToString();
							ObjFieldsToKeyValuePairs(item.Value, ref dictionary, prefix + field.Name + "[" + key + "]", argtypes[1]);
						}
					}
					else if (gentype == typeof(List<>))
					{
						IList list = (IList) value;
						for (int i = 0; i < list.Count; i++) {
							ObjFieldsToKeyValuePairs<object>(list[i], ref dictionary, prefix + field.Name + "[" + i.ToString() + "]", ftype.GetGenericArguments()[0]);
						}
					}
				} 
			    else 
			    {
			    	ObjFieldsToKeyValuePairs<object>(value, ref dictionary, prefix + field.Name, ftype);
			    }
			}
			return true;
		}
		public static bool ObjFieldsToKeyValuePairs<T>(T obj, string separator, ref string text) {
			Dictionary<string, string> dict = null;
			
			if (!ObjFieldsToKeyValuePairs<T>(obj, ref dict, null, null)) {
				return false;
			}
			
			text = "";
			foreach (var kvp in dict) {
				// Lines follow the dictionary's enumeration order, each ending in "\n".
				text = (text + kvp.Key + separator + kvp.Value + "\n");
			}

			dict = null;
			return true;
		}

		// copying
		public static void Copy(object src, object dst) {
			Type t;
			t = src.GetType ();
			var fields = t.GetFields ();
			foreach (var field in fields)
			{
			}
		}

		// get type from string?
		public static Type GetType(string typeName) {
			Type type;
			
			// try regular way
		    type = Type.GetType(typeName);
		    // Without an assembly name Type.GetType searches only the calling assembly and
		    // mscorlib, so each loaded assembly is tried next; null means none knows the name.
		    if (type != null)
		        return type;
	
		    // iterate through assemblies
		    foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
		    {
		        type = a.GetType(typeName);
		        if (type != null)
		            return type;
		    }

		    return null;
		}
		
		// enum stepper
		public static int StepEnumInt(Type enum_type, int start_val, int step, bool loop) {
			// Values are positions 0 to count-1 among the enum's defined values, not their
			// underlying numbers.
			int ret = start_val + step;
			int count = Enum.GetValues (enum_type).GetLength (0);
			if (ret >= 0 && ret < count) {
				return ret;
			}
			if (ret >= count) {
				if (loop) {
					// With count 4, start 3 and step 1, looping gives 0 and clamping gives 3.
					ret %= count;
				} else {
					ret = count - 1;
				}
			}
			while (ret<0) {
				if (loop) {
					// Count is added until the result is non-negative: count 4, start 0, step -9
					// goes -9, -5, -1, 3.
					ret = count + ret;
				} else {
					ret = 0;
				}
			}
			return ret;
		}
	}
}
