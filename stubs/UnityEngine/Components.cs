// Stand-in for the Unity engine: the static services, attributes, colliders and graphics classes
// that the scripts call. Graphics classes only hold their values: nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// The required type is ignored here; in Unity, adding the component also adds the required
        /// one.
        /// </summary>
        public RequireComponent(Type type) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public static class Time
    {
        public static float time { get { return (float)Host.s_Time; } }
        public static float deltaTime { get { return Host.s_DeltaTime; } }
    }

    public static class Input
    {
        public static float GetAxis(string axisName) { return Host.s_Axes.TryGetValue(axisName, out float Value) ? Value : 0f; }

        /// <summary>
        /// True only during the frame that follows the host's press.
        /// </summary>
        public static bool GetButtonDown(string buttonName) { return Host.s_ButtonsDown.Contains(buttonName); }
    }

    public static class Debug
    {
        public static void Log(object message) { Host.Log(message == null ? "Null" : message.ToString()); }

        public static void LogFormat(string format, params object[] args) { Host.Log(string.Format(format, args)); }

        public static void LogException(Exception exception) { Host.Log(exception.ToString()); }
    }

    public static class Application
    {
        public static void Quit() { Host.QuitRequested = true; }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
    }

    /// <summary>
    /// Records what a draw pass draws, for the host to list.
    /// </summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawWireSphere(Vector3 center, float radius) { Host.s_Gizmos.Add(new GizmoDraw("sphere", center, center, radius, color)); }

        public static void DrawLine(Vector3 from, Vector3 to) { Host.s_Gizmos.Add(new GizmoDraw("line", from, to, 0f, color)); }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal int m_ResumeFrame;
        internal double m_WakeTime;
        internal bool m_Done;
    }

    public abstract class Collider : Component
    {
        [field: SerializeField]
        public bool isTrigger { get; set; }

        internal abstract void GetBounds(Vector3 Position, out Vector3 Min, out Vector3 Max);

        internal void GetBounds(out Vector3 Min, out Vector3 Max) { GetBounds(transform.position, out Min, out Max); }
    }

    /// <summary>
    /// An axis-aligned box: rotation is not applied to it.
    /// </summary>
    public sealed class BoxCollider : Collider
    {
        [field: SerializeField]
        public Vector3 center { get; set; }

        [field: SerializeField]
        public Vector3 size { get; set; } = Vector3.one;

        internal override void GetBounds(Vector3 Position, out Vector3 Min, out Vector3 Max)
        {
            Vector3 Center = transform.TransformPoint(center);
            Vector3 Scaled = Vector3.Scale(size, transform.lossyScale);
            Vector3 Half = new Vector3(Math.Abs(Scaled.x), Math.Abs(Scaled.y), Math.Abs(Scaled.z)) * 0.5f;
            Min = Center - Half;
            Max = Center + Half;
        }
    }

    /// <summary>
    /// An upright box of the capsule's height and radius.
    /// </summary>
    public sealed class CharacterController : Collider
    {
        private const float Tolerance = 1e-3f;

        [field: SerializeField]
        public Vector3 center { get; set; }

        [field: SerializeField]
        public float height { get; set; } = 2f;

        [field: SerializeField]
        public float radius { get; set; } = 0.5f;

        internal override void GetBounds(Vector3 Position, out Vector3 Min, out Vector3 Max)
        {
            Vector3 Half = new Vector3(radius, height * 0.5f, radius);
            Min = Position + center - Half;
            Max = Position + center + Half;
        }

        internal static bool Overlap(Vector3 AMin, Vector3 AMax, Vector3 BMin, Vector3 BMax, int SkippedAxis = -1)
        {
            for (int Axis = 0; Axis < 3; Axis++)
            {
                if (Axis != SkippedAxis && !(AMin[Axis] < BMax[Axis] - Tolerance && AMax[Axis] > BMin[Axis] + Tolerance))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Moves one axis after the other, each stopping at the first solid collider in its way.
        /// </summary>
        public void Move(Vector3 motion)
        {
            // Move returns nothing here. Unity's CharacterController.Move returns CollisionFlags
            // and also climbs steps, which this axis-by-axis box test does not.
            List<Collider> Solids = Host.s_Colliders.FindAll(Other => !Other.isTrigger && Other.m_GameObject != m_GameObject && Host.IsLive(Other));
            Vector3 Position = transform.position;

            for (int Axis = 0; Axis < 3; Axis++)
            {
                float Step = motion[Axis];
                if (Step == 0f)
                {
                    continue;
                }

                GetBounds(Position, out Vector3 Min, out Vector3 Max);
                foreach (Collider Solid in Solids)
                {
                    Solid.GetBounds(out Vector3 SolidMin, out Vector3 SolidMax);
                    if (!Overlap(Min, Max, SolidMin, SolidMax, Axis))
                    {
                        continue;
                    }

                    if (Step > 0f && SolidMin[Axis] >= Max[Axis] - Tolerance)
                    {
                        Step = Math.Min(Step, Math.Max(0f, SolidMin[Axis] - Max[Axis]));
                    }
                    else if (Step < 0f && SolidMax[Axis] <= Min[Axis] + Tolerance)
                    {
                        Step = Math.Max(Step, Math.Min(0f, SolidMax[Axis] - Min[Axis]));
                    }
                }
                Position[Axis] += Step;
            }

            transform.position = Position;
        }
    }

    public sealed class Light : Behaviour
    {
        [field: SerializeField]
        public Color color { get; set; } = Color.white;

        [field: SerializeField]
        public float intensity { get; set; } = 1f;
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Returns a new shader for any name, where Unity returns null when no shader of that name
        /// is found.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        [field: SerializeField]
        public Color color { get; set; } = Color.white;

        /// <summary>
        /// The shader argument is dropped here; in Unity the material is made with it.
        /// </summary>
        public Material(Shader shader) { }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
        }
    }

    public class Renderer : Component
    {
        [SerializeField]
        private Material[] m_Materials = new Material[0];

        public Material[] materials
        {
            // Only the array is copied, so the same Material objects come back; in Unity, reading
            // materials gives instantiated copies of the renderer's materials.
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = (Material[])value.Clone(); }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// Carried out at the end of the frame.
        /// </summary>
        public static void LoadScene(string sceneName) { Host.s_PendingScene = sceneName; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> m_Listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { m_Listeners.Add(call); }

        public void Invoke()
        {
            foreach (UnityAction Listener in m_Listeners.ToArray())
            {
                Listener();
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        [field: SerializeField]
        public Color color { get; set; } = Color.white;

        /// <summary>
        /// The host makes UI objects with a RectTransform.
        /// </summary>
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Text : Graphic
    {
        [field: SerializeField]
        public string text { get; set; } = "";
    }

    public class Image : Graphic { }

    public class RawImage : Graphic { }

    public class Button : MonoBehaviour
    {
        public Events.UnityEvent onClick { get; } = new Events.UnityEvent();
    }
}
