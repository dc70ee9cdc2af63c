/*
 * Drives the Game scene through a Pilot, built either directly or picked by Pilot.Find with a
 * predicate on its grid, rooms, doors or log. Each test sends text commands to Pilot.Do, such as
 * waits, walks, actions, scrolls and clicks, and then checks game state. Pilot.Text is a growing
 * log of panel, log and scene lines. Pilot.Panel holds the prompt currently shown, or null when
 * there is none. Host exposes the active scene, drawn gizmos and the quit flag. Timings in the
 * tests are bounds around the game's rates rather than exact values.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Direction = App.ConnectionDirection;
using Resource = App.Resource;

/// <summary>
/// One test a job, through Play's Game scene, its frames and the player's commands.
/// </summary>
public class JobTests
{
    [Fact]
    public void StartAMission()
    {
        using (Pilot Pilot = new Pilot(1))
        {
            SurvivalSystemController Survival = Pilot.Gameplay.SurvivalSystem;
            // Setting the third resource's initial range to 0..0 only takes effect once
            // ResetResources reapplies the initial values, so the TOX gauge checked below reads
            // "0" and its level bar has a y scale of 0.
            Survival.Data.Resources[2].InitialValue = new FloatRange(0f, 0f);
            Survival.ResetResources();
            Pilot.Do("wait 0.02");
            // The resource panel's gauges come first and the explorer team panel's gauges after
            // them, which gives the eight resource labels followed by TEAM in the expected order.
            GaugeController[] Gauges = Pilot.Gameplay.ResourceGaugePanel.GetComponentsInChildren<GaugeController>().Concat(Pilot.Gameplay.ExplorerTeamPanel.GetComponentsInChildren<GaugeController>()).ToArray();
            Assert.Equal(new[] { "O2", "CO2", "TOX", "PRES", "TEMP", "NRG", "HP", "MOR", "TEAM" }, Gauges.Select(Gauge => Gauge.LabelTexts[0].text));
            // Format "0" rounds to a whole number, so the gauge must show the same rounding of the
            // oxygen value.
            Assert.Equal(Survival[Resource.Oxygen].ToString("0"), Gauges[0].ValueTexts[0].text);
            Assert.Equal(("0", 0f), (Gauges[2].ValueTexts[0].text, Gauges[2].LevelScaleNode.localScale.y));
            Assert.Contains(string.Format("O2 : {0:0} | CO2 : {1:0}", Survival[Resource.Oxygen], Survival[Resource.CarbonDioxide]), Pilot.Gameplay.StatusBarText.text);
            Assert.Contains("[panel] Searching for a submarine station to explore...", Pilot.Text);

            // The waits are cumulative: about 1.92 s after start the station has been found and
            // the mission is approaching it, and after a further 1.5 s the search for the artifact
            // has begun, with the player in the discovered, activated entrance and the camera
            // following the player's first child.
            Pilot.Do("wait 1.9");
            Assert.Contains("[panel] A submarine station is found. Time to start to explore...", Pilot.Text);
            Assert.Equal(App.RoomMetaType.Entrance, Pilot.Entrance.Data.MetaType);
            Assert.Equal(App.RoomMetaType.Artifact, Pilot.Grid.Rooms.Last().Data.MetaType);
            Assert.Equal(Gameplay.MissionState.ApprochingStation, Pilot.Gameplay.CurrentMissionState);

            Pilot.Do("wait 1.5");
            Assert.Equal(Gameplay.MissionState.SearchingArtifact, Pilot.Gameplay.CurrentMissionState);
            Assert.True(Pilot.Entrance.IsDiscovered && Pilot.Entrance.IsActivated);
            Assert.Same(Pilot.Entrance, Pilot.Room);
            Assert.Same(Pilot.Player.transform.GetChild(0), Pilot.Gameplay.PlayerCamera.Target);
        }
    }

    [Fact]
    public void GridAndGaugesFollowTheirData()
    {
        using (Pilot Pilot = new Pilot(1))
        {
            Pilot.Do("wait 3");
            RoomGridManager Grid = Pilot.Grid;
            // For each step 0..9 the point is moved up by whole room heights from the root and
            // mapped back to a grid cell. Steps whose row comes back equal to the step are counted
            // and taken as the row count; columns are counted the same way with room widths.
            int Rows = Enumerable.Range(0, 10).Count(Row => Grid.GetRoomGridPosition(Grid.RootNode.position + Vector3.up * (Row * Grid.RoomHeight)).y == Row);
            int Columns = Enumerable.Range(0, 10).Count(Column => Grid.GetRoomGridPosition(Grid.RootNode.position + Vector3.right * (Column * Grid.RoomWidth)).x == Column);
            // The row count must also fall outside the column range, so this generated grid's row
            // and column ranges cannot both hold the same count.
            Assert.True(Grid.SizeData.RowCountRange.Contains(Rows) && !Grid.SizeData.ColumnCountRange.Contains(Rows));
            Assert.True(Grid.SizeData.ColumnCountRange.Contains(Columns));

            // Gauge width is the span of all the prefab's graphic rects along x. For example,
            // rects spanning -50..50 and -40..60 give 60 - (-50) = 110.
            Rect[] Rects = Pilot.Gameplay.GaugePrefab.GetComponentsInChildren<UnityEngine.UI.Graphic>().Select(Graphic => Graphic.rectTransform.rect).ToArray();
            float Width = Rects.Max(Rect => Rect.max.x) - Rects.Min(Rect => Rect.min.x);
            float[] Positions = Pilot.Gameplay.ResourceGaugePanel.GetComponentsInChildren<GaugeController>().Select(Gauge => Gauge.transform.localPosition.x).ToArray();
            // Zipping the positions with themselves shifted by one gives right minus left for each
            // adjacent pair. With width 110 and spacing 10, each gap must be 120 to three
            // decimals.
            Assert.All(Positions.Skip(1).Zip(Positions, (Right, Left) => Right - Left), Space => Assert.Equal(Width + Pilot.Gameplay.GaugeSpacing, Space, 3));
        }
    }

    [Fact]
    public void GridRules()
    {
        // Picks a run whose log shows a failed grid attempt and whose grid has a vertically
        // stacked pair, so the retry and the vertical neighbour checks run on the same grid.
        using (Pilot Pilot = Pilot.Find(Candidate => Candidate.Text.Contains("has failed") && Candidate.Grid.Rooms.Any(Room => Candidate.Grid.GetNeighborRoom(Room, Direction.Top) != null)))
        {
            // Carriage returns are stripped so the check holds whatever line endings the log uses.
            Assert.Contains("[log] Room grid creation has failed\n[log] Room grid creation is starting...", Pilot.Text.Replace("\r", ""));
            RoomGridManager Grid = Pilot.Grid;
            Assert.True(Grid.IsReady);
            RoomController[] Rooms = Grid.Rooms.ToArray();
            Assert.Equal(App.RoomMetaType.Entrance, Rooms[0].Data.MetaType);
            Assert.Equal(App.RoomMetaType.Artifact, Rooms.Last().Data.MetaType);
            Assert.Single(Rooms, Room => Room.Data.MetaType == App.RoomMetaType.Entrance);
            Assert.Single(Rooms, Room => Room.Data.MetaType == App.RoomMetaType.Artifact);
            // The first room is skipped. Every other room must map to the same cell from its world
            // position, be returned by that cell's lookup, and have a non-empty Way.
            foreach (RoomController Room in Rooms.Skip(1))
            {
                Assert.Equal(Grid.GetRoomGridPosition(Room), Grid.GetRoomGridPosition(Room.transform.position));
                Assert.Same(Room, Grid.GetRoom(Grid.GetRoomGridPosition(Room)));
                Assert.NotEmpty(Pilot.Way(Room));
            }

            // The Top neighbour must sit one cell higher and exactly one room height higher in
            // world space, and its Bottom neighbour must lead back to the lower room.
            RoomController Lower = Rooms.First(Room => Grid.GetNeighborRoom(Room, Direction.Top) != null);
            RoomController Upper = Grid.GetNeighborRoom(Lower, Direction.Top);
            Vector2Int Position = Grid.GetRoomGridPosition(Lower);
            Assert.Equal(new Vector2Int(Position.x, Position.y + 1), Grid.GetRoomGridPosition(Upper));
            Assert.Equal(Lower.transform.position.y + Grid.RoomHeight, Upper.transform.position.y);
            Assert.Same(Lower, Grid.GetNeighborRoom(Upper, Direction.Bottom));
        }
    }

    [Fact]
    public void KeepTheStationAlive()
    {
        using (Pilot Pilot = Pilot.Find(Candidate => Candidate.Grid.Rooms.Any(Room => Room.Machine.Data.ShortName == "O2 GEN")))
        {
            SurvivalSystemController Survival = Pilot.Gameplay.SurvivalSystem;
            float Oxygen = Survival[Resource.Oxygen];
            Pilot.Do("wait 5");
            // Five seconds with no generator running must drop oxygen by 1.9 to 2.1, about 0.4 per
            // second.
            Assert.InRange(Oxygen - Survival[Resource.Oxygen], 1.9f, 2.1f);

            RoomController Room = Pilot.Grid.Rooms.First(Candidate => Candidate.Machine.Data.ShortName == "O2 GEN");
            // The room is discovered with argument 0 before its machine is switched on directly.
            // Over 2 s oxygen must then rise by 1.5 to 1.7 net of the drain, while energy falls by
            // about 1.
            Room.Discover(0f);
            Room.Machine.IsActivated = true;
            float Energy = Survival[Resource.Energy];
            Oxygen = Survival[Resource.Oxygen];
            Pilot.Do("wait 2");
            Assert.InRange(Survival[Resource.Oxygen] - Oxygen, 1.5f, 1.7f);
            Assert.InRange(Energy - Survival[Resource.Energy], 0.9f, 1.1f);
            Assert.Contains("O2 : " + Survival[Resource.Oxygen].ToString("0"), Pilot.Gameplay.StatusBarText.text);

            // UpdateResource takes a change, not a target, so adding 0.005 minus the current value
            // leaves 0.005 energy. Within 0.1 s energy must read exactly 0 and the machine must
            // have switched itself off.
            Survival.UpdateResource(Resource.Energy, 0.005f - Survival[Resource.Energy]);
            Pilot.Do("wait 0.1");
            Assert.Equal(0f, Survival[Resource.Energy]);
            Assert.False(Room.Machine.IsActivated);

            // The same delta trick sets oxygen to 11. The first gauge must then show a non-white
            // label and an active warning icon, and within 3 s the log must show the Game Over
            // scene.
            Survival.UpdateResource(Resource.Oxygen, 11f - Survival[Resource.Oxygen]);
            GaugeController Gauge = Pilot.Gameplay.ResourceGaugePanel.GetComponentsInChildren<GaugeController>()[0];
            Assert.NotEqual(Color.white, Gauge.LabelTexts[0].color);
            Assert.True(Gauge.WarningIcons[0].gameObject.activeSelf);
            Pilot.Do("wait 3");
            Assert.Contains("== Scene: Game Over ==", Pilot.Text);
        }
    }

    [Fact]
    public void MoveAndLook()
    {
        using (Pilot Pilot = new Pilot(1))
        {
            Pilot.Do("wait 3");
            Vector3 Start = Pilot.Player.transform.position;
            Vector3 Room = Pilot.Room.transform.position;
            Pilot.Do("walk 1 0.5");
            // The first walk must move the player 1.3 to 1.6 along x at the room's height, facing
            // a yaw of 90 degrees.
            Assert.InRange(Pilot.Player.transform.position.x - Start.x, 1.3f, 1.6f);
            Assert.Equal(Room.y, Pilot.Player.transform.position.y, 2);
            Assert.Equal(90f, Pilot.Player.transform.eulerAngles.y, 0);

            Pilot.Do("walk 1 3");
            // The longer second walk ends 3.5 from the room's x, to one decimal, while the camera
            // stays on the room's x.
            Assert.Equal(Room.x + 3.5f, Pilot.Player.transform.position.x, 1);
            PlayerCameraController Camera = Pilot.Gameplay.PlayerCamera;
            Assert.Equal(Room.x, Camera.transform.position.x, 1);

            // Zoom must read 0.4 after the scroll and 0.6 after the zoom command, to three
            // decimals.
            Pilot.Do("scroll 0.1 0.1");
            Assert.Equal(0.4f, Camera.Zoom, 3);
            Pilot.Do("zoom -1 0.2");
            Assert.Equal(0.6f, Camera.Zoom, 3);
        }
    }

    [Fact]
    public void OpenADoor()
    {
        // Picks a run where exactly one of the entrance's left and right doors opens.
        // GetCompatible(Good) is used both as the entrance's other side and as the neighbour's
        // door facing back toward the entrance.
        using (Pilot Pilot = Pilot.Find(Candidate => Candidate.Opens(Candidate.Entrance, Direction.Left) != Candidate.Opens(Candidate.Entrance, Direction.Right)))
        {
            Direction Good = Pilot.Opens(Pilot.Entrance, Direction.Left) ? Direction.Left : Direction.Right;
            Direction Bad = App.GetCompatible(Good);
            Pilot.WalkToDoor(Bad);
            // Before any action, the prompt for the locked door ends with "!" and the prompt for
            // the openable door with "."; acting on the locked one leaves it shut.
            Assert.Equal("Are you going to try to open the door now ? Press [Action #1] to proceed !", Pilot.Panel);
            Pilot.Do("action");
            Pilot.Do("wait 3");
            Assert.Contains("[panel] Sorry, but this door doesn't seem to be open !", Pilot.Text);
            Assert.False(Pilot.Door(Pilot.Entrance, Bad).IsOpened);

            RoomController Neighbour = Pilot.Grid.GetNeighborRoom(Pilot.Entrance, Good);
            Pilot.WalkToDoor(Good);
            Assert.Equal("Are you going to try to open the door now ? Press [Action #1] to proceed.", Pilot.Panel);
            Pilot.Do("action");
            // Right after the action the neighbour is discovered but not yet activated. After 2.5
            // s both sides of the door are open, the neighbour is activated and its first
            // discovery mask is hidden.
            Assert.True(Neighbour.IsDiscovered && !Neighbour.IsActivated);
            Pilot.Do("wait 2.5");
            Assert.EndsWith("[panel] I am trying to open this door...\n[panel] It's done !\n", Pilot.Text.Replace("\r", ""));
            Assert.True(Pilot.Door(Pilot.Entrance, Good).IsOpened && Pilot.Door(Neighbour, Bad).IsOpened);
            Assert.True(Neighbour.IsActivated);
            Assert.False(Neighbour.MasksForDiscoveringAnimation[0].gameObject.activeSelf);

            // Walking back to the entrance's centre must clear the door prompt.
            Pilot.WalkTo(Pilot.Entrance.transform.position.x);
            Assert.Null(Pilot.Panel);
        }
    }

    [Fact]
    public void ClimbALadder()
    {
        using (Pilot Pilot = Pilot.Find(Candidate => Candidate.Opens(Candidate.Entrance, Direction.Top)))
        {
            RoomController Above = Pilot.Grid.GetNeighborRoom(Pilot.Entrance, Direction.Top);
            // The first action opens the top door. The ladder prompt appears only after the 3 s
            // wait, and a second action plus 4 s moves the player one row up; the Bottom door
            // brings the player back the same way.
            Pilot.WalkToDoor(Direction.Top);
            Pilot.Do("action");
            Pilot.Do("wait 3");
            Assert.Equal("Are you using ladder to go upward ? Press [Action #1] to proceed.", Pilot.Panel);
            Pilot.Do("action");
            Pilot.Do("wait 4");
            Assert.Same(Above, Pilot.Room);
            Assert.Equal(Pilot.Grid.GetRoomGridPosition(Pilot.Entrance).y + 1, Pilot.Grid.GetRoomGridPosition(Above).y);

            Pilot.WalkToDoor(Direction.Bottom);
            Assert.Equal("Are you using ladder to go downward ? Press [Action #1] to proceed.", Pilot.Panel);
            Pilot.Do("action");
            Pilot.Do("wait 4");
            Assert.Same(Pilot.Entrance, Pilot.Room);
        }
    }

    [Fact]
    public void UseAMachine()
    {
        using (Pilot Pilot = new Pilot(1))
        {
            Pilot.Do("wait 3");
            Assert.Null(Pilot.Panel);
            // The first room with a GEN machine is used. After the action the machine is still off
            // at 2.1 s and on by 3.1 s, with its light turned green.
            RoomController Room = Pilot.Grid.Rooms.First(Candidate => Candidate.Machine.Data.ShortName == "GEN");
            Pilot.GoTo(Room);
            Assert.Equal("Are you switching on this machine ? Press [Action #1] to proceed.", Pilot.Panel);
            Pilot.Do("action");
            Pilot.Do("wait 2.1");
            Assert.False(Room.Machine.IsActivated);
            Pilot.Do("wait 1");
            Assert.True(Room.Machine.IsActivated);
            Assert.Equal(Color.green, Room.Machine.GetComponentInChildren<Light>().color);

            // The last room holds the artifact. Activating it moves the mission to ExitingStation,
            // and stepping away and back shows the undo refusal instead of a prompt.
            RoomController Artifact = Pilot.Grid.Rooms.Last();
            Pilot.GoTo(Artifact);
            Assert.Equal("Are you sure to activate this machine ? Press [Action #1] to proceed.", Pilot.Panel);
            Pilot.Do("action");
            Pilot.Do("wait 3.2");
            Assert.Equal(Gameplay.MissionState.ExitingStation, Pilot.Gameplay.CurrentMissionState);
            Pilot.WalkTo(Artifact.transform.position.x + 1.5f);
            Pilot.WalkTo(Artifact.transform.position.x);
            Assert.Equal("ARTIFACT is already activated, it's impossible to undo it !", Pilot.Panel);

            // Acting at the entrance after the artifact is activated leads to the Success scene.
            Pilot.GoTo(Pilot.Entrance);
            Pilot.Do("action");
            Pilot.Do("wait 3.2");
            Assert.Contains("== Scene: Success ==", Pilot.Text);
        }
    }

    [Fact]
    public void MachineNeedingEnergyRefusesAtZero()
    {
        using (Pilot Pilot = Pilot.Find(Candidate => Candidate.Opens(Candidate.Entrance, Direction.Right) && Candidate.Grid.GetNeighborRoom(Candidate.Entrance, Direction.Right).Machine.Data.NeedEnergyToBeActive))
        {
            // Subtracting 1000 drives energy to its floor, so entering a room whose machine needs
            // energy shows the refusal instead of a prompt.
            Pilot.Gameplay.SurvivalSystem.UpdateResource(Resource.Energy, -1000f);
            Pilot.GoTo(Pilot.Grid.GetNeighborRoom(Pilot.Entrance, Direction.Right));
            Assert.Equal("Sorry, not enough energy to use this machine !", Pilot.Panel);
        }
    }

    [Fact]
    public void ExplorersFollowTheTrail()
    {
        // Picks a run with a room whose Way has at least three steps; Item2 of each step is the
        // room.
        using (Pilot Pilot = Pilot.Find(Candidate => Candidate.Grid.Rooms.Any(Room => Candidate.Way(Room).Count >= 3)))
        {
            RoomController[] Way = Pilot.Way(Pilot.Grid.Rooms.First(Room => Pilot.Way(Room).Count >= 3)).Select(Step => Step.Item2).ToArray();
            Pilot.GoTo(Way[1]);
            Pilot.Do("wait 5");
            // The one character without a SensorEmitter is the explorer checked here. With the
            // player in Way[1], the explorer must stand in Way[0] and the team must count 1.
            AnyCharacterController Explorer = Object.FindObjectsOfType<AnyCharacterController>().Single(Character => Character.GetComponent<SensorEmitter>() == null);
            Assert.Same(Way[0], Pilot.Grid.GetRoom(Explorer.transform.position));
            Assert.Equal(1f, Pilot.Gameplay.ExplorerTeam[Resource.ExplorerCount]);

            Pilot.GoTo(Way[2]);
            Pilot.Do("wait 5");
            // With the player in Way[2] there are two characters besides the one excluded, the
            // team counts 2, and the first explorer has moved up to Way[1], one room behind the
            // player.
            Assert.Equal(2, Object.FindObjectsOfType<AnyCharacterController>().Length - 1);
            Assert.Equal(2f, Pilot.Gameplay.ExplorerTeam[Resource.ExplorerCount]);
            Assert.Same(Way[1], Pilot.Grid.GetRoom(Explorer.transform.position));

            Pilot.GoTo(Way[0]);
            // Back in Way[0], exactly two sphere gizmos must be drawn.
            Assert.Equal(2, Host.DrawGizmos().Count(Shape => Shape.Shape == "sphere"));
        }
    }

    [Fact]
    public void ResultScreensAndButtons()
    {
        using (Pilot Pilot = new Pilot(1))
        {
            // Each result scene must list its text and then Play again and Quit; Play again loads
            // Game.
            foreach (string Scene in new[] { "Success", "Game Over", "Aborted" })
            {
                SceneManager.LoadScene(Scene);
                Pilot.Do("wait 0.02");
                Pilot.Do("look");
                // The switch maps each scene name to the text it must show, with Aborted as the
                // default arm.
                Assert.EndsWith("Scene: " + Scene + "\nText: " + Scene switch { "Success" => "Mission accomplished: the artifact is out of the station.", "Game Over" => "Game over: the station did not keep the team alive.", _ => "Mission aborted." } + "\nButton: Play again\nButton: Quit\n", Pilot.Text.Replace("\r", ""));
                Pilot.Do("click Play again");
                Assert.Equal("Game", Host.ActiveScene);
            }

            SceneManager.LoadScene("Game Over");
            // Game Over returns to Game on its own after between 9.9 and 10.1 s of waiting.
            Pilot.Do("wait 9.9");
            Assert.Equal("Game Over", Host.ActiveScene);
            Pilot.Do("wait 0.2");
            Assert.Equal("Game", Host.ActiveScene);

            SceneManager.LoadScene("Success");
            Pilot.Do("wait 0.02");
            // Quit sets the host's quit flag and logs a final "== Quit ==" line.
            Pilot.Do("click Quit");
            Assert.True(Host.QuitRequested);
            Assert.EndsWith("== Quit ==\n", Pilot.Text.Replace("\r", ""));
        }
    }

    [Fact]
    public void TrailGizmos()
    {
        using (Pilot Pilot = Pilot.Find(Candidate => Candidate.Opens(Candidate.Entrance, Direction.Right)))
        {
            RoomController Next = Pilot.Grid.GetNeighborRoom(Pilot.Entrance, Direction.Right);
            Pilot.GoTo(Next);
            Pilot.Do("look");
            // Trail points are room positions raised 1 and moved -1 along z. Spheres of radius
            // 0.50 sit at the entrance and the next room, joined by one line, formatted with
            // Vector3's ToString.
            Vector3 Offset = new Vector3(0f, 1f, -1f);
            Assert.Contains(string.Format("Trail: sphere {0} radius 0.50\nTrail: sphere {1} radius 0.50\nTrail: line {0} -> {1}\n", Pilot.Entrance.transform.position + Offset, Next.transform.position + Offset), Pilot.Text.Replace("\r", ""));
        }
    }
}
