// Instantiate's deep copy: the object hierarchy and every component are copied, their serialized
// fields copied (arrays, lists and serializable classes as new copies), and references to objects
// inside the copied hierarchy pointed at the copies, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class SerializedState
    {
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();
        static readonly Type[] core = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(GameObject), typeof(ScriptableObject) };

        internal static bool IsEngineType(Type t) { return t.Assembly == typeof(Object).Assembly && (t.Namespace ?? "").StartsWith("UnityEngine"); }

        internal static bool IsSerializableClass(Type t)
        {
            return t.IsClass && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) && t != typeof(object)
                && ((t.Attributes & TypeAttributes.Serializable) != 0 || t.Assembly == typeof(Object).Assembly);
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsValueType) return !t.IsGenericType || t.GetGenericTypeDefinition() != typeof(Nullable<>);
            Type element = ViewsTable.ElementType(t);
            if (element != null) return ViewsTable.ElementType(element) == null && IsSerializableType(element);
            return IsSerializableClass(t) && !t.IsGenericType && !typeof(IEnumerable).IsAssignableFrom(t);
        }

        /// <summary>The fields Unity would serialize: public or [SerializeField], of a serializable type;
        /// the engine stand-in's own components keep all their state.</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] fields;
            if (cache.TryGetValue(type, out fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && Array.IndexOf(core, t) < 0; t = t.BaseType)
            {
                bool stub = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsLiteral) continue;
                    if (stub ? !f.IsInitOnly : (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && IsSerializableType(f.FieldType))
                        list.Add(f);
                }
            }
            fields = list.ToArray();
            cache[type] = fields;
            return fields;
        }
    }

    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return CloneAsset(original);

            var map = new Dictionary<object, object>();
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<object, object> pair in map.ToList())
            {
                var from = pair.Key as Component;
                if (from == null || from is Transform) continue;
                CopyFields(from, pair.Value, map);
            }
            Transform t = copy.transform;
            if (parent != null) t.SetParent(parent, worldSpace);
            if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
            Engine.Activate(copy);
            return original is GameObject ? (Object)copy : (Object)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            var go = source.transform is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            go.activeSelfFlag = source.activeSelfFlag;
            go.tag = source.tag;
            go.layer = source.layer;
            map[source] = go;
            map[source.transform] = go.transform;
            CopyTransform(source.transform, go.transform);
            foreach (Component c in source.components)
                if (!(c is Transform) && !c.destroyed) map[c] = go.AddComponentInternal(c.GetType());
            foreach (Transform child in source.transform.children)
            {
                if (child.destroyed) continue;
                GameObject childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.SetParent(go.transform, false);
            }
            return go;
        }

        static void CopyTransform(Transform from, Transform to)
        {
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            var rf = from as RectTransform;
            var rt = to as RectTransform;
            if (rf == null || rt == null) return;
            rt.sizeDelta = rf.sizeDelta; rt.anchorMin = rf.anchorMin; rt.anchorMax = rf.anchorMax; rt.pivot = rf.pivot;
            rt.offsetMin = rf.offsetMin; rt.offsetMax = rf.offsetMax;
        }

        static Object CloneAsset(Object original)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<object, object>());
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in SerializedState.SerializedFields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType || value is Delegate) return value;
            object mapped;
            if (map.TryGetValue(value, out mapped)) return mapped;
            if (value is Object) return value;
            Type type = value.GetType();
            Type element = ViewsTable.ElementType(type);
            if (element != null)
            {
                var items = new List<object>();
                foreach (object o in (IEnumerable)value) items.Add(CopyValue(o, map));
                return ViewsTable.MakeCollection(type, element, items);
            }
            if (!SerializedState.IsSerializableClass(type)) return value;
            bool constructible = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
            object copy = constructible ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
            // A plain object reached twice through the fields maps to one shared copy here, unlike
            // Unity, which without SerializeReference gives each reference its own copy.
            map[value] = copy;
            // Every field of a nested class that is not marked NonSerialized is copied, private
            // ones without [SerializeField] included, whereas Unity copies only the fields it
            // would serialize.
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.Attributes & FieldAttributes.NotSerialized) == 0)
                        f.SetValue(copy, CopyValue(f.GetValue(value), map));
            return copy;
        }
    }
}
