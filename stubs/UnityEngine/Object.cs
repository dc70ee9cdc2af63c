// Stand-in for the Unity engine: objects, components and the transform hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// As in the engine, a destroyed object compares equal to null.
    /// </summary>
    public class Object
    {
        internal bool m_Destroyed;

        private string m_Name;

        public virtual string name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool ANull = a is null || a.m_Destroyed;
            bool BNull = b is null || b.m_Destroyed;
            return (ANull || BNull) ? (ANull && BNull) : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !(o is null) && !o.m_Destroyed; }

        /// <summary>
        /// Compares references only, so a destroyed object is not Equals(null) in this stub, while
        /// Unity's Equals applies the same destroyed-counts-as-null rule as ==.
        /// </summary>
        public override bool Equals(object other) { return ReferenceEquals(this, other); }

        public override int GetHashCode() { return base.GetHashCode(); }

        public static T Instantiate<T>(T original) where T : Object { return Host.Instantiate(original, null); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Host.Instantiate(original, parent); }

        public static void Destroy(Object obj) { Host.Destroy(obj); }

        /// <summary>
        /// Components of type T on the active objects of the loaded scene.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object { return Host.FindObjectsOfType<T>(); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;

        /// <summary>
        /// RectTransform among the components takes the place of the Transform, as in the engine.
        /// </summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_Transform = (Transform)Host.Attach(this, components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            Host.Register(this);
            foreach (Type Component in components.Where(Type => Type != typeof(RectTransform)))
            {
                Host.Wake(Host.Attach(this, Component));
            }
        }

        public Transform transform { get { return m_Transform; } }

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get { return m_ActiveSelf && (m_Transform.m_Parent is null || m_Transform.m_Parent.m_GameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (value != m_ActiveSelf)
            {
                bool WasActive = activeInHierarchy;
                m_ActiveSelf = value;
                Host.ActivityChanged(this, WasActive);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            T Component = (T)Host.Attach(this, typeof(T));
            Host.Wake(Component);
            return Component;
        }

        public T GetComponent<T>() { return m_Components.OfType<T>().FirstOrDefault(); }

        public T[] GetComponents<T>() { return m_Components.OfType<T>().ToArray(); }

        /// <summary>
        /// Activity is judged from this object down, so that a prefab kept under an inactive
        /// holder answers as a prefab asset does.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> Found = new List<T>();
            Collect(this, includeInactive, Found);
            return Found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }

        private static void Collect<T>(GameObject Object, bool IncludeInactive, List<T> Found)
        {
            if (IncludeInactive || Object.m_ActiveSelf)
            {
                Found.AddRange(Object.m_Components.OfType<T>());
                foreach (Transform Child in Object.m_Transform.m_Children)
                {
                    Collect(Child.m_GameObject, IncludeInactive, Found);
                }
            }
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }

        public Transform transform { get { return m_GameObject.m_Transform; } }

        public override string name
        {
            get { return m_GameObject.name; }
            set { m_GameObject.name = value; }
        }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }

        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }

        public T GetComponentInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        [SerializeField]
        private bool m_Enabled = true;

        internal bool m_Awoken;
        internal bool m_OnEnableCalled;
        internal bool m_Started;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (value != m_Enabled)
                {
                    m_Enabled = value;
                    Host.EnabledChanged(this);
                }
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && m_GameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine); }

        public void StopCoroutine(Coroutine routine) { Host.StopCoroutine(routine); }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only constructs the instance; Unity's CreateInstance also runs Awake and OnEnable on the
        /// new object, which this stub does not do.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)Activator.CreateInstance(typeof(T), true); }
    }

    /// <summary>
    /// Position and rotation compose through the parents; scale multiplies per axis.
    /// </summary>
    public class Transform : Component
    {
        [SerializeField]
        private Vector3 m_LocalPosition = Vector3.zero;
        [SerializeField]
        private Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField]
        private Vector3 m_LocalScale = Vector3.one;

        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value); }
        }

        public int childCount { get { return m_Children.Count; } }

        /// <summary>
        /// An out-of-range index throws the list's ArgumentOutOfRangeException here, where Unity
        /// throws its own out-of-bounds exception.
        /// </summary>
        public Transform GetChild(int index) { return m_Children[index]; }

        /// <summary>
        /// With worldPositionStays true only world position and rotation are restored, and local
        /// scale is left unchanged; Unity also adjusts the local scale so the world scale is kept.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            Vector3 Position = position;
            Quaternion Rotation = rotation;
            bool WasActive = m_GameObject.activeInHierarchy;

            if (m_Parent is object)
            {
                m_Parent.m_Children.Remove(this);
            }
            m_Parent = parent;
            if (parent is object)
            {
                parent.m_Children.Add(this);
            }

            if (worldPositionStays)
            {
                position = Position;
                rotation = Rotation;
            }
            Host.ActivityChanged(m_GameObject, WasActive);
        }

        public Vector3 lossyScale { get { return m_Parent is null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); } }

        public Vector3 position
        {
            get { return m_Parent is null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { m_LocalPosition = m_Parent is null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent is null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = m_Parent is null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return m_LocalRotation.eulerAngles; }
            set { m_LocalRotation = Quaternion.Euler(value); }
        }

        public Vector3 TransformPoint(Vector3 point) { return position + rotation * Vector3.Scale(lossyScale, point); }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 Local = Quaternion.Inverse(rotation) * (point - position);
            Vector3 Scale = lossyScale;
            return new Vector3(Local.x / Scale.x, Local.y / Scale.y, Local.z / Scale.z);
        }

        public void LookAt(Transform target)
        {
            Vector3 Direction = target.position - position;
            if (Direction.magnitude > 0f)
            {
                rotation = Quaternion.LookRotation(Direction);
            }
        }
    }

    /// <summary>
    /// Holds its rect as set by the host; no layout.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// Settable here; in Unity rect is read-only and computed from the anchors, size delta and
        /// pivot.
        /// </summary>
        [field: SerializeField]
        public Rect rect { get; set; }
    }
}
