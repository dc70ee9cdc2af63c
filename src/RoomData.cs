using UnityEngine;

using Resource = App.Resource;
using ResourceState = App.ResourceState;
using ResourceTimeUpdaterDefinition = App.ResourceTimeUpdaterDefinition;


/// <summary>
/// Data describing a room.
/// </summary>
[CreateAssetMenu(fileName = "Room Data", menuName = "Data/Room")]
public class RoomData : ScriptableObject
{
    /// <summary>
    /// Short name of the room.
    /// </summary>
    public string ShortName;
    /// <summary>
    /// Full name of the room.
    /// </summary>
    public string FullName;
    /// <summary>
    /// Description of the room.
    /// </summary>
    public string Description;

    /// <summary>
    /// Type of meta data associated to this room.
    /// </summary>
    public App.RoomMetaType MetaType;

    /// <summary>
    /// Type of factors that are consumed by the room.
    /// </summary>
    public ResourceTimeUpdaterDefinition[] Consumptions;

    /// <summary>
    /// Type of factors that are produced by the room.
    /// </summary>
    public ResourceTimeUpdaterDefinition[] Productions;

    /// <summary>
    /// The weights are relative. Each equipment's chance is its weight divided by the sum of all
    /// weights, and they are only used when there are at least two entries.
    /// </summary>
    [System.Serializable]
    public class Equipment
    {
        public float WeightToBePresent;
        public MachineController MachinePrefab;
    }

    /// <summary>
    /// Type of machines that can be found in this room.
    /// </summary>
    public Equipment[] AvailableEquipments;
}
