/*
 * Keeps a team's current resource values and states, one slot per entry in Data.Resources, in the
 * same order. ResetResources refills the slots from random initial values and raises both events
 * for every resource, with equal previous and new arguments. UpdateResource adds an increment to
 * one resource and raises each event only when that value or state actually changed. The indexers
 * read by position or by resource kind and return NaN when the resource is unknown.
 */
using System.Collections.Generic;
using UnityEngine;

public class ExplorerTeamController : MonoBehaviour
{
    public ExplorerTeamData Data;

    private float[] m_ResourceValues;
    private App.ResourceState[] m_ResourceStates;
    private App.ResourceUpdater m_ResourceUpdater;

    public event OnResourceValueChangedMethod OnResourceValueChanged;
    public event OnResourceStateChangedMethod OnResourceStateChanged;

    public int ResourceCount
    {
        get { return Data.Resources.Length; }
    }

    public float this[int ResourceIndex]
    {
        // Out-of-range indices, including the -1 that GetResourceIndex returns for an unknown
        // resource, give NaN, so callers test the result with float.IsNaN.
        get { return (ResourceIndex >= 0 && ResourceIndex < m_ResourceValues.Length)
            ? m_ResourceValues[ResourceIndex]
            : float.NaN;
        }
    }

    public float this[App.Resource Resource]
    {
        get { return this[GetResourceIndex(Resource)]; }
    }

    public int GetResourceIndex(App.Resource Resource)
    {
        // Linear search that returns the first matching entry, or -1 when there is none; a later
        // duplicate of the same resource is never found by kind.
        for (int l_Index = 0, l_Count = ResourceCount; l_Index < l_Count; ++l_Index)
        {
            if (Data.Resources[l_Index].Resource == Resource)
            {
                return l_Index;
            }
        }

        return -1;
    }

    public void UpdateIncrements(Dictionary<App.Resource, float> ResourceValueIncrements)
    {
        float l_ExplorerCount = this[App.Resource.ExplorerCount];
        // Does nothing for a team without an ExplorerCount resource. Otherwise it passes the
        // caller's dictionary, the consumption and production definitions, and the current
        // explorer count to the updater.
        if (!float.IsNaN(l_ExplorerCount))
        {
            m_ResourceUpdater.UpdateIncrements(ResourceValueIncrements, Data.Consumptions, Data.Productions, l_ExplorerCount);
        }
    }

    public void ResetResources()
    {
        m_ResourceUpdater.Reset();
        // The arrays are reallocated, so their length follows the current Data.Resources. Each
        // value is validated before its state is derived from it.
        m_ResourceValues = new float[Data.Resources.Length];
        m_ResourceStates = new App.ResourceState[m_ResourceValues.Length];
        for (int l_Index = 0; l_Index < m_ResourceValues.Length; ++l_Index)
        {
            m_ResourceValues[l_Index] = Data.Resources[l_Index].ValidateValue(Data.Resources[l_Index].InitialValue.GetRandomValue());
            m_ResourceStates[l_Index] = Data.Resources[l_Index].GetState(m_ResourceValues[l_Index]);
        }

        // Notify if subscribers.
        if (OnResourceValueChanged != null)
        {
            for (int l_Index = 0; l_Index < m_ResourceValues.Length; ++l_Index)
            {
                OnResourceValueChanged(Data.Resources[l_Index].Resource, m_ResourceValues[l_Index], m_ResourceValues[l_Index]);
            }
        }

        // Notify if subscribers.
        if (OnResourceStateChanged != null)
        {
            for (int l_Index = 0; l_Index < m_ResourceValues.Length; ++l_Index)
            {
                OnResourceStateChanged(Data.Resources[l_Index].Resource, m_ResourceStates[l_Index], m_ResourceStates[l_Index]);
            }
        }
    }

    public bool UpdateResource(App.Resource Resource, float IncrementValue)
    {
        // Updates only the first entry for the resource and returns false if there is none. Both
        // events fire after both arrays are written, so handlers reading the indexer see the new
        // values. An increment whose validated result equals the old value raises no value event.
        for (int l_Index = 0; l_Index < m_ResourceValues.Length; ++l_Index)
        {
            if (Data.Resources[l_Index].Resource == Resource)
            {
                float PreviousValue = m_ResourceValues[l_Index];
                App.ResourceState PreviousState = m_ResourceStates[l_Index];

                float NewValue = Data.Resources[l_Index].ValidateValue(m_ResourceValues[l_Index] + IncrementValue);
                App.ResourceState NewState = Data.Resources[l_Index].GetState(NewValue);

                bool ValueChanged = NewValue != PreviousValue;
                bool StateChanged = NewState != PreviousState;
                m_ResourceValues[l_Index] = NewValue;
                m_ResourceStates[l_Index] = NewState;

                // Notify if subscribers and value changed.
                if (ValueChanged && OnResourceValueChanged != null)
                {
                    OnResourceValueChanged(Resource, PreviousValue, NewValue);
                }

                // Notify if subscribers and state changed.
                if (StateChanged && OnResourceStateChanged != null)
                {
                    OnResourceStateChanged(Resource, PreviousState, NewState);
                }

                return true;
            }
        }

        return false;
    }

    #region MonoBehaviour messaging

    private void Awake()
    {
        // The updater must exist before ResetResources, which calls its Reset.
        m_ResourceUpdater = new App.ResourceUpdater();
        ResetResources();
    }

    #endregion // MonoBehaviour messaging

    #region Local types

    public delegate void OnResourceStateChangedMethod(App.Resource Resource, App.ResourceState PreviousState, App.ResourceState NewState);

    public delegate void OnResourceValueChangedMethod(App.Resource Resource, float PreviousValue, float NewValue);

    #endregion // Local types
}
