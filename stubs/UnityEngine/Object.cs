// Stand-in for the Unity engine (UnityEngine.dll): a plain object model holding only what the mod tools call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("UnityEditor")]
[assembly: InternalsVisibleTo("Host")]

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int s_nextId;
        readonly int _id = ++s_nextId;
        internal bool destroyed;

        public string name { get; set; }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => _id;

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        /// <summary>
        /// The allowDestroyingAssets argument is ignored in this stub, so assets are destroyed like
        /// any other object, unlike Unity, which refuses to destroy an asset unless the flag is
        /// true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (obj is GameObject go)
            {
                go.transform.SetParent(null);
                GameObject.SceneRoots.Remove(go);
                foreach (var t in go.GetComponentsInChildren<Transform>(true)) { t.gameObject.destroyed = true; t.gameObject.Components.ForEach(c => c.destroyed = true); }
            }
            else if (obj is Component c)
            {
                // Destroying a Transform removes it from the component list here, unlike Unity,
                // which refuses to destroy a Transform and logs an error.
                c.gameObject.Components.Remove(c);
                c.destroyed = true;
            }
            else if (obj != null)
            {
                obj.destroyed = true;
            }
        }

        /// <summary>
        /// Only GameObjects can be cloned in this stub; any other Object throws
        /// NotSupportedException, while Unity's Instantiate clones any Object.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)Serialization.Clone(original);

        public static bool operator ==(Object a, Object b)
        {
            var aNull = ReferenceEquals(a, null) || a.destroyed;
            var bNull = ReferenceEquals(b, null) || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => _id;
        public override string ToString() => name + " (" + GetType().FullName + ")";
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; bytes = System.Text.Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] data) { bytes = data; text = System.Text.Encoding.UTF8.GetString(data); }
        public string text { get; }
        public byte[] bytes { get; }
    }

    public class Texture : Object { }
    /// <summary>
    /// The width and height are ignored here, while Unity creates a texture of that size.
    /// </summary>
    public class Texture2D : Texture { public Texture2D(int width, int height) { } }
    public class Material : Object { }
    public class Mesh : Object { }

    public class Component : Object
    {
        internal GameObject _gameObject;
        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject.transform;
        public string tag { get => _gameObject.tag; set => _gameObject.tag = value; }
        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => _gameObject.GetComponent(type);
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => _gameObject.GetComponentsInParent<T>(includeInactive);
    }

    public class Behaviour : Component { public bool enabled { get; set; } = true; }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component, IEnumerable
    {
        readonly List<Transform> _children = new List<Transform>();
        Transform _parent;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        /// <summary>
        /// Only the parents' positions are added here, so parent rotation and scale are ignored,
        /// unlike Unity, which applies the full parent transform.
        /// </summary>
        public Vector3 position { get => _parent == null ? localPosition : _parent.position + localPosition; set => localPosition = _parent == null ? value : value - _parent.position; }
        /// <summary>
        /// The world rotation here is just the local rotation, while Unity combines it with every
        /// parent's rotation.
        /// </summary>
        public Quaternion rotation { get => localRotation; set => localRotation = value; }
        public Transform parent { get => _parent; set => SetParent(value); }
        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => _children.Count;

        public Transform GetChild(int index) => _children[index];

        public void SetParent(Transform newParent)
        {
            _parent?._children.Remove(this);
            _parent = newParent;
            if (newParent != null)
            {
                newParent._children.Add(this);
                GameObject.SceneRoots.Remove(gameObject);
            }
            else if (!gameObject.isAsset && !gameObject.destroyed && !GameObject.SceneRoots.Contains(gameObject))
            {
                GameObject.SceneRoots.Add(gameObject);
            }
        }

        public Transform Find(string path)
        {
            var current = this;
            foreach (var part in path.Split('/'))
            {
                current = current._children.FirstOrDefault(x => x.name == part);
                if (current == null) return null;
            }
            return current;
        }

        public IEnumerator GetEnumerator() => _children.ToList().GetEnumerator();
    }

    public class GameObject : Object
    {
        /// <summary>The open scene's root objects, in creation order.</summary>
        public static readonly List<GameObject> SceneRoots = new List<GameObject>();

        internal readonly List<Component> Components = new List<Component>();
        internal bool isAsset;
        internal GameObject prefabSource;
        bool _activeSelf = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false) { foreach (var c in components) AddComponent(c); }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            AddComponent(typeof(Transform));
            if (!asset) SceneRoots.Add(this);
        }

        public Transform transform => (Transform)Components[0];
        public GameObject gameObject => this;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => _activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            // Unlike Unity, this stub does not add the components named by RequireComponent and
            // does not refuse a second component under DisallowMultipleComponent.
            var component = (Component)Activator.CreateInstance(type, true);
            component._gameObject = this;
            component.name = name;
            // As in Unity, serialized strings, arrays and fields of serializable classes are never null.
            foreach (var field in Serialization.SerializedFields(type).Where(f => f.GetValue(component) == null && !typeof(Object).IsAssignableFrom(f.FieldType)))
            {
                if (field.FieldType == typeof(string)) field.SetValue(component, string.Empty);
                else if (field.FieldType.IsArray) field.SetValue(component, Array.CreateInstance(field.FieldType.GetElementType(), 0));
                else if (field.FieldType.IsSerializable && !field.FieldType.IsAbstract) field.SetValue(component, Activator.CreateInstance(field.FieldType, true));
            }
            Components.Add(component);
            return component;
        }

        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();
        public Component GetComponent(Type type) => Components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => Components.OfType<T>().ToArray();
        public Component[] GetComponents(Type type) => Components.Where(type.IsInstanceOfType).ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(this, result, includeInactive);
            return result.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> result, bool includeInactive)
        {
            if (!includeInactive && !go.activeSelf) return;
            result.AddRange(go.Components.OfType<T>());
            foreach (Transform child in go.transform) Collect(child.gameObject, result, includeInactive);
        }

        public T GetComponentInParent<T>() => GetComponentsInParent<T>().FirstOrDefault();

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            // The includeInactive argument is ignored in this stub, so components on inactive
            // parents are always returned, while Unity skips them unless includeInactive is true.
            for (var t = transform; t != null; t = t.parent) result.AddRange(t.gameObject.Components.OfType<T>());
            return result.ToArray();
        }
    }
}

namespace UnityEngine
{
    public class Collider : Component { }
    public class BoxCollider : Collider { }
    public class MeshCollider : Collider { }
    public class Renderer : Component { }
    public class MeshRenderer : Renderer { }
}
