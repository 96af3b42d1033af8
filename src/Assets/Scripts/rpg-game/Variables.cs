/*
 * Serializable bag of named values in which the dictionary v is the only data member. Every typed
 * getter and setter routes through GetVariable<T> and SetVariable<T>. A null or empty name is
 * rejected with a logged error, except in IsExist, which just returns false.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace rpg.game {
	[DataContract]
	public class Variables {
		private Dictionary<string, object> variables { get { return v; } }
		public bool empty { get { return variables.Count == 0; } }

		public bool IsExist(string name) {
			if(string.IsNullOrEmpty(name))
				return false;
			return variables.ContainsKey(name);
		}

		public bool GetVariable_Bool(string name)
		{ return GetVariable(name, false); }

		public float GetVariable_Float(string name)
		{ return GetVariable(name, 0.0f); }

		public float GetVariable_Float(string name, float defValue)
		{ return GetVariable(name, defValue); }

		public int GetVariable_Int(string name)
		{ return GetVariable(name, 0); }

		public int GetVariable_Int(string name, int defValue)
		{ return GetVariable(name, defValue); }

		public string GetVariable_String(string name)
		{ return GetVariable(name, ""); }

		public Variables GetVariable_Variables(string name)
		{ return GetVariable<Variables>(name, null); }


		public void SetVariable_Bool(string name, bool value)
		{ SetVariable(name, value); }

		public void SetVariable_Float(string name, float value)
		{ SetVariable(name, value); }

		public void SetVariable_Int(string name, int value)
		{ SetVariable(name, value); }

		public void SetVariable_String(string name, string value)
		{ SetVariable(name, value); }

		public void SetVariable_Variables(string name, Variables value)
		{ SetVariable(name, value); }

		/// <summary>
		/// Resolution order: an exact T instance first, then enum conversion, then
		/// Serializer.GetSerializedParam. Any miss returns def.
		/// </summary>
		public T GetVariable<T>(string name, T def = default(T)) {
			if(!IsValidVariableName(name))
				return def;

			var val = GetValue(name);

			if(val is T)
				return (T)val;

			// A stored long counts only if the enum defines it: with values 0 to 2, a stored 2
			// converts and a stored 7 gives def. A string is parsed by name, and a parse failure
			// gives def.
			if(pellavel.Reflection.IsEnum(typeof(T))) {
				if(val is long) {
					if(System.Enum.IsDefined(typeof(T), (int)(long)val))
						return (T)System.Enum.ToObject(typeof(T), (long)val);
					return def;
				} else if(val is string) {
					try {
						return (T)System.Enum.Parse(typeof(T), (string)val);
					} catch {
						return def;
					}
				}
			}

			T t;

			return Serializer.GetSerializedParam(val, out t) ? t : def;
		}

		public void SetVariable<T>(string name, T value) {
			if(!IsValidVariableName(name))
				return;
			// Replaces any existing value under that name, whatever its type.
			variables[name] = value;
		}

		public void DeleteVariable(string name) {
			if(!IsValidVariableName(name))
				return;
			if(variables.ContainsKey(name))
				variables.Remove(name);
		}

		public void Clear() {
			variables.Clear();
		}

		/// <summary>
		/// Lets callers write if(vars) as a null check.
		/// </summary>
		public static implicit operator bool (Variables r)
		{ return r != null; }

		private object GetValue(string name) {
			object val;
			variables.TryGetValue(name, out val);
			return val;
		}

		private bool IsValidVariableName(string name) {
			if(string.IsNullOrEmpty(name)) {
				Error("IsValidVariableName", "invalid name " + name);
				return false;
			}
			return true;
		}

		private void Error(string func, string error) {
			pellavel.LOG.Error("rpg.game.Variables." + func + ":" + error);
		}

		/// <summary>
		/// The only serialized state; the variables property simply exposes it.
		/// </summary>
		[DataMember]
		private Dictionary<string, object> v = new Dictionary<string, object>();
	}
}
