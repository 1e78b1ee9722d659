// Stand-in for Unity's object serialization: writes a GameObject hierarchy with its components and their
// serialized fields as plain XML, reads it back and clones hierarchies through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace UnityEngine
{
    internal static class Serialization
    {
        /// <summary>Set by the editor: the asset path of an object, or null when it is no asset.</summary>
        internal static Func<Object, string> AssetPathOf = _ => null;
        /// <summary>Set by the editor: loads the asset at a path.</summary>
        internal static Func<string, Type, Object> LoadAsset = (_, __) => null;

        internal static Object Clone(Object original)
        {
            if (original is GameObject go)
            {
                var clone = Read(Write(go), false);
                clone.name = go.name + "(Clone)";
                return clone;
            }
            throw new NotSupportedException("Only GameObjects are cloned by this stand-in.");
        }

        internal static Type FindType(string name) =>
            Type.GetType(name) ?? AppDomain.CurrentDomain.GetAssemblies().Reverse().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);

        /// <summary>Fields Unity serializes: public or [SerializeField], not static, readonly or [NonSerialized].</summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            // The field's type is not checked here, so fields of types Unity cannot serialize,
            // such as dictionaries or interfaces, are written too; Unity skips them.
            return chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))));
        }

        internal static XElement Write(GameObject root)
        {
            var all = root.GetComponentsInChildren<Transform>(true).Select(x => x.gameObject).ToList();
            return WriteObject(root, all);
        }

        static XElement WriteObject(GameObject go, List<GameObject> all)
        {
            var t = go.transform;
            var element = new XElement("GameObject", new XAttribute("name", go.name ?? string.Empty), new XAttribute("active", go.activeSelf), new XAttribute("layer", go.layer), new XAttribute("tag", go.tag),
                new XElement("Transform", new XAttribute("position", Text(t.localPosition)), new XAttribute("rotation", Text(t.localRotation)), new XAttribute("scale", Text(t.localScale))));
            var source = go.prefabSource != null ? AssetPathOf(go.prefabSource) : null;
            if (source != null) element.Add(new XAttribute("prefab", source));
            foreach (var component in go.Components.Skip(1))
            {
                var c = new XElement("Component", new XAttribute("type", component.GetType().FullName));
                if (component is Behaviour b) c.Add(new XAttribute("enabled", b.enabled));
                WriteFields(c, component, all);
                element.Add(c);
            }
            foreach (Transform child in t) element.Add(WriteObject(child.gameObject, all));
            return element;
        }

        static void WriteFields(XElement element, object target, List<GameObject> all)
        {
            foreach (var field in SerializedFields(target.GetType()))
            {
                var fieldElement = new XElement("Field", new XAttribute("name", field.Name));
                WriteValue(fieldElement, field.FieldType, field.GetValue(target), all);
                element.Add(fieldElement);
            }
        }

        static void WriteValue(XElement element, Type type, object value, List<GameObject> all)
        {
            if (value == null || (value is Object o && o == null)) { element.Add(new XAttribute("null", true)); return; }
            if (value is Object unityObject)
            {
                var go = unityObject as GameObject ?? (unityObject as Component)?.gameObject;
                var index = go == null ? -1 : all.IndexOf(go);
                // When a clone is made, a reference to a scene object outside the cloned hierarchy
                // that is not an asset becomes null here, while Unity's Instantiate keeps pointing
                // at the same object.
                if (index >= 0) element.Add(new XAttribute("ref", index + ":" + (unityObject is Component c ? go.Components.IndexOf(c) : -1)));
                else if (AssetPathOf(unityObject) is string path) element.Add(new XAttribute("asset", path));
                else element.Add(new XAttribute("null", true));
                return;
            }
            if (IsSimple(type)) { element.Value = Convert.ToString(value, CultureInfo.InvariantCulture); return; }
            if (value is IList list)
            {
                var itemType = ItemType(type);
                foreach (var item in list) { var itemElement = new XElement("Item"); WriteValue(itemElement, itemType, item, all); element.Add(itemElement); }
                return;
            }
            // Any other class value has its fields written here, even when its type is not marked
            // Serializable, which Unity requires before it serializes a nested class.
            WriteFields(element, value, all);
        }

        static bool IsSimple(Type type) => type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal);
        static Type ItemType(Type listType) => listType.IsArray ? listType.GetElementType() : listType.GetGenericArguments()[0];

        internal static GameObject Read(XElement element, bool asset)
        {
            var objects = new List<(GameObject, XElement)>();
            var root = ReadObject(element, null, asset, objects);
            var all = objects.Select(x => x.Item1).ToList();
            foreach (var (go, e) in objects)
            {
                var components = e.Elements("Component").ToList();
                for (var i = 0; i < components.Count; i++) ReadFields(components[i], go.Components[i + 1], all);
            }
            return root;
        }

        static GameObject ReadObject(XElement element, Transform parent, bool asset, List<(GameObject, XElement)> objects)
        {
            var go = new GameObject((string)element.Attribute("name"), asset) { layer = (int)element.Attribute("layer"), tag = (string)element.Attribute("tag") };
            go.SetActive((bool)element.Attribute("active"));
            var prefab = (string)element.Attribute("prefab");
            if (prefab != null) go.prefabSource = (GameObject)LoadAsset(prefab, typeof(GameObject));
            var t = element.Element("Transform");
            go.transform.localPosition = ParseVector((string)t.Attribute("position"));
            var r = Floats((string)t.Attribute("rotation"));
            go.transform.localRotation = new Quaternion(r[0], r[1], r[2], r[3]);
            go.transform.localScale = ParseVector((string)t.Attribute("scale"));
            if (parent != null) go.transform.SetParent(parent);
            objects.Add((go, element));
            foreach (var c in element.Elements("Component"))
            {
                var type = FindType((string)c.Attribute("type")) ?? typeof(MonoBehaviour);
                var component = go.AddComponent(type);
                if (component is Behaviour b) b.enabled = (bool?)c.Attribute("enabled") ?? true;
            }
            foreach (var child in element.Elements("GameObject")) ReadObject(child, go.transform, asset, objects);
            return go;
        }

        static void ReadFields(XElement element, object target, List<GameObject> all)
        {
            var fields = SerializedFields(target.GetType()).ToDictionary(x => x.Name);
            foreach (var fieldElement in element.Elements("Field"))
            {
                if (fields.TryGetValue((string)fieldElement.Attribute("name"), out var field)) field.SetValue(target, ReadValue(fieldElement, field.FieldType, all));
            }
        }

        static object ReadValue(XElement element, Type type, List<GameObject> all)
        {
            if ((bool?)element.Attribute("null") == true) return null;
            if (typeof(Object).IsAssignableFrom(type))
            {
                var reference = (string)element.Attribute("ref");
                if (reference != null)
                {
                    var parts = reference.Split(':');
                    var go = all[int.Parse(parts[0])];
                    var componentIndex = int.Parse(parts[1]);
                    return componentIndex < 0 ? go : go.Components[componentIndex];
                }
                var asset = LoadAsset((string)element.Attribute("asset"), typeof(GameObject));
                return asset is GameObject assetObject && typeof(Component).IsAssignableFrom(type) ? assetObject.GetComponent(type) : asset;
            }
            if (type.IsEnum) return Enum.Parse(type, element.Value);
            if (IsSimple(type)) return Convert.ChangeType(element.Value, type, CultureInfo.InvariantCulture);
            if (typeof(IList).IsAssignableFrom(type))
            {
                var itemType = ItemType(type);
                var items = element.Elements("Item").Select(x => ReadValue(x, itemType, all)).ToList();
                if (type.IsArray) { var array = Array.CreateInstance(itemType, items.Count); for (var i = 0; i < items.Count; i++) array.SetValue(items[i], i); return array; }
                var list = (IList)Activator.CreateInstance(type);
                items.ForEach(x => list.Add(x));
                return list;
            }
            var value = Activator.CreateInstance(type, true);
            ReadFields(element, value, all);
            return value;
        }

        static string Text(Vector3 v) => string.Join(",", new[] { v.x, v.y, v.z }.Select(x => x.ToString(CultureInfo.InvariantCulture)));
        static string Text(Quaternion q) => string.Join(",", new[] { q.x, q.y, q.z, q.w }.Select(x => x.ToString(CultureInfo.InvariantCulture)));
        static float[] Floats(string text) => text.Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
        static Vector3 ParseVector(string text) { var f = Floats(text); return new Vector3(f[0], f[1], f[2]); }
    }
}
