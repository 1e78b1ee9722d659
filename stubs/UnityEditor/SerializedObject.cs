// Stand-in for the Unity Editor's serialized properties: a property is a path of fields into the target,
// read and written through reflection; changes go straight into the target.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    /// <summary>An asset kept in a file that is written back when its properties are applied.</summary>
    internal interface IFileAsset { void Save(); }

    public class SerializedObject
    {
        public SerializedObject(Object obj) { targetObject = obj; }
        public Object targetObject { get; private set; }
        /// <summary>
        /// Does nothing in this stub, since properties read the target directly; Unity's Update
        /// reloads the serialized copy from the target object.
        /// </summary>
        public void Update() { }

        /// <summary>The "m_Script" property: the script asset of a MonoBehaviour target's class.</summary>
        MonoScript _script;

        /// <summary>
        /// Always returns true here, unlike Unity, which returns false when there were no modified
        /// properties to apply.
        /// </summary>
        public bool ApplyModifiedProperties()
        {
            (targetObject as IFileAsset)?.Save();
            var newType = _script?.GetClass();
            if (targetObject is MonoBehaviour old && newType != null && newType != old.GetType())
            {
                // A new script swaps the component for one of the script's class in its place, keeping the fields both classes share.
                var components = old.gameObject.Components;
                var replacement = old.gameObject.AddComponent(newType);
                components.Remove(replacement);
                components.Insert(components.IndexOf(old), replacement);
                var oldFields = UnityEngine.Serialization.SerializedFields(old.GetType()).ToList();
                foreach (var field in UnityEngine.Serialization.SerializedFields(newType))
                {
                    var oldField = oldFields.FirstOrDefault(x => x.Name == field.Name);
                    if (oldField != null && field.FieldType.IsAssignableFrom(oldField.FieldType)) field.SetValue(replacement, oldField.GetValue(old));
                }
                Object.DestroyImmediate(old);
                targetObject = replacement;
            }
            return true;
        }

        public SerializedProperty FindProperty(string propertyPath)
        {
            if (propertyPath == "m_Script" && targetObject is MonoBehaviour)
            {
                _script ??= AssetDatabase.ScriptOf(targetObject.GetType());
                return new SerializedProperty(this, () => this, typeof(SerializedObject).GetField(nameof(_script), BindingFlags.Instance | BindingFlags.NonPublic), -1, propertyPath);
            }
            var field = UnityEngine.Serialization.SerializedFields(targetObject.GetType()).FirstOrDefault(x => x.Name == propertyPath);
            return field == null ? null : new SerializedProperty(this, () => targetObject, field, -1, field.Name);
        }
    }

    public class SerializedProperty
    {
        readonly Func<object> _owner;
        readonly FieldInfo _field;
        readonly int _index;

        internal SerializedProperty(SerializedObject serializedObject, Func<object> owner, FieldInfo field, int index, string path)
        {
            this.serializedObject = serializedObject; _owner = owner; _field = field; _index = index; propertyPath = path;
        }

        public SerializedObject serializedObject { get; }
        public string propertyPath { get; }
        public string name => _index < 0 ? _field.Name : "data";
        /// <summary>
        /// Only leading underscores are dropped before capitalising and spacing, so "m_Speed" shows
        /// as "M_ Speed"; Unity's display name drops the m_ prefix and shows "Speed".
        /// </summary>
        public string displayName => _index < 0 ? string.Concat(_field.Name.TrimStart('_').Select((c, i) => i > 0 && char.IsUpper(c) ? " " + c : i == 0 ? char.ToUpper(c).ToString() : c.ToString())) : "Element " + _index;
        internal Type ValueType => _index < 0 ? _field.FieldType : (_field.FieldType.IsArray ? _field.FieldType.GetElementType() : _field.FieldType.GetGenericArguments()[0]);

        /// <summary>The value, read from or written into the owner (structs are written back up the path).</summary>
        public object Value
        {
            get
            {
                var value = _field.GetValue(_owner());
                return _index < 0 ? value : ((IList)value)[_index];
            }
            set
            {
                var owner = _owner();
                if (_index < 0) { _field.SetValue(owner, value); WriteBack?.Invoke(owner); }
                else ((IList)_field.GetValue(owner))[_index] = value;
            }
        }

        internal Action<object> WriteBack;

        public bool boolValue { get => (bool)Value; set => Value = value; }
        public int intValue { get => Convert.ToInt32(Value); set => Value = Convert.ChangeType(value, ValueType); }
        public float floatValue { get => Convert.ToSingle(Value); set => Value = value; }
        public string stringValue { get => (string)Value; set => Value = value; }
        public Object objectReferenceValue { get => Value as Object; set => Value = value; }
        public bool isArray => _index < 0 && typeof(IList).IsAssignableFrom(_field.FieldType) && _field.FieldType != typeof(string);
        public int arraySize => (Value as IList)?.Count ?? 0;
        /// <summary>
        /// Kept only on this property object and starting at true, so each new property from
        /// FindProperty is expanded again; Unity keeps the flag per property path on the serialized
        /// object.
        /// </summary>
        public bool isExpanded { get; set; } = true;

        /// <summary>The [CustomPropertyDrawer] classes of the loaded assemblies, found once on first use.</summary>
        static readonly Lazy<List<Type>> DrawerTypes = new Lazy<List<Type>>(() => AppDomain.CurrentDomain.GetAssemblies().SelectMany(MonoScript.TypesOf)
            .Where(t => typeof(PropertyDrawer).IsAssignableFrom(t) && !t.IsAbstract && t.IsDefined(typeof(CustomPropertyDrawer))).ToList());

        internal PropertyDrawer Drawer
        {
            get
            {
                // As in Unity, an attribute's drawer on a list field draws each element.
                var attributeTypes = !isArray ? _field.GetCustomAttributes<PropertyAttribute>().Select(x => x.GetType()) : Enumerable.Empty<Type>();
                var drawerType = DrawerTypes.Value.FirstOrDefault(t => t.GetCustomAttributes<CustomPropertyDrawer>().Any(a => a.Type == ValueType || attributeTypes.Contains(a.Type)));
                return drawerType == null ? null : (PropertyDrawer)Activator.CreateInstance(drawerType);
            }
        }

        public SerializedProperty GetArrayElementAtIndex(int index) => new SerializedProperty(serializedObject, _owner, _field, index, propertyPath + ".Array.data[" + index + "]");

        public void InsertArrayElementAtIndex(int index)
        {
            var list = (IList)Value;
            var itemType = ValueType == _field.FieldType ? (_field.FieldType.IsArray ? _field.FieldType.GetElementType() : _field.FieldType.GetGenericArguments()[0]) : ValueType;
            var item = itemType == typeof(string) ? string.Empty : itemType.IsValueType || (itemType.IsSerializable && !typeof(Object).IsAssignableFrom(itemType)) ? Activator.CreateInstance(itemType, true) : null;
            if (list is Array array)
            {
                var items = array.Cast<object>().ToList();
                items.Insert(index, item);
                var grown = Array.CreateInstance(itemType, items.Count);
                for (var i = 0; i < items.Count; i++) grown.SetValue(items[i], i);
                Value = grown;
            }
            else list.Insert(index, item);
        }

        public void DeleteArrayElementAtIndex(int index)
        {
            var items = ((IList)Value).Cast<object>().ToList();
            items.RemoveAt(index);
            if (_field.FieldType.IsArray)
            {
                var shrunk = Array.CreateInstance(_field.FieldType.GetElementType(), items.Count);
                for (var i = 0; i < items.Count; i++) shrunk.SetValue(items[i], i);
                Value = shrunk;
            }
            else ((IList)Value).RemoveAt(index);
        }

        public SerializedProperty FindPropertyRelative(string relativePropertyPath)
        {
            var field = UnityEngine.Serialization.SerializedFields(ValueType).FirstOrDefault(x => x.Name == relativePropertyPath);
            if (field == null) return null;
            var parent = this;
            return new SerializedProperty(serializedObject, () => parent.Value, field, -1, propertyPath + "." + field.Name) { WriteBack = owner => { if (owner.GetType().IsValueType) parent.Value = owner; } };
        }

        internal IEnumerable<SerializedProperty> Children() => UnityEngine.Serialization.SerializedFields(ValueType).Select(f => FindPropertyRelative(f.Name)).ToList();

        public SerializedProperty Copy() => new SerializedProperty(serializedObject, _owner, _field, _index, propertyPath) { WriteBack = WriteBack };
    }
}
