using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Behavior controlling the camera following the player.
/// </summary>
public class PlayerCameraController : MonoBehaviour
{
    /// <summary>
    /// Range of distance from the player when the camera is zoomed.
    /// </summary>
    public FloatRange PlayerDistance;
    /// <summary>
    /// Range of elevation angle when the camera is zoomed.
    /// </summary>
    public FloatRange ElevationAngle;
    /// <summary>
    /// Indicate that the camera can be sticked to a position on the X axis.
    /// </summary>
    public bool AllowToStickXaxis;

    /// <summary>
    /// Zoom of the camera used to computed which distance and angle the target should use (0=far, 1=near).
    /// </summary>
    private float m_ZoomRelativeValue;
    /// <summary>
    /// Zoom of the camera used to computed which distance and angle the target should use (0=far, 1=near).
    /// </summary>
    public float Zoom
    {
        get
        {
            return m_ZoomRelativeValue;
        }
        set
        {
            // Zoom is clamped so that GetLerp on the distance and angle ranges never extrapolates.
            m_ZoomRelativeValue = Mathf.Clamp01(value);
        }
    }

    /// <summary>
    /// Target followed by the camera.
    /// </summary>
    private Transform m_Target;
    /// <summary>
    /// Target followed by the camera.
    /// </summary>
    public Transform Target
    {
        get
        {
            return m_Target;
        }
        set
        {
            if (value != m_Target)
            {
                // Directly follow target if there is no previous target to follow.
                if (m_Target == null)
                {
                    // value must not be null here. Assigning null while a target already exists
                    // just stops the following.
                    transform.position = ComputeTargetPosition(value.position);
                    transform.LookAt(value);
                }

                // Update the currently target.
                m_Target = value;
            }
        }
    }

    /// <summary>
    /// Indicate that the camera must be stick to a given X coordinate.
    /// </summary>
    private bool m_MustStickXaxis;
    /// <summary>
    /// Indicate the X coordinate requested to stick the camera.
    /// </summary>
    private float m_StickXaxis;

    /// <summary>
    /// Initialize members.
    /// </summary>
    void Awake()
    {
        m_ZoomRelativeValue = 0.5f;
        m_Target = null;
        m_MustStickXaxis = false;
        // By default no X stick is active, and the zoom is halfway between far and near.
        m_StickXaxis = 0.0f;
    }

    /// <summary>
    /// Indicate that the camera must stick to a given coordinate.
    /// </summary>
    /// <param name="CoordinateX">Coordinate to stick to.</param>
    /// <returns>True if and only if sticking is allowed.</returns>
    public bool StickTo(float CoordinateX)
    {
        if (!AllowToStickXaxis)
        {
            return false;
        }
        m_MustStickXaxis = true;
        m_StickXaxis = CoordinateX;
        return true;
    }

    /// <summary>
    /// Indicate that the camera must not stick to a given coordinate.
    /// </summary>
    /// <returns>True if and only if the camera was sticked.</returns>
    public bool Unstick()
    {
        if (!m_MustStickXaxis)
        {
            return false;
        }
        m_MustStickXaxis = false;
        return true;
    }

    /// <summary>
    /// Callback called when the MonoBehaviour had been update.
    /// </summary>
    void LateUpdate()
    {
        // Following runs in LateUpdate, so it sees the target's final position for the frame.
        Follow();
    }

    /// <summary>
    /// Update the position of the camera to follow the target.
    /// </summary>
    public void Follow()
    {
        if (m_Target != null)
        {
            // Compute destination.
            Vector3 Destination = ComputeTargetPosition(m_Target.position);

            // Follow progressively.
            transform.position = Vector3.Lerp(transform.position, Destination, Time.deltaTime);
            transform.LookAt(m_Target);
        }
    }

    /// <summary>
    /// Return the position that the camera must request to follow the specified target.
    /// </summary>
    /// <param name="Target">Target position.</param>
    /// <returns>Position used to follow the target.</returns>
    private Vector3 ComputeTargetPosition(Vector3 Target)
    {
        float Distance = PlayerDistance.GetLerp(m_ZoomRelativeValue);
        float Angle = (ElevationAngle.GetLerp(m_ZoomRelativeValue) * Mathf.Deg2Rad);

        // The camera sits behind (-Z) and above the target. For example, a distance of 10 at 30
        // degrees gives an offset of (0, 5, -8.66).
        Vector3 Offset = new Vector3(0.0f, Mathf.Sin(Angle) * Distance, -Mathf.Cos(Angle) * Distance);

        Vector3 CamtargetPosition = Target + Offset;
        if (m_MustStickXaxis)
        {
            // When stuck, only X is overridden. The camera still tracks the target's height and
            // depth.
            CamtargetPosition.x = m_StickXaxis;
        }

        return CamtargetPosition;
    }
}
