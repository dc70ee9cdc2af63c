/*
 * Builds a random grid of connected rooms from weighted prefabs over several frames, and answers
 * lookups by list index, grid cell or world position. CreateGrid draws the grid size and starts
 * CoroutineToCreateGrid, which places an entrance, then standard rooms grown out of existing
 * rooms' openings, then an artifact; CreateRoom records each room in the cell array and in three
 * parallel lists. A build whose last room is the artifact fires OnGridReady; any other outcome is
 * destroyed and rebuilt.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RoomGridManager : MonoBehaviour
{
    /// <summary>
    /// Column step per ConnectionDirection value: Left -1, Right +1, every other entry 0; built
    /// lazily together with the row table.
    /// </summary>
    private static int[] s_ColumnDeltaPerConnectionDirection;

    /// <summary>
    /// A candidate room with its relative weight in the weighted draw; its Data.MetaType decides
    /// which build step may place it.
    /// </summary>
    [System.Serializable]
    public class RoomPrefab
    {
        public float                WeightToBeSelected;
        public RoomController       Prefab;
    }

    public delegate void RoomGridManagerEventMethod(RoomGridManager RoomGridManager);

    /// <summary>
    /// Raised when a build finishes with an artifact as the last room; a failed attempt is rebuilt
    /// without raising it.
    /// </summary>
    public 
    event RoomGridManagerEventMethod    OnGridReady;

    public RoomPrefab[]         RoomPrefabs     = null;
    public Transform            RootNode        = null;
    public float                RoomWidth       = 0f;
    public float                RoomHeight      = 0f;
    public float                RoomFloorHeight = 0f;
    /// <summary>
    /// Supplies the row, column and room-count ranges; each draw includes both ends.
    /// </summary>
    public RoomGridData         SizeData        = null;

    private int                 m_ColumnCount   = 0;
    private int                 m_RowCount      = 0;
    /// <summary>
    /// Indexed [row, column]; row 0 is the lowest row, since rows are laid out upward at RowIndex *
    /// RoomHeight.
    /// </summary>
    private RoomController[,]   m_Grid          = null;

    /// <summary>
    /// These three lists run in parallel: entry i of each describes the same room, in creation
    /// order, and CreateRoom appends to all three at once.
    /// </summary>
    private List<RoomController>    m_Rooms = null;
    private List<int>               m_RoomRowIndexes = null;
    private List<int>               m_RoomColumnIndexes = null;

    /// <summary>
    /// Non-null while a build is running and cleared by the coroutine itself when it ends; IsReady,
    /// CreateGrid and DestroyGrid test it.
    /// </summary>
    private Tools.Coroutine m_GridCreationCoroutine = null;

    private static void CreateDeltaPerconnectionDirection()
    {
        // Sized to the largest direction value plus one so that any direction casts to a valid
        // index; entries other than the four set below stay 0.
        s_RowDeltaPerConnectionDirection    = new int[App.AllConnectionDirections.Cast<int>().Max() + 1];
        s_RowDeltaPerConnectionDirection[(int)App.ConnectionDirection.Top] = 1;
        s_RowDeltaPerConnectionDirection[(int)App.ConnectionDirection.Bottom] = -1;

        s_ColumnDeltaPerConnectionDirection = new int[s_RowDeltaPerConnectionDirection.Length];
        s_ColumnDeltaPerConnectionDirection[(int)App.ConnectionDirection.Left] = -1;
        s_ColumnDeltaPerConnectionDirection[(int)App.ConnectionDirection.Right] = 1;
    }

    private static int[]        s_RowDeltaPerConnectionDirection  = null;

    private static int GetRowDelta(App.ConnectionDirection Direction)
    {
        // Either getter builds both tables on first use.
        if (s_RowDeltaPerConnectionDirection == null)
        {
            CreateDeltaPerconnectionDirection();
        }

        return s_RowDeltaPerConnectionDirection[(int)Direction];
    }

    private static int GetColumnDelta(App.ConnectionDirection Direction)
    {
        if (s_ColumnDeltaPerConnectionDirection == null)
        {
            CreateDeltaPerconnectionDirection();
        }

        return s_ColumnDeltaPerConnectionDirection[(int)Direction];
    }

    public IEnumerable<RoomController>  Rooms
    {
        get
        {
            return m_Rooms;
        }
    }

    public int                          RoomCount
    {
        get
        {
            return m_Rooms.Count;
        }
    }

    public RoomController   GetRoom(int Index)
    {
        // Out-of-range indexes give null here, -1 from the two index getters and (-1, -1) from
        // GetRoomGridPosition.
        if ((Index >= 0) && (Index < m_Rooms.Count))
        {
            return m_Rooms[Index];
        }

        return null;
    }

    public int          GetRoomRowIndex(int Index)
    {
        if ((Index >= 0) && (Index < m_Rooms.Count))
        {
            return m_RoomRowIndexes[Index];
        }

        return -1;
    }

    public int          GetRoomColumnIndex(int Index)
    {
        if ((Index >= 0) && (Index < m_Rooms.Count))
        {
            return m_RoomColumnIndexes[Index];
        }

        return -1;
    }

    public Vector2Int   GetRoomGridPosition(int Index)
    {
        if ((Index >= 0) && (Index < m_Rooms.Count))
        {
            return new Vector2Int(m_RoomColumnIndexes[Index], m_RoomRowIndexes[Index]);
        }

        return new Vector2Int(-1, -1);
    }

    public RoomController   GetRoom(int RowIndex, int ColumnIndex)
    {
        if ((RowIndex >= 0) && (RowIndex < m_RowCount) && (ColumnIndex >= 0) && (ColumnIndex < m_ColumnCount))
        {
            return m_Grid[RowIndex, ColumnIndex];
        }

        return null;
    }

    public RoomController   GetRoom(Vector2Int GridPosition)
    {
        return GetRoom(GridPosition.y, GridPosition.x);
    }
    
    public Vector2Int       GetRoomGridPosition(RoomController Room)
    {
        // A room not in this grid gives IndexOf -1 and so (-1, -1).
        return GetRoomGridPosition(m_Rooms.IndexOf(Room));
    }

    public Vector2Int       GetRoomGridPosition(Vector3 WorldPosition)
    {
        // Only the root's position is subtracted. Columns are centred on the room origins, hence
        // the half width, and rows start RoomFloorHeight below them. With width 10, height 4 and
        // floor height 1, a local point (14, 2.5) gives X 19 and Y 3.5, so column 1, row 0.
        Vector3 LocalPosition   = WorldPosition - RootNode.position;
        float X                 = LocalPosition.x + RoomWidth * 0.5f;
        float Y                 = LocalPosition.y + RoomFloorHeight;

        int RowIndex            = Mathf.FloorToInt(Y / RoomHeight);
        int ColumnIndex         = Mathf.FloorToInt(X / RoomWidth);

        if ((RowIndex >= 0) && (RowIndex < m_RowCount) && (ColumnIndex >= 0) && (ColumnIndex < m_ColumnCount))
        {
            return new Vector2Int(ColumnIndex, RowIndex);
        }

        return new Vector2Int(-1, -1);
    }

    public RoomController   GetRoom(Vector3 WorldPosition)
    {
        return GetRoom(GetRoomGridPosition(WorldPosition));
    }

    public RoomController   GetNeighborRoom(RoomController Room, App.ConnectionDirection Direction)
    {
        if (Room == null)
        {
            return null;
        }

        // A room not in this grid yields (-1, -1); adding a delta may then land on a real cell
        // such as (0, -1) plus Top, which gives (0, 0).
        Vector2Int GridPosition = GetRoomGridPosition(Room);
        GridPosition.x += GetColumnDelta(Direction);
        GridPosition.y += GetRowDelta(Direction);
        return GetRoom(GridPosition);
    }

    public bool     IsReady
    {
        get
        {
            return  (m_Rooms.Count >= 2)                                                // We need at least two rooms, one for entrance and one for artifact.
                &&  (m_Rooms[m_Rooms.Count - 1].Data.MetaType == App.RoomMetaType.Artifact)    // Last room is expected to be an artifact
                &&  (m_GridCreationCoroutine == null);                                          // There is no ongoing creation process. This last is safer than using a flag that could be missed
        }
    }

    /// <summary>
    /// Refuses with fewer than three prefabs, an existing grid, a running build, or no entrance or
    /// artifact prefab. True means the build has only started; rooms appear over later frames, and
    /// OnGridReady or IsReady tells when it is done.
    /// </summary>
    public bool     CreateGrid()
    {
        if (RoomPrefabs.Length < 3)
        {
            return false;
        }

        if (m_Rooms.Count != 0)
        {
            return false;
        }

        if (m_GridCreationCoroutine != null)
        {
            return false;
        }

        // We need at least two rooms, one for entrance and one for artifact.
        // The best would be is one entrance, one artifact and one standard room
        if (RoomPrefabs.FirstOrDefault(Room =>  Room.Prefab.Data.MetaType == App.RoomMetaType.Entrance) == null)
        {
            return false;
        }

        if (RoomPrefabs.FirstOrDefault(Room => Room.Prefab.Data.MetaType == App.RoomMetaType.Artifact) == null)
        {
            return false;
        }

        m_RowCount              = SizeData.RowCountRange.GetRandomValue();
        m_ColumnCount           = SizeData.ColumnCountRange.GetRandomValue();
        m_Grid                  = new RoomController[m_RowCount, m_ColumnCount];
        // m_Rooms is already empty by the check above, so only the index lists need clearing.
        m_RoomRowIndexes.Clear();
        m_RoomColumnIndexes.Clear();

        m_GridCreationCoroutine   = new Tools.Coroutine(this, CoroutineToCreateGrid);
        m_GridCreationCoroutine.Start();

        return true;
    }

    /// <summary>
    /// Refuses when there are no rooms or while a build runs, so a partly built grid is not removed
    /// here.
    /// </summary>
    public bool     DestroyGrid()
    {
        if (m_Rooms.Count == 0)
        {
            return false;
        }

        if (m_GridCreationCoroutine != null)
        {
            return false;
        }

        foreach (RoomController Room in m_Rooms)
        {
            Destroy(Room.gameObject);
        }

        m_Rooms.Clear();
        m_Grid                  = new RoomController[0, 0];
        m_RoomRowIndexes.Clear();
        m_RoomColumnIndexes.Clear();
        m_RowCount              = 0;
        m_ColumnCount           = 0;

        return true;
    }

    private bool    CreateRoom(int RowIndex, int ColumnIndex, RoomController RoomPrefab)
    {
        // Off-grid and occupied cells are rejected; the builder relies on this to discard
        // candidates.
        if ((RowIndex < 0) || (RowIndex >= m_RowCount) || (ColumnIndex < 0) || (ColumnIndex >= m_ColumnCount))
        {
            return false;
        }

        if (m_Grid[RowIndex, ColumnIndex] != null) // There is already a room at this place
        {
            return false;
        }

        RoomController Room          = Instantiate(RoomPrefab, RootNode).GetComponent<RoomController>();
        // Room origins sit at column * RoomWidth and row * RoomHeight under RootNode, the layout
        // that GetRoomGridPosition(Vector3) inverts.
        Room.transform.localPosition = new Vector3(
                                                    x: ColumnIndex * RoomWidth,
                                                    y: RowIndex * RoomHeight,
                                                    z: 0f
                                                  );
        Room.transform.localRotation = Quaternion.identity;
        Room.transform.localScale    = Vector3.one;

        m_Grid[RowIndex, ColumnIndex]       = Room;
        m_Rooms.Add(Room);
        m_RoomRowIndexes.Add(RowIndex);
        m_RoomColumnIndexes.Add(ColumnIndex);
        
        return true;
    }

    private IEnumerator CoroutineToCreateGrid(Tools.Coroutine Coroutine)
    {
        Debug.Log("Room grid creation is starting...");

        // The drawn count is capped at half the cells by integer division: a 3 by 5 grid allows at
        // most 7.
        int RemainingRoomCount          = SizeData.RoomCountRange.GetRandomValue();
        RemainingRoomCount              = Mathf.Min(RemainingRoomCount, (m_RowCount * m_ColumnCount) / 2);
        // Step 1 places the entrance, step 2 standard rooms, step 3 the artifact; each trial waits
        // one frame.
        for (int Step = 1, FinalStep = 3; Step <= FinalStep; Step++)
        {
            App.RoomMetaType[]      ExpectedMetaTypes;
            
            if (Step == 1)
            {
                ExpectedMetaTypes   = new App.RoomMetaType[] { App.RoomMetaType.Entrance };
            }
            else if (Step == FinalStep)
            {
                ExpectedMetaTypes   = new App.RoomMetaType[] { App.RoomMetaType.Artifact };
            }
            else
            {
                ExpectedMetaTypes   =  new App.RoomMetaType[] { App.RoomMetaType.Standard };
            }
            
            // The trial budget grows with the number of rooms: with 4 rooms a step gets 9 trials.
            int MaximumTrials       = 1 + (m_Rooms.Count * 2);
            int RemainingTrials     = MaximumTrials;
            while ((RemainingRoomCount > 0) && (RemainingTrials > 0))
            {
                yield return null;

                int RowIndex;
                int ColumnIndex;
                App.ConnectionType      ConnectionType;
                if (m_Rooms.Count == 0)
                {
                    // The first room goes into a neighbour of a random cell with every direction
                    // allowed; a neighbour off the grid fails in CreateRoom and the trial is
                    // retried.
                    RowIndex        = Random.Range(0, m_RowCount);
                    ColumnIndex     = Random.Range(0, m_ColumnCount);
                    ConnectionType  = App.ConnectionType.All;
                }
                else
                {
                    // Later rooms grow from a random existing room through its own openings.
                    int RoomIndex   = Random.Range(0, m_Rooms.Count);
                    RowIndex        = m_RoomRowIndexes[RoomIndex];
                    ColumnIndex     = m_RoomColumnIndexes[RoomIndex];
                    ConnectionType  = m_Grid[RowIndex, ColumnIndex].ConnectionType;
                }

                foreach (App.ConnectionDirection Direction in App.Enumerate(ConnectionType))
                {
                    // Random.Range with integers excludes the maximum, so a direction is tried
                    // with odds (remaining + 1) / (rooms + remaining + 1): with no rooms it always
                    // passes; with 4 rooms and 2 remaining it passes on 0 to 2 out of 0 to 6, 3 in
                    // 7.
                    if (Random.Range(0, m_Rooms.Count + RemainingRoomCount + 1) > RemainingRoomCount)
                    {
                        continue;
                    }

                    App.ConnectionDirection CompatibleDirection = App.GetCompatible(Direction);
                    // A candidate must open back toward the room it grows from; the first room has
                    // no such constraint.
                    RoomPrefab[] CompatiblePrefabs = RoomPrefabs.Where(
                                                                        Room =>
                                                                        {
                                                                            return  (ExpectedMetaTypes.Contains(Room.Prefab.Data.MetaType))
                                                                                &&  ((m_Rooms.Count == 0) || Room.Prefab.ConnectionType.Contains(CompatibleDirection));
                                                                        }
                                                                      ).ToArray();

                    if (CompatiblePrefabs.Length == 0)
                    {
                        continue;
                    }

                    RoomController RoomPrefab           = null;
                    // Weighted pick: with weights 1 and 3 the sum is 4, and a draw of 2.5 falls to
                    // 1.5 then -1.5, choosing the second prefab.
                    float SumOfWeights                  = CompatiblePrefabs.Select(Candidate => Candidate.WeightToBeSelected).Sum();
                    float LeftWeight                    = Random.Range(0f, SumOfWeights);
                    for (int PrefabIndex = 0; PrefabIndex < CompatiblePrefabs.Length; PrefabIndex++)
                    {
                        LeftWeight -= CompatiblePrefabs[PrefabIndex].WeightToBeSelected;
                        if (LeftWeight < 0f)
                        {
                            RoomPrefab  = CompatiblePrefabs[PrefabIndex].Prefab;
                            break;
                        }
                    }

                    // Falls back to a uniform pick when no weight brought LeftWeight below zero,
                    // such as a draw equal to the sum or all weights zero.
                    if (RoomPrefab == null)
                    {
                        RoomPrefab  = CompatiblePrefabs[Random.Range(0, CompatiblePrefabs.Length)].Prefab;
                    }

                    if (CreateRoom(RowIndex + GetRowDelta(Direction), ColumnIndex + GetColumnDelta(Direction), RoomPrefab) == false)
                    {
                        continue;
                    }
                   
                    RemainingRoomCount--;
                    // A success refreshes the budget from the new room count.
                    MaximumTrials       = 1 + (m_Rooms.Count * 2);
                    RemainingTrials     = MaximumTrials + 1; // we allow 1 failure as long as there is at least one success
                    // The entrance and artifact steps stop after their first room; the standard
                    // step keeps trying the remaining directions.
                    if ((RemainingRoomCount == 0) || (Step == 1) || (Step == FinalStep))
                    {
                        break;
                    }
                }

                RemainingTrials--;
                // Trials equal MaximumTrials only right after a success, since the reset sets one
                // more and this decrement removes it; this ends steps 1 and 3 once they have
                // placed their room.
                if ((RemainingTrials == MaximumTrials) && ((Step == 1) || (Step == FinalStep)))
                {
                    break;
                }
            }

            if (RemainingRoomCount == 0)
            {
                // Leaves a count of one so the next step, above all the artifact step, still
                // enters its loop.
                RemainingRoomCount = 1;
            }
        }

        // Cleared before the checks below because DestroyGrid and CreateGrid both refuse while
        // this field is set.
        m_GridCreationCoroutine = null;

        if (m_Rooms[m_Rooms.Count - 1].Data.MetaType == App.RoomMetaType.Artifact)
        {
            Debug.Log("Room grid creation is successfully done");
            if (OnGridReady != null)
            {
                OnGridReady(this);
            }
        }
        else
        {
            Debug.Log("Room grid creation has failed");
            DestroyGrid();
            // The retry draws new dimensions and starts a fresh coroutine.
            CreateGrid();
        }
    }

    private void     Awake()
    {
        // The collections are created here, so public methods need Awake to have run first.
        m_Grid                  = new RoomController[0, 0];
        m_Rooms                 = new List<RoomController>();
        m_RoomRowIndexes        = new List<int>();
        m_RoomColumnIndexes     = new List<int>();
        m_RowCount              = 0;
        m_ColumnCount           = 0;

        m_GridCreationCoroutine = null;
    }

    private void    OnDestroy()
    {
        if (m_GridCreationCoroutine != null)
        {
            m_GridCreationCoroutine.Stop();
        }
    }
}
