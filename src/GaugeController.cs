using UnityEngine;
using UnityEngine.UI;

using System.Collections;

/// <summary>
/// Describe a gauge showing the value of a given resource.
/// </summary>
public class GaugeController : MonoBehaviour
{
    /// <summary>
    /// The image representing the level of the gauge.
    /// </summary>
    public RawImage LevelBarImage;
    /// <summary>
    /// Array containing all the instances of text where we can write the short name of the resource of the gauge.
    /// </summary>
    public Text[] LabelTexts;
    /// <summary>
    /// Array containing all the instances of text where we can write the value of the gauge.
    /// </summary>
    public Text[] ValueTexts;
    /// <summary>
    /// Array containing all the instances of image used when a gauge is in a warning state and must blink.
    /// </summary>
    public RawImage[] WarningIcons;
    /// <summary>
    /// TRansform of the node that will be scaled to represent the value of the gauge.
    /// </summary>
    public Transform LevelScaleNode;

    /// <summary>
    /// Data associated to the resource of the gauge.
    /// </summary>
    private ResourceData m_ResourceData;

    /// <summary>
    /// Current visual value of the gauge.
    /// </summary>
    private float m_Value;
    /// <summary>
    /// Accessor for the visual value of the gauge.
    /// </summary>
    public float Value
    {
        get
        {
            return m_Value;
        }
        // m_ResourceData must be set before this setter runs, so Initialize assigns it before
        // assigning Value.
        set
        {
            // Make sure the value is meaningful (should not happend in normal conditions).
            value = m_ResourceData.Bounds.Clamp(value);

            // If the value is different, apply it.
            if (value != m_Value)
            {
                // Save the new value.
                m_Value = value;

                // Updaate level.
                LevelScaleNode.localScale = new Vector3(1.0f, m_ResourceData.Bounds.GetInverseLerp(m_Value), 1.0f);

                // Update texts.
                foreach (Text Text in ValueTexts)
                {
                    // The level scale and the text update only when the clamped value changes, so
                    // repeated equal values cost nothing.
                    Text.text = m_Value.ToString("0");
                }
            }
        }
    }

    /// <summary>
    /// Current warning level [0-1].
    /// </summary>
    private float m_WarningLevel;
    /// <summary>
    /// Accessor for the current warning level [0-1].
    /// </summary>
    public float WarningLevel
    {
        get
        {
            return m_WarningLevel;
        }
        set
        {
            // The value is clamped to 0 to 1, because the color lerps and the blink interval below
            // are computed for that range.
            value = Mathf.Clamp01(value);
            if (value != m_WarningLevel)
            {
                m_WarningLevel = value;

                // Interpolate icon blinking speed.
                if (m_WarningLevel > 0.0f)
                {
                    // The blinking coroutine is created only once per warning episode. Later level
                    // changes only affect its timing, which it reads each cycle.
                    if (m_WarningCoroutine == null)
                    {
                        m_WarningCoroutine = new Tools.Coroutine(this, AnimateWarningLevel);
                        m_WarningCoroutine.Start();
                    }
                    // The color goes from white to yellow over levels 0 to 0.5, then from yellow
                    // to red over 0.5 to 1. For example, level 0.25 is halfway between white and
                    // yellow. Only the first label and the first value text are recolored.
                    LabelTexts[0].color = (m_WarningLevel < 0.5f) ? Color.Lerp(Color.white, Color.yellow, m_WarningLevel * 2.0f) : Color.Lerp(Color.yellow, Color.red, m_WarningLevel * 2.0f - 1.0f);


                }
                else
                {
                    // The icons are hidden explicitly because stopping the coroutine could
                    // otherwise leave them visible in mid-blink.
                    if (m_WarningCoroutine != null)
                    {
                        m_WarningCoroutine.Stop();
                        m_WarningCoroutine = null;
                        SetWarningIconVisibility(false);
                    }
                    LabelTexts[0].color = Color.white;
                }
                ValueTexts[0].color = LabelTexts[0].color;
            }
        }
    }

    /// <summary>
    /// Coroutine that blink icon to alert the user.
    /// </summary>
    private Tools.Coroutine m_WarningCoroutine;

    /// <summary>
    /// Perform initialization of the gauge with the given resource data.
    /// </summary>
    /// <param name="ResourceData">Data associated to the resource of the gauge.</param>
    /// <param name="Value">Initial value of the gauge.</param>
    public void Initialize(ResourceData ResourceData, float Value)
    {
        // Save resource data.
        m_ResourceData = ResourceData;

        // Let's setup the gauge.
        LevelBarImage.color = ResourceData.GaugeLevelColor;
        // Data must be assigned before Value, because the Value setter clamps with
        // m_ResourceData.Bounds.
        foreach (Text LabelText in LabelTexts)
        {
            LabelText.text = ResourceData.ShortName;
        }
        // NaN differs from any value, so the setter always applies the initial value, even 0 or
        // the value the gauge already had.
        m_Value = float.NaN;
        this.Value = Value;
        foreach (RawImage WarningIcon in WarningIcons)
        {
            WarningIcon.gameObject.SetActive(false);
        }
        if (m_WarningCoroutine != null)
        {
            m_WarningCoroutine.Stop();
            m_WarningCoroutine = null;
            SetWarningIconVisibility(false);
        }
        // The warning level is reset directly rather than through the property, so the setter's
        // comparison with 0 does not skip the color reset.
        m_WarningLevel = 0.0f;
        LabelTexts[0].color = Color.white;
        ValueTexts[0].color = LabelTexts[0].color;
    }

    /// <summary>
    /// Set the visiblity of the warning icons.
    /// </summary>
    /// <param name="Visible">Visibility (true=visible, false=hidden).</param>
    private void SetWarningIconVisibility(bool Visible)
    {
        foreach (RawImage WarningIcon in WarningIcons)
        {
            WarningIcon.gameObject.SetActive(Visible);
        }
    }

    /// <summary>
    /// Animate image in order to blink (if the level of warning is different to 0).
    /// </summary>
    /// <param name="Coroutine">Coroutine handler containing all the variable between yields.</param>
    /// <returns>Enumerator used by the coroutine (Look at Coroutines in Unity API).</returns>
    private IEnumerator AnimateWarningLevel(Tools.Coroutine Coroutine)
    {
        bool Visible = true;
        while (true)
        {
            SetWarningIconVisibility(Visible);
            // Icons stay visible for 0.5 s. The hidden time shrinks with the warning level: 2 s at
            // level 0, 1.25 s at 0.5, and 0.5 s at 1.
            yield return new WaitForSeconds((Visible) ? 0.5f : 2.0f - 1.5f * m_WarningLevel);
            Visible = !Visible;
        }
    }
}
