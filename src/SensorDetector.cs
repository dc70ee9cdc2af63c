/*
 * Keeps the set of emitters currently overlapping this detector, fed by SensorEmitter through
 * _RaiseOnEnter and _RaiseOnExit, and reports each change through per-instance and static events.
 * Enter ignores null and duplicate emitters; exit fires its events before removing the emitter, so
 * handlers still find it in DetectedEmitters.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class SensorDetector : MonoBehaviour
{
    public delegate void EventMethod(SensorEmitter Emitter, SensorDetector Detector);

    public static 
    event EventMethod   OnAnyEnter;

    public static 
    event EventMethod   OnAnyExit;

    public 
    event EventMethod   OnEnter;

    public 
    event EventMethod   OnExit;

    private List<SensorEmitter>     m_DetectedEmitters = null;

    public IEnumerable<SensorEmitter>   DetectedEmitters
    {
        get
        {
            return m_DetectedEmitters;
        }
    }

    public void SimulateExit()
    {
        // Iterates over a copy because _RaiseOnExit removes from the list.
        SensorEmitter[] DetectedEmitters    = m_DetectedEmitters.ToArray();
        foreach (SensorEmitter Emitter in DetectedEmitters)
        {
            _RaiseOnExit(Emitter);
        }

        m_DetectedEmitters.Clear();
    }

    public void     _RaiseOnEnter(SensorEmitter Emitter)
    {
        if (Emitter != null)
        {
            // A repeated enter, as OnTriggerStay sends every physics step, raises nothing.
            if (m_DetectedEmitters.Contains(Emitter) == false)
            {
                m_DetectedEmitters.Add(Emitter);
                if (OnEnter != null)
                {
                    OnEnter(Emitter, this);
                }

                if (OnAnyEnter != null)
                {
                    OnAnyEnter(Emitter, this);
                }
            }
        }
    }

    public void     _RaiseOnExit(SensorEmitter Emitter)
    {
        if (Emitter != null)
        {
            if (m_DetectedEmitters.Contains(Emitter) == true)
            {
                if (OnExit != null)
                {
                    OnExit(Emitter, this);
                }

                if (OnAnyExit != null)
                {
                    OnAnyExit(Emitter, this);
                }

                m_DetectedEmitters.Remove(Emitter);
            }
        }
    }

    private void Awake()
    {
        m_DetectedEmitters  = new List<SensorEmitter>();
    }

    /// <summary>
    /// Disabling or destroying the detector reports every tracked emitter as leaving; when both
    /// run, the second finds the list empty.
    /// </summary>
    private void    OnDestroy()
    {
        SimulateExit();
    }

    private void OnDisable()
    {
        SimulateExit();
    }
}
