/*
 * Builds a FortuneWheelsController by hand, spins it to slot 3, stops it and checks where both
 * rings end. The two ring transforms go into its private fields by reflection while the object is
 * inactive; activation and one frame then let it start. Run, thirty frames, Stop, and frames until
 * the controller disables itself make up the spin, and the Stop callback must fire exactly once.
 */
using System.Reflection;
using UI;
using UnityEngine;
using Xunit;

public class FortuneWheelTests
{
    [Fact]
    public void TheWheelStopsOnTheRolledSlotThirtyDegreesApart()
    {
        EngineLoop.Reset();
        var wheelObject = new GameObject("Wheels");
        wheelObject.SetActive(false);
        var wheels = wheelObject.AddComponent<FortuneWheelsController>();
        foreach (var ring in new[] { "outterTransform", "innerTransform" })
        {
            var ringObject = new GameObject(ring);
            ringObject.transform.SetParent(wheelObject.transform, false);
            typeof(FortuneWheelsController).GetField(ring, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(wheels, ringObject.transform);
        }
        wheelObject.SetActive(true);
        EngineLoop.Frame();

        int finished = 0;
        wheels.Run(false, 3);
        for (int i = 0; i < 30; i++)
            EngineLoop.Frame();
        wheels.Stop(() => finished++);
        Harness.RunUntil(() => !wheels.enabled);

        Assert.Equal(1, finished);
        // Slot 3 is 90 degrees round: the outer ring turns right into up; the inner ring is back at 0.
        Vector3 outer = wheelObject.transform.Find("outterTransform").rotation * Vector3.right;
        Vector3 inner = wheels.InnerTransform.rotation * Vector3.right;
        Assert.Equal(1f, outer.y, 2);
        Assert.Equal(1f, inner.x, 2);
    }
}
