/*
 * Tests that pin the exact rules of the direction helpers, the float and integer ranges,
 * ResourceData zones, App.ResourceUpdater, Tools.Coroutine and Tools.DelayedTaskManager. Tests
 * that need frames register a scene with Host, start it and advance time with Host.Step, so frame
 * time moves only when a test steps it. The expected values are worked results of each rule,
 * traced below where they are derived.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Direction = App.ConnectionDirection;
using ConnectionType = App.ConnectionType;

namespace Game.Tests.Rules;

/// <summary>Direction helpers of App: compatibility, opposites, enumeration and flags.</summary>
public class DirectionRuleTests
{
    private static bool IsPair(Direction A, Direction B)
    {
        // True only for the two opposite pairs, in either order.
        return (A == Direction.Left && B == Direction.Right) || (A == Direction.Right && B == Direction.Left) || (A == Direction.Top && B == Direction.Bottom) || (A == Direction.Bottom && B == Direction.Top);
    }

    [Fact]
    public void OnlyOppositeDirectionsAreCompatibleAndGetCompatibleGivesTheOpposite()
    {
        foreach (Direction A in App.AllConnectionDirections)
        {
            foreach (Direction B in App.AllConnectionDirections)
            {
                // Compatibility is checked for every ordered pair of directions, including a
                // direction with itself.
                Assert.Equal(IsPair(A, B), A.IsCompatible(B));
            }
            // GetCompatible must return the opposite direction, e.g. Top gives Bottom.
            Assert.True(IsPair(A, A.GetCompatible()), A + " -> " + A.GetCompatible());
        }
    }

    [Fact]
    public void EnumerateYieldsLeftRightTopBottomInOrderAndNothingForNone()
    {
        Assert.Equal(new[] { Direction.Left, Direction.Right, Direction.Top, Direction.Bottom }, ConnectionType.All.Enumerate().ToArray());
        Assert.Empty(ConnectionType.None.Enumerate());
    }

    [Fact]
    public void ContainsAndToConnectionTypeMatchTheDirectionFlags()
    {
        foreach (Direction D in App.AllConnectionDirections)
        {
            // Each direction's flag carries the same name, e.g. Left maps to Left.
            Assert.Equal(D.ToString(), D.ToConnectionType().ToString());
            Assert.False(ConnectionType.None.Contains(D));
            Assert.True(ConnectionType.All.Contains(D));
            // TopRightBottom holds every direction but Left.
            Assert.Equal(D != Direction.Left, ConnectionType.TopRightBottom.Contains(D));
        }
    }
}

/// <summary>FloatRange and IntegerRange: construction order, random bounds, lerp, wrapping and clamping.</summary>
public class RangeRuleTests
{
    [Fact]
    public void MaximumBelowMinimumCollapsesToMinimum()
    {
        FloatRange F = new FloatRange(5, 2);
        IntegerRange I = new IntegerRange(5, 2);
        // A maximum below the minimum collapses onto the minimum: (5, 2) becomes 5..5.
        Assert.Equal((5f, 5f), (F.Minimum, F.Maximum));
        Assert.Equal((5, 5), (I.Minimum, I.Maximum));
    }

    [Fact]
    public void IntegerRandomValueReachesBothEndsAndStaysInside()
    {
        // A fixed seed makes the 300 draws repeat from run to run.
        Random.InitState(1234);
        IntegerRange R = new IntegerRange(1, 3);
        HashSet<int> Seen = new HashSet<int>();
        for (int Index = 0; Index < 300; Index++)
        {
            Seen.Add(R.GetRandomValue());
        }
        // All three values appear, so the integer random maximum is inclusive, and nothing outside
        // 1..3 appears.
        Assert.Equal(new[] { 1, 2, 3 }, Seen.OrderBy(V => V).ToArray());
    }

    [Fact]
    public void IntegerLerpTruncatesTowardZero()
    {
        // 0.55 of 0..10 is 5.5, giving 5; 0.45 of -10..0 is -5.5, giving -5, where flooring would
        // give -6.
        Assert.Equal(5, new IntegerRange(0, 10).GetLerp(0.55f));
        Assert.Equal(-5, new IntegerRange(-10, 0).GetLerp(0.45f));
    }

    [Fact]
    public void SClampWrapsByRangeWidth()
    {
        FloatRange F = new FloatRange(0, 10);
        IntegerRange I = new IntegerRange(0, 10);
        // Values wrap by the width 10: 23 and -7 both give 3, 12 gives 2, -3 gives 7, while the
        // top end 10 stays 10 rather than wrapping to 0.
        Assert.Equal(3f, F.SClamp(23f));
        Assert.Equal(3f, F.SClamp(-7f));
        Assert.Equal(10f, F.SClamp(10f));
        Assert.Equal(2, I.SClamp(12));
        Assert.Equal(7, I.SClamp(-3));
        Assert.Equal(10, I.SClamp(10));
    }

    [Fact]
    public void ClampAndContainsIncludeBothEnds()
    {
        FloatRange F = new FloatRange(1, 3);
        IntegerRange I = new IntegerRange(1, 3);
        // Clamp and Contains both include the two ends.
        Assert.Equal(new[] { 1f, 2f, 3f }, new[] { F.Clamp(0f), F.Clamp(2f), F.Clamp(5f) });
        Assert.Equal(new[] { 1, 2, 3 }, new[] { I.Clamp(0), I.Clamp(2), I.Clamp(5) });
        Assert.Equal(new[] { false, true, true, false }, new[] { F.Contains(0.99f), F.Contains(1f), F.Contains(3f), F.Contains(3.01f) });
        Assert.Equal(new[] { false, true, true, false }, new[] { I.Contains(0), I.Contains(1), I.Contains(3), I.Contains(4) });
    }
}

/// <summary>ResourceData: zone states, warning levels and value validation.</summary>
public class ResourceDataRuleTests
{
    private static ResourceData Make(float BestMin, float BestMax, float DeadMin, float DeadMax)
    {
        ResourceData Data = ScriptableObject.CreateInstance<ResourceData>();
        Data.Bounds = new FloatRange(0, 100);
        Data.BestZone = new FloatRange(BestMin, BestMax);
        Data.DeadZone = new FloatRange(DeadMin, DeadMax);
        return Data;
    }

    [Fact]
    public void DeadZoneWinsOverOverlappingBestZone()
    {
        // Best 20..60 overlaps dead 50..100: 55 lies in both and reads Dead, 30 reads Good, and
        // 10, outside both, reads Bad.
        ResourceData Data = Make(20, 60, 50, 100);
        Assert.Equal(App.ResourceState.Good, Data.GetState(30));
        Assert.Equal(App.ResourceState.Dead, Data.GetState(55));
        Assert.Equal(App.ResourceState.Dead, Data.GetState(70));
        Assert.Equal(App.ResourceState.Bad, Data.GetState(10));
    }

    [Fact]
    public void WarningRisesFromBestZoneTowardDeadZoneOnEitherSide()
    {
        ResourceData Below = Make(20, 40, 80, 100);
        ResourceData Above = Make(60, 80, 0, 20);
        // Best 20..40, dead 80..100: 50 lies 10 of the 40 units from the best edge 40 toward the
        // dead edge 80, giving 0.25; inside the best zone and on the side away from the dead zone
        // the level is 0.
        Assert.Equal(new[] { 0f, 1f, 0f }, new[] { Below.GetWarningLevel(30), Below.GetWarningLevel(80), Below.GetWarningLevel(10) });
        Assert.Equal(0.25f, Below.GetWarningLevel(50), 4);
        Assert.Equal(new[] { 0f, 1f, 0f }, new[] { Above.GetWarningLevel(70), Above.GetWarningLevel(10), Above.GetWarningLevel(90) });
        // Best 60..80, dead 0..20: 30 lies 30 of the 40 units from 60 toward 20, giving 0.75; 90,
        // on the far side, gives 0.
        Assert.Equal(0.75f, Above.GetWarningLevel(30), 4);
    }

    [Fact]
    public void ValidateValueFloorsIntegersAndClampsToBounds()
    {
        ResourceData Data = Make(0, 0, 0, 0);
        Data.Bounds = new FloatRange(0, 10);
        // Without MustBeInteger values are only clamped to 0..10; with it, 3.9 floors to 3, 12.5
        // gives 10 and -2.5 gives 0.
        Assert.Equal(new[] { 3.9f, 10f, 0f }, new[] { Data.ValidateValue(3.9f), Data.ValidateValue(12f), Data.ValidateValue(-1f) });
        Data.MustBeInteger = true;
        Assert.Equal(new[] { 3f, 10f, 0f }, new[] { Data.ValidateValue(3.9f), Data.ValidateValue(12.5f), Data.ValidateValue(-2.5f) });
    }
}

/// <summary>App.ResourceUpdater: per-second scaling, multiplier, signs and one-time definitions.</summary>
public class ResourceUpdaterRuleTests
{
    private static App.ResourceTimeUpdaterDefinition Def(App.Resource Resource, float Value, bool Once = false)
    {
        // A range with equal ends fixes the per-second amount at Value.
        return new App.ResourceTimeUpdaterDefinition { Resource = Resource, IncrementPerSecond = new FloatRange(Value, Value), OnlyOneTime = Once };
    }

    [Fact]
    public void IncrementsScaleByFrameTimeAndOneTimeAppliesOnceUntilReset()
    {
        Host.RegisterScene("Rules", () => { });
        Host.Start("Rules");
        Host.Step(0.5f);
        Dictionary<App.Resource, float> Values = new Dictionary<App.Resource, float>
        {
            [App.Resource.Oxygen] = 10, [App.Resource.Energy] = 10, [App.Resource.Health] = 10, [App.Resource.Morale] = 10
        };
        App.ResourceTimeUpdaterDefinition[] Consumptions = { Def(App.Resource.Oxygen, 2), Def(App.Resource.Energy, 3, true) };
        App.ResourceTimeUpdaterDefinition[] Productions = { Def(App.Resource.Health, 4), Def(App.Resource.Morale, 1, true) };
        App.ResourceUpdater Updater = new App.ResourceUpdater();
        float[] Read() => new[] { Values[App.Resource.Oxygen], Values[App.Resource.Energy], Values[App.Resource.Health], Values[App.Resource.Morale] };

        // With frame time 0.5 and multiplier 2, per-second amounts scale by 1: oxygen 10-2=8,
        // health 10+4=14. One-time amounts scale by the multiplier only: energy 10-3*2=4, morale
        // 10+1*2=12.
        Updater.UpdateIncrements(Values, Consumptions, Productions, 2f);
        Assert.Equal(new[] { 8f, 4f, 14f, 12f }, Read());

        Host.Step(0.25f);
        Updater.UpdateIncrements(Values, Consumptions, Productions);
        // Frame time 0.25 with the default multiplier: oxygen 8-0.5=7.5, health 14+1=15; the
        // one-time values are not applied again.
        Assert.Equal(new[] { 7.5f, 4f, 15f, 12f }, Read());

        Updater.Reset();
        Updater.UpdateIncrements(Values, Consumptions, Productions);
        // Reset re-arms the one-time definitions: energy 4-3=1, morale 12+1=13, while oxygen and
        // health move by another 0.25 second.
        Assert.Equal(new[] { 7f, 1f, 16f, 13f }, Read());
    }
}

/// <summary>Component used to own coroutines in the rule tests.</summary>
public class Owner : MonoBehaviour { }

/// <summary>Tools.Coroutine and Tools.DelayedTaskManager driven by stepped frames.</summary>
public class DelayedTaskRuleTests
{
    private Owner Owner;
    private int Ticks;

    public DelayedTaskRuleTests()
    {
        // xUnit builds a new instance per test, so each test gets its own Owner and Ticks starts
        // at 0.
        Host.RegisterScene("RulesTasks", () => { Owner = new GameObject("Owner").AddComponent<Owner>(); });
        Host.Start("RulesTasks");
    }

    private IEnumerator Count()
    {
        while (true)
        {
            Ticks++;
            yield return null;
        }
    }

    [Fact]
    public void CoroutineRefusesSecondStartAndStopEndsIt()
    {
        Tools.Coroutine Routine = new Tools.Coroutine(Owner, _ => Count());
        Assert.True(Routine.Start());
        Assert.False(Routine.Start());
        // Start runs the body up to its first yield at once, so Ticks is 1 before any step; each
        // step adds one.
        Assert.Equal(1, Ticks);
        Host.Step(0.1f);
        Assert.Equal(2, Ticks);
        Assert.True(Routine.Stop());
        Assert.False(Routine.IsRunning);
        Host.Step(0.1f);
        Assert.Equal(2, Ticks);
        // Once stopped, steps add no ticks and a second Stop reports nothing to stop.
        Assert.False(Routine.Stop());
    }

    [Fact]
    public void ZeroDelayRunsAtOnceAndNegativeDelayIsRefused()
    {
        Tools.DelayedTaskManager Tasks = new Tools.DelayedTaskManager(Owner);
        // A zero delay runs the task inside Start and leaves nothing pending.
        Assert.True(Tasks.Start(0f, () => Ticks++));
        Assert.Equal(1, Ticks);
        Assert.Equal(0, Tasks.RunningCount);
        // A negative delay is refused and its task never runs, even after a step.
        Assert.False(Tasks.Start(-1f, () => Ticks += 10));
        Host.Step(0.1f);
        Assert.Equal(1, Ticks);
        Assert.Equal(0, Tasks.RunningCount);
    }

    [Fact]
    public void PositiveDelayRunsOnceThatMuchFrameTimeHasPassed()
    {
        Tools.DelayedTaskManager Tasks = new Tools.DelayedTaskManager(Owner);
        // Time stepped before Start does not count toward the delay.
        Host.Step(0.25f);
        Assert.True(Tasks.Start(0.5f, () => Ticks++));
        Assert.Equal(1, Tasks.RunningCount);
        Host.Step(0.25f);
        Assert.Equal(0, Ticks);
        Host.Step(0.25f);
        // The 0.5 delay is met after two 0.25 steps; later steps do not run the task again.
        Assert.Equal(1, Ticks);
        Assert.Equal(0, Tasks.RunningCount);
        Host.Step(1f);
        Assert.Equal(1, Ticks);
    }

    [Fact]
    public void StopAllAndDisposeDropPendingTasks()
    {
        Tools.DelayedTaskManager Tasks = new Tools.DelayedTaskManager(Owner);
        Tasks.Start(0.25f, () => Ticks++);
        // StopAll drops the pending task, so the following step runs nothing.
        Tasks.StopAll();
        Assert.Equal(0, Tasks.RunningCount);
        Host.Step(1f);
        Tasks.Start(0.25f, () => Ticks++);
        Tasks.Dispose();
        Host.Step(1f);
        Assert.Equal(0, Ticks);
        // After Dispose, Start refuses even a zero delay and runs nothing.
        Assert.False(Tasks.Start(0f, () => Ticks++));
        Assert.Equal(0, Ticks);
    }
}
