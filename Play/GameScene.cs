/*
 * Builds the whole Game scene from code. Build first makes an inactive Prefabs holder.
 * BuildGameplay then creates the UI under a Canvas root, fills the Gameplay component's fields and
 * attaches the survival system, explorer team, room grid, characters and camera. The instance
 * helpers build template objects for gauges, machines, rooms and characters under m_Prefabs, so
 * m_Prefabs must be set before any of them runs. Small factory helpers turn resource, machine and
 * room values into ScriptableObject assets. Make, Graphic and Box give every builder one way to
 * parent and place objects, size UI rects and add colliders.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Resource = App.Resource;
using ConnectionDirection = App.ConnectionDirection;
using ConnectionType = App.ConnectionType;
using Rate = App.ResourceTimeUpdaterDefinition;

/// <summary>
/// Builds the objects of the "Game" scene with the values a designer sets in the editor: UI,
/// data assets, prefabs (kept under an inactive holder) and the scene's controllers. No art.
/// </summary>
public sealed class GameScene
{
    /// <summary>
    /// Set once by Build; Session reads it to print the UI, rooms, characters and camera.
    /// </summary>
    public Gameplay Gameplay { get; private set; }

    /// <summary>
    /// Parent of every template built here, so the templates sit under it rather than at the scene
    /// root.
    /// </summary>
    private Transform m_Prefabs;

    public static GameScene Build()
    {
        GameScene Scene = new GameScene();
        // The holder is made and deactivated before BuildGameplay, whose helpers all parent their
        // templates to m_Prefabs; reversing the order would hand them a null parent.
        GameObject Prefabs = new GameObject("Prefabs");
        Prefabs.SetActive(false);
        Scene.m_Prefabs = Prefabs.transform;
        Scene.Gameplay = Scene.BuildGameplay();
        return Scene;
    }

    private Gameplay BuildGameplay()
    {
        Transform Canvas = new GameObject("Canvas", typeof(RectTransform)).transform;
        // Session treats the action message as shown only while this node is active, because it
        // reads the active state of BackgroundImage's parent, which is this node.
        Transform ActionPanel = Make("Action Panel", Canvas, new Vector3(0f, 200f, 0f), typeof(RectTransform)).transform;

        Gameplay Gameplay = new GameObject("Gameplay").AddComponent<Gameplay>();
        // A Rect here is x, y, width, height relative to the node, so (-400, -10, 800, 20) is an
        // 800 by 20 bar centred on a node placed 300 above the canvas root.
        Gameplay.StatusBarText = Graphic<Text>("Status Bar", Canvas, new Vector3(0f, 300f, 0f), new Rect(-400f, -10f, 800f, 20f));
        Gameplay.ResourceGaugePanel = Graphic<Image>("Resource Gauge Panel", Canvas, new Vector3(-200f, -250f, 0f), new Rect(-300f, -100f, 600f, 200f));
        Gameplay.ExplorerTeamPanel = Graphic<Image>("Explorer Team Panel", Canvas, new Vector3(200f, -250f, 0f), new Rect(-200f, -100f, 400f, 200f));
        Gameplay.ActionPanel = new Gameplay.ActionPanelManager
        {
            BackgroundImage = Graphic<Image>("Background", ActionPanel, Vector3.zero, new Rect(-300f, -30f, 600f, 60f)),
            MessageText = Graphic<Text>("Message", ActionPanel, Vector3.zero, new Rect(-290f, -20f, 580f, 40f)),
        };
        Gameplay.SettingsForActionPanel = new Gameplay.ActionPanelSettings
        {
            PendingActionColor = new Color(1f, 0.8f, 0.2f, 0.8f),
            ExecutingActionColor = new Color(0.2f, 0.4f, 1f, 0.8f),
            SuccessfulActionColor = new Color(0.2f, 0.8f, 0.2f, 0.8f),
            FailedActionColor = new Color(0.9f, 0.2f, 0.2f, 0.8f),
        };
        // Session.Look lists only the GaugeController objects it finds under ResourceGaugePanel
        // and ExplorerTeamPanel.
        Gameplay.GaugeSpacing = 8f;
        Gameplay.GaugePrefab = BuildGauge();

        SurvivalSystemData SurvivalData = ScriptableObject.CreateInstance<SurvivalSystemData>();
        // Data takes the bounds and then the best zone, dead zone and initial value as ranges.
        // Oxygen has bounds 0 to 100, a best zone of 50 to 100, a dead zone of 0 to 10 and an
        // initial range of 60 to 70. The dead zone sits at the high end for carbon dioxide and
        // toxic gas, and temperature's bounds start at -20.
        SurvivalData.Resources = new[]
        {
            Data(Resource.Oxygen, "O2", "Oxygen", new Color(0.3f, 0.6f, 1f), 0f, 100f, new FloatRange(50f, 100f), new FloatRange(0f, 10f), new FloatRange(60f, 70f)),
            Data(Resource.CarbonDioxide, "CO2", "Carbon dioxide", new Color(0.6f, 0.6f, 0.6f), 0f, 100f, new FloatRange(0f, 30f), new FloatRange(70f, 100f), new FloatRange(5f, 10f)),
            Data(Resource.ToxicGas, "TOX", "Toxic gas", new Color(0.5f, 0.9f, 0.2f), 0f, 100f, new FloatRange(0f, 20f), new FloatRange(80f, 100f), new FloatRange(0f, 5f)),
            Data(Resource.AirPressure, "PRES", "Air pressure", new Color(0.8f, 0.8f, 1f), 0f, 200f, new FloatRange(80f, 120f), new FloatRange(0f, 50f), new FloatRange(95f, 105f)),
            Data(Resource.Temperature, "TEMP", "Temperature", new Color(1f, 0.5f, 0.2f), -20f, 50f, new FloatRange(12f, 28f), new FloatRange(-20f, 0f), new FloatRange(18f, 22f)),
            Data(Resource.Energy, "NRG", "Energy", new Color(1f, 0.9f, 0.2f), 0f, 100f, new FloatRange(20f, 100f), new FloatRange(-2f, -1f), new FloatRange(30f, 40f)),
        };
        Gameplay.SurvivalSystem = new GameObject("Survival System").AddComponent<SurvivalSystemController>();
        // Data is assigned after AddComponent, so anything the controller runs during AddComponent
        // sees it unset.
        Gameplay.SurvivalSystem.Data = SurvivalData;

        ExplorerTeamData TeamData = ScriptableObject.CreateInstance<ExplorerTeamData>();
        // Built outside the array because Data has no parameter for MustBeInteger; it has bounds 0
        // to 4, a dead zone of exactly 0 and an initial range fixed at 1.
        ResourceData ExplorerCount = Data(Resource.ExplorerCount, "TEAM", "Explorers", Color.white, 0f, 4f, new FloatRange(1f, 4f), new FloatRange(0f, 0f), new FloatRange(1f, 1f));
        ExplorerCount.MustBeInteger = true;
        TeamData.Resources = new[]
        {
            Data(Resource.Health, "HP", "Health", new Color(1f, 0.2f, 0.3f), 0f, 100f, new FloatRange(50f, 100f), new FloatRange(0f, 10f), new FloatRange(90f, 100f)),
            Data(Resource.Morale, "MOR", "Morale", new Color(0.9f, 0.4f, 1f), 0f, 100f, new FloatRange(40f, 100f), new FloatRange(0f, 10f), new FloatRange(60f, 80f)),
            ExplorerCount,
        };
        // Per gives a single fixed rate, so this is 0.4 oxygen consumed and 0.3 carbon dioxide
        // produced per second, each with its explanation kept as text.
        TeamData.Consumptions = new[] { Per(Resource.Oxygen, 0.4f, "Each explorer breathes") };
        TeamData.Productions = new[] { Per(Resource.CarbonDioxide, 0.3f, "Each explorer breathes out") };
        Gameplay.ExplorerTeam = new GameObject("Explorer Team").AddComponent<ExplorerTeamController>();
        Gameplay.ExplorerTeam.Data = TeamData;

        Gameplay.RoomGrid = BuildRoomGrid();
        // The player moves at 3 and explorers at 2.5; only the player gets the sensor emitter, the
        // camera target and z-axis sticking.
        Gameplay.PlayerCharacterPrefab = BuildCharacter("Player", 3f, true);
        Gameplay.ExplorerCharacterPrefab = BuildCharacter("Explorer", 2.5f, false);
        Gameplay.ZaxisForPlayerCharacter = -1f;
        Gameplay.ScrollWheelSensitivity = 10f;

        Gameplay.PlayerCamera = new GameObject("Player Camera").AddComponent<PlayerCameraController>();
        // Camera distance is bounded by 6 and 14, and elevation by 10 and 35.
        Gameplay.PlayerCamera.PlayerDistance = new FloatRange(6f, 14f);
        Gameplay.PlayerCamera.ElevationAngle = new FloatRange(10f, 35f);
        Gameplay.PlayerCamera.AllowToStickXaxis = true;
        return Gameplay;
    }

    private GaugeController BuildGauge()
    {
        GameObject Root = Make("Gauge", m_Prefabs, Vector3.zero, typeof(RectTransform));
        // The level scale sits 5 units in from the frame's corner, and its 30 by 110 bar plus 5 on
        // each side fills the 40 by 120 frame exactly.
        Transform LevelScale = Make("Level Scale", Root.transform, new Vector3(5f, 5f, 0f), typeof(RectTransform)).transform;
        GaugeController Gauge = Root.AddComponent<GaugeController>();
        // The frame and bar rects start at 0, 0, so they extend right and up from their nodes.
        Graphic<Image>("Frame", Root.transform, Vector3.zero, new Rect(0f, 0f, 40f, 120f));
        Gauge.LevelScaleNode = LevelScale;
        Gauge.LevelBarImage = Graphic<RawImage>("Level Bar", LevelScale, Vector3.zero, new Rect(0f, 0f, 30f, 110f));
        // The label sits 10 below the frame, the value at 130, just over the frame's 120 height,
        // and the warning icon at 150. Each array holds one element, which Session reads at index
        // 0.
        Gauge.LabelTexts = new[] { Graphic<Text>("Label", Root.transform, new Vector3(0f, -10f, 0f), new Rect(-6f, -8f, 52f, 16f)) };
        Gauge.ValueTexts = new[] { Graphic<Text>("Value", Root.transform, new Vector3(0f, 130f, 0f), new Rect(0f, -8f, 40f, 16f)) };
        Gauge.WarningIcons = new[] { Graphic<RawImage>("Warning", Root.transform, new Vector3(10f, 150f, 0f), new Rect(0f, 0f, 20f, 20f)) };
        return Gauge;
    }

    private RoomGridManager BuildRoomGrid()
    {
        // Machine's two flags are, in order, whether the machine can be switched on and off and
        // whether it needs energy to be active; the chance to start activated and the rates
        // follow. Exit and artifact can be activated only once.
        MachineController Exit = Machine("Exit", "EXIT", "Exit hatch", true, false, 0f, new Rate[0], new Rate[0]);
        Exit.Data.IsExit = true;
        Exit.Data.CanBeActivatedOnlyOnce = true;
        MachineController Artifact = Machine("Artifact", "ARTIFACT", "Alien artifact", true, false, 0f, new Rate[0], new[] { Per(Resource.ToxicGas, 0.1f, "The artifact leaks") });
        Artifact.Data.IsArtifact = true;
        Artifact.Data.CanBeActivatedOnlyOnce = true;
        MachineController Generator = Machine("Generator", "GEN", "Power generator", true, false, 0f, new Rate[0], new[] { Per(Resource.Energy, 1f, "Burns fuel"), Per(Resource.Temperature, 0.05f, "Gives heat") });
        MachineController OxygenGenerator = Machine("Oxygen Generator", "O2 GEN", "Oxygen generator", true, true, 0f, new[] { Per(Resource.Energy, 0.5f, "Runs on power") }, new[] { Per(Resource.Oxygen, 1.2f, "Splits water"), Per(Resource.AirPressure, 0.06f, "Fills the air") });
        // The scrubber lists carbon dioxide and toxic gas as consumptions, which is how removing a
        // gas is expressed with these rates.
        MachineController Scrubber = Machine("Scrubber", "SCRUBBER", "CO2 scrubber", true, true, 0f, new[] { Per(Resource.Energy, 0.4f, "Runs on power"), Per(Resource.CarbonDioxide, 1f, "Filters CO2"), Per(Resource.ToxicGas, 0.3f, "Filters gas") }, new Rate[0]);
        // The radio is the one machine that cannot be switched on and off, and the only one given
        // a chance of 1.
        MachineController Radio = Machine("Radio", "RADIO", "Radio", false, false, 1f, new Rate[0], new[] { Per(Resource.Morale, 0.2f, "Music") });

        // One RoomData instance serves all five Module prefabs, so a change to it reaches each of
        // them; its equipment weights are 3, 3, 2 and 1.
        RoomData Module = Room("Module", App.RoomMetaType.Standard, new[] { Per(Resource.Temperature, 0.03f, "Cold walls") }, new[] { Per(Resource.ToxicGas, 0.02f, "Old pipes") },
            (3f, Generator), (3f, OxygenGenerator), (2f, Scrubber), (1f, Radio));

        RoomGridManager Grid = new GameObject("Room Grid").AddComponent<RoomGridManager>();
        Grid.RootNode = new GameObject("Station").transform;
        // Width 8 and height 4 match numbers written out in RoomPrefab: the 8-wide floor, walls at
        // x ±4 and ladder paths that climb 4. Changing one side means changing the other.
        Grid.RoomWidth = 8f;
        Grid.RoomHeight = 4f;
        Grid.RoomFloorHeight = 0.5f;
        Grid.SizeData = ScriptableObject.CreateInstance<RoomGridData>();
        // Column, row and room counts come as ranges: 4 to 6 columns, 2 to 3 rows and 6 to 9
        // rooms.
        Grid.SizeData.ColumnCountRange = new IntegerRange(4, 6);
        Grid.SizeData.RowCountRange = new IntegerRange(2, 3);
        Grid.SizeData.RoomCountRange = new IntegerRange(6, 9);
        // Entrance and Artifact Room each get their own RoomData, with the exit or the artifact as
        // sole equipment; Module LR has weight 3 against 1 for every other prefab.
        Grid.RoomPrefabs = new[]
        {
            RoomPrefab("Entrance", Room("Entrance", App.RoomMetaType.Entrance, new[] { Per(Resource.AirPressure, 0.05f, "Leaky hatch") }, new Rate[0], (1f, Exit)), ConnectionType.All, 1f),
            RoomPrefab("Artifact Room", Room("Artifact Room", App.RoomMetaType.Artifact, new Rate[0], new Rate[0], (1f, Artifact)), ConnectionType.All, 1f),
            RoomPrefab("Module X", Module, ConnectionType.All, 1f),
            RoomPrefab("Module LR", Module, ConnectionType.LeftRight, 3f),
            RoomPrefab("Module TB", Module, ConnectionType.TopBottom, 1f),
            RoomPrefab("Module LTR", Module, ConnectionType.LeftTopRight, 1f),
            RoomPrefab("Module LBR", Module, ConnectionType.LeftBottomRight, 1f),
        };
        return Grid;
    }

    private MachineController Machine(string Name, string ShortName, string FullName, bool CanBeSwitchedOnOff, bool NeedEnergyToBeActive, float Chance, Rate[] Consumptions, Rate[] Productions)
    {
        MachineData Data = ScriptableObject.CreateInstance<MachineData>();
        Data.name = Name;
        Data.ShortName = ShortName;
        Data.FullName = FullName;
        Data.NeedEnergyToBeActive = NeedEnergyToBeActive;
        Data.CanBeSwitchedOnOff = CanBeSwitchedOnOff;
        Data.ChanceToBeActivatedByDefault = Chance;
        Data.Consumptions = Consumptions;
        Data.Productions = Productions;

        // The object name gets a Machine prefix while the data asset keeps the bare name.
        GameObject Root = Make("Machine " + Name, m_Prefabs, Vector3.zero);
        MachineController Machine = Root.AddComponent<MachineController>();
        Machine.Data = Data;
        Root.AddComponent<SensorDetector>();
        // The trigger box spans y 0 to 2 and z -2 to 0 from the machine's origin, on the same
        // object as its SensorDetector.
        Box(Root, new Vector3(0f, 1f, -1f), new Vector3(0.8f, 2f, 2f), true);
        Make("Light", Root.transform, new Vector3(0f, 2.5f, 0.5f)).AddComponent<Light>();
        return Machine;
    }

    private static RoomData Room(string Name, App.RoomMetaType MetaType, Rate[] Consumptions, Rate[] Productions, params (float Weight, MachineController Machine)[] Equipments)
    {
        RoomData Data = ScriptableObject.CreateInstance<RoomData>();
        Data.ShortName = Name;
        Data.FullName = Name;
        Data.MetaType = MetaType;
        Data.Consumptions = Consumptions;
        Data.Productions = Productions;
        // Each tuple becomes one Equipment entry in call order; with no tuples the array is empty.
        Data.AvailableEquipments = Equipments.Select(Equipment => new RoomData.Equipment { WeightToBePresent = Equipment.Weight, MachinePrefab = Equipment.Machine }).ToArray();
        return Data;
    }

    /// <summary>
    /// Origin at the floor's top in the middle of the cell; the floor covers the front only
    /// (z -2 to 0.4), so ladder paths pass behind it.
    /// </summary>
    private RoomGridManager.RoomPrefab RoomPrefab(string Name, RoomData Data, ConnectionType Connections, float Weight)
    {
        GameObject Root = Make(Name, m_Prefabs, Vector3.zero);
        RoomController Room = Root.AddComponent<RoomController>();
        Room.Data = Data;
        Room.ConnectionType = Connections;
        // A box 0.5 thick centred 0.25 below the origin puts the floor's top exactly at y 0, where
        // characters and explorer spots stand.
        Box(Make("Floor", Root.transform, Vector3.zero), new Vector3(0f, -0.25f, -0.8f), new Vector3(8f, 0.5f, 2.4f), false);

        foreach (ConnectionDirection Side in new[] { ConnectionDirection.Left, ConnectionDirection.Right })
        {
            // Left gives -1 and right +1, mirroring every x offset below.
            float Sign = (Side == ConnectionDirection.Left) ? -1f : 1f;
            if (Connections.Contains(Side))
            {
                // The leaf rises above a character's head but stays under the room above.
                GameObject Leaf = Make("Leaf", Door(Root, Side, new Vector3(3.6f * Sign, 0f, -1f)).transform, new Vector3(0.4f * Sign, 0.725f, 1f));
                // Closed, the 1.45-high leaf box spans y 0 to 1.45; opening lifts it by 2.05 to
                // span 2.05 to 3.5, the wall's top.
                Leaf.AddComponent<DoorAnimator_A>().OpenedDeltaPosition = new Vector3(0f, 2.05f, 0f);
                Box(Leaf, Vector3.zero, new Vector3(0.2f, 1.45f, 4f), false);
            }
            else
            {
                // Without a door the side gets a solid wall 3.5 high and 4 deep, centred at 1.75
                // so it stands on y 0.
                Box(Make("Wall " + Side, Root.transform, new Vector3(4f * Sign, 1.75f, 0f)), Vector3.zero, new Vector3(0.2f, 3.5f, 4f), false);
            }
        }

        foreach (ConnectionDirection Side in new[] { ConnectionDirection.Top, ConnectionDirection.Bottom })
        {
            if (Connections.Contains(Side))
            {
                // Top hatches sit at x +2 and bottom hatches at x -2, each at z -1 like the side
                // doors.
                float Sign = (Side == ConnectionDirection.Top) ? 1f : -1f;
                DoorController Hatch = Door(Root, Side, new Vector3(2f * Sign, 0f, -1f));
                // The top leaf is at y 3.5 and the bottom one at floor level, both 2 behind the
                // hatch; opening slides the leaf 1 along x.
                Make("Leaf", Hatch.transform, new Vector3(0f, Side == ConnectionDirection.Top ? 3.5f : 0f, 2f)).AddComponent<DoorAnimator_A>().OpenedDeltaPosition = new Vector3(1f, 0f, 0f);
                // The points are relative to the hatch. They start 2 behind it, at room z 1 and
                // behind the floor's edge at 0.4, then move 4 up or down to the next row, then
                // forward to the hatch's own z. For a top hatch that is (2, 0.05, 1), (2, 4.05,
                // 1), (2, 4.05, -1) in room space. The 0.05 lift keeps each point just above a
                // floor top.
                Transform[] Path = new[] { new Vector3(0f, 0.05f, 2f), new Vector3(0f, 4f * Sign + 0.05f, 2f), new Vector3(0f, 4f * Sign + 0.05f, 0f) }
                    .Select((Point, Index) => Make("Path " + Index, Hatch.transform, Point).transform).ToArray();
                if (Side == ConnectionDirection.Top)
                {
                    Hatch.PathUpward = Path;
                }
                else
                {
                    Hatch.PathDownward = Path;
                }
            }
        }

        // The mask stands at z -2, the floor's front edge, centred at the wall's mid-height of
        // 1.75, with a near-black material.
        GameObject Mask = Make("Mask", Root.transform, new Vector3(0f, 1.75f, -2f));
        Mask.AddComponent<Renderer>().materials = new[] { new Material(Shader.Find("Standard")) { color = new Color(0.05f, 0.05f, 0.1f, 1f) } };
        Room.MasksForDiscoveringAnimation = new[] { Mask.transform };
        // Two explorer spots stand on the floor top, one unit either side of the centre.
        Room.ExplorerTargets = new[] { -1f, 1f }.Select(X => Make("Explorer Spot", Root.transform, new Vector3(X, 0f, 0f)).transform).ToArray();
        return new RoomGridManager.RoomPrefab { Prefab = Room, WeightToBeSelected = Weight };
    }

    private static DoorController Door(GameObject Room, ConnectionDirection Direction, Vector3 Position)
    {
        GameObject Root = Make("Door " + Direction, Room.transform, Position);
        DoorController Door = Root.AddComponent<DoorController>();
        Door.Direction = Direction;
        // Each door's opening time is given as the range 1 to 2.
        Door.OpeningDurationRange = new FloatRange(1f, 2f);
        Root.AddComponent<SensorDetector>();
        // The trigger box covers y 0 to 2 around the door's position, the same height as a
        // machine's trigger.
        Box(Root, new Vector3(0f, 1f, 0f), new Vector3(0.4f, 2f, 2f), true);
        return Door;
    }

    private AnyCharacterController BuildCharacter(string Name, float Speed, bool IsPlayer)
    {
        GameObject Root = Make(Name, m_Prefabs, Vector3.zero);
        CharacterController Body = Root.AddComponent<CharacterController>();
        // Height is left at its default of 2, so with a centre at y 1 the body spans y 0 to 2 from
        // the object's position, with the feet on the floor top.
        Body.center = new Vector3(0f, 1f, 0f);
        Body.radius = 0.4f;
        AnyCharacterController Character = Root.AddComponent<AnyCharacterController>();
        Character.MotionSpeed = Speed;
        Character.TurnSpeed = 360f;
        Character.AllowToStickZaxis = IsPlayer;
        if (IsPlayer)
        {
            // Session tells the player from explorers by this SensorEmitter; the head node 1.6
            // above the feet becomes the camera target.
            Root.AddComponent<SensorEmitter>();
            Root.AddComponent<CameraTarget>().TargetNode = Make("Head", Root.transform, new Vector3(0f, 1.6f, 0f)).transform;
        }
        return Character;
    }

    private static ResourceData Data(Resource Resource, string ShortName, string FullName, Color Color, float Minimum, float Maximum, FloatRange BestZone, FloatRange DeadZone, FloatRange InitialValue)
    {
        ResourceData Data = ScriptableObject.CreateInstance<ResourceData>();
        Data.Resource = Resource;
        Data.ShortName = ShortName;
        Data.FullName = FullName;
        Data.GaugeLevelColor = Color;
        // Minimum and maximum become one Bounds range; the zones and the initial value arrive as
        // ranges already.
        Data.Bounds = new FloatRange(Minimum, Maximum);
        Data.BestZone = BestZone;
        Data.DeadZone = DeadZone;
        Data.InitialValue = InitialValue;
        return Data;
    }

    private static Rate Per(Resource Resource, float PerSecond, string Explanation)
    {
        // Both ends of the range get the same value, so Per(Oxygen, 0.4, ...) gives the range 0.4
        // to 0.4 per second.
        return new Rate { Resource = Resource, IncrementPerSecond = new FloatRange(PerSecond, PerSecond), Explanation = Explanation };
    }

    internal static GameObject Make(string Name, Transform Parent, Vector3 Position, params Type[] Components)
    {
        GameObject Object = new GameObject(Name, Components);
        // With no component types the object has only its Transform. Passing false keeps the local
        // transform, and localPosition then places the object relative to its parent. A null
        // parent leaves it at the scene root.
        Object.transform.SetParent(Parent, false);
        Object.transform.localPosition = Position;
        return Object;
    }

    internal static T Graphic<T>(string Name, Transform Parent, Vector3 Position, Rect Rect) where T : Graphic
    {
        GameObject Object = Make(Name, Parent, Position, typeof(RectTransform));
        // The RectTransform comes from Make's component list, so GetComponent finds it before the
        // graphic is added; the Rect is relative to Position.
        Object.GetComponent<RectTransform>().rect = Rect;
        return Object.AddComponent<T>();
    }

    private static void Box(GameObject Object, Vector3 Center, Vector3 Size, bool IsTrigger)
    {
        // Center and size are in the object's local space; a trigger box is skipped by
        // CharacterController.Move, while a solid one stops it.
        BoxCollider Box = Object.AddComponent<BoxCollider>();
        Box.center = Center;
        Box.size = Size;
        Box.isTrigger = IsTrigger;
    }
}
