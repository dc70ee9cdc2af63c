/*
 * Moves a CharacterController in one of two modes: it follows a queued list of waypoints, or it
 * steers sideways from a throttle with gravity and an optional fixed z. Setting MotionThrottle
 * past its dead zone sets CurrentOrientation. Each orientation change restarts a coroutine that
 * turns the yaw towards that orientation's angle. FollowPath stores a list of waypoints. While
 * that list is non-null, Update steers towards the first waypoint, then snaps to it and drops it.
 * When the list is empty, Update clears it and calls the final task once. The throttle is ignored
 * while a path is being followed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(CharacterController))]
public class AnyCharacterController : MonoBehaviour
{
    #region Inspector variables

    /// <summary>
    /// Character motion speed in meters per second.
    /// </summary>
    public float MotionSpeed;
    /// <summary>
    /// Turn speed in degrees per second.
    /// </summary>
    public float TurnSpeed;
    /// <summary>
    /// Allow programmer to keep character on z-axis 0 (two-dimensional motion).
    /// </summary>
    public bool AllowToStickZaxis;

    #endregion // Inspector variables

    #region Internal variables

    private CharacterController m_CharacterController;

    private float m_MotionThrottle;
    private Orientation m_CurrentOrientation;
    private Orientation m_PreviousOrientation;
    private Tools.Coroutine m_TurningCoroutine;

    private bool m_MustStickZaxis;
    private float m_StickZaxis;

    private List<Vector3> m_FollowPath;
    private FinalTaskMethod m_FollowFinalTask;

    /// <summary>
    /// Indexed by the integer value of Orientation: Rightward 90, Leftward -90, Backward 0, Forward
    /// 180, so reordering the enum changes which yaw each orientation gets.
    /// </summary>
    private static readonly float[] s_OrientationAngles = new float[]
    {
        90f, -90f, 0f, 180f
    };

    #endregion // Internal variables

    #region Public properties

    public Orientation CurrentOrientation
    {
        get { return m_CurrentOrientation; }
        set
        {
            // Setting the same orientation again does nothing, so a throttle that keeps its sign
            // does not restart the turn every time it is set.
            if (value != m_CurrentOrientation)
            {
                m_PreviousOrientation = m_CurrentOrientation;
                m_CurrentOrientation = value;

                // Restart turning motion if it is playing.

                if (m_TurningCoroutine != null)
                {
                    m_TurningCoroutine.Stop();
                }

                // The new coroutine reads the current yaw when it starts, so a turn interrupted
                // halfway continues from the partly turned angle.
                m_TurningCoroutine = new Tools.Coroutine(this, CoroutineToTurnCharacter);
                m_TurningCoroutine.Start();
            }
        }
    }

    public float MotionThrottle
    {
        get { return m_MotionThrottle; }
        set
        {
            // The value is clamped to [-1, 1], and anything below 0.1 in magnitude becomes 0
            // without changing orientation. So 0.05 stops the character, which keeps facing its
            // last direction. A value of -0.6 turns it Leftward and stores -0.6.
            value = Mathf.Clamp(value, -1f, 1f);
            if (value != m_MotionThrottle)
            {
                if (Mathf.Abs(value) < 0.1f)
                {
                    m_MotionThrottle = 0f;
                }
                else
                {
                    CurrentOrientation = value > 0f ? Orientation.Rightward : Orientation.Leftward;
                    m_MotionThrottle = value;
                }
            }
        }
    }

    #endregion // Public properties

    #region Public methods

    public bool StickTo(float CoordinateZ)
    {
        // Refuses without changing anything when sticking is disabled in the inspector; the stored
        // z is only applied in throttle mode.
        if (!AllowToStickZaxis)
        {
            return false;
        }

        m_MustStickZaxis = true;
        m_StickZaxis = CoordinateZ;
        return true;
    }

    public bool Unstick()
    {
        // Returns false when nothing was stuck, so the result tells whether the call changed
        // anything.
        if (!m_MustStickZaxis)
        {
            return false;
        }

        m_MustStickZaxis = false;
        return true;
    }

    public bool FollowPath(IEnumerable<Transform> Path, FinalTaskMethod FinalTask = null)
    {
        // The positions are projected lazily, so they are read when the list is built in the
        // overload below, at the time of this call.
        return FollowPath(Path.Select(Node => Node.position), FinalTask);
    }

    public bool FollowPath(IEnumerable<Vector3> Path, FinalTaskMethod FinalTask = null)
    {
        // A new path is refused while one is active. The waypoints are copied into a private list,
        // so later changes to the caller's collection have no effect. An empty path is accepted:
        // the next Update clears it and runs the final task.
        if (m_FollowPath != null || Path == null)
        {
            return false;
        }

        m_FollowPath = new List<Vector3>(Path);
        m_FollowFinalTask = FinalTask;
        return true;
    }

    public bool FollowingPath
    {
        get { return m_FollowPath != null; }
    }

    #endregion // Public methods

    #region Coroutines

    private IEnumerator CoroutineToTurnCharacter(Tools.Coroutine Coroutine)
    {
        // The starting yaw gets a random offset of at most 0.01 degrees before turning begins.
        float CurrentAngle = transform.localEulerAngles.y + Random.Range(-0.01f, +0.01f);
        m_CharacterController.transform.eulerAngles = new Vector3(0, CurrentAngle, 0);

        while (true)
        {
            float TargetAngle = s_OrientationAngles[(int)m_CurrentOrientation];
            // Within 1 degree, the yaw snaps exactly to the target and the coroutine ends.
            if (Mathf.Abs(Mathf.DeltaAngle(CurrentAngle, TargetAngle)) < 1f)
            {
                m_CharacterController.transform.eulerAngles = new Vector3(0f, TargetAngle, 0f);
                break;
            }

            // MoveTowardsAngle takes the shorter way round and steps at most TurnSpeed times frame
            // time. With TurnSpeed 360 and 0.02 s frames, that is 7.2 degrees per frame, so going
            // from 90 to -90 takes 25 frames.
            CurrentAngle = Mathf.MoveTowardsAngle(CurrentAngle, TargetAngle, TurnSpeed * Time.deltaTime);
            m_CharacterController.transform.eulerAngles = new Vector3(0f, CurrentAngle, 0f);

            yield return null;

            // The yaw is read again after each frame, so rotation changes made elsewhere, such as
            // path steering in Update, become the new starting point.
            CurrentAngle = transform.localEulerAngles.y;
        }
    }

    #endregion // Coroutines

    #region MonoBehaviour messaging

    private void Awake()
    {
        m_FollowPath = null;
        m_FollowFinalTask = null;

        m_CharacterController = GetComponent<CharacterController>();
        m_MotionThrottle = 0f;
        m_PreviousOrientation = Orientation.Forward;
        // The character starts facing Forward (yaw 180) with no turn running; the two-argument
        // Vector3 leaves z at 0.
        m_CharacterController.transform.eulerAngles = new Vector3(0f, s_OrientationAngles[(int)m_PreviousOrientation]);
        m_CurrentOrientation = m_PreviousOrientation;

        m_TurningCoroutine = null;

        m_MustStickZaxis = false;
        m_StickZaxis = 0f;
    }

    private void OnDestroy()
    {
        if (m_TurningCoroutine != null)
        {
            // Stops a turn still in progress when the component is destroyed.
            m_TurningCoroutine.Stop();
        }
    }

    private void Update()
    {
        if (m_FollowPath != null)
        {
            if (m_FollowPath.Count > 0)
            {
                Vector3 CurrentPosition = m_CharacterController.transform.position;
                Vector3 TargetPosition = m_FollowPath[0];
                Vector3 TargetDelta = TargetPosition - CurrentPosition;

                // Only the horizontal direction is used for facing. When the waypoint is straight
                // above or below, Normalize gives a zero vector, and the magnitude test then skips
                // LookRotation.
                Vector3 TargetDeltaH = TargetDelta;
                TargetDeltaH.y = 0f;
                TargetDeltaH.Normalize();
                if (TargetDeltaH.magnitude > 0.5f)
                {
                    Quaternion TargetRotation = Quaternion.LookRotation(TargetDeltaH);
                    // The interpolation fraction is TurnSpeed times frame time, which Slerp clamps
                    // to 1. A product of 1 or more faces the waypoint within a single frame.
                    m_CharacterController.transform.rotation = Quaternion.Slerp(m_CharacterController.transform.rotation, TargetRotation, TurnSpeed * Time.deltaTime);
                }

                float TargetDistance = TargetDelta.magnitude;
                if (TargetDistance > .1f)
                {
                    // The step is capped at the remaining distance so it never overshoots. At
                    // speed 2 and 0.02 s frames, each step is 0.04 m. Move applies collisions
                    // along the way.
                    float FrameMotionDistance = Mathf.Min(MotionSpeed * Time.deltaTime, TargetDistance);
                    m_CharacterController.Move(TargetDelta.normalized * FrameMotionDistance);
                }
                else
                {
                    // Within 0.1 m, the position is set directly. The yaw is reset to the current
                    // orientation's angle and the waypoint is removed, so the next waypoint is
                    // handled on the following frame.
                    m_CharacterController.transform.position = TargetPosition;
                    m_CharacterController.transform.eulerAngles = new Vector3(0f, s_OrientationAngles[(int)m_CurrentOrientation]);
                    m_FollowPath.RemoveAt(0);
                }
            }
            else
            {
                // The path is cleared before the callback, so FollowingPath reads false while the
                // final task runs.
                m_FollowPath = null;
                if (m_FollowFinalTask != null)
                {
                    m_FollowFinalTask();
                }
                m_FollowFinalTask = null;
            }
        }
        else
        {
            Vector3 Motion = Vector3.zero;
            // The throttle sets x speed. Gravity is added as a constant velocity, not an
            // acceleration, because the whole sum is scaled by frame time once. With throttle 0.5,
            // speed 4 and gravity (0, -9.81, 0), the result is (2, -9.81, 0) per second. Zeroing z
            // keeps the motion on x and y.
            Motion += Vector3.right * (m_MotionThrottle * MotionSpeed);
            Motion += Physics.gravity;
            Motion.z = 0f;

            m_CharacterController.Move(Motion * Time.deltaTime);

            if (m_MustStickZaxis)
            {
                // The z coordinate is pinned after Move by writing the position directly, which
                // bypasses collision.
                Vector3 CurrentPosition = m_CharacterController.transform.position;
                CurrentPosition.z = m_StickZaxis;
                m_CharacterController.transform.position = CurrentPosition;
            }
        }
    }

    #endregion // MonoBehaviour messaging

    #region Local types

    public enum Orientation
    {
        Rightward,
        Leftward,
        Backward,
        Forward
    }

    public delegate void FinalTaskMethod();

    #endregion // Local types
}
