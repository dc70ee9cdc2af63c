/*
 * Tracks a current value and state for each resource listed in Data.Resources, with the value and
 * state arrays aligned by position with that list. ResetResources draws fresh starting values and
 * UpdateResource adds an increment; both pass values through each resource's ValidateValue and
 * GetState and report through OnResourceValueChanged and OnResourceStateChanged, value events
 * first. Awake resets, so values exist from Awake on.
 */
using UnityEngine;

public class SurvivalSystemController : MonoBehaviour
{
    public delegate void OnResourceValueChangedMethod(App.Resource Resource, float PreviousValue, float NewValue);

    public 
    event OnResourceValueChangedMethod   OnResourceValueChanged = null;

    public delegate void OnResourceStateChangedMethod(App.Resource Resource, App.ResourceState PreviousState, App.ResourceState NewState);

    public 
    event OnResourceStateChangedMethod   OnResourceStateChanged = null;

    public SurvivalSystemData   Data = null;

    private float[]             m_ResourceValues = null;
    private App.ResourceState[] m_ResourceStates = null;


    public int                  ResourceCount
    {
        get
        {
            return  Data.Resources.Length;
        }
    }

    public float                this[int ResourceIndex]
    {
        get
        {
            // Out-of-range indexes return NaN instead of throwing; this[Resource] relies on that,
            // since an unlisted resource gives index -1.
            if ((ResourceIndex >= 0) && (ResourceIndex < m_ResourceValues.Length))
            {
                return m_ResourceValues[ResourceIndex];
            }

            return float.NaN;
        }
    }

    public float                this[App.Resource Resource]
    {
        get
        {
            return this[GetResourceIndex(Resource)];
        }
    }

    public int              GetResourceIndex(App.Resource Resource)
    {
        // Returns the first matching entry, so a resource listed twice resolves to its first
        // position, as in UpdateResource.
        for (int ResourceIndex = 0, ResourceCount = this.ResourceCount; ResourceIndex < ResourceCount; ResourceIndex++)
        {
            if (Data.Resources[ResourceIndex].Resource == Resource)
            {
                return ResourceIndex;
            }
        }

        return -1;
    }

    public void ResetResources()
    {
        // Replaces both arrays, so their lengths follow Data.Resources as it stands now.
        m_ResourceValues    = new float[Data.Resources.Length];
        m_ResourceStates    = new App.ResourceState[m_ResourceValues.Length];
        for (int ResourceIndex = 0; ResourceIndex < m_ResourceValues.Length; ResourceIndex++)
        {
            m_ResourceValues[ResourceIndex]     = Data.Resources[ResourceIndex].ValidateValue(Data.Resources[ResourceIndex].InitialValue.GetRandomValue());
            m_ResourceStates[ResourceIndex]     = Data.Resources[ResourceIndex].GetState(m_ResourceValues[ResourceIndex]);
        }

        // Every resource is reported with equal previous and new arguments, so listeners can
        // initialise from these calls; all value events are sent before any state event.
        if (OnResourceValueChanged != null)
        {
            for (int ResourceIndex = 0; ResourceIndex < m_ResourceValues.Length; ResourceIndex++)
            {
                OnResourceValueChanged(Data.Resources[ResourceIndex].Resource, m_ResourceValues[ResourceIndex], m_ResourceValues[ResourceIndex]);
            }
        }

        if (OnResourceStateChanged != null)
        {
            for (int ResourceIndex = 0; ResourceIndex < m_ResourceValues.Length; ResourceIndex++)
            {
                OnResourceStateChanged(Data.Resources[ResourceIndex].Resource, m_ResourceStates[ResourceIndex], m_ResourceStates[ResourceIndex]);
            }
        }
    }

    /// <summary>
    /// Returns false when the resource is not listed. Events fire only for what changed, after both
    /// arrays are updated, so handlers read the new value through the indexer.
    /// </summary>
    public bool UpdateResource(App.Resource Resource, float IncrementValue)
    {
        for (int ResourceIndex = 0; ResourceIndex < m_ResourceValues.Length; ResourceIndex++)
        {
            if (Data.Resources[ResourceIndex].Resource == Resource)
            {
                float PreviousValue     = m_ResourceValues[ResourceIndex];
                App.ResourceState PreviousState    = m_ResourceStates[ResourceIndex];
                // With a current value of 10 and an increment of -15, ValidateValue receives -5
                // and its result becomes the new value.
                float NewValue          = Data.Resources[ResourceIndex].ValidateValue(m_ResourceValues[ResourceIndex] + IncrementValue);
                App.ResourceState NewState         = Data.Resources[ResourceIndex].GetState(NewValue);
                bool ValueChanged       = (NewValue != PreviousValue);
                bool StateChanged       = (NewState != PreviousState);

                m_ResourceValues[ResourceIndex]     = NewValue;
                m_ResourceStates[ResourceIndex]     = NewState;

                if (ValueChanged && (OnResourceValueChanged != null))
                {
                    OnResourceValueChanged(Resource, PreviousValue, NewValue);
                }

                if (StateChanged && (OnResourceStateChanged != null))
                {
                    OnResourceStateChanged(Resource, PreviousState, NewState);
                }

                return true;
            }
        }

        return false;
    }

    private void Awake()
    {
        ResetResources();
    }
}
