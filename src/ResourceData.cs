using UnityEngine;
using ResourceState = App.ResourceState;
using Resource = App.Resource;


/// <summary>
/// Define resource data containing display information.
/// </summary>
[CreateAssetMenu(fileName = "Resource Data", menuName = "Data/Resource")]
public class ResourceData : ScriptableObject
{
    /// <summary>
    /// Type of the resource associated to this data.
    /// </summary>
    public Resource Resource;
    /// <summary>
    /// Short name used to represents the resource.
    /// </summary>
    public string ShortName;
    /// <summary>
    /// Full name used to represents the resource.
    /// </summary>
    public string FullName;
    /// <summary>
    /// Description used to explain what is the meaning of the resource.
    /// </summary>
    public string Description;
    /// <summary>
    /// Color associated to the gauge representing this resource.
    /// </summary>
    public Color GaugeLevelColor;
    /// <summary>
    /// Indicate that the value of the resource must always be an integer.
    /// </summary>
    public bool MustBeInteger;
    /// <summary>
    /// Range representing the bounds of the resource.
    /// </summary>
    public FloatRange Bounds;
    /// <summary>
    /// Range representing the zone where the resource value is considered as best.
    /// </summary>
    public FloatRange BestZone;
    /// <summary>
    /// Range representing the zone where the resource value is considered as dead.
    /// </summary>
    public FloatRange DeadZone;
    /// <summary>
    /// Initial value of the resource.
    /// </summary>
    public FloatRange InitialValue;

    /// <summary>
    /// Compute a state representing the validaty of the specified value considering defined zones.
    /// </summary>
    /// <param name="Value">Value to test.</param>
    /// <returns>State representing if the value is considered as good of bad.</returns>
    public ResourceState GetState(float Value)
    {
        // The dead zone is checked first, so it wins wherever it overlaps the best zone.
        if (DeadZone.Contains(Value))
        {
            return ResourceState.Dead;
        }
        if (BestZone.Contains(Value))
        {
            return ResourceState.Good;
        }
        return ResourceState.Bad;
    }

    /// <summary>
    /// Compute a warning value, in [0..1], of the specified value considering defined zones.
    /// </summary>
    /// <param name="Value">Value to test.</param>
    /// <returns>A value representing the level of warning needed to alert the user.</returns>
    public float GetWarningLevel(float Value)
    {
        if (DeadZone.Contains(Value))
        {
            return 1.0f;
        }

        // Best Zone.
        if (BestZone.Contains(Value))
        {
            return 0.0f;
        }

        // Bad Zone.
        bool IncreasingWarning = BestZone.Maximum < DeadZone.Minimum;
        float BestZoneLimit = IncreasingWarning ? BestZone.Maximum : BestZone.Minimum;
        float DeadZoneLimit = IncreasingWarning ? DeadZone.Minimum : DeadZone.Maximum;
        // InverseLerp clamps to 0 to 1, so values past the dead limit on the other side still stay
        // in range.
        return Mathf.InverseLerp(BestZoneLimit, DeadZoneLimit, Value);
    }

    /// <summary>
    /// Ensure that a value respect the properties of a resource. For example, if the resource must be an integer.
    /// </summary>
    /// <param name="Value">Value of the resource to revalidate.</param>
    /// <returns>Revalidated value of the resource.</returns>
    public float ValidateValue(float Value)
    {
        // Make sure the value is an integer if necessary.
        if (MustBeInteger)
        {
            // The value is clamped before flooring, so a fractional value always rounds down. For
            // example, 3.9 becomes 3; a floor below a fractional minimum is raised by one.
            Value = Bounds.Clamp(Value);
            Value = Mathf.Floor(Value);
            if (Value < Bounds.Minimum)
            {
                ++Value;
            }
        }
        else
        {
            Value = Bounds.Clamp(Value);
        }
        return Value;
    }
}
