using UnityEngine;

using System.Linq;

/// <summary>
/// Define all constants used in the App.
/// </summary>
public static class App
{
    /// <summary>
    /// Cached list of all app's resources.
    /// </summary>
    private static readonly Resource[] s_AllResources = System.Enum.GetValues(typeof(Resource)).Cast<Resource>().ToArray();
    /// <summary>
    /// Cached list of all app's resources.
    /// </summary>
    public static Resource[] AllResources { get { return s_AllResources; } }

    /// <summary>
    /// Cached list of all app's connection directions.
    /// </summary>
    private static readonly ConnectionDirection[] s_AllConnectionDirections = System.Enum.GetValues(typeof(ConnectionDirection)).Cast<ConnectionDirection>().ToArray();
    /// <summary>
    /// Cached list of all app's connection directions.
    /// </summary>
    public static ConnectionDirection[] AllConnectionDirections { get { return s_AllConnectionDirections; } }

    /// <summary>
    /// Cached list of all app's connection types.
    /// </summary>
    private static readonly ConnectionType[] s_AllConnectionTypes = System.Enum.GetValues(typeof(ConnectionType)).Cast<ConnectionType>().ToArray();
    /// <summary>
    /// Cached list of all app's connection types.
    /// </summary>
    public static ConnectionType[] AllConnectionTypes { get { return s_AllConnectionTypes; } }

    /// <summary>
    /// Indicate that two directions are opposite and can be connected together.
    /// </summary>
    /// <param name="This">First direction.</param>
    /// <param name="Other">Second direction.</param>
    /// <returns>True if and only if the directions are opposite.</returns>
    public static bool IsCompatible(this ConnectionDirection This, ConnectionDirection Other)
    {
        // Values are Left=1, Top=2, Right=4, Bottom=8, so only the opposite pairs sum to a
        // multiple of 5: Left+Right=5 and Top+Bottom=10. Every other pair, including a direction
        // with itself (2, 4, 8, 16), fails the test.
        return ((int)This + (int)Other) % 5 == 0;
    }

    /// <summary>
    /// Return the direction opposite to the given one.
    /// </summary>
    /// <param name="This">Direction to invert.</param>
    /// <returns>Opposite direction.</returns>
    public static ConnectionDirection GetCompatible(this ConnectionDirection This)
    {
        // Opposite directions sit two bits apart in the enum values, so shifting by two flips the
        // direction. For example, Right (4) becomes Left (1), and Top (2) becomes Bottom (8).
        int Value = (int)This;
        return (ConnectionDirection)((Value >= 4) ? Value >> 2 : Value << 2);
    }

    /// <summary>
    /// Convert a direction to the connection type containing only this direction.
    /// </summary>
    /// <param name="This">Direction to convert.</param>
    /// <returns>Connection type matching the direction.</returns>
    public static ConnectionType ToConnectionType(this ConnectionDirection This)
    {
        // This cast is valid because every ConnectionType single flag is defined with the same
        // value as its ConnectionDirection.
        return (ConnectionType)This;
    }

    /// <summary>
    /// Enumerate all the directions contained in a connection type.
    /// </summary>
    /// <param name="This">Connection type to enumerate.</param>
    /// <returns>Directions contained in the connection type.</returns>
    public static System.Collections.Generic.IEnumerable<ConnectionDirection> Enumerate(this ConnectionType This)
    {
        // Directions are yielded in the fixed order Left, Right, Top, Bottom, whatever the flag
        // values are. None yields nothing.
        if ((This & ConnectionType.Left) == ConnectionType.Left)
        {
            yield return ConnectionDirection.Left;
        }
        if ((This & ConnectionType.Right) == ConnectionType.Right)
        {
            yield return ConnectionDirection.Right;
        }
        if ((This & ConnectionType.Top) == ConnectionType.Top)
        {
            yield return ConnectionDirection.Top;
        }
        if ((This & ConnectionType.Bottom) == ConnectionType.Bottom)
        {
            yield return ConnectionDirection.Bottom;
        }
    }

    /// <summary>
    /// Indicate that a connection type contains the given direction.
    /// </summary>
    /// <param name="This">Connection type to test.</param>
    /// <param name="Direction">Direction to look for.</param>
    /// <returns>True if and only if the direction is part of the connection type.</returns>
    public static bool Contains(this ConnectionType This, ConnectionDirection Direction)
    {
        // The value is true as soon as the bit is shared. It is always false for
        // ConnectionType.None.
        return ((int)This & (int)Direction) != 0;
    }

    /// <summary>
    /// Type of the meta data that can be associated to a room.
    /// </summary>
    [System.Serializable]
    public enum RoomMetaType
    {
        Entrance,
        Artifact,
        Standard
    }

    /// <summary>
    /// Define the available resources in the game.
    /// </summary>
    [System.Serializable]
    public enum Resource
    {
        Oxygen,
        CarbonDioxide,
        ToxicGas,
        AirPressure,
        Temperature,
        Energy,
        Health,
        Morale,
        ExplorerCount
    }

    /// <summary>
    /// Define the available direction for connections.
    /// </summary>
    [System.Serializable]
    public enum ConnectionDirection
    {
        /// <summary>
        /// These values are bit flags, and ConnectionType, IsCompatible and GetCompatible all
        /// depend on them. Left/Right and Top/Bottom must stay two bits apart.
        /// </summary>
        Left = 1 << 0,
        Right = 1 << 2,
        Top = 1 << 1,
        Bottom = 1 << 3
    }

    /// <summary>
    /// Define the possible combinations of connections.
    /// </summary>
    [System.Serializable]
    [System.Flags]
    public enum ConnectionType
    {
        /// <summary>
        /// Every combination is a bitwise OR of ConnectionDirection values, so its value ranges
        /// from 0 to 15.
        /// </summary>
        None = 0,
        Left = (int)ConnectionDirection.Left,
        Right = (int)ConnectionDirection.Right,
        Top = (int)ConnectionDirection.Top,
        Bottom = (int)ConnectionDirection.Bottom,
        LeftRight = Left | Right,
        LeftTop = Left | Top,
        LeftBottom = Left | Bottom,
        TopRight = Top | Right,
        TopBottom = Top | Bottom,
        RightBottom = Right | Bottom,
        LeftTopRight = Left | Top | Right,
        LeftBottomRight = Left | Bottom | Right,
        TopRightBottom = Top | Right | Bottom,
        TopLeftBottom = Top | Left | Bottom,
        All = Left | Top | Right | Bottom
    }

    /// <summary>
    /// Define the states of a resource.
    /// </summary>
    public enum ResourceState
    {
        Good,
        Bad,
        Dead
    }

    /// <summary>
    /// Class helping to describe how a resource value will be incremented over time.
    /// </summary>
    [System.Serializable]
    public class ResourceTimeUpdaterDefinition
    {
        /// <summary>
        /// Type of the resource.
        /// </summary>
        [SerializeField]
        public App.Resource Resource;
        /// <summary>
        /// Indicate that the increment is only applied once.
        /// </summary>
        [SerializeField]
        public bool OnlyOneTime;
        /// <summary>
        /// Increment applied (per second).
        /// </summary>
        [SerializeField]
        public FloatRange IncrementPerSecond;
        /// <summary>
        /// Text explaining the value of the consumption or production (in English).
        /// </summary>
        [SerializeField]
        public string Explanation;
    }

    /// <summary>
    /// Class helping to update resources based on definitions of consumptions and productions.
    /// </summary>
    public class ResourceUpdater
    {
        /// <summary>
        /// When this is true, the OnlyOneTime definitions are applied. It is cleared after the
        /// first UpdateIncrements call, so each one-time increment is added only once until Reset.
        /// </summary>
        private bool m_FirstUpdate;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ResourceUpdater()
        {
            m_FirstUpdate = true;
        }

        /// <summary>
        /// Reset the updater.
        /// </summary>
        public void Reset()
        {
            m_FirstUpdate = true;
        }

        /// <summary>
        /// Update resource increments based on definitions of consumptions and productions.
        /// </summary>
        /// <param name="ResourceValueIncrements">Target dictionary containing the difference of values for all the resources in the game.</param>
        /// <param name="ConsumptionDefinitions">Array containing all the definitions of consumption.</param>
        /// <param name="ProductionDefinitions">Array containing all the definitions of productions.</param>
        /// <param name="Multiplier">A number that will be multiplied to each increments.</param>
        public void UpdateIncrements(System.Collections.Generic.Dictionary<Resource, float> ResourceValueIncrements, System.Collections.Generic.IEnumerable<ResourceTimeUpdaterDefinition> ConsumptionDefinitions, System.Collections.Generic.IEnumerable<ResourceTimeUpdaterDefinition> ProductionDefinitions, float Multiplier = 1.0f)
        {
            // Continuous increments are per second, so they are scaled by the frame time. One-time
            // increments are applied in full, whatever the frame duration.
            float DeltaTimeSeconds = Time.deltaTime;

            // The dictionary must already hold a key for every resource named here. Otherwise the
            // compound assignment throws KeyNotFoundException.
            foreach (App.ResourceTimeUpdaterDefinition Consumption in ConsumptionDefinitions)
            {
                if (!Consumption.OnlyOneTime || m_FirstUpdate)
                {
                    // A new random value is drawn from the range on every call, so a consumption
                    // rate varies from frame to frame. For example, a range of 2 to 4 over a 0.02
                    // s frame removes between 0.04 and 0.08.
                    ResourceValueIncrements[Consumption.Resource] -= Multiplier * Consumption.IncrementPerSecond.GetRandomValue() * (Consumption.OnlyOneTime ? 1.0f : DeltaTimeSeconds);
                }
            }

            foreach (App.ResourceTimeUpdaterDefinition Production in ProductionDefinitions)
            {
                if (!Production.OnlyOneTime || m_FirstUpdate)
                {
                    ResourceValueIncrements[Production.Resource] += Multiplier * Production.IncrementPerSecond.GetRandomValue() * (Production.OnlyOneTime ? 1.0f : DeltaTimeSeconds);
                }
            }
            // This flag is cleared even when no definition was one-time.
            m_FirstUpdate = false;
        }
    }
}
