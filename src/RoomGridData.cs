using UnityEngine;

/// <summary>
/// Data defining a room grid.
/// </summary>
[CreateAssetMenu(fileName = "Room Grid Data", menuName = "Data/Room Grid")]
public class RoomGridData : ScriptableObject
{
    /// <summary>
    /// Range of column in the grid.
    /// </summary>
    public IntegerRange ColumnCountRange;
    /// <summary>
    /// Range of row in the grid.
    /// </summary>
    public IntegerRange RowCountRange;
    /// <summary>
    /// Range of room in the grid.
    /// </summary>
    public IntegerRange RoomCountRange;
}
