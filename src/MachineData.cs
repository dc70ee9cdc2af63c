using UnityEngine;
using ResourceTimeUpdaterDefinition = App.ResourceTimeUpdaterDefinition;

/// <summary>
/// Data associated to a machine.
/// </summary>
[CreateAssetMenu(fileName = "Machine Data", menuName = "Data/Machine")]
public class MachineData : ScriptableObject
{
    /// <summary>
    /// Short name of the machine.
    /// </summary>
    public string ShortName;
    /// <summary>
    /// Full name of the machine.
    /// </summary>
    public string FullName;
    /// <summary>
    /// Description of the machine.
    /// </summary>
    public string Description;
    // Indicate that the machine provides artifacts for the lazy scientist.
    public bool IsArtifact;
    // Indicate that the machines is connected to the outside world.
    public bool IsExit;
    // Indicate that the machine needs to have energy to work.
    public bool NeedEnergyToBeActive;
    // Indicate that the machine can be switched on or off (this also suppose that the initial state can be random).
    public bool CanBeSwitchedOnOff;
    // Indicate that the machine can be only activated only one time.
    public bool CanBeActivatedOnlyOnce;
    /// <summary>
    /// This is only read for machines that are not one-shot. A value of exactly 0 or 1 skips the
    /// random draw in MachineController.Awake.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float ChanceToBeActivatedByDefault;

    /// <summary>
    /// Type of factors that are consumed by the machine.
    /// </summary>
    public ResourceTimeUpdaterDefinition[] Consumptions;

    /// <summary>
    /// Type of factors that are produced by the machine.
    /// </summary>
    public ResourceTimeUpdaterDefinition[] Productions;
}
