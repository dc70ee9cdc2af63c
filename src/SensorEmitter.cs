/*
 * Turns this collider's trigger contacts with SensorDetector objects into enter and exit events,
 * raised here on per-instance and static events and then passed on to the detector. OnTriggerStay
 * repeats the enter path, so a detector enabled while already overlapping is picked up on a later
 * physics step, and the list of activated detectors stops repeats.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class SensorEmitter : MonoBehaviour
{
    public static 
    event SensorDetector.EventMethod   OnAnyEnter;

    public static 
    event SensorDetector.EventMethod   OnAnyExit;

    public 
    event SensorDetector.EventMethod   OnEnter;

    public 
    event SensorDetector.EventMethod   OnExit;

    List<SensorDetector>    m_ActivatedDetectors    = null;

    public IEnumerable<SensorDetector>   ActivatedDetectors
    {
        get
        {
            return m_ActivatedDetectors;
        }
    }

    private void Awake()
    {
        m_ActivatedDetectors = new List<SensorDetector>();
    }

    private void OnTriggerEnter(Collider Other)
    {
        SensorDetector Detector = Other.GetComponent<SensorDetector>();

        if (Detector == null)
        {
            return;
        }

        // Disabled detectors are skipped on enter only; exit does not check this.
        if (Detector.enabled == false)
        {
            return;
        }

        if (m_ActivatedDetectors.Contains(Detector) == true)
        {
            return;
        }

        m_ActivatedDetectors.Add(Detector);
        if (OnEnter != null)
        {
            OnEnter(this, Detector);
        }

        if (OnAnyEnter != null)
        {
            OnAnyEnter(this, Detector);
        }

        // The emitter's own events fire before the detector's.
        Detector._RaiseOnEnter(this);
    }

    private void OnTriggerStay(Collider Other)
    {
        OnTriggerEnter(Other);
    }

    private void OnTriggerExit(Collider Other)
    {
        SensorDetector Detector = Other.GetComponent<SensorDetector>();

        if (Detector == null)
        {
            return;
        }

        if (m_ActivatedDetectors.Contains(Detector) == false)
        {
            return;
        }

        if (OnExit != null)
        {
            OnExit(this, Detector);
        }

        if (OnAnyExit != null)
        {
            OnAnyExit(this, Detector);
        }

        Detector._RaiseOnExit(this);

        // Removal comes last, after both sides have raised their exit events.
        m_ActivatedDetectors.Remove(Detector);
    }
}
