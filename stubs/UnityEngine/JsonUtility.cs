// Stand-in for Unity's UnityEngine.JsonUtility (the engine is absent): System.Text.Json over the fields Unity serializes (public or [SerializeField], base classes included; not properties).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
	public static class JsonUtility
	{
		static readonly JsonSerializerOptions s_options = new JsonSerializerOptions
		{
			NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
			TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UseFields } }
		};

		static void UseFields(JsonTypeInfo info)
		{
			// Only object contracts are rewritten, so a Dictionary field is written here as a JSON
			// object, while Unity's JsonUtility leaves dictionaries out.
			if (info.Kind != JsonTypeInfoKind.Object) return;
			info.Properties.Clear();
			var names = new HashSet<string>();
			var types = new List<Type>();
			for (Type t = info.Type; t != null && t != typeof(object); t = t.BaseType) types.Insert(0, t);
			foreach (Type t in types)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || !names.Add(f.Name)) continue;
					JsonPropertyInfo p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
					p.Get = f.GetValue;
					p.Set = f.SetValue;
					info.Properties.Add(p);
				}
		}

		public static string ToJson(object obj) { return obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), s_options); }
		public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, s_options); }
	}
}
