/*
 * Drives a game session by sending it the player's text commands, and reads the scene to find the
 * player, rooms and doors. Find builds sessions from successive seeds until a station fits a
 * condition. Way searches breadth-first over rooms joined by matching door pairs. GoTo follows
 * that route by walking to each door, sending "action" to open it or climb, and checking the room
 * after every step. Dispose asserts that the collected output holds no "Exception:".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Direction = App.ConnectionDirection;

/// <summary>
/// Plays through Play's session with the player's own commands, and finds its way through the
/// station as a player reading the screen would.
/// </summary>
public sealed class Pilot : IDisposable
{
    /// <summary>
    /// Collects everything the session writes; Text reads it back, and Dispose checks it.
    /// </summary>
    public readonly StringWriter Output = new StringWriter();
    /// <summary>
    /// Every command sent through Do, in the order sent.
    /// </summary>
    public readonly List<string> Commands = new List<string>();
    public readonly Session Session;

    public Pilot(int Seed) { Session = new Session(Output, Seed); }

    /// <summary>
    /// The first seed whose station, once the player stands in it, fits the condition.
    /// </summary>
    public static Pilot Find(Func<Pilot, bool> Condition)
    {
        // Seeds 1 to 299 are tried in turn; each rejected pilot is disposed, which also checks its
        // output for exceptions.
        for (int Seed = 1; Seed < 300; Seed++)
        {
            Pilot Pilot = new Pilot(Seed);
            // Each candidate gets the same "wait 3" first, so the condition sees the station after
            // that command has run.
            Pilot.Do("wait 3");
            if (Condition(Pilot))
            {
                return Pilot;
            }
            Pilot.Dispose();
        }
        throw new InvalidOperationException("No seed builds such a station");
    }

    public Gameplay Gameplay { get { return Session.Game.Gameplay; } }
    public RoomGridManager Grid { get { return Gameplay.RoomGrid; } }
    public RoomController Entrance { get { return Grid.GetRoom(0); } }
    /// <summary>
    /// The player is the one object carrying a SensorEmitter; Single throws if there is none or
    /// more than one.
    /// </summary>
    public AnyCharacterController Player { get { return UnityEngine.Object.FindObjectsOfType<SensorEmitter>().Single().GetComponent<AnyCharacterController>(); } }
    /// <summary>
    /// Looked up from the player's position, so it changes as the player walks.
    /// </summary>
    public RoomController Room { get { return Grid.GetRoom(Player.transform.position); } }
    public string Panel { get { return Session.Panel; } }
    public string Text { get { return Output.ToString(); } }

    public void Do(string Command)
    {
        Commands.Add(Command);
        Session.Execute(Command);
    }

    public static DoorController Door(RoomController Room, Direction Direction)
    {
        return Room.GetComponentsInChildren<DoorController>(true).FirstOrDefault(Door => Door.Direction == Direction);
    }

    /// <summary>
    /// The door leads to a neighbour that has the matching door.
    /// </summary>
    public bool Opens(RoomController Room, Direction Direction)
    {
        RoomController Neighbour = Grid.GetNeighborRoom(Room, Direction);
        // A passage needs both doors: a room with a Right door whose right neighbour has no Left
        // door does not open.
        return Door(Room, Direction) != null && Neighbour != null && Door(Neighbour, App.GetCompatible(Direction)) != null;
    }

    public void WalkTo(float X)
    {
        float Delta = X - Player.transform.position.x;
        // Moves under 0.1 units are skipped. The duration is distance over MotionSpeed: Delta -4
        // at speed 2 gives "walk -1 2.00". InvariantCulture keeps the decimal point independent of
        // locale.
        if (Math.Abs(Delta) > 0.1f)
        {
            Do(string.Format(CultureInfo.InvariantCulture, "walk {0} {1:0.00}", Math.Sign(Delta), Math.Abs(Delta) / Player.MotionSpeed));
        }
    }

    public void WalkToDoor(Direction Direction)
    {
        // Offsets from the room's centre: 3.3 to either side for side doors, 2 for Top and -2 for
        // Bottom.
        float Offset = Direction == Direction.Left ? -3.3f : (Direction == Direction.Right ? 3.3f : (Direction == Direction.Top ? 2f : -2f));
        WalkTo(Room.transform.position.x + Offset);
    }

    /// <summary>
    /// The rooms on the shortest way from the player's room, each with the direction taken.
    /// </summary>
    public List<(Direction, RoomController)> Way(RoomController Target)
    {
        // Maps each reached room to the direction taken into it and the room it came from; the
        // start room's null predecessor ends the walk back below.
        Dictionary<RoomController, (Direction, RoomController)> Previous = new Dictionary<RoomController, (Direction, RoomController)> { [Room] = (0, null) };
        Queue<RoomController> Queue = new Queue<RoomController>(new[] { Room });
        while (Queue.Count > 0)
        {
            RoomController Current = Queue.Dequeue();
            foreach (Direction Direction in App.AllConnectionDirections.Where(Direction => Opens(Current, Direction)))
            {
                RoomController Next = Grid.GetNeighborRoom(Current, Direction);
                // TryAdd fails for rooms already reached, so each room is queued once and keeps
                // its first, shortest, predecessor.
                if (Previous.TryAdd(Next, (Direction, Current)))
                {
                    Queue.Enqueue(Next);
                }
            }
        }

        List<(Direction, RoomController)> Steps = new List<(Direction, RoomController)>();
        // Walks back from Target to the start; an unreachable Target throws KeyNotFoundException,
        // and the player's own room gives an empty list. Inserting at 0 puts steps in travel
        // order.
        for (RoomController Current = Target; Previous[Current].Item2 != null; Current = Previous[Current].Item2)
        {
            Steps.Insert(0, (Previous[Current].Item1, Current));
        }
        return Steps;
    }

    /// <summary>
    /// Opens the doors and climbs the ladders on the way, and stops in the middle of Target.
    /// </summary>
    public void GoTo(RoomController Target)
    {
        foreach ((Direction Direction, RoomController Next) in Way(Target))
        {
            WalkToDoor(Direction);
            // A closed door takes one "action" and a wait before passing.
            if (!Door(Room, Direction).IsOpened)
            {
                Do("action");
                Do("wait 3");
            }
            // Vertical moves use a second "action" to climb; side moves walk on to the next room's
            // centre.
            if (Direction == Direction.Top || Direction == Direction.Bottom)
            {
                Do("action");
                Do("wait 4");
            }
            else
            {
                WalkTo(Next.transform.position.x);
            }
            // Stops the test at the first step that does not end in the expected room.
            Assert.Same(Next, Room);
        }
        WalkTo(Target.transform.position.x);
    }

    public void Dispose()
    {
        Session.Dispose();
        // Checked after disposing the session, so output written during disposal is covered too.
        Assert.DoesNotContain("Exception:", Text);
    }
}
