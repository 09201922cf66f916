// Stand-in for the Unity engine (UnityEngine): how Instantiate copies a GameObject hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    // Copies what the engine would serialize: public or [SerializeField] fields (every field of a stand-in
    // component); references into the copied hierarchy point at the copies; lists, arrays, a stand-in's
    // dictionaries and [Serializable] classes are copied; UnityEvents come back without runtime listeners;
    // other fields keep their initial values.
    internal static class Cloner
    {
        private static readonly object Skip = new object();
        private static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

        internal static GameObject CloneGameObject(GameObject original, Transform parent, bool worldSpace)
        {
            return CloneGameObject(original, parent, worldSpace, null, out _);
        }

        internal static GameObject CloneGameObject(GameObject original, Transform parent, bool worldSpace, Component find, out Component match)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneTree(original, map);
            foreach (var pair in map.ToArray())
            {
                if (pair.Key is Component c && !(c is Transform))
                {
                    CopyFields(c, pair.Value, map, 0);
                    if (c is Behaviour b)
                    {
                        ((Behaviour)pair.Value)._enabled = b._enabled;
                    }
                }
            }
            match = find == null ? null : (Component)map[find];
            clone.name = original.name + "(Clone)";
            Transform t = clone.transform, o = original.transform;
            t._parent = parent;
            if (parent == null || worldSpace)
            {
                t.position = o.position;
                t.rotation = o.rotation;
            }
            foreach (GameObject g in map.Values.OfType<GameObject>())
            {
                g._isAsset = false;
                g._components.OfType<MonoBehaviour>().ToList().ForEach(Engine.Register);
            }
            if (parent == null)
            {
                Engine.AddRoot(t);
            }
            else
            {
                parent._children.Add(t);
            }
            Engine.RefreshHierarchy(clone);
            return clone;
        }

        // Builds the copy as an asset (no callbacks) until it is complete.
        private static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map)
        {
            Transform ot = original.transform;
            var t = (Transform)Activator.CreateInstance(ot.GetType(), true);
            t.CopyFrom(ot);
            var go = new GameObject(original.name, true, t) { _activeSelf = original._activeSelf, hideFlags = original.hideFlags, tag = original.tag };
            map[original] = go;
            map[ot] = t;
            foreach (Component c in original._components)
            {
                if (!(c is Transform) && Object.IsAlive(c))
                {
                    var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    map[c] = copy;
                    go.AttachComponent(copy);
                }
            }
            foreach (Transform child in ot._children)
            {
                Transform ct = CloneTree(child._gameObject, map).transform;
                ct._parent = t;
                t._children.Add(ct);
            }
            return go;
        }

        private static FieldInfo[] Fields(Type type)
        {
            if (!_fields.TryGetValue(type, out FieldInfo[] fields))
            {
                var list = new List<FieldInfo>();
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                {
                    bool inStubs = t.Assembly == typeof(Object).Assembly;
                    list.AddRange(t.GetFields(flags).Where(f => inStubs
                        || ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly)));
                }
                _fields[type] = fields = list.ToArray();
            }
            return fields;
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
            {
                object value = Copy(f.GetValue(from), map, f.DeclaringType.Assembly == typeof(Object).Assembly, depth);
                if (value != Skip)
                {
                    f.SetValue(to, value);
                }
            }
        }

        private static object Copy(object value, Dictionary<Object, Object> map, bool stub, int depth)
        {
            switch (value)
            {
                // A null field stays null here, but Unity's serializer has no null for a plain
                // [Serializable] class field, so Unity gives the copy a new default instance
                // there; null object references stay null in both.
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _:
                case ValueType _:
                    return value;
                case Delegate _:
                    return Skip;
                case UnityEventBase _:
                    // Gives a fresh event with no listeners at all, so persistent listeners are
                    // lost too; Unity keeps the persistent listeners set in the inspector when it
                    // instantiates and drops only those added at runtime.
                    return Activator.CreateInstance(value.GetType());
                case Array a:
                    Array arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++)
                    {
                        arr.SetValue(Element(a.GetValue(i), map, stub, depth), i);
                    }
                    return arr;
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    list.Add(Element(item, map, stub, depth));
                }
                return list;
            }
            // Unity does not serialize Dictionary fields, so a dictionary in a user component is
            // not copied; it falls through to Skip and keeps the copy's initial value.
            if (stub && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var dictionary = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    dictionary.Add(entry.Key, Element(entry.Value, map, stub, depth));
                }
                return dictionary;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly && depth < 10
                && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null)
            {
                object copy = Activator.CreateInstance(type, true);
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            return stub ? value : Skip;
        }

        private static object Element(object item, Dictionary<Object, Object> map, bool stub, int depth)
        {
            object copy = Copy(item, map, stub, depth + 1);
            return copy == Skip ? item : copy;
        }
    }
}
