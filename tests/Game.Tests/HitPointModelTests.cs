/*
 * Checks HitPointModel's timeline: impulses and rates set the value that the indexer reads at each
 * time, and that value stops at zero and at the maximum.
 */
using Xunit;

public class HitPointModelTests
{
    [Fact]
    public void ImpulsesAndRatesMakeTheTimelineOfValues()
    {
        var hp = new HitPointModel(100f, 100f);
        hp.AppendShortImpulse(5f, -30f);
        // The asserts expect the −50 to be spread evenly from 10 to 20: at 15 the value is 70 − 25
        // = 45.
        hp.AppendImpulse(10f, 20f, -50f);

        Assert.Equal(100f, hp[4f], 3);
        Assert.Equal(70f, hp[6f], 3);
        Assert.Equal(45f, hp[15f], 3);
        Assert.Equal(20f, hp[25f], 3);
        Assert.Equal(float.MaxValue, hp.DeathTime());
    }

    [Fact]
    public void DeathTimeIsWhenTheValueReachesZeroAndItStaysThere()
    {
        var hp = new HitPointModel(100f, 100f);
        hp.AddRate(0f, -10f);

        Assert.Equal(10f, hp.DeathTime(), 2);
        Assert.Equal(0f, hp[15f], 3);
    }

    [Fact]
    public void ValuesAreClampedToTheMaximum()
    {
        var hp = new HitPointModel(100f, 90f);
        hp.AddRate(0f, 5f);

        Assert.Equal(100f, hp[10f], 3);
        Assert.Equal(2f, hp.FullTime, 2);
    }
}
