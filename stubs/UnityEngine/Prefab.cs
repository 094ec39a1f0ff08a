// The engine stand-in: its own plain prefab format (Unity's is not read). A prefab is a JSON object tree:
//   { "name": "Coin", "tag": "Untagged", "layer": 0, "active": true,
//     "position": [0, 0, 0], "rotation": [0, 0, 0], "scale": [1, 1, 1],          (local; rotation in degrees)
//     "rect": { "anchorMin": [0, 0], "anchorMax": [1, 1], "pivot": [0.5, 0.5],   (makes it a RectTransform)
//               "sizeDelta": [0, 0], "anchoredPosition": [0, 0] },
//     "components": [ { "type": "Coin", "enabled": true,
//                       "fields": { "value": 5, "kind": "Gold", "offset": [1, 2],
//                                   "label": { "ref": "Label", "type": "UnityEngine.UI.Text" },
//                                   "clip": { "asset": "Sounds/coin" } } } ],
//     "children": [ { "name": "Label", "components": [ { "type": "UnityEngine.UI.Text" } ] } ] }
// Every key is optional. Component types are found by full or short name in any loaded assembly (the game's is
// Assembly-CSharp). Field values: numbers, strings, booleans, enum names, arrays for vectors/colors (Quaternion:
// 3 = Euler angles, 4 = x y z w) and for arrays/lists, objects for [Serializable] classes, {"ref": "path"} for an
// object of the tree (path from the root: "" is the root, "A/B" a grandchild; "type" picks the component, else
// the field's type), {"asset": "path"} for a Resources asset. A key that names no field may name a public
// settable property (e.g. "text" of a UI Text). Fields left out keep their defaults; engine-typed
// references left out get blanks (Serializer.FillBlanks). The result is a template: outside the world, never
// active; Instantiate copies it. Stored as Resources/<path>.prefab.json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	public static class Prefab
	{
		public const string Extension = ".prefab.json";

		// Reads a prefab text into a template GameObject (the same used by Resources.Load and asset bundles).
		public static GameObject Read(string json, string name)
		{
			List<Action> links = new List<Action>();
			GameObject root;
			using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
			{
				root = Build(doc.RootElement, null, name, links, null);
				foreach (Action link in links) link();
			}
			Serializer.FillBlanks(root);
			return root;
		}

		static GameObject Build(JsonElement e, Transform parent, string defaultName, List<Action> links, GameObject root)
		{
			string name = Str(e, "name") ?? defaultName.Substring(defaultName.LastIndexOf('/') + 1);
			GameObject go = new GameObject(name, true);
			if (root == null) root = go;
			JsonElement v;
			if (e.TryGetProperty("tag", out v)) go.tag = v.GetString();
			if (e.TryGetProperty("layer", out v)) go.layer = v.GetInt32();
			if (e.TryGetProperty("active", out v)) go.m_ActiveSelf = v.GetBoolean();
			if (e.TryGetProperty("rect", out v))
			{
				RectTransform rt = Engine.MakeRectTransform(go);
				JsonElement r;
				if (v.TryGetProperty("anchorMin", out r)) rt.m_AnchorMin = (Vector2)Convert(r, typeof(Vector2), null, null);
				if (v.TryGetProperty("anchorMax", out r)) rt.m_AnchorMax = (Vector2)Convert(r, typeof(Vector2), null, null);
				if (v.TryGetProperty("pivot", out r)) rt.m_Pivot = (Vector2)Convert(r, typeof(Vector2), null, null);
				if (v.TryGetProperty("sizeDelta", out r)) rt.m_SizeDelta = (Vector2)Convert(r, typeof(Vector2), null, null);
				if (v.TryGetProperty("anchoredPosition", out r)) rt.m_AnchoredPosition = (Vector2)Convert(r, typeof(Vector2), null, null);
			}
			Transform t = go.transform;
			if (parent != null)
			{
				t.m_Parent = parent;
				parent.m_Children.Add(t);
			}
			if (e.TryGetProperty("position", out v)) t.m_LocalPosition = (Vector3)Convert(v, typeof(Vector3), null, null);
			if (e.TryGetProperty("rotation", out v)) t.m_LocalRotation = (Quaternion)Convert(v, typeof(Quaternion), null, null);
			if (e.TryGetProperty("scale", out v)) t.m_LocalScale = (Vector3)Convert(v, typeof(Vector3), null, null);
			if (e.TryGetProperty("components", out v))
			{
				foreach (JsonElement ce in v.EnumerateArray())
				{
					string typeName = Str(ce, "type");
					Type type = FindType(typeName);
					if (type == null || !typeof(Component).IsAssignableFrom(type))
					{
						Debug.LogWarning("Prefab " + defaultName + ": no component type " + typeName);
						continue;
					}
					Component c = Engine.AddComponent(go, type);
					if (c == null) continue;
					JsonElement f;
					if (ce.TryGetProperty("enabled", out f) && c is Behaviour) ((Behaviour)c).m_Enabled = f.GetBoolean();
					if (ce.TryGetProperty("fields", out f)) SetFields(c, f, links, root);
				}
			}
			if (e.TryGetProperty("children", out v))
				foreach (JsonElement child in v.EnumerateArray())
					Build(child, t, "GameObject", links, root);
			return go;
		}

		static string Str(JsonElement e, string key)
		{
			JsonElement v;
			return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(key, out v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
		}

		static void SetFields(object target, JsonElement fields, List<Action> links, GameObject root)
		{
			foreach (JsonProperty p in fields.EnumerateObject())
			{
				FieldInfo f = FindField(target.GetType(), p.Name);
				PropertyInfo prop = f == null ? target.GetType().GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public) : null;
				if (f == null && (prop == null || !prop.CanWrite))
				{
					Debug.LogWarning("Prefab: " + target.GetType().Name + " has no field " + p.Name);
					continue;
				}
				Action<object> set = f != null ? (Action<object>)(o => f.SetValue(target, o)) : o => prop.SetValue(target, o);
				object value = Convert(p.Value, f != null ? f.FieldType : prop.PropertyType, links, root, set);
				if (value != Pending) set(value);
			}
		}

		static FieldInfo FindField(Type type, string name)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = type; t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, flags) ?? t.GetField("<" + name + ">k__BackingField", flags);
				if (f != null) return f;
			}
			return null;
		}

		static readonly object Pending = new object();

		static object Convert(JsonElement e, Type t, List<Action> links, GameObject root) { return Convert(e, t, links, root, null); }

		// A JSON value as a field value of type t; references inside the tree are set later through assign.
		static object Convert(JsonElement e, Type t, List<Action> links, GameObject root, Action<object> assign)
		{
			if (e.ValueKind == JsonValueKind.Null) return null;
			if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
			if (t == typeof(bool)) return e.GetBoolean();
			if (t.IsEnum) return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString(), true) : Enum.ToObject(t, e.GetInt64());
			if (t.IsPrimitive) return System.Convert.ChangeType(e.GetDouble(), t, System.Globalization.CultureInfo.InvariantCulture);
			if (t == typeof(Vector2)) { float[] a = Floats(e); return new Vector2(a[0], a[1]); }
			if (t == typeof(Vector3)) { float[] a = Floats(e); return new Vector3(a[0], a[1], a.Length > 2 ? a[2] : 0f); }
			if (t == typeof(Quaternion)) { float[] a = Floats(e); return a.Length == 4 ? new Quaternion(a[0], a[1], a[2], a[3]) : Quaternion.Euler(a[0], a[1], a[2]); }
			if (t == typeof(Color)) { float[] a = Floats(e); return new Color(a[0], a[1], a[2], a.Length > 3 ? a[3] : 1f); }
			if (t == typeof(Rect)) { float[] a = Floats(e); return new Rect(a[0], a[1], a[2], a[3]); }
			if (typeof(Object).IsAssignableFrom(t)) return Reference(e, t, links, root, assign);
			if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
			{
				Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				List<JsonElement> items = new List<JsonElement>(e.EnumerateArray());
				IList list = t.IsArray ? (IList)Array.CreateInstance(et, items.Count) : (IList)Activator.CreateInstance(t);
				for (int i = 0; i < items.Count; i++)
				{
					int index = i;
					if (!t.IsArray) list.Add(null);
					object item = Convert(items[i], et, links, root, o => list[index] = o);
					if (item != Pending) list[i] = item;
				}
				return list;
			}
			object obj = Serializer.Create(t);
			SetFields(obj, e, links, root);
			return obj;
		}

		static float[] Floats(JsonElement e)
		{
			List<float> list = new List<float>();
			foreach (JsonElement x in e.EnumerateArray()) list.Add((float)x.GetDouble());
			return list.ToArray();
		}

		static object Reference(JsonElement e, Type t, List<Action> links, GameObject root, Action<object> assign)
		{
			string asset = Str(e, "asset");
			if (asset != null) return Resources.Load(asset, t);
			string path = Str(e, "ref");
			if (path == null || links == null || assign == null) return null;
			Type want = FindType(Str(e, "type")) ?? t;
			links.Add(() =>
			{
				Transform found = path == "" || path == "." ? root.transform : root.transform.Find(path);
				if (found == null) { Debug.LogWarning("Prefab " + root.name + ": no object at " + path); return; }
				Object o = want == typeof(GameObject) || want == typeof(Object) ? found.gameObject : (Object)found.gameObject.GetComponent(want);
				assign(o);
			});
			return Pending;
		}

		static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
		static bool s_GameLoaded;

		// A type by full or short name in the loaded assemblies (the game's Assembly-CSharp first).
		internal static Type FindType(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			Type found;
			if (s_Types.TryGetValue(name, out found)) return found;
			if (!s_GameLoaded)
			{
				s_GameLoaded = true;
				try { Assembly.Load("Assembly-CSharp"); } catch (Exception) { }
			}
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			Array.Sort(assemblies, (a, b) => (b.GetName().Name == "Assembly-CSharp").CompareTo(a.GetName().Name == "Assembly-CSharp"));
			foreach (Assembly a in assemblies)
			{
				found = a.GetType(name);
				if (found != null) break;
			}
			if (found == null)
				foreach (Assembly a in assemblies)
				{
					if (a.IsDynamic) continue;
					Type[] types;
					try { types = a.GetTypes(); } catch (ReflectionTypeLoadException ex) { types = ex.Types; }
					foreach (Type x in types)
						if (x != null && x.Name == name && typeof(Object).IsAssignableFrom(x)) { found = x; break; }
					if (found != null) break;
				}
			return s_Types[name] = found;
		}
	}
}
