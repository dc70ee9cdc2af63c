/*
 * Serializable float and integer intervals used as inspector data for random draws, interpolation,
 * clamping and wrapping; the property setters keep Minimum no greater than Maximum, while the
 * other methods read the fields directly.
 */
using System.Linq;
using UnityEngine;

[System.Serializable]
public class FloatRange
{
    [SerializeField]
    private float   m_Minimum   = 0f;

    [SerializeField]
    private float   m_Maximum   = 0f;

    /// <summary>
    /// Starts from the widest span so that the setters in the two-argument constructor are not
    /// clamped against a zero bound.
    /// </summary>
    public FloatRange()
    {
        m_Minimum   = float.MinValue;
        m_Maximum   = float.MaxValue;
    }

    /// <summary>
    /// Minimum is set first against float.MaxValue, then Maximum is raised to at least that value:
    /// (5, 2) yields [5, 5].
    /// </summary>
    public FloatRange(float Minimum, float Maximum) : this()
    {
        this.Minimum   = Minimum;
        this.Maximum    = Maximum;
    }

    public float    Minimum
    {
        get { return m_Minimum; }
        set { m_Minimum = Mathf.Min(value, m_Maximum); }
    }

    public float    Maximum
    {
        get { return m_Maximum; }
        set { m_Maximum = Mathf.Max(m_Minimum, value); }
    }

    public float    GetRandomValue()
    {
        return UnityEngine.Random.Range(m_Minimum, m_Maximum);
    }

    public float    GetLerp(float Ratio)
    {
        return Mathf.Lerp(m_Minimum, m_Maximum, Ratio);
    }

    public float    GetInverseLerp(float Value)
    {
        return Mathf.InverseLerp(m_Minimum, m_Maximum, Value);
    }

    public float    Clamp(float Value)
    {
        return Mathf.Clamp(Value, m_Minimum, m_Maximum);
    }

    /// <summary>
    /// Wraps by whole range widths rather than clamping: with [0, 10], 23 becomes 13 and then 3,
    /// and -4 becomes 6.
    /// </summary>
    public float    SClamp(float Value)
    {
        float Range    = m_Maximum - m_Minimum;

        while (Value > m_Maximum)
        {
            Value -= Range;
        }

        while (Value < m_Minimum)
        {
            Value += Range;
        }

        return Value;
    }

    public bool     Contains(float Value)
    {
        return (Value >= m_Minimum) && (Value <= m_Maximum);
    }
}

[System.Serializable]
public class IntegerRange
{
    [SerializeField]
    private int     m_Minimum       = 0;

    [SerializeField]
    private int     m_Maximum       = 0;

    public IntegerRange()
    {
        m_Minimum   = int.MinValue;
        m_Maximum   = int.MaxValue;
    }

    /// <summary>
    /// Same order as the float constructor, so (5, 2) yields [5, 5].
    /// </summary>
    public IntegerRange(int Minimum, int Maximum) : this()
    {
        this.Minimum    = Minimum;
        this.Maximum    = Maximum;
    }

    public int          Minimum
    {
        get { return m_Minimum; }
        set { m_Minimum = Mathf.Min(value, m_Maximum); }
    }

    public int          Maximum
    {
        get { return m_Maximum; }
        set { m_Maximum = Mathf.Max(m_Minimum, value); }
    }

    public int          GetRandomValue()
    {
        // Random.Range excludes its integer maximum, so adding one makes Maximum reachable: [1, 3]
        // draws 1, 2 or 3.
        return UnityEngine.Random.Range(m_Minimum, m_Maximum + 1);
    }

    public int          GetLerp(float Ratio)
    {
        // The cast truncates: [0, 3] at ratio 0.9 gives 2.7, returned as 2.
        return (int)Mathf.Lerp(m_Minimum, m_Maximum, Ratio);
    }

    public float        GetInverseLerp(int Value)
    {
        return Mathf.InverseLerp(m_Minimum, m_Maximum, Value);
    }

    public int          Clamp(int Value)
    {
        return Mathf.Clamp(Value, m_Minimum, m_Maximum);
    }

    /// <summary>
    /// Same wrapping as FloatRange.SClamp: with [0, 10], 23 becomes 3.
    /// </summary>
    public int          SClamp(int Value)
    {
        int Range   = m_Maximum - m_Minimum;

        while (Value > m_Maximum)
        {
            Value -= Range;
        }

        while (Value < m_Minimum)
        {
            Value += Range;
        }

        return Value;
    }

    public bool     Contains(int Value)
    {
        return (Value >= m_Minimum) && (Value <= m_Maximum);
    }
}
