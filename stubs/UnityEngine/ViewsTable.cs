// The views table (Assets/views.json): the plainest working form of the game's scenes, prefabs and
// settings assets, which Unity would load from its own files. Each entry names the classes on an
// object and only the serialized values the code needs; the serialized engine-object fields it
// leaves empty get blank placeholder objects, and serialized strings, arrays, lists and serializable
// classes start empty, as Unity's deserializer leaves them; a field may refer to a prefab asset,
// {"prefab": "Path/As/Loaded"}, and a scene's root or child may be an instance of one; a "Dir/*" entry stands for every asset under Dir (art that is all
// one blank). See the README for the format.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class ViewsTable
    {
        public const string FileName = "views.json";

        static readonly List<string> sceneNames = new List<string>();
        static readonly Dictionary<string, JsonElement> scenes = new Dictionary<string, JsonElement>();
        static readonly Dictionary<string, JsonElement> prefabs = new Dictionary<string, JsonElement>();

        sealed class PendingFields
        {
            internal object target;
            internal JsonElement fields;
            internal GameObject root;
            internal GameObject owner;
            internal bool fill;
        }

        public static void Load(string path)
        {
            sceneNames.Clear(); scenes.Clear(); prefabs.Clear();
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
            {
                JsonElement root = doc.RootElement.Clone();
                JsonElement list;
                if (root.TryGetProperty("scenes", out list))
                    foreach (JsonElement s in list.EnumerateArray())
                    {
                        string name = s.GetProperty("name").GetString();
                        sceneNames.Add(name);
                        scenes[name] = s;
                    }
                if (root.TryGetProperty("prefabs", out list))
                    foreach (JsonProperty p in list.EnumerateObject()) prefabs[p.Name] = p.Value;
            }
        }

        public static int SceneCount { get { return sceneNames.Count; } }
        public static bool HasScene(string name) { return scenes.ContainsKey(name); }
        public static int SceneIndex(string name) { return sceneNames.IndexOf(name); }
        public static string SceneAt(int index) { return index >= 0 && index < sceneNames.Count ? sceneNames[index] : null; }
        public static bool HasPrefab(string path) { return PrefabKey(path) != null; }

        /// <summary>The entry of a path: its own, else the nearest "Dir/*" entry, standing for every asset under Dir.</summary>
        static string PrefabKey(string path)
        {
            if (prefabs.ContainsKey(path)) return path;
            for (int slash = path.LastIndexOf('/'); slash > 0; slash = path.LastIndexOf('/', slash - 1))
                if (prefabs.ContainsKey(path.Substring(0, slash) + "/*")) return path.Substring(0, slash) + "/*";
            return null;
        }
        internal static IEnumerable<string> PrefabNames { get { return prefabs.Keys.ToList(); } }

        internal static List<GameObject> BuildScene(string name, Scene scene)
        {
            var built = new List<GameObject>();
            JsonElement roots;
            if (!scenes[name].TryGetProperty("roots", out roots)) return built;
            foreach (JsonElement root in roots.EnumerateArray())
            {
                // A root {"prefab": PATH} is an instance of that prefab, placed in the scene.
                JsonElement prefab;
                JsonElement spec = root.TryGetProperty("prefab", out prefab) ? prefabs[prefab.GetString()] : root;
                var pending = new List<PendingFields>();
                GameObject go = BuildObject(spec, null, prefab.ValueKind == JsonValueKind.String ? Path.GetFileName(prefab.GetString()) : null, pending);
                go.sceneOf = scene;
                Finish(pending);
                built.Add(go);
            }
            return built;
        }

        /// <summary>Builds a prefab (an inactive template that nothing wakes) or a settings asset.</summary>
        internal static Object BuildAsset(string path)
        {
            JsonElement spec = prefabs[PrefabKey(path)];
            var pending = new List<PendingFields>();
            JsonElement assetType;
            if (spec.TryGetProperty("asset", out assetType))
            {
                Object asset = (Object)Activator.CreateInstance(RequireType(assetType.GetString()), true);
                asset.name = Path.GetFileName(path);
                JsonElement fields;
                pending.Add(new PendingFields { target = asset, fields = spec.TryGetProperty("fields", out fields) ? fields : default(JsonElement) });
                Finish(pending);
                return asset;
            }
            GameObject go = BuildObject(spec, null, Path.GetFileName(path), pending);
            go.isAsset = true;
            Engine.UnregisterRoot(go);
            Finish(pending);
            return go;
        }

        static Type RequireType(string name)
        {
            Type t = Engine.FindType(name);
            if (t == null) throw new InvalidOperationException("views table: no class " + name + " in the build");
            return t;
        }

        static GameObject BuildObject(JsonElement spec, Transform parent, string defaultName, List<PendingFields> pending)
        {
            JsonElement v;
            string name = spec.TryGetProperty("name", out v) ? v.GetString() : defaultName ?? "GameObject";
            bool rect = spec.TryGetProperty("rect", out v) && v.GetBoolean();
            var go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            if (spec.TryGetProperty("active", out v)) go.activeSelfFlag = v.GetBoolean();
            if (spec.TryGetProperty("tag", out v)) go.tag = v.GetString();
            if (spec.TryGetProperty("layer", out v)) go.layer = v.GetInt32();
            GameObject root = parent == null ? go : parent.root.gameObject;
            if (spec.TryGetProperty("components", out v))
            {
                foreach (JsonElement c in v.EnumerateArray())
                {
                    string typeName = c.ValueKind == JsonValueKind.String ? c.GetString() : c.GetProperty("type").GetString();
                    Type type = Engine.FindType(typeName);
                    if (type == null)
                    {
                        Debug.LogWarning("views table: class " + typeName + " on " + name + " is not in the build");
                        continue;
                    }
                    Component comp = typeof(Transform).IsAssignableFrom(type) ? go.transform : go.AddComponentInternal(type);
                    JsonElement fields, fill;
                    pending.Add(new PendingFields { target = comp, root = root, owner = go, fields = c.ValueKind == JsonValueKind.Object && c.TryGetProperty("fields", out fields) ? fields : default(JsonElement),
                        fill = c.ValueKind == JsonValueKind.Object && c.TryGetProperty("fill", out fill) && fill.GetBoolean() });
                }
            }
            if (spec.TryGetProperty("children", out v))
                foreach (JsonElement child in v.EnumerateArray())
                {
                    // A child {"prefab": PATH} is an instance of that prefab placed under this object;
                    // its references are its own, as a nested prefab's are.
                    JsonElement prefab;
                    if (!child.TryGetProperty("prefab", out prefab))
                    {
                        BuildObject(child, go.transform, null, pending);
                        continue;
                    }
                    var own = new List<PendingFields>();
                    GameObject instance = BuildObject(prefabs[prefab.GetString()], null, Path.GetFileName(prefab.GetString()), own);
                    instance.transform.SetParent(go.transform, false);
                    Finish(own);
                }
            return go;
        }

        static void Finish(List<PendingFields> pending)
        {
            for (int i = 0; i < pending.Count; i++)
            {
                PendingFields p = pending[i];
                if (p.fields.ValueKind == JsonValueKind.Object)
                    foreach (JsonProperty f in p.fields.EnumerateObject()) SetMember(p.target, f.Name, f.Value, p.root, p.owner, pending, p.fill);
            }
            // A field the table sets to null stays empty, as a scene's field left at None.
            foreach (PendingFields p in pending)
                FillDefaults(p.target, p.owner, 0, p.fill, p.fields.ValueKind == JsonValueKind.Object
                    ? p.fields.EnumerateObject().Where(f => f.Value.ValueKind == JsonValueKind.Null).Select(f => f.Name).ToList() : null);
        }

        static void SetMember(object target, string member, JsonElement value, GameObject root, GameObject owner, List<PendingFields> pending, bool fill = false)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                FieldInfo f = t.GetField(member, flags);
                if (f != null) { f.SetValue(target, Convert(value, f.FieldType, member, root, owner, pending, fill)); return; }
                PropertyInfo p = t.GetProperty(member, flags);
                if (p != null && p.CanWrite) { p.SetValue(target, Convert(value, p.PropertyType, member, root, owner, pending, fill)); return; }
            }
            throw new InvalidOperationException("views table: " + target.GetType().Name + " has no member " + member);
        }

        static object Convert(JsonElement v, Type type, string name, GameObject root, GameObject owner, List<PendingFields> pending, bool fill = false)
        {
            if (v.ValueKind == JsonValueKind.Null) return null;
            if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (type == typeof(bool)) return v.GetBoolean();
            if (type.IsEnum) return v.ValueKind == JsonValueKind.Number ? Enum.ToObject(type, v.GetInt32()) : Enum.Parse(type, v.GetString());
            if (type.IsPrimitive || type == typeof(decimal)) return System.Convert.ChangeType(v.GetDouble(), type, CultureInfo.InvariantCulture);
            if (type == typeof(Vector2)) return new Vector2(Num(v, 0), Num(v, 1));
            if (type == typeof(Vector3)) return new Vector3(Num(v, 0), Num(v, 1), Num(v, 2));
            if (type == typeof(Color)) return new Color(Num(v, 0), Num(v, 1), Num(v, 2), v.GetArrayLength() > 3 ? Num(v, 3) : 1f);
            if (typeof(Events.UnityEventBase).IsAssignableFrom(type) && v.ValueKind == JsonValueKind.Array)
                return PersistentCalls(v, type, root);
            Type element = ElementType(type);
            if (element != null)
            {
                IList items;
                if (v.ValueKind == JsonValueKind.Number)
                {
                    items = Enumerable.Range(0, v.GetInt32()).Select(i => DefaultFor(element, name + i, owner, 0, fill)).ToList();
                }
                else
                {
                    int i = 0;
                    items = v.EnumerateArray().Select(e => Convert(e, element, name + i++, root, owner, pending)).ToList();
                }
                return MakeCollection(type, element, items);
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (v.ValueKind == JsonValueKind.String && type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
                {
                    // An asset (a sprite, clip, material, controller...) named by the scene: the table's
                    // asset of that path, else blank art of that name.
                    Object named = HasPrefab(v.GetString()) ? Resources.Load(v.GetString(), type) : Placeholder(type, v.GetString(), null);
                    if (named != null) named.blank = false;
                    return named;
                }
                if (v.ValueKind == JsonValueKind.String)
                {
                    Transform found = v.GetString() == "" ? root.transform : root.transform.Find(v.GetString());
                    if (found == null) throw new InvalidOperationException("views table: no object " + v.GetString() + " under " + root.name);
                    return type == typeof(GameObject) ? (object)found.gameObject : found.GetComponent(type);
                }
                JsonElement asset;
                if (v.TryGetProperty("prefab", out asset))
                {
                    var prefab = Resources.Load(asset.GetString()) as GameObject;
                    if (prefab == null) throw new InvalidOperationException("views table: no prefab " + asset.GetString());
                    return type == typeof(GameObject) ? (object)prefab : prefab.GetComponent(type);
                }
                GameObject child = BuildObject(v, owner.transform, name, pending);
                return type == typeof(GameObject) ? (object)child : child.GetComponent(type);
            }
            object instance = Activator.CreateInstance(type, true);
            foreach (JsonProperty f in v.EnumerateObject()) SetMember(instance, f.Name, f.Value, root, owner, pending, fill);
            return instance;
        }

        /// <summary>
        /// An event with the calls a scene sets: [{"target": PATH, "method": NAME, "type": CLASS,
        /// "arg": VALUE}, ...]; the target is an object under the root (PATH as for references, ""
        /// the root), its component of the class named, or else the first that has the method (or the
        /// object itself); without "arg" the method gets the event's own argument, if it takes one.
        /// </summary>
        static object PersistentCalls(JsonElement calls, Type type, GameObject root)
        {
            var ev = (Events.UnityEventBase)Activator.CreateInstance(type, true);
            foreach (JsonElement call in calls.EnumerateArray())
            {
                JsonElement v;
                string path = call.TryGetProperty("target", out v) ? v.GetString() : "";
                string method = call.GetProperty("method").GetString();
                Transform found = path == "" ? root.transform : root.transform.Find(path);
                if (found == null) throw new InvalidOperationException("views table: no object " + path + " under " + root.name);
                Object target;
                if (call.TryGetProperty("type", out v)) target = found.GetComponent(RequireType(v.GetString()));
                else target = found.GetComponents<Component>().FirstOrDefault(c => c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null);
                if (target == null && typeof(GameObject).GetMethod(method) != null) target = found.gameObject;
                if (target == null) throw new InvalidOperationException("views table: nothing on " + root.name + "/" + path + " has a method " + method);
                string arg = call.TryGetProperty("arg", out v) ? (v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText()) : null;
                ev.AddPersistentCall(target, method, arg);
            }
            return ev;
        }

        static float Num(JsonElement v, int i) { return v[i].GetSingle(); }

        internal static Type ElementType(Type type)
        {
            if (type.IsArray) return type.GetElementType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return type.GetGenericArguments()[0];
            return null;
        }

        internal static object MakeCollection(Type type, Type element, IList items)
        {
            if (type.IsArray)
            {
                Array a = Array.CreateInstance(element, items.Count);
                for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                return a;
            }
            var list = (IList)Activator.CreateInstance(type);
            foreach (object o in items) list.Add(o);
            return list;
        }

        /// <summary>
        /// What Unity's serializer gives a component added at run time: empty strings, arrays and lists,
        /// and serializable classes; object references stay null.
        /// </summary>
        internal static void FillAddedComponent(Component component)
        {
            FillDefaults(component, null, 0, false);
        }

        /// <summary>
        /// Gives each serialized field that is still empty what Unity's deserializer would; with fill
        /// (a component entry's "fill": true) its empty references to the game's own components get
        /// blank objects too, filled the same way.
        /// </summary>
        static void FillDefaults(object target, GameObject owner, int depth, bool fill, List<string> keepEmpty = null)
        {
            // Filling stops below depth 4 here, so serializable classes nested deeper stay null,
            // while Unity's serializer goes down to a depth of 10.
            if (depth > 4) return;
            foreach (FieldInfo f in SerializedState.SerializedFields(target.GetType()))
            {
                if (keepEmpty != null && keepEmpty.Contains(f.Name)) continue;
                object current = f.GetValue(target);
                var asObject = current as Object;
                if (current != null && (asObject == null || !ReferenceEquals(asObject, null))) 
                {
                    if (!(current is Object) && !(current is string) && !f.FieldType.IsValueType && ElementType(f.FieldType) == null)
                        FillDefaults(current, owner, depth + 1, fill);
                    continue;
                }
                object value = DefaultFor(f.FieldType, f.Name, owner, depth, fill);
                if (value != null) f.SetValue(target, value);
            }
        }

        static object DefaultFor(Type type, string name, GameObject owner, int depth, bool fill)
        {
            if (type == typeof(string)) return "";
            Type element = ElementType(type);
            if (element != null) return MakeCollection(type, element, new List<object>());
            if (typeof(Object).IsAssignableFrom(type))
                return owner != null && (SerializedState.IsEngineType(type) || typeof(UI.Graphic).IsAssignableFrom(type) || (fill && typeof(Component).IsAssignableFrom(type)))
                    ? Placeholder(type, name, owner, depth, fill) : null;
            if (type.IsValueType) return Activator.CreateInstance(type);
            if (SerializedState.IsSerializableClass(type) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                object instance = Activator.CreateInstance(type, true);
                FillDefaults(instance, owner, depth + 1, fill);
                return instance;
            }
            return null;
        }

        /// <summary>
        /// A blank engine object: a child object (with the component asked for, its own serialized fields
        /// filled the same way) or a blank asset.
        /// </summary>
        public static Object Placeholder(Type type, string name, GameObject parent, int depth = 0, bool fill = false)
        {
            if (type.IsAbstract) return null;
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                if (parent == null) return null;
                bool rect = typeof(RectTransform).IsAssignableFrom(type) || (type.Namespace ?? "").StartsWith("UnityEngine.UI") || typeof(UI.Graphic).IsAssignableFrom(type);
                var go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
                go.transform.SetParent(parent.transform, false);
                if (type == typeof(GameObject)) return go;
                if (typeof(Transform).IsAssignableFrom(type)) return go.transform;
                Component placeholder = go.AddComponentInternal(type);
                FillDefaults(placeholder, go, depth + 1, fill);
                return placeholder;
            }
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            asset.blank = true;
            return asset;
        }
    }
}
