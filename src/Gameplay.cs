/*
 * Runs one mission of a station-exploration game: Unity lifecycle methods wire events, build the
 * resource gauges, start the room grid, and then, each frame, read input, carry out a pending
 * action and apply resource changes. Sensor enter and exit events set m_PendingAction and the
 * action panel message. Pressing Action #1 in Update consumes that action, marks the player busy,
 * and chains delayed tasks that give control back. Mission state moves to SearchingArtifact once
 * the grid is ready, to ExitingStation when an artifact is activated, and to SuccessfulMission
 * when the exit machine is activated; it moves to FailedMission when a survival resource dies, and
 * both of those outcomes load another scene. LateUpdate keeps a trail of the rooms the player has
 * walked through and moves explorer characters along it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Gameplay : MonoBehaviour {
	/// <summary>
	/// Mission stages in the order the code advances them; ExecuteNextScene treats every value
	/// other than the last two as an aborted mission.
	/// </summary>
	public enum MissionState { ApprochingStation, SearchingArtifact, ExitingStation, SuccessfulMission, FailedMission }

	public delegate void GameplayEventMethod(Gameplay Gameplay);

	public Text StatusBarText;
	public Graphic ResourceGaugePanel;
	public Graphic ExplorerTeamPanel;
	public ActionPanelManager ActionPanel;
	public ActionPanelSettings SettingsForActionPanel;
	/// <summary>
	/// Extra gap added to the measured gauge width to get the distance between neighbouring gauges.
	/// </summary>
	public float GaugeSpacing;
	public GaugeController GaugePrefab;
	public SurvivalSystemController SurvivalSystem;
	public ExplorerTeamController ExplorerTeam;
	public RoomGridManager RoomGrid;
	public AnyCharacterController PlayerCharacterPrefab;
	/// <summary>
	/// Depth offset along Vector3.forward that is added to room positions wherever characters are
	/// placed or routed, so they stand on the same plane.
	/// </summary>
	public float ZaxisForPlayerCharacter;
	public PlayerCameraController PlayerCamera;
	/// <summary>
	/// Multiplies only the scroll wheel zoom; the Vertical axis fallback in Update is not scaled by
	/// it.
	/// </summary>
	public float ScrollWheelSensitivity;
	 public AnyCharacterController ExplorerCharacterPrefab;
	/// <summary>
	/// Keyed by resource alone, so a resource listed by both systems gets one gauge, the one
	/// created first on the survival panel.
	/// </summary>
	private Dictionary<App.Resource, GaugeController>	m_ResourceGauges;
	/// <summary>
	/// Per-frame totals that Update resets to zero and then passes to the explorer team, the rooms
	/// and the machines before applying them.
	/// </summary>
	private Dictionary<App.Resource, float> m_ResourceValueIncrements;
	private AnyCharacterController m_PlayerCharacter;
	/// <summary>
	/// While true, Update stops copying the Horizontal axis into the player's MotionThrottle and
	/// ignores nothing else.
	/// </summary>
	private bool m_PlayerCharacterIsCurrentlyBusy;
	/// <summary>
	/// Never null: PendingAction.None stands for no offer. Sensor enter sets it, sensor exit clears
	/// it, and Action #1 consumes it.
	/// </summary>
	private PendingAction m_PendingAction;
	private Tools.DelayedTaskManager m_DelayedTaskManager;
	private MissionState m_CurrentMissionState;
	/// <summary>
	/// Parallel to m_ExplorerRooms: entry i of that list is the room explorer i occupies or is
	/// walking to, so both lists must grow and shrink together.
	/// </summary>
	private List<AnyCharacterController> m_ExplorerCharacters;
	private List<RoomController> m_ExplorerRooms;
	/// <summary>
	/// Ordered trail of rooms the player has passed through; LateUpdate appends new rooms and cuts
	/// everything after a room the player returns to.
	/// </summary>
	private List<RoomController> m_ArianeString;
	
	public MissionState CurrentMissionState {
		get {
			return m_CurrentMissionState;
		}
	}




	/// <summary>
	/// Destroys any earlier gauges, lays one gauge per resource on each panel, fills the status
	/// bar, then subscribes to both systems so later value and state changes refresh the display.
	/// </summary>
	public void InitializeUI() {
		if(m_ResourceGauges != null) {
					foreach(GaugeController Gauge in m_ResourceGauges.Values) { UnityEngine.Object.Destroy(Gauge.gameObject); }
		}

		// The gauge width is the width of one rect that encloses every Graphic in the prefab. For
		// example, child rects (0,0)-(10,5) and (-2,0)-(8,5) combine to (-2,0)-(10,5), so the width
		// is 12.
		float InitialSpace = GaugePrefab.GetComponentsInChildren<Graphic>().Select(Element => Element.rectTransform.rect).Aggregate((R1, R2) => Rect.MinMaxRect(Mathf.Min(R1.min.x, R2.min.x), Mathf.Min(R1.min.y, R2.min.y), Mathf.Max(R1.max.x, R2.max.x), Mathf.Max(R1.max.y, R2.max.y))).width;

		m_ResourceGauges = new Dictionary<App.Resource, GaugeController>();

		// Pass 0 fills the survival panel and pass 1 fills the explorer team panel.
		for(int PanelIndex = 0 ; PanelIndex < 2 ; ++PanelIndex) {
			Graphic Panel = (PanelIndex == 0 ? ResourceGaugePanel : ExplorerTeamPanel);
			int ResourceCount = (PanelIndex == 0 ? SurvivalSystem.Data.Resources.Length : ExplorerTeam.Data.Resources.Length);

			float PanelWidth = Panel.rectTransform.rect.width;
			float PanelHeight = Panel.rectTransform.rect.height;
			float Spacing = InitialSpace + GaugeSpacing;
			// Survival gauges extend to the left of the panel origin and explorer gauges to the
			// right. With InitialSpace 12, GaugeSpacing 4 and 3 resources, Spacing is 16, so
			// survival gauges sit at -36, -20 and -4 and explorer gauges at 12, 28 and 44.
			float X0 = (PanelIndex == 0 ? (InitialSpace - (Spacing * ResourceCount)) : InitialSpace);
			float Y0 = (-PanelHeight * 0.5f);

			for(int ResourceIndex = 0 ; ResourceIndex < ResourceCount ; ++ResourceIndex) {
				App.Resource Resource = (PanelIndex == 0 ? SurvivalSystem.Data.Resources[ResourceIndex].Resource : ExplorerTeam.Data.Resources[ResourceIndex].Resource);
				GaugeController Gauge;

				// A resource already given a gauge is skipped, but X0 still advances below, so its
				// slot on this panel stays empty.
				if(!m_ResourceGauges.TryGetValue(Resource, out Gauge)) {
					Gauge = UnityEngine.Object.Instantiate(GaugePrefab, Panel.transform).GetComponent<GaugeController>();
					Gauge.transform.localPosition = new Vector3(X0, Y0, 0.0F);
					// Each gauge receives its resource data and current value from the system that
					// owns that panel.
					if(PanelIndex == 0) { Gauge.Initialize(SurvivalSystem.Data.Resources[ResourceIndex], SurvivalSystem[ResourceIndex]); } else { Gauge.Initialize(ExplorerTeam.Data.Resources[ResourceIndex], ExplorerTeam[ResourceIndex]); }

					m_ResourceGauges.Add(Resource, Gauge);
				}

				X0 += Spacing;
			}
		}

		UpdateStatusBar();

		SurvivalSystem.OnResourceValueChanged += ((Resource, PreviousValue, NewValue) => { UpdateResourceDisplay(Resource, true); });
		SurvivalSystem.OnResourceStateChanged += ((Resource, PreviousState, NewState) => {
			// Any survival resource reaching Dead ends the mission immediately with the Game Over
			// scene.
			if(NewState == App.ResourceState.Dead) {
				m_CurrentMissionState = MissionState.FailedMission;
				ExecuteNextScene();
			} else switch(NewState) {
			// Only a return to Good clears the warning; other states keep the level that
			// UpdateResourceDisplay computed from the value.
			case App.ResourceState.Good: {
					GaugeController Gauge;
					if(m_ResourceGauges.TryGetValue(Resource, out Gauge)) { Gauge.WarningLevel = 0.0F; }
				}

				break;
			}
		});

		ExplorerTeam.OnResourceValueChanged += ((Resource, PreviousValue, NewValue) => { UpdateResourceDisplay(Resource, false); });
		ExplorerTeam.OnResourceStateChanged += ((Resource, PreviousState, NewState) => {});
	}




	/// <summary>
	/// The setter acts only on a real change. Becoming busy also zeroes the throttle, because
	/// Update stops overwriting it and the character would otherwise keep its last speed.
	/// </summary>
	private bool PlayerCharacterIsCurrentlyBusy {
		set {
			if(m_PlayerCharacterIsCurrentlyBusy != value) {
				m_PlayerCharacterIsCurrentlyBusy = value;

				if(m_PlayerCharacterIsCurrentlyBusy && m_PlayerCharacter != null) {
					m_PlayerCharacter.MotionThrottle = 0.0F;
				}
			}
		}

		get {
			return m_PlayerCharacterIsCurrentlyBusy;
		}
	}




	/// <summary>
	/// Reads the value and warning level from whichever system raised the change, looked up by
	/// index in that system. An index below zero skips the gauge but still refreshes the status
	/// bar.
	/// </summary>
	private void UpdateResourceDisplay(App.Resource Resource, bool ForSurvivalSystem) {
		int ResourceIndex = (ForSurvivalSystem ? SurvivalSystem.GetResourceIndex(Resource) : ExplorerTeam.GetResourceIndex(Resource));

		if(ResourceIndex >= 0) {
			GaugeController Gauge;
			if(m_ResourceGauges.TryGetValue(Resource, out Gauge)) {
				Gauge.Value = ForSurvivalSystem ? SurvivalSystem[ResourceIndex] : ExplorerTeam[ResourceIndex];
				Gauge.WarningLevel = ForSurvivalSystem ? SurvivalSystem.Data.Resources[ResourceIndex].GetWarningLevel(SurvivalSystem[ResourceIndex]) : ExplorerTeam.Data.Resources[ResourceIndex].GetWarningLevel(ExplorerTeam[ResourceIndex]);
			}
		}

		UpdateStatusBar();
	}




	/// <summary>
	/// Builds one line with explorer team values first and then survival values, joined by " | "
	/// and rounded to whole numbers, for example "A : 3 | B : 42".
	/// </summary>
	private void UpdateStatusBar() {
		StringBuilder Text = new StringBuilder();

		for(int ResourceIndex = 0, ResourceCount = ExplorerTeam.Data.Resources.Length ; ResourceIndex < ResourceCount ; ++ResourceIndex) {
			if(Text.Length != 0) { Text.Append(" | "); }

			Text.AppendFormat("{0} : {1:0}", ExplorerTeam.Data.Resources[ResourceIndex].ShortName, ExplorerTeam[ResourceIndex]);
		}

		for(int ResourceIndex = 0, ResourceCount = SurvivalSystem.Data.Resources.Length ; ResourceIndex < ResourceCount ; ++ResourceIndex) {
			if(Text.Length != 0) { Text.Append(" | "); }

			Text.AppendFormat("{0} : {1:0}", SurvivalSystem.Data.Resources[ResourceIndex].ShortName, SurvivalSystem[ResourceIndex]);
		}

		StatusBarText.text = Text.ToString();
	}




	/// <summary>
	/// Clears any previous grid and resets survival resources before CreateGrid. The rest of the
	/// setup runs from the OnGridReady handler attached in Awake.
	/// </summary>
	private void StartMission() {
		RoomGrid.DestroyGrid();
		SurvivalSystem.ResetResources();

		ActionPanel.DisplayMessage(SettingsForActionPanel.ExecutingActionColor, "Searching for a submarine station to explore...");

		m_CurrentMissionState = MissionState.ApprochingStation;

		RoomGrid.CreateGrid();
	}




	/// <summary>
	/// Tears down the player, explorers, trail lists and grid, and detaches the camera so it holds
	/// no destroyed target.
	/// </summary>
	private void EndMission() {
		PlayerCamera.Unstick();
		PlayerCamera.Target = null;

		if(m_PlayerCharacter != null) {
			Destroy(m_PlayerCharacter.gameObject);
			m_PlayerCharacter = null;
			// The character reference is already null here, so the setter only records the busy
			// flag.
			PlayerCharacterIsCurrentlyBusy = true;
		}

		foreach(AnyCharacterController ExplorerCharacter in m_ExplorerCharacters) {
			Destroy(ExplorerCharacter.gameObject);
		}

		m_ExplorerCharacters.Clear();
		m_ExplorerRooms.Clear();
		m_ArianeString.Clear();

		RoomGrid.DestroyGrid();
	}




	/// <summary>
	/// Writes the busy field directly and zeroes the throttle by hand, which needs
	/// m_PlayerCharacter to exist. It then picks the scene from the mission state, and any state
	/// other than success or failure loads "Aborted".
	/// </summary>
	private void ExecuteNextScene() {
		m_PlayerCharacterIsCurrentlyBusy = true;
		m_PlayerCharacter.MotionThrottle = 0.0F;

		if(m_CurrentMissionState == MissionState.SuccessfulMission) {

			SceneManager.LoadScene("Success");

		} else if(m_CurrentMissionState == MissionState.FailedMission) {

			SceneManager.LoadScene("Game Over");

		} else {

			SceneManager.LoadScene("Aborted");
		}
	}




	/// <summary>
	/// Spawns one explorer in room 0 and returns false when the explorer count is at its maximum,
	/// room 0 does not exist, or the count increase is refused.
	/// </summary>
	private bool GenerateNewExplorerCharacter() {
		ResourceData ExplorerCountData = ExplorerTeam.Data.Resources.FirstOrDefault(Resource => (Resource.Resource == App.Resource.ExplorerCount));

		if(m_ExplorerCharacters.Count == (int) ExplorerCountData.Bounds.Maximum) { return false; }

		RoomController StartingRoom = RoomGrid.GetRoom(0);
		if(StartingRoom == null) { return false; }

		// The count resource is raised only when every counted explorer already has a character.
		// For example, with a count of 2 and 2 characters it asks to go to 3, while with a count
		// of 3 and 2 characters it spawns without raising the count.
		if(m_ExplorerCharacters.Count == (int) ExplorerTeam[App.Resource.ExplorerCount]) {
			if(!ExplorerTeam.UpdateResource(App.Resource.ExplorerCount, +1.0F)) { return false; }
		}

		AnyCharacterController ExplorerCharacter = Instantiate(ExplorerCharacterPrefab).GetComponent<AnyCharacterController>();

		// Starts at room 0's position pushed onto the character plane, with a random yaw so
		// explorers do not all face the same way.
		ExplorerCharacter.transform.position = StartingRoom.transform.position + Vector3.forward * ZaxisForPlayerCharacter;
		ExplorerCharacter.transform.eulerAngles = new Vector3(0.0F, UnityEngine.Random.Range(0.0F, 360.0F), 0.0F);
		ExplorerCharacter.gameObject.SetActive(true);

		// Both lists grow together so their indices stay aligned.
		m_ExplorerCharacters.Add(ExplorerCharacter);
		m_ExplorerRooms.Add(StartingRoom);

		return true;
	}




	/// <summary>
	/// Runs before Start, so the OnGridReady handler is already attached when StartMission calls
	/// CreateGrid.
	/// </summary>
	private void Awake() {
		
		// Mission initialization
		m_CurrentMissionState = MissionState.ApprochingStation;
		m_DelayedTaskManager = new Tools.DelayedTaskManager(this);
		m_PendingAction = PendingAction.None;
		PlayerCharacterIsCurrentlyBusy = false;
		m_ResourceGauges = null;

		m_ResourceValueIncrements = new Dictionary<App.Resource, float>();
		// Every resource gets a key up front, so Update can index and reset the dictionary without
		// missing keys.
		foreach(App.Resource Resource in App.AllResources) { m_ResourceValueIncrements.Add(Resource, 0.0F); }

		m_PlayerCharacter = null;
		m_ExplorerCharacters = new List<AnyCharacterController>();
		m_ExplorerRooms = new List<RoomController>();
		m_ArianeString = new List<RoomController>();

		// Scene initialization
		PlayerCharacterIsCurrentlyBusy = true;

		RoomGrid.OnGridReady += ((grid) => {
			ActionPanel.DisplayMessage(SettingsForActionPanel.SuccessfulActionColor, "A submarine station is found. Time to start to explore...");

			// Waits 2 seconds after the "found" message, then reveals room 0 at once, spawns the
			// player slightly above it on the character plane, and points the camera at it.
			m_DelayedTaskManager.Start(2.0F, () => {
				m_CurrentMissionState = MissionState.SearchingArtifact;
				ActionPanel.Hide();

				RoomGrid.GetRoom(0).Discover(0.0F);

				m_PlayerCharacter = Instantiate(PlayerCharacterPrefab).GetComponent<AnyCharacterController>();
				m_PlayerCharacter.transform.position = RoomGrid.GetRoom(0).transform.position + (Vector3.up * 0.05F) + (Vector3.forward * ZaxisForPlayerCharacter);
				m_PlayerCharacter.gameObject.SetActive(true);
				m_PlayerCharacter.StickTo(ZaxisForPlayerCharacter);

				PlayerCamera.Target = CameraTarget.GetTarget(m_PlayerCharacter);
				PlayerCamera.StickTo(RoomGrid.GetRoom(0).transform.position.x);

				PlayerCharacterIsCurrentlyBusy = false;
			});
		});

		// These are static events, so OnDestroy must detach the same handlers or they would keep
		// firing on a destroyed component.
		SensorDetector.OnAnyEnter += SensorDetector_OnAnyEnter;
		SensorDetector.OnAnyExit += SensorDetector_OnAnyExit;
	}




	/// <summary>
	/// Background colors for the four kinds of action panel message.
	/// </summary>
	[Serializable]
	public class ActionPanelSettings {
		public Color PendingActionColor;
		public Color ExecutingActionColor;
		public Color SuccessfulActionColor;
		public Color FailedActionColor;
	}




	/// <summary>
	/// m_Root is the parent of BackgroundImage. Initialize must run before DisplayMessage or Hide,
	/// which Start ensures.
	/// </summary>
	[Serializable]
	public class ActionPanelManager {
		private Transform m_Root;
		public Image BackgroundImage;
		public Text MessageText;

		public void Initialize() {
			m_Root = BackgroundImage.transform.parent;
			m_Root.gameObject.SetActive(false);
		}




		/// <summary>
		/// Text always goes through string.Format, so literal braces in a message would have to be
		/// doubled. For example, "Are you switching {0} this machine ?" with "off" becomes "Are you
		/// switching off this machine ?".
		/// </summary>
		public void DisplayMessage(Color BackgroundColor, string Text, params object[] Arguments) {
			BackgroundImage.color = BackgroundColor;
			MessageText.text = string.Format(Text, Arguments);
			m_Root.gameObject.SetActive(true);
		}




		public void Hide() {
			m_Root.gameObject.SetActive(false);
		}
	}




	public enum PendingActionType { None, OpenDoorWithSuccess, OpenDoorWithFailure, UseLadderUpward, UseLadderDownward, SwitchMachineOnOff }
	/// <summary>
	/// Immutable pair of an action kind and its context object; the shared s_None instance stands
	/// for no pending action.
	/// </summary>
	public class PendingAction {
		private static PendingAction s_None = new PendingAction(PendingActionType.None, null);

		public PendingAction(PendingActionType Type, object Context) {
			this.Type = Type;
			this.Context = Context;
		}




		public static PendingAction None { get { return s_None; } }
		public PendingActionType Type { get; private set; }
		public object Context { get; private set; }
		/// <summary>
		/// Returns default(T), which is null for the context classes, when the stored context is
		/// not a T.
		/// </summary>
		public T GetContext<T>() { return ((Context is T) ? (T) Context : default(T)); }
	}




	/// <summary>
	/// For a door that cannot be opened, TargetRoom and TargetDoor are null and only the source
	/// side is used.
	/// </summary>
	public class OpenDoorContext {
		public OpenDoorContext(SensorEmitter Emitter, SensorDetector Detector, RoomController SourceRoom, DoorController SourceDoor, RoomController TargetRoom, DoorController TargetDoor) {
			this.Emitter = Emitter;
			this.Detector = Detector;
			this.SourceRoom = SourceRoom;
			this.SourceDoor = SourceDoor;
			this.TargetRoom = TargetRoom;
			this.TargetDoor = TargetDoor;
		}

		public SensorEmitter Emitter { get; private set; }
		public SensorDetector Detector { get; private set; }
		public RoomController SourceRoom { get; private set; }
		public DoorController SourceDoor { get; private set; }
		public RoomController TargetRoom { get; private set; }
		public DoorController TargetDoor { get; private set; }
	}




	/// <summary>
	/// Path holds the ladder waypoints that FollowPath walks through.
	/// </summary>
	public class UseLadderContext {
		public UseLadderContext(Transform[] Path) {
			this.Path = Path;
		}

		public Transform[] Path { get; private set; }
	}




	public class SwitchMachineContext {
		public SwitchMachineContext(RoomController Room, MachineController Machine) {
			this.Room = Room;
			this.Machine = Machine;
		}

		public RoomController Room { get; private set; }
		public MachineController Machine { get; private set; }
	}
	




	/// <summary>
	/// Detaches the static sensor handlers and disposes the delayed task manager when the component
	/// goes away.
	/// </summary>
	private void OnDestroy() {
		m_DelayedTaskManager.Dispose();
		SensorDetector.OnAnyEnter -= SensorDetector_OnAnyEnter;
		SensorDetector.OnAnyExit -= SensorDetector_OnAnyExit;
	}




	/// <summary>
	/// Turns a sensor contact into a pending action and a prompt. A closed door becomes an open
	/// offer, an open or opening top or bottom door becomes a ladder offer, and a switchable
	/// machine becomes an activation offer if its conditions hold.
	/// </summary>
	private void SensorDetector_OnAnyEnter(SensorEmitter Emitter, SensorDetector Detector) {
		Debug.LogFormat("Sensor detection : {0} enters {1}", Emitter.name, Detector.name);

		DoorController Door = Detector.GetComponent<DoorController>();

		if(Door != null) {
			if(!Door.IsOpened && !Door.IsOpening) {
				RoomController SourceRoom = RoomGrid.GetRoom(Door.transform.position);

				if(SourceRoom != null) {
					// The door opens with success only when a neighbour room lies in the door's
					// direction and has a door in the matching direction; otherwise the failure
					// variant is offered.
					RoomController TargetRoom = RoomGrid.GetNeighborRoom(SourceRoom, Door.Direction);
					bool RequestDoorOpening = false;

					if(TargetRoom != null) {
						App.ConnectionDirection Direction = App.GetCompatible(Door.Direction);
						// The true argument includes inactive doors in the search.
						DoorController TargetDoor = TargetRoom.GetComponentsInChildren<DoorController>(true).FirstOrDefault(AnyDoor => (AnyDoor.Direction == Direction));

						if(TargetDoor != null) {
							RequestDoorOpening = true;
							ActionPanel.DisplayMessage(SettingsForActionPanel.PendingActionColor, "Are you going to try to open the door now ? Press [Action #1] to proceed.");
							m_PendingAction = new PendingAction(PendingActionType.OpenDoorWithSuccess, new OpenDoorContext(Emitter, Detector, SourceRoom, Door, TargetRoom, TargetDoor));
						}
					}

					if(!RequestDoorOpening) {
						// The prompt matches the success case except for its final mark, so the
						// player cannot tell beforehand whether the door will open.
						ActionPanel.DisplayMessage(SettingsForActionPanel.PendingActionColor, "Are you going to try to open the door now ? Press [Action #1] to proceed !");
						m_PendingAction = new PendingAction(PendingActionType.OpenDoorWithFailure, new OpenDoorContext(Emitter, Detector, SourceRoom, Door, null, null));
					}
				}

			} else {
				// Side doors that are already open produce no prompt and do not change
				// m_PendingAction.
				switch(Door.Direction) {
				case App.ConnectionDirection.Top:
					ActionPanel.DisplayMessage(SettingsForActionPanel.PendingActionColor, "Are you using ladder to go upward ? Press [Action #1] to proceed.");
					m_PendingAction = new PendingAction(PendingActionType.UseLadderUpward, new UseLadderContext(Door.PathUpward));
					break;

				case App.ConnectionDirection.Bottom:
					ActionPanel.DisplayMessage(SettingsForActionPanel.PendingActionColor, "Are you using ladder to go downward ? Press [Action #1] to proceed.");
					m_PendingAction = new PendingAction(PendingActionType.UseLadderDownward, new UseLadderContext(Door.PathDownward));
					break;
				}
			}

		} else {
			MachineController Machine = Detector.GetComponent<MachineController>();

			if(Machine != null) {
				if(Machine.Data.CanBeSwitchedOnOff) {
					RoomController Room = RoomGrid.GetRoom(Machine.transform.position);

					if(Room != null) {
						// A machine that needs energy is refused only when energy is exactly zero.
						if(Machine.Data.NeedEnergyToBeActive && SurvivalSystem[App.Resource.Energy] == 0.0F) {
							ActionPanel.DisplayMessage(SettingsForActionPanel.FailedActionColor, "Sorry, not enough energy to use this machine !");

						} else {
							if(Machine.Data.CanBeActivatedOnlyOnce) {
								if(Machine.IsActivated) {
									ActionPanel.DisplayMessage(SettingsForActionPanel.FailedActionColor, "{0} is already activated, it's impossible to undo it !", Machine.Data.ShortName);

								} else { 
									bool Conditions = false;

									// One-time machines have gates: an artifact only while
									// searching, an exit only while exiting, others always. When
									// the gate fails, no prompt is shown.
									if(Machine.Data.IsArtifact) {
										if(m_CurrentMissionState == MissionState.SearchingArtifact) { Conditions = true; }

									} else if(Machine.Data.IsExit) {
										if(m_CurrentMissionState == MissionState.ExitingStation) { Conditions = true; }

									} else {
										Conditions = true;
									}

									if(Conditions) {
										ActionPanel.DisplayMessage(SettingsForActionPanel.PendingActionColor, "Are you sure to activate this machine ? Press [Action #1] to proceed.");
										m_PendingAction = new PendingAction(PendingActionType.SwitchMachineOnOff, new SwitchMachineContext(Room, Machine));
									}
								}

							} else {
								ActionPanel.DisplayMessage(SettingsForActionPanel.PendingActionColor, "Are you switching {0} this machine ? Press [Action #1] to proceed.", Machine.IsActivated ? "off" : "on");
								m_PendingAction = new PendingAction(PendingActionType.SwitchMachineOnOff, new SwitchMachineContext(Room, Machine));
							}
						}
					}
				}
			}
		}
	}




	/// <summary>
	/// Any exit clears the panel and the pending action, even when the player is still inside
	/// another sensor.
	/// </summary>
	private void SensorDetector_OnAnyExit(SensorEmitter Emitter, SensorDetector Detector) {
		Debug.LogFormat("Sensor detection : {0} exits {1}", Emitter.name, Detector.name);

		ActionPanel.Hide();
		m_PendingAction = PendingAction.None;
	}




	/// <summary>
	/// The panel root must be set before InitializeUI and StartMission can show messages.
	/// </summary>
	private void Start() {
		ActionPanel.Initialize();
		InitializeUI();

		StartMission();
	}




	private void Update() {
		if(m_PlayerCharacter != null) {

			// Scroll input takes priority and is scaled by ScrollWheelSensitivity; without it, the
			// Vertical axis zooms at unit rate. Both are subtracted, so a positive axis reduces
			// Zoom.
			float ZoomAxis = Input.GetAxis("Mouse ScrollWheel");

			if(ZoomAxis != 0.0F) {
				PlayerCamera.Zoom -= ZoomAxis * Time.deltaTime * ScrollWheelSensitivity;

			} else {
				ZoomAxis = Input.GetAxis("Vertical");
				PlayerCamera.Zoom -= ZoomAxis * Time.deltaTime;
			}


			if(!PlayerCharacterIsCurrentlyBusy) {
				m_PlayerCharacter.MotionThrottle = Input.GetAxis("Horizontal");
			}



			// Each branch reads its context, then resets m_PendingAction to None, so further
			// presses do nothing until a sensor sets a new offer.
			if(Input.GetButtonDown("Action #1")) {
				switch(m_PendingAction.Type) {
				case PendingActionType.OpenDoorWithSuccess: {
					PlayerCharacterIsCurrentlyBusy = true;

					OpenDoorContext Context = m_PendingAction.GetContext<OpenDoorContext>();
					m_PendingAction = PendingAction.None;

					// The target room is revealed over the same duration the door takes to open,
					// and the target door copies that duration so both doors finish together.
					Context.TargetRoom.Discover(Context.SourceDoor.OpeningDuration);

					Context.TargetDoor.OpeningDuration = Context.SourceDoor.OpeningDuration;
					Context.SourceDoor.Open();
					Context.TargetDoor.Open();

					ActionPanel.DisplayMessage(SettingsForActionPanel.ExecutingActionColor, "I am trying to open this door...");

					m_DelayedTaskManager.Start(Context.SourceDoor.OpeningDuration, () => {
						ActionPanel.DisplayMessage(SettingsForActionPanel.SuccessfulActionColor, "It's done !");

						m_DelayedTaskManager.Start(0.8F, () => {
							PlayerCharacterIsCurrentlyBusy = false;

							// A top or bottom door that is now open makes the player a ladder
							// candidate, so the enter handler runs again to show the ladder
							// prompt. Side doors just hide the panel.
							if((Context.SourceDoor.Direction == App.ConnectionDirection.Top) || (Context.SourceDoor.Direction == App.ConnectionDirection.Bottom)) {
								// Restore ladder action panel message
								SensorDetector_OnAnyEnter(Context.Emitter, Context.Detector);
							} else {
								ActionPanel.Hide();
							}
						});
					});
				}
					break;

				case PendingActionType.OpenDoorWithFailure: {
					PlayerCharacterIsCurrentlyBusy = true;

					OpenDoorContext Context = m_PendingAction.GetContext<OpenDoorContext>();
					m_PendingAction = PendingAction.None;

					ActionPanel.DisplayMessage(SettingsForActionPanel.ExecutingActionColor, "I am trying to open this door...");

					// Fakes the same wait as a real opening, then shows the failure message for
					// 1.5 seconds before giving control back.
					m_DelayedTaskManager.Start(Context.SourceDoor.OpeningDuration, () => {
						ActionPanel.DisplayMessage(SettingsForActionPanel.FailedActionColor, "Sorry, but this door doesn't seem to be open !");

						m_DelayedTaskManager.Start(1.5F, () => {
							ActionPanel.Hide();
							PlayerCharacterIsCurrentlyBusy = false;
						});
					});
				}
					break;

				case PendingActionType.UseLadderUpward: {
					PlayerCharacterIsCurrentlyBusy = true;

					UseLadderContext Context = m_PendingAction.GetContext<UseLadderContext>();
					m_PendingAction = PendingAction.None;

					ActionPanel.DisplayMessage(SettingsForActionPanel.ExecutingActionColor, "I am using ladder to go upward...");

					// The success message appears only when FollowPath reports arrival at the end
					// of the ladder path.
					m_PlayerCharacter.FollowPath(Context.Path, () => {
						ActionPanel.DisplayMessage(SettingsForActionPanel.SuccessfulActionColor, "It's done !");

						m_DelayedTaskManager.Start(0.8F, () => {
							ActionPanel.Hide();
							PlayerCharacterIsCurrentlyBusy = false;
						});
					});
				}
					break;

				case PendingActionType.UseLadderDownward: {
					PlayerCharacterIsCurrentlyBusy = true;

					UseLadderContext Context = m_PendingAction.GetContext<UseLadderContext>();
					m_PendingAction = PendingAction.None;

					ActionPanel.DisplayMessage(SettingsForActionPanel.ExecutingActionColor, "I am using ladder to go downward...");

					m_PlayerCharacter.FollowPath(Context.Path, () => {
						ActionPanel.DisplayMessage(SettingsForActionPanel.SuccessfulActionColor, "It's done !");

						m_DelayedTaskManager.Start(0.8F, () => {
							ActionPanel.Hide();
							PlayerCharacterIsCurrentlyBusy = false;
						});
					});
				}
					break;

				case PendingActionType.SwitchMachineOnOff: {
					PlayerCharacterIsCurrentlyBusy = true;

					SwitchMachineContext Context = m_PendingAction.GetContext<SwitchMachineContext>();
					m_PendingAction = PendingAction.None;

					if(Context.Machine.Data.CanBeActivatedOnlyOnce) {
						ActionPanel.DisplayMessage(SettingsForActionPanel.ExecutingActionColor, "I am activating the {0}...", Context.Machine.Data.ShortName);
					} else {
						// The on or off word is chosen from the state before the toggle, which
						// happens 2.2 seconds later.
						ActionPanel.DisplayMessage(SettingsForActionPanel.ExecutingActionColor, "I am switching {0} the {1}...", Context.Machine.IsActivated ? "off" : "on", Context.Machine.Data.ShortName);
					}

					m_DelayedTaskManager.Start(2.2F, () => {
						Context.Machine.IsActivated = !Context.Machine.IsActivated;

						ActionPanel.DisplayMessage(SettingsForActionPanel.SuccessfulActionColor, "It's done !");

						m_DelayedTaskManager.Start(0.8F, () => {
							ActionPanel.Hide();
							PlayerCharacterIsCurrentlyBusy = false;

							// After control returns, an activated artifact advances searching to
							// exiting, and an activated exit during the exiting stage ends the
							// mission with success.
							if(Context.Machine.IsActivated) {
								if(Context.Machine.Data.IsArtifact) {
									if(m_CurrentMissionState == MissionState.SearchingArtifact) { m_CurrentMissionState = MissionState.ExitingStation; }

								} else if(Context.Machine.Data.IsExit) {
									if(m_CurrentMissionState == MissionState.ExitingStation) {
										m_CurrentMissionState = MissionState.SuccessfulMission;
										ExecuteNextScene();
									}
								}
							}
						});
					});
				}
					break;
				}
			}
		}

		// Resources change every frame once the grid is ready, whether or not the player exists.
		// Energy is read first so the frame where it reaches zero can be detected.
		if(RoomGrid.IsReady) {
			float EnergyResource = SurvivalSystem[App.Resource.Energy];

			foreach(App.Resource Resource in App.AllResources) { m_ResourceValueIncrements[Resource] = 0.0F; }

			ExplorerTeam.UpdateIncrements(m_ResourceValueIncrements);

			foreach(RoomController Room in RoomGrid.Rooms) {
				if(Room.IsActivated) {
					Room.UpdateIncrements(m_ResourceValueIncrements);

					if(Room.Machine.IsActivated) {
						Room.Machine.UpdateIncrements(m_ResourceValueIncrements);
					}
				}
			}

			// Each increment goes to the survival system first and to the explorer team only when
			// SurvivalSystem.UpdateResource returns false.
			foreach(KeyValuePair<App.Resource, float> KVP in m_ResourceValueIncrements) {
				if(!SurvivalSystem.UpdateResource(KVP.Key, KVP.Value)) {
					ExplorerTeam.UpdateResource(KVP.Key, KVP.Value);
				}
			}

			// Fires only on the frame energy goes from positive to zero, switching off
			// energy-dependent machines in activated rooms.
			if(EnergyResource > 0.0F && SurvivalSystem[App.Resource.Energy] == 0.0F) {
				// Switch off all machines that needs energy to be active
				foreach(RoomController Room in RoomGrid.Rooms) {
					if(Room.IsActivated && Room.Machine.Data.NeedEnergyToBeActive) { Room.Machine.IsActivated = false; }
				}
			}
		}
	}




	/// <summary>
	/// Does nothing while the player is still, so the camera and trail update only when the
	/// throttle is nonzero or a path is being followed.
	/// </summary>
	private void LateUpdate() {
		if(m_PlayerCharacter != null) {

			if(m_PlayerCharacter.MotionThrottle != 0.0F || m_PlayerCharacter.FollowingPath) {
				RoomController CurrentRoom = RoomGrid.GetRoom(m_PlayerCharacter.transform.position);

				if(CurrentRoom != null) {
					PlayerCamera.StickTo(CurrentRoom.transform.position.x);

					// A new room extends the trail, and a room already on it cuts the trail back.
					// For example, A,B,C followed by a return to B gives A,B.
					int TrailIndex = m_ArianeString.IndexOf(CurrentRoom);

					if(TrailIndex == -1) {

						m_ArianeString.Add(CurrentRoom);

						// Short-circuit order means a spawn is tried only when the trail is longer
						// than explorers plus 2. With no explorers the first spawns at 3 rooms;
						// with one explorer the next needs 4.
						if(m_ArianeString.Count > (m_ExplorerCharacters.Count + 2) && GenerateNewExplorerCharacter()) {
							for(int Index = 0 ; Index < m_ExplorerCharacters.Count ; ++Index) {
								TrailIndex = m_ArianeString.IndexOf(m_ExplorerRooms[Index]);

								// An explorer advances one room only if its room is on the trail,
								// is not the last room, and the next room is not already claimed
								// by another explorer.
								if(TrailIndex >= 0 && TrailIndex + 1 < m_ArianeString.Count && !m_ExplorerRooms.Contains(m_ArianeString[TrailIndex + 1])) {
									float DeltaY = m_ArianeString[TrailIndex + 1].transform.position.y - m_ArianeString[TrailIndex].transform.position.y;
									// A height difference under one unit counts as the same floor:
									// the explorer walks from this room to the next, then to a
									// random explorer target in it.
									if(Mathf.Abs(DeltaY) < 1.0F) {
										m_ExplorerCharacters[Index].FollowPath(new Vector3[] { m_ArianeString[TrailIndex].transform.position + Vector3.forward * ZaxisForPlayerCharacter, m_ArianeString[TrailIndex + 1].transform.position + Vector3.forward * ZaxisForPlayerCharacter, m_ArianeString[TrailIndex + 1].ExplorerTargets[UnityEngine.Random.Range(0, m_ArianeString[TrailIndex + 1].ExplorerTargets.Length)].position }, null);
										m_ExplorerRooms[Index] = m_ArianeString[TrailIndex + 1];
									} else if(DeltaY > 0.0F) {
										DoorController Door = m_ArianeString[TrailIndex].GetComponentsInChildren<DoorController>().FirstOrDefault(AnyDoor => (AnyDoor.Direction == App.ConnectionDirection.Top));
										// Without a matching ladder door the explorer stays put
										// and its room is not updated.
										if(Door != null) {
											m_ExplorerCharacters[Index].FollowPath(Door.PathUpward.Select(Node => Node.position).Concat(new Vector3[] { m_ArianeString[TrailIndex + 1].ExplorerTargets[UnityEngine.Random.Range(0, m_ArianeString[TrailIndex + 1].ExplorerTargets.Length)].position }), null);
											m_ExplorerRooms[Index] = m_ArianeString[TrailIndex + 1];
										}
									} else {
										DoorController Door = m_ArianeString[TrailIndex].GetComponentsInChildren<DoorController>().FirstOrDefault(AnyDoor => (AnyDoor.Direction == App.ConnectionDirection.Bottom));
										if(Door != null) {
											m_ExplorerCharacters[Index].FollowPath(Door.PathDownward.Select(Node => Node.position).Concat(new Vector3[] { m_ArianeString[TrailIndex + 1].ExplorerTargets[UnityEngine.Random.Range(0, m_ArianeString[TrailIndex + 1].ExplorerTargets.Length)].position }), null);
											m_ExplorerRooms[Index] = m_ArianeString[TrailIndex + 1];
										}
									}
								}
							}
						}
					} else {
						// Explorers whose rooms are cut off no longer appear on the trail and stop
						// advancing until the player walks back through those rooms.
						m_ArianeString.RemoveRange(TrailIndex + 1, m_ArianeString.Count - TrailIndex - 1);
					}
				}
			}
		}
	}




	/// <summary>
	/// Draws the trail in the editor as spheres one unit above each room on the character plane,
	/// with lines linking consecutive rooms.
	/// </summary>
	private void OnDrawGizmos() {
		if(m_ArianeString != null) {
			Vector3 UpOffset = (Vector3.up + Vector3.forward * ZaxisForPlayerCharacter);

			Gizmos.color = Color.white;

			for(int Index = 0 ; Index < m_ArianeString.Count ; ++Index) {

				Gizmos.DrawWireSphere(m_ArianeString[Index].transform.position + UpOffset, 0.5F);
				if(Index > 0) {
					Gizmos.DrawLine(m_ArianeString[Index - 1].transform.position + UpOffset, m_ArianeString[Index].transform.position + UpOffset);
				}
			}
		}
	}
}
