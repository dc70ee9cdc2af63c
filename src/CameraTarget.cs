/*
 * Maps an object to the transform a camera should follow: a CameraTarget on the object or any
 * descendant, inactive ones included, redirects to its TargetNode; otherwise the object's own
 * transform is returned.
 */
using UnityEngine;

public class CameraTarget : MonoBehaviour
{
    public Transform            TargetNode  = null;

    public static Transform  GetTarget(MonoBehaviour Object)
    {
        if (Object != null)
        {
            return GetTarget(Object.transform);
        }

        return null;
    }

    public static Transform  GetTarget(GameObject Object)
    {
        if (Object != null)
        {
            return GetTarget(Object.transform);
        }

        return null;
    }

    public static Transform  GetTarget(Transform Object)
    {
        CameraTarget CameraTarget = (Object != null) ? Object.GetComponentInChildren<CameraTarget>(true) : null;

        if (CameraTarget != null)
        {
            return CameraTarget.TargetNode;
        }

        return Object;
    }

    private void    Awake()
    {
        // Serves only as a marker, so it is switched off at once.
        enabled = false;
    }
}
