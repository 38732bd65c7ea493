// Stand-in for the Unity engine's object model (UnityEngine): Object, GameObject, components,
// the transform hierarchy and Instantiate. Written from the project's calls, not from Unity's sources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed, doomed;
        string objectName = "";

        public virtual string name { get => objectName; set => objectName = value; }

        // As in Unity, a destroyed object equals null and is false
        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent);

        static T Clone<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original is Component c ? c.gameObject : original as GameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            if (parent == null)
            {
                copy.transform.localPosition = source.transform.position;
                copy.transform.localRotation = source.transform.rotation;
                copy.transform.localScale = source.transform.lossyScale;
            }
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform))
                    CopyFields(from, (Component)pair.Value, map);
            copy.transform.SetParent(parent, false);
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { layer = source.layer, active = source.active };
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (var component in source.components)
            {
                if (component is Transform)
                    continue;
                var added = (Component)Activator.CreateInstance(component.GetType(), true);
                added.go = copy;
                copy.components.Add(added);
                map[component] = added;
            }
            foreach (var child in source.transform.children)
                CopyTree(child.gameObject, map).transform.Attach(copy.transform);
            return copy;
        }

        // Unity copies the serialized (public, not [NonSerialized]) fields; the engine's own types keep all theirs
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only public fields of the project's types are copied, so a private
                    // [SerializeField] field keeps its constructor value on the clone in this
                    // stub, unlike Unity, which copies it.
                    if (engine || (field.IsPublic && !field.IsNotSerialized))
                        field.SetValue(to, Remap(field.GetValue(from), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
                return map.TryGetValue(o, out var copy) ? copy : o;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(Remap(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list)
                    copy.Add(Remap(item, map));
                return copy;
            }
            // A plain serializable class instance is returned as it is, so clone and original
            // share one object here, unlike Unity, which gives the clone its own copy.
            return value;
        }

        // As in Unity, the object goes at the end of the frame
        public static void Destroy(Object obj)
        {
            if (obj && !obj.doomed)
            {
                obj.doomed = true;
                Host.doomed.Add(obj);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!obj)
                return;
            if (obj is GameObject go)
            {
                for (int i = go.transform.children.Count - 1; i >= 0; i--)
                    DestroyImmediate(go.transform.children[i].gameObject);
                foreach (var component in go.components.ToArray())
                    if (!(component is Transform))
                        DestroyImmediate(component);
                go.transform.Attach(null);
                Host.objects.Remove(go);
                go.transform.destroyed = true;
            }
            else if (obj is Component component)
            {
                if (component.awoken)
                    Host.Send(component, "OnDestroy");
                component.go.components.Remove(component);
            }
            obj.destroyed = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var go in Host.objects)
                if (go.activeInHierarchy)
                    foreach (var component in go.components)
                        if (component is T found)
                            return found;
            return null;
        }
    }

    /// <summary>
    /// Only two shapes here; Unity also has Capsule, Cylinder, Plane and Quad.
    /// </summary>
    public enum PrimitiveType { Sphere, Cube }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool active = true;
        readonly Transform ownTransform;

        public int layer;
        public Transform transform => ownTransform;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parentTransform == null || transform.parentTransform.gameObject.activeInHierarchy);
        internal bool Doomed => doomed || (transform.parentTransform != null && transform.parentTransform.gameObject.Doomed);

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            ownTransform = new Transform { go = this };
            components.Add(ownTransform);
            Host.objects.Add(this);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // Each call makes a new Mesh, where Unity gives every cube or sphere the same built-in
            // mesh.
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            if (type == PrimitiveType.Cube)
                go.AddComponent<BoxCollider>();
            else
                go.AddComponent<SphereCollider>();
            return go;
        }

        public void SetActive(bool value)
        {
            active = value;
            Host.Awake(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(required.type) == null)
                    AddComponent(required.type);
            var component = (Component)Activator.CreateInstance(type, true);
            component.go = this;
            components.Add(component);
            Host.Awake(this);
            return component;
        }

        internal Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public T GetComponent<T>()
        {
            foreach (var component in components)
                if (component is T found)
                    return found;
            return default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            Collect(found);
            return found.ToArray();
        }

        void Collect<T>(List<T> found)
        {
            if (!activeInHierarchy)
                return;
            found.AddRange(components.OfType<T>());
            foreach (var child in transform.children)
                child.gameObject.Collect(found);
        }

        public T GetComponentInChildren<T>()
        {
            var found = GetComponentsInChildren<T>();
            return found.Length > 0 ? found[0] : default;
        }

        public T GetComponentInParent<T>()
        {
            // Inactive parents are searched too, unlike Unity, whose GetComponentInParent skips
            // inactive objects by default.
            for (Transform t = transform; t != null; t = t.parentTransform)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken, started;

        // As in Unity, a destroyed component's object can no longer be read
        public GameObject gameObject => destroyed ? throw new MissingReferenceException(GetType().Name) : go;
        public Transform transform => gameObject.transform;
        public override string name { get => go.name; set => go.name = value; }

        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string type) : base("The " + type + " was destroyed and is still read") { }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field here: switching it runs no OnEnable or OnDisable, unlike Unity's property.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Unity's CreateInstance runs Awake and OnEnable; this one only calls the constructor.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public enum Space { Self }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        internal void Attach(Transform newParent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position, worldScale = lossyScale;
            Quaternion worldRotation = rotation;
            Attach(newParent);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = newParent ? newParent.lossyScale : Vector3.one;
                localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
            }
            Host.Awake(gameObject);
        }

        public Vector3 position
        {
            get => parentTransform ? parentTransform.TransformPoint(localPosition) : localPosition;
            set => localPosition = parentTransform ? parentTransform.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => parentTransform ? parentTransform.rotation * localRotation : localRotation;
            set => localRotation = (parentTransform ? Quaternion.Inverse(parentTransform.rotation) * value : value).Normalized();
        }

        public Vector3 lossyScale => parentTransform ? Vector3.Scale(parentTransform.lossyScale, localScale) : localScale;

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 point) => position + TransformVector(point);
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public Vector3 TransformVector(Vector3 vector)
        {
            Vector3 v = localRotation * Vector3.Scale(localScale, vector);
            return parentTransform ? parentTransform.TransformVector(v) : v;
        }

        public Vector3 InverseTransformPoint(Vector3 point) => InverseTransformVector(point - position);

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            Vector3 v = Quaternion.Inverse(localRotation) * (parentTransform ? parentTransform.InverseTransformVector(vector) : vector);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t.parentTransform)
                if (t == other)
                    return true;
            return false;
        }

        // The scripts turn in their own space only
        public void Rotate(Vector3 eulers, Space relativeTo) => localRotation = (localRotation * Quaternion.Euler(eulers)).Normalized();
    }

    // Attributes the scripts carry for the editor
    public class PropertyAttribute : Attribute { }
    /// <summary>
    /// The bounds are dropped, unlike Unity, which keeps them in the attribute's min and max
    /// fields.
    /// </summary>
    public class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    public class TextAreaAttribute : PropertyAttribute { }
    public class SpaceAttribute : PropertyAttribute { }

    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type type;
        public RequireComponent(Type type) { this.type = type; }
    }
}
