// Unity's serialization as the stand-in needs it: which fields are serialized (public or
// [SerializeField], of a type Unity can store), how Instantiate copies them into a clone (references
// inside the cloned hierarchy point into the clone), and how an asset's JSON file becomes a
// ScriptableObject or a prefab.
//
// Asset file format: an object naming its class in "$type" with the serialized fields' values.
// For a prefab "$type" is the root component; "$name", "$active", "$components" (more components
// on the same object) and "$children" (child objects, each in the same format) are optional.
// A field's value may be {"$asset": "name"} or {"$asset": "bundle/name"} (another asset),
// {"$path": "Child/Grandchild"} (an object in the same prefab), an object with "$type" naming a
// ScriptableObject class (an instance made in place), or for a component or GameObject field an
// object with "$type" (a child object named after the field, carrying that component).
// Serialized component and GameObject fields of the game's own classes that the file leaves out
// are filled, as the editor would have wired them, with a blank child object named after the field
// carrying the field's component; fields named like a prefab are left as the file gives them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    internal static class Serialized
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] Fields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var cached)) return cached;
                var fields = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsNotSerialized) continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                        if (IsStorable(f.FieldType)) fields.Add(f);
                    }
                }
                return fieldCache[type] = fields.ToArray();
            }
        }

        internal static bool IsStorable(Type t)
        {
            // An array element type passes IsElement through IsPlainSerializable, so int[][] or
            // List<int[]> count as storable here, while Unity serializes neither.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsElement(t.GetGenericArguments()[0]);
            return IsElement(t);
        }

        static bool IsElement(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsPlainSerializable(t);

        internal static bool IsPlainSerializable(Type t) =>
            t.IsSerializable && !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !t.IsAbstract && !t.IsGenericType
            && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t) && !typeof(IDictionary).IsAssignableFrom(t);

        // A fresh value as Unity gives an unset field: empty string, empty collection, a new
        // instance of a serializable class.
        internal static object Empty(Type t)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (IsPlainSerializable(t) && !t.IsValueType) return New(t);
            return null;
        }

        // A new instance as Unity's serializer makes one: through the parameterless constructor
        // when the class has one, else without running a constructor.
        internal static object New(Type t) =>
            t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
    }

    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return CloneObject(go, parent, worldPositionStays, null);
            if (original is Component c)
            {
                var map = new Dictionary<Object, Object>();
                CloneObject(c.gameObject, parent, worldPositionStays, map);
                return map[c];
            }
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<Object, Object>());
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CloneObject(GameObject source, Transform parent, bool worldPositionStays, Dictionary<Object, Object> map)
        {
            map = map ?? new Dictionary<Object, Object>();
            var clone = CloneTree(source, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
            clone.name = source.name + "(Clone)";
            foreach (var g in clone.SelfAndDescendants()) g.inScene = true;
            clone.SetActiveSilently(false);
            clone.transform.SetParent(parent, worldPositionStays);
            if (parent == null) clone.SetRoot(true);
            clone.SetActiveSilently(source.activeSelf);
            clone.ActivateTree();
            return clone;
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name, false) { tag = source.tag, layer = source.layer };
            map[source] = clone;
            var from = source.transform;
            var to = clone.transform;
            map[from] = to;
            to.m_LocalPosition = from.m_LocalPosition;
            to.m_LocalScale = from.m_LocalScale;
            to.m_LocalEulerAngles = from.m_LocalEulerAngles;
            CopyFields(from, to, map);
            foreach (var c in source.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = clone;
                clone.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in from.children)
            {
                var childClone = CloneTree(child.gameObject, map);
                childClone.transform.SetParentSilently(to);
                if (!child.gameObject.activeSelf) childClone.SetActiveSilently(false);
            }
            return clone;
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in Serialized.Fields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _:
                    return value;
                case Array array:
                    var arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return arrayCopy;
                case IList list:
                    var listCopy = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list) listCopy.Add(CopyValue(item, map));
                    return listCopy;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || !Serialized.IsPlainSerializable(type)) return value;
            var copy = type.IsValueType ? value : Serialized.New(type);
            CopyFields(value, copy, map);
            return copy;
        }
    }

    internal static class AssetReader
    {
        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        internal static Type ResolveType(string name)
        {
            lock (typeCache)
            {
                if (typeCache.TryGetValue(name, out var cached)) return cached;
                Type found = null;
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try { types = asm.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    found = types.FirstOrDefault(t => t.FullName == name || t.FullName == name.Replace('.', '+'))
                            ?? types.FirstOrDefault(t => t.Name == name && typeof(Object).IsAssignableFrom(t));
                    if (found != null && asm.GetName().Name == "Assembly-CSharp") break;
                    if (found != null) break;
                }
                if (found == null) throw new ArgumentException("Unknown type in asset: " + name);
                return typeCache[name] = found;
            }
        }

        internal static Object Placeholder(Type type, string name)
        {
            var o = type == typeof(Texture) || type == typeof(Texture2D) ? new Texture2D(1, 1) : (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }

        sealed class Context
        {
            public AssetBundle Bundle;
            public GameObject Root;
            public bool Late;
            public readonly List<Action> Deferred = new List<Action>();
        }

        internal static Object Read(AssetBundle bundle, string assetName, string json)
        {
            using (var doc = JsonDocument.Parse(json))
            {
                var e = doc.RootElement;
                var type = ResolveType(e.GetProperty("$type").GetString());
                var ctx = new Context { Bundle = bundle };
                if (typeof(Component).IsAssignableFrom(type))
                {
                    var root = BuildObject(e, assetName, null, ctx);
                    ResolveDeferred(ctx);
                    FillBlanks(root, 0);
                    return root;
                }
                // Any other asset type, such as a texture, becomes a blank placeholder and none of
                // the file's field values are read, where Unity would load the asset's own data.
                if (!typeof(ScriptableObject).IsAssignableFrom(type)) return Placeholder(type, assetName);
                var so = ScriptableObject.CreateInstance(type);
                so.name = assetName;
                Apply(so, e, null, ctx);
                ResolveDeferred(ctx);
                return so;
            }
        }

        // Values that name objects by path are read once the whole prefab stands; read then, they
        // are assigned at once, so a struct holding one is assigned whole.
        static void ResolveDeferred(Context ctx)
        {
            ctx.Late = true;
            for (int i = 0; i < ctx.Deferred.Count; i++) ctx.Deferred[i]();
        }

        static GameObject BuildObject(JsonElement e, string defaultName, Transform parent, Context ctx)
        {
            var name = e.TryGetProperty("$name", out var n) ? n.GetString() : defaultName;
            var go = new GameObject(name, false);
            if (ctx.Root == null) ctx.Root = go;
            if (parent != null) go.transform.SetParentSilently(parent);
            if (e.TryGetProperty("$active", out var active) && !active.GetBoolean()) go.SetActiveSilently(false);
            if (e.TryGetProperty("$type", out var t)) AddComponent(go, ResolveType(t.GetString()), e, ctx);
            if (e.TryGetProperty("$components", out var comps))
                foreach (var c in comps.EnumerateArray()) AddComponent(go, ResolveType(c.GetProperty("$type").GetString()), c, ctx);
            if (e.TryGetProperty("$children", out var children))
                foreach (var c in children.EnumerateArray()) BuildObject(c, "GameObject", go.transform, ctx);
            return go;
        }

        static void AddComponent(GameObject go, Type type, JsonElement e, Context ctx)
        {
            Component c = typeof(Transform).IsAssignableFrom(type) ? go.transform : go.AddComponent(type);
            Apply(c, e, go, ctx);
        }

        static void Apply(object target, JsonElement e, GameObject owner, Context ctx)
        {
            var fields = Serialized.Fields(target.GetType());
            foreach (var p in e.EnumerateObject())
            {
                if (p.Name.StartsWith("$")) continue;
                // A field name that the class lacks throws here; Unity's deserializer skips data
                // for fields that no longer exist.
                var f = fields.FirstOrDefault(x => x.Name == p.Name) ?? throw new ArgumentException(target.GetType().Name + " has no serialized field " + p.Name);
                var value = p.Value.Clone();
                var field = f;
                if (!ctx.Late && NeedsDeferral(value)) ctx.Deferred.Add(() => field.SetValue(target, ReadValue(value, field.FieldType, field.Name, owner, ctx)));
                else field.SetValue(target, ReadValue(value, f.FieldType, f.Name, owner, ctx));
            }
        }

        static bool NeedsDeferral(JsonElement e)
        {
            if (e.ValueKind == JsonValueKind.Object) return e.TryGetProperty("$path", out _) || e.EnumerateObject().Any(p => NeedsDeferral(p.Value));
            if (e.ValueKind == JsonValueKind.Array) return e.EnumerateArray().Any(NeedsDeferral);
            return false;
        }

        static object ReadValue(JsonElement e, Type t, string fieldName, GameObject owner, Context ctx)
        {
            if (e.ValueKind == JsonValueKind.Null) return null;
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (t == typeof(bool)) return e.GetBoolean();
            if (t.IsEnum) return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString()) : Enum.ToObject(t, e.GetInt64());
            if (t.IsPrimitive) return Convert.ChangeType(e.GetDouble(), t, System.Globalization.CultureInfo.InvariantCulture);
            if (t.IsArray)
            {
                var items = e.EnumerateArray().ToArray();
                var array = Array.CreateInstance(t.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++) array.SetValue(ReadValue(items[i], t.GetElementType(), fieldName, owner, ctx), i);
                return array;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in e.EnumerateArray()) list.Add(ReadValue(item, t.GetGenericArguments()[0], fieldName, owner, ctx));
                return list;
            }
            if (typeof(Object).IsAssignableFrom(t)) return ReadReference(e, t, fieldName, owner, ctx);
            var obj = Serialized.New(t);
            Apply(obj, e, owner, ctx);
            return obj;
        }

        static Object ReadReference(JsonElement e, Type t, string fieldName, GameObject owner, Context ctx)
        {
            Object found;
            if (e.TryGetProperty("$asset", out var asset))
            {
                var name = asset.GetString();
                var slash = name.IndexOf('/');
                var bundle = slash < 0 ? ctx.Bundle : AssetBundle.Named(name.Substring(0, slash));
                found = bundle?.LoadAsset(slash < 0 ? name : name.Substring(slash + 1), typeof(GameObject) == t || typeof(Component).IsAssignableFrom(t) ? typeof(GameObject) : t);
            }
            else if (e.TryGetProperty("$path", out var path))
            {
                var p = path.GetString();
                found = p == "" ? ctx.Root.transform : ctx.Root.transform.Find(p)
                    ?? throw new ArgumentException("No object at path " + p + " in prefab " + ctx.Root.name);
            }
            else if (e.TryGetProperty("$type", out var inline) && typeof(ScriptableObject).IsAssignableFrom(ResolveType(inline.GetString())))
            {
                var so = ScriptableObject.CreateInstance(ResolveType(inline.GetString()));
                so.name = fieldName;
                Apply(so, e, owner, ctx);
                found = so;
            }
            else if (owner != null)
            {
                found = BuildObject(e, fieldName, owner.transform, ctx);
            }
            else
            {
                found = Placeholder(t, fieldName);
            }
            if (found is Component c && !(found is Transform && t == typeof(Transform))) found = c.gameObject;
            if (found is GameObject go && t != typeof(GameObject) && t != typeof(Object))
                return go.GetComponent(t) ?? throw new ArgumentException(go.name + " carries no " + t.Name);
            return found;
        }

        // Fills what the asset file leaves unset, as Unity's editor and serializer would: strings and
        // collections empty, serializable classes new, references of the game's own components wired
        // to blank child objects, art to blank placeholders.
        internal static void FillBlanks(GameObject go, int depth)
        {
            foreach (var c in go.components.ToArray())
            {
                foreach (var f in Serialized.Fields(c.GetType()))
                {
                    if (f.GetValue(c) != null) continue;
                    var t = f.FieldType;
                    if (!typeof(Object).IsAssignableFrom(t))
                    {
                        f.SetValue(c, Serialized.Empty(t));
                        continue;
                    }
                    if (f.DeclaringType.Assembly == typeof(Object).Assembly || depth > 3) continue;
                    if (f.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0) continue;
                    if (t == typeof(GameObject) || (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract))
                    {
                        var blank = new GameObject(f.Name, false);
                        blank.transform.SetParentSilently(go.transform);
                        var comp = t == typeof(GameObject) ? null : t == typeof(Transform) || t == typeof(RectTransform) ? blank.transform : blank.AddComponent(t);
                        f.SetValue(c, comp == null ? (object)blank : comp);
                        FillBlanks(blank, depth + 1);
                    }
                    else if (!typeof(Component).IsAssignableFrom(t) && t != typeof(Object) && !t.IsAbstract && !typeof(ScriptableObject).IsAssignableFrom(t))
                    {
                        f.SetValue(c, Placeholder(t, f.Name));
                    }
                }
            }
            foreach (var child in go.transform.children.ToArray()) FillBlanks(child.gameObject, depth);
        }
    }
}
