/*
 * Resolves a path such as "pos.x", "items[2].hp" or "stats[Speed]" against an object by
 * reflection. It records the last step as one target: a public field, a property, an array element
 * or a dictionary entry. SetField must succeed first. SetValue then converts a string to the
 * target's type and stores it, and GetValue and IncrementValue read it back. Each segment is
 * resolved by a recursive SetField that resets this instance, so after setup only the final target
 * is described. Null fields, array elements and dictionary values met on the way are created.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace aldeTor.Helpers {
	public class ObjFieldSummary {
		private string name;
		/// <summary>
		/// Selects which of the fields below SetValue and GetValue use.
		/// </summary>
		public ObjFieldType type;
		public object obj;
		/// <summary>
		/// Conversion type for field, array and dictionary targets; property targets use
		/// pi.PropertyType instead.
		/// </summary>
		public Type ft;
		public FieldInfo fi;
		public PropertyInfo pi;
		public MethodInfo set_method;
		public MethodInfo get_method;
		public object[] set_args;
		public Array a;
		public int array_index;
		public object dict;
		public MethodInfo add_method;
		public object[] add_args;
		public MethodInfo tryget_method;
		public object[] tryget_args;
		/// <summary>
		/// SetValue, GetValue and IncrementValue return false until a SetField call succeeds.
		/// </summary>
		public bool field_setup;
		// a struct field on the path is read as a boxed copy; SetValue stores it back
		public object struct_parent;
		public FieldInfo struct_fi;
		public object struct_box;

		// init stuff
		public ObjFieldSummary() {
			field_setup = false;
		}
		/// <summary>
		/// The setup result is kept only in field_setup, so users of this constructor check that
		/// flag.
		/// </summary>
		public ObjFieldSummary(object obj, string field) {
			SetField(obj, field);
			name = field;
		}
		public void Reset() {
			field_setup = false;
			name = null;
			obj = null;
			ft = null;
			fi = null;
			pi = null;
			set_method = null;
			get_method = null;
			set_args = null;
			a = null;
			array_index = 0;
			dict = null;
			add_method = null;
			add_args = null;
			tryget_method = null;
			tryget_args = null;
			struct_parent = null;
			struct_fi = null;
			struct_box = null;
		}
		
		// setup
		public bool SetField(object obj, string field) {
			field_setup = setupfield(obj, field);
			return field_setup;
		}
		private bool setupfield(object obj, string field) {
			string prefix, postfix;
			Type t, et;  // original obj's type, current element's type
			FieldInfo fi;
			PropertyInfo pi; 
			char[] splitter = new char[] { '[', ']' };
			string[] split_field;
			int index = -1;
			string index_str = "";
			int dot, brace;
			int brace_end;
			MethodInfo set_method, get_method;

			// Reset also runs on every recursive call, clearing what outer segments stored as the
			// path descends.
			Reset();
			
			// split
			dot = field.IndexOf('.');
			if (dot < 0) {
				prefix = field;
				postfix = string.Empty;
			}
			else {
				// For "items[2].hp" the '[' comes before the first '.', so prefix becomes
				// "items[2]" and postfix "hp", skipping the ']' and the character after it; for
				// "pos.x" they are "pos" and "x".
				brace = field.IndexOf('[');
				if (brace < 0 || brace > dot) {
					prefix = field.Substring(0, dot);
					postfix = field.Substring(dot + 1);
				}
				else {
					brace_end = field.IndexOf(']');
					prefix = field.Substring(0, brace_end + 1);
					if (field.Length > brace_end + 1) {
						postfix = field.Substring(brace_end + 2);
					} else {
						postfix = string.Empty;
					}
				}
			}

			// Splitting "items[2]" on both brackets gives "items", "2" and an empty string. A
			// numeric bracket sets index; other text leaves it at -1 and is kept in index_str as a
			// dictionary key.
			split_field = prefix.Split(splitter);
			prefix = split_field[0];
			if (split_field.GetLength(0) > 1) {
				if (!int.TryParse(split_field[1], out index)) {
					index = -1;
				}
				index_str = split_field[1];
			}


			// field info setup
			t = obj.GetType ();
			// GetField and GetProperty with no binding flags see only public members.
			fi = t.GetField(prefix);
			if (fi == null) {
				// try field via property
				pi = t.GetProperty(prefix);
				if (pi == null) {
					return false;
				}
				// A property in the middle of a path is followed only when its value is non-null;
				// nothing is created for it, unlike fields.
				if (!string.IsNullOrEmpty(postfix)) {
					object value = pi.GetValue(obj, null);
					return value != null && SetField(value, postfix);
				}
				set_method = pi.GetSetMethod ();
				get_method = pi.GetGetMethod ();
				type = ObjFieldType.Property;
				this.pi = pi;
				this.obj = obj;
				this.set_method = set_method;
				this.get_method = get_method;
				this.set_args = new object[1];
				return true;
			}
			et = fi.FieldType;

			// array check
			if (et.IsArray) {
				// set as array index
				if (index < 0) {
					// An array field needs a numeric bracket index, and one at or past the array
					// length also fails.
					return false;
				} else {
					obj = fi.GetValue (obj);
					Array array = (Array)obj;

					// index out of range
					if (index >= array.GetLength(0)) {
						return false;
					}

					et = et.GetElementType ();
					if (string.IsNullOrEmpty (postfix)) {
						type = ObjFieldType.ArrayElement;
						this.a = array;
						this.array_index = index;
						this.ft = et;
						return true;
					}

					// setup instantiated element?
					obj = array.GetValue (index);
					// An empty slot gets a new instance of the element type, which needs a public
					// parameterless constructor, so the rest of the path has an object to walk.
					if (obj == null) {
						obj = Activator.CreateInstance (et);
						array.SetValue (obj, index);
					}

					et = obj.GetType ();
				}
			}
			
			if (et.IsGenericType) {
				Type gent = et.GetGenericTypeDefinition ();
				if (gent == typeof(Dictionary<,>)) {
					Type[] ets = et.GetGenericArguments();
					object[] parms = new object[2];
					// The bracket text becomes the key: enum names go through Enum.Parse, other
					// key types through Convert.ChangeType.
					if (ets[0].IsEnum) {
						parms[0] = Enum.Parse(ets[0], index_str);
					} else {
						parms[0] = Convert.ChangeType(index_str, ets[0]);
					}
					object dict_obj = fi.GetValue(obj);

					// last in string
					if (string.IsNullOrEmpty (postfix)) {
						type = ObjFieldType.DictElement;
						this.dict = dict_obj;
						// set_Item is the indexer's setter, so SetValue adds the key when absent
						// and overwrites it otherwise.
						this.add_method = et.GetMethod ("set_Item");
						this.add_args = new object[2];
						this.add_args[0] = parms[0];
						ft = ets[1];

						// TryGetValue
						this.tryget_method = et.GetMethod ("TryGetValue");
						this.tryget_args = new object[2];
						this.tryget_args[0] = parms[0];
						this.tryget_args[1] = null;
						return true;
					}

					MethodInfo method = et.GetMethod ("TryGetValue");
					parms [1] = null;
					// Invoke copies the out value of TryGetValue back into parms[1], which is how
					// an existing entry is read.
					method.Invoke (dict_obj, parms);
					obj = parms [1];
					if (obj == null) {
						obj = Activator.CreateInstance(ets[1]);
						parms[1] = obj;
						MethodInfo add = et.GetMethod ("Add");
						add.Invoke (dict_obj, parms);
					}
					et = obj.GetType ();
					// Setting index to 0 makes the recursion below descend into the entry itself
					// instead of reading fi again, the same route array elements take.
					index = 0;
				}
			}

			// recurse
			if (!string.IsNullOrEmpty (postfix)) {
				// A negative index marks a plain field: its value is read, created when null, and
				// the rest of the path is resolved against it.
				if (index < 0) {
					object oldobj;
					oldobj = obj;
					obj = fi.GetValue (obj);
					if (obj == null) {
						obj = Activator.CreateInstance (fi.FieldType);
						fi.SetValue (oldobj, obj);
					}
					// A value-type field comes back boxed, so writes land in the box. Parent,
					// field and box are recorded after the recursive call, because that call
					// resets this instance, and SetValue copies the box back.
					if (fi.FieldType.IsValueType) {
						bool found = SetField(obj, postfix);
						struct_parent = oldobj;
						struct_fi = fi;
						struct_box = obj;
						return found;
					}
				}
				return SetField(obj, postfix);
				
			}
			
			// The path is used up, so the target is this field on the current object.
			type = ObjFieldType.Field;
			this.fi = fi;
			this.obj = obj;
			ft = et;
		    
			return true;
		}

		// setting value
		public bool SetValue(string value) {
			if (!field_setup) {
				return false;
			}
			switch (type) {
			case ObjFieldType.Field:
				// Enum.Parse handles enums and Convert.ChangeType everything else, using the
				// current culture for numbers; a parse failure throws out of this method.
				if (ft.IsEnum) {
					this.fi.SetValue(obj, Enum.Parse(ft, value));
				} else {
					this.fi.SetValue(obj, Convert.ChangeType (value, ft));
				}
				break;
			case ObjFieldType.Property:
				if (pi.PropertyType.IsEnum) {
					set_args[0] = Enum.Parse(pi.PropertyType, value);
				} else {
					set_args[0] = Convert.ChangeType (value, pi.PropertyType);
				}
				set_method.Invoke(obj, set_args);
				break;
			case ObjFieldType.ArrayElement:
				if (ft.IsEnum) {
					a.SetValue(Enum.Parse(ft, value), array_index);
				} else {
					a.SetValue(Convert.ChangeType (value, ft), array_index);
				}
				break;
			case ObjFieldType.DictElement:
				if (ft.IsEnum) {
					add_args[1] = Enum.Parse(ft, value);
				} else {
					add_args [1] = Convert.ChangeType (value, ft);
				}
				add_method.Invoke (dict, add_args);
				break;
			}
			// Copies the modified boxed struct back into its parent so the change shows outside
			// the copy.
			if (struct_fi != null) {
				struct_fi.SetValue(struct_parent, struct_box);
			}
			return true;
		}

		// getting value
		public bool GetValue<T>(ref T val) {
			if (!field_setup) {
				return false;
			}

			// get value as a T
			object ret;
			switch (type) {
			case ObjFieldType.Field:
			default:
				ret = fi.GetValue (obj);
				break;
			case ObjFieldType.Property:
				ret = get_method.Invoke(obj, null);
				break;
			case ObjFieldType.ArrayElement:
				ret = a.GetValue (array_index);
				break;
			case ObjFieldType.DictElement:
				ret = null;
				tryget_args [1] = ret;
				// A missing key returns false and leaves val unchanged.
				if (!(bool)tryget_method.Invoke (dict, tryget_args)) {
					return false;
				}
				ret = tryget_args [1];
				break;
			}
			// val must be non-null: its runtime type picks the conversion, so a stored int 3 read
			// into a float val becomes 3.0f.
			val = (T)Convert.ChangeType (ret, val.GetType ());
			return true;
		}
		public bool IncrementValue(float increment) {
			float val = 0.0f;
			if (!field_setup) {
				return false;
			}
			// The read result is ignored, so a missing dictionary key counts as 0 and incrementing
			// by 5 stores 5. The sum goes back through ToString and SetValue, both under the
			// current culture.
			GetValue<float> (ref val);
			val += increment;
			SetValue (val.ToString ());
			return true;
		}
		public bool IncrementValue(int increment) {
			int val = 0;
			if (!field_setup) {
				return false;
			}
			GetValue<int> (ref val);
			val += increment;
			SetValue (val.ToString ());
			return true;
		}
	}
}
