using UnityEngine;
using ResourceTimeUpdaterDefinition = App.ResourceTimeUpdaterDefinition;
using Resource = App.Resource;
using ResourceUpdater = App.ResourceUpdater;

using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Controller for a machine.
/// </summary>
public class MachineController : MonoBehaviour
{
    /// <summary>
    /// Immutable data associated to the machine.
    /// </summary>
    public MachineData Data;

    /// <summary>
    /// Activation state of the Machine.
    /// </summary>
    private bool m_IsActivated;
    /// <summary>
    /// Activation state of the Machine.
    /// </summary>
    public bool IsActivated
    {
        get
        {
            return m_IsActivated;
        }
        set
        {
            // If the machine can be activated only once, any change turns it on for good, so it
            // can never be switched back off.
            if (value != m_IsActivated)
            {
                if (Data.CanBeActivatedOnlyOnce == true)
                {
                    m_IsActivated = true;
                }
                else
                {
                    m_IsActivated = value;
                    if (Data.CanBeSwitchedOnOff == true)
                    {
                        // Lights are recolored only for switchable machines. The other machines
                        // show their state through light intensity in AnimateLights.
                        Color LightsColor = (m_IsActivated == true) ? Color.green : Color.red;
                        foreach (Light Light in m_Lights)
                        {
                            Light.color = LightsColor;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Array containing local lights.
    /// </summary>
    private Light[] m_Lights;
    /// <summary>
    /// Object used to update resource increments using rules defined in MachineData.
    /// </summary>
    private ResourceUpdater m_ResourceUpdater;
    /// <summary>
    /// Coroutine that animates the lights of the machine.
    /// </summary>
    private Tools.Coroutine m_LightAnimationCoroutine;

    /// <summary>
    /// Method called when MachineController instance is created.
    /// </summary>
    void Awake()
    {
        m_LightAnimationCoroutine = null;
        m_Lights = GetComponentsInChildren<Light>(true);

        m_ResourceUpdater = new ResourceUpdater();
        if (Data.CanBeActivatedOnlyOnce == true)
        {
            // One-shot machines always start inactive, whatever ChanceToBeActivatedByDefault says.
            m_IsActivated = false;
        }
        else
        {
            // Exact 0 and 1 skip the random draw, so those settings are deterministic.
            if (Data.ChanceToBeActivatedByDefault == 0.0f)
            {
                m_IsActivated = false;
            }
            else if (Data.ChanceToBeActivatedByDefault == 1.0f)
            {
                m_IsActivated = true;
            }
            else
            {
                m_IsActivated = UnityEngine.Random.value < Data.ChanceToBeActivatedByDefault;
            }
        }
    }

    /// <summary>
    /// Method called when MachineController instance is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        if (m_LightAnimationCoroutine != null)
        {
            m_LightAnimationCoroutine.Stop();
        }
    }

    /// <summary>
    /// Method called when MachineController becomes enabled and active.
    /// </summary>
    void Start()
    {
        if (Data.CanBeActivatedOnlyOnce == false)
        {
            // The field is flipped and then the original state is assigned through the property.
            // The two differ, so the setter's change test passes and the light colors are applied
            // once at start.
            m_IsActivated = !m_IsActivated;
            IsActivated = !m_IsActivated;
        }

        if (m_Lights.Length > 0)
        {
            m_LightAnimationCoroutine = new Tools.Coroutine(this, AnimateLights);
            m_LightAnimationCoroutine.Start();
        }
    }

    /// <summary>
    /// Update the increments of all resources based on productions and consumptions as well as the state of the machine.
    /// </summary>
    /// <param name="ResourceValueIncrements">Dictionary containing resource increments that will be updated.</param>
    public void UpdateIncrements(Dictionary<Resource, float> ResourceValueIncrements)
    {
        // Update resource increments using productions and consumptions defined in the machine data.
        m_ResourceUpdater.UpdateIncrements(ResourceValueIncrements, Data.Consumptions, Data.Productions);
    }

    /// <summary>
    /// Coroutine animating lights of the machine to make them pulse.
    /// </summary>
    /// <param name="Coroutine">Coroutine handler containing all the variable between yields.</param>
    /// <returns>Enumerator used by the coroutine (Look at Coroutines in Unity API).</returns>
    private IEnumerator AnimateLights(Tools.Coroutine Coroutine)
    {
        float TwoPi = 2.0f * Mathf.PI;

        // A random starting phase keeps the lights of different machines from pulsing in sync.
        float Angle = UnityEngine.Random.Range(0.0f, TwoPi);

        while (true)
        {
            yield return null;

            // The angle advances by pi per second, so one full pulse takes 2 s. Wrapping keeps the
            // float small.
            Angle += TwoPi * Time.deltaTime / 2.0f;
            while (Angle > TwoPi)
            {
                Angle -= TwoPi;
            }

            // Sin ranges from -1 to 1, but Mathf.Lerp clamps t to 0 to 1. The lights therefore
            // stay at their minimum intensity for half of each cycle.
            float t = Mathf.Sin(Angle);

            float Intensity;
            if (Data.CanBeActivatedOnlyOnce == true)
            {
                Intensity = (m_IsActivated == true) ? Mathf.Lerp(0.5f, 2.0f, t) : Mathf.Lerp(0.2f, 1.6f, t);
            }
            else if (Data.CanBeSwitchedOnOff == true)
            {
                Intensity = (m_IsActivated == true) ? Mathf.Lerp(0.7f, 1.4f, t) : Mathf.Lerp(0.5f, 1.0f, t);
            }
            else
            {
                Intensity = Mathf.Lerp(0.2f, 1.6f, t);
            }
            foreach (Light Light in m_Lights)
            {
                Light.intensity = Intensity;
            }
        }
    }
}
