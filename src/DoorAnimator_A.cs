/*
 * Slides its object between the local position captured in Awake (step 0) and that position plus
 * OpenedDeltaPosition (step 1).
 */
using UnityEngine;

public class DoorAnimator_A : MonoBehaviour, Tools.IStepAnimator
{
    public Vector3 OpenedDeltaPosition;

    private Vector3 m_ClosedPosition;
    private Vector3 m_OpenedPosition;

    public void ApplyAnimationStep(float t)
    {
        transform.localPosition = Vector3.Lerp(m_ClosedPosition, m_OpenedPosition, t);
    }

    private void Awake()
    {
        m_ClosedPosition = transform.localPosition;
        m_OpenedPosition = m_ClosedPosition + OpenedDeltaPosition;
    }
}
