// Stand-in for the Unity engine (UnityEngine): the object model. Objects, game objects,
// components and transforms, with prefab assets, Instantiate's deep copy and deferred Destroy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type t) { m_Type0 = t; }
    }

    public class Object
    {
        string objectName = "";
        internal bool destroyed, pendingDestroy;

        public virtual string name { get => objectName; set => objectName = value; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed || (o is Component c && c.gameObject.destroyed);
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static Object Instantiate(Object original)
        {
            if (original is GameObject go) return Engine.Clone(go);
            if (original is Component c)
            {
                GameObject copy = Engine.Clone(c.gameObject, out var map);
                return map[c];
            }
            // Any other kind of object throws here, whereas Unity also clones assets such as
            // materials and ScriptableObjects.
            throw new ArgumentException("Instantiate: unsupported object " + original);
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        /// <summary>Destroys the object at the end of the current frame.</summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj) || obj.pendingDestroy) return;
            obj.pendingDestroy = true;
            Engine.QueueDestroy(obj);
        }
    }

    public sealed class GameObject : Object
    {
        public string tag = "Untagged";
        readonly Transform transformField;
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        internal bool isAsset;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transformField = new Transform();
            Attach(transformField);
            Engine.Register(this);
        }

        public Transform transform => transformField;
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transformField.parent == null || transformField.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == active) return;
            bool was = activeInHierarchy;
            active = value;
            // Only activation reaches the engine. Deactivating sends nothing here, while Unity
            // calls OnDisable on the object's behaviours.
            if (!was && activeInHierarchy) Engine.Activated(this);
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        /// <summary>
        /// RequireComponent is not consulted here. Unity's AddComponent adds the required
        /// components first.
        /// </summary>
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Engine.Added(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)components.FirstOrDefault(c => c is T && !c.destroyed);
        public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();

        internal IEnumerable<GameObject> Hierarchy(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform child in transformField.children.ToArray())
                foreach (var g in child.gameObject.Hierarchy(includeInactive))
                    yield return g;
        }

        /// <summary>Depth first, this object first.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Hierarchy(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) =>
            GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transformField; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Component : Object
    {
        internal bool awoken, started;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        /// <summary>Called on the copy after Instantiate has copied the serialized fields.</summary>
        internal virtual void CopyFrom(Component source) { }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain property in this stub: changing it calls no OnEnable or OnDisable,
        /// unlike Unity.
        /// </summary>
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;
        Vector3? eulerHint;
        Transform parentField;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set { localRot = value.Normalized(); eulerHint = null; } }
        public Vector3 localScale { get => localScl; set => localScl = value; }
        public Vector3 lossyScale => parentField == null ? localScl : Vector3.Scale(parentField.lossyScale, localScl);

        public Vector3 position
        {
            get => parentField == null ? localPos : parentField.TransformPoint(localPos);
            set => localPos = parentField == null ? value : parentField.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentField == null ? localRot : parentField.rotation * localRot;
            set { localRot = (parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value).Normalized(); eulerHint = null; }
        }

        static Vector3 Wrap(Vector3 e) => new Vector3(Wrap(e.x), Wrap(e.y), Wrap(e.z));
        static float Wrap(float a) { a %= 360f; return a < 0 ? a + 360f : a; }

        public Vector3 localEulerAngles
        {
            get => eulerHint ?? localRot.eulerAngles;
            set { localRot = Quaternion.Euler(value); eulerHint = Wrap(value); }
        }

        public Vector3 eulerAngles
        {
            get => parentField == null ? localEulerAngles : rotation.eulerAngles;
            set
            {
                if (parentField == null) localEulerAngles = value;
                else rotation = Quaternion.Euler(value);
            }
        }

        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale, l = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(l.x / s.x, l.y / s.y, l.z / s.z);
        }

        /// <summary>Setting the parent keeps the world pose.</summary>
        public Transform parent
        {
            get => parentField;
            set
            {
                Vector3 pos = position, scale = lossyScale;
                Quaternion rot = rotation;
                SetParentLocal(value);
                position = pos;
                rotation = rot;
                Vector3 ps = value == null ? Vector3.one : value.lossyScale;
                localScl = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
        }

        internal void SetParentLocal(Transform p)
        {
            parentField?.children.Remove(this);
            parentField = p;
            p?.children.Add(this);
        }

        internal void CopyPose(Transform src)
        {
            localPos = src.localPos; localRot = src.localRot; localScl = src.localScl; eulerHint = src.eulerHint;
        }

        public int childCount => children.Count;

        /// <summary>Direct child by name ("a/b" walks down).</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public Transform FindChild(string n) => Find(n);

        public void LookAt(Vector3 target)
        {
            Vector3 d = target - position;
            if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d);
        }
        public void LookAt(Transform target) => LookAt(target.position);

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Vector3 a = axis.normalized * Mathf.Sin(angle * Mathf.Deg2Rad / 2f);
            Quaternion q = new Quaternion(a.x, a.y, a.z, Mathf.Cos(angle * Mathf.Deg2Rad / 2f));
            position = point + q * (position - point);
            rotation = (q * rotation).Normalized();
        }
    }
}
