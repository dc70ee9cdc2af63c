/*
 * Opens a door by driving every Tools.IStepAnimator on this object or its children with a progress
 * value from 0 to 1. Awake picks the opening duration at random from OpeningDurationRange; the
 * OpeningDuration setter clamps to that range. Open animates over that time in a coroutine.
 * ForceOpen jumps straight to fully open, stopping any running animation, and calls SimulateExit
 * on each SensorDetector on this object. Once the door is opened, both methods return false.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DoorController : MonoBehaviour
{
    #region Inspector variables

    public App.ConnectionDirection Direction;
    public FloatRange OpeningDurationRange;
    public Transform[] PathUpward;
    public Transform[] PathDownward;

    #endregion // Inspector variables

    #region Internal variables

    private bool m_IsOpened;
    private bool m_IsOpening;
    private float m_OpeningDuration;
    private Tools.Coroutine m_OpeningCoroutine;

    private Tools.IStepAnimator[] m_Animators;

    #endregion // Internal variables

    #region Public properties

    public float OpeningDuration
    {
        get { return m_OpeningDuration; }
        set { m_OpeningDuration = OpeningDurationRange.Clamp(value); }
    }

    public bool IsOpened
    {
        get { return m_IsOpened; }
    }

    public bool IsOpening
    {
        get { return m_IsOpening; }
    }

    #endregion // Public properties

    #region Public methods

    public bool Open()
    {
        // Returns false while already opening or opened, so only one opening animation runs at a
        // time.
        if (m_IsOpened || m_IsOpening)
        {
            return false;
        }

        m_IsOpening = true;
        m_OpeningCoroutine = new Tools.Coroutine(this, CoroutineToOpenDoor);
        m_OpeningCoroutine.Start();
        return true;
    }

    public bool ForceOpen()
    {
        // Also works in the middle of an animation started by Open, which it stops before setting
        // the final state.
        if (m_IsOpened)
        {
            return false;
        }

        if (m_OpeningCoroutine != null)
        {
            m_OpeningCoroutine.Stop();
            m_OpeningCoroutine = null;
        }

        SetDoorOpening(1f);
        m_IsOpening = false;
        m_IsOpened = true;
        SensorDetector[] l_Sensors = GetComponents<SensorDetector>();
        foreach (SensorDetector l_Sensor in l_Sensors)
        {
            l_Sensor.SimulateExit();
        }

        return true;
    }

    #endregion // Public methods

    #region Coroutines

    private IEnumerator CoroutineToOpenDoor(Tools.Coroutine Coroutine)
    {
        float StartTime = Time.time;
        float EndTime = StartTime + m_OpeningDuration;

        while (Time.time < EndTime)
        {
            // Progress is the fraction of the duration elapsed: with a 2 s duration, 0.5 s in
            // gives 0.25. The last progress inside the loop stays below 1, so the step after the
            // loop sets the door exactly open. A zero duration skips the loop entirely.
            float t = Mathf.InverseLerp(StartTime, EndTime, Time.time);
            SetDoorOpening(t);
            yield return null;
        }

        SetDoorOpening(1f);
        m_IsOpening = false;
        m_IsOpened = true;
    }

    private void SetDoorOpening(float t)
    {
        t = Mathf.Clamp01(t);
        foreach (var Animator in m_Animators)
        {
            Animator.ApplyAnimationStep(t);
        }
    }

    #endregion // Coroutines

    #region MonoBehaviour messaging

    private void Awake()
    {
        m_IsOpened = false;
        m_IsOpening = false;
        m_OpeningCoroutine = null;
        // Animators are collected once here, so ones added to children later are not driven.
        m_Animators = GetComponentsInChildren<Tools.IStepAnimator>();
        m_OpeningDuration = OpeningDurationRange.GetRandomValue();
    }

    private void OnDestroy()
    {
        if (m_OpeningCoroutine != null)
        {
            m_OpeningCoroutine.Stop();
        }
    }

    #endregion // MonoBehaviour messaging
}
