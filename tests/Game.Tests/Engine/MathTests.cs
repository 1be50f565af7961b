using UnityEngine;
using Xunit;

public class MathTests
{
    [Fact]
    public void SignOfZeroIsPositive()
    {
        Assert.Equal(1f, Mathf.Sign(0f));
        Assert.Equal(-1f, Mathf.Sign(-0.001f));
    }

    [Fact]
    public void RoundToIntRoundsHalvesToEven()
    {
        Assert.Equal(2, Mathf.RoundToInt(2.5f));
        Assert.Equal(4, Mathf.RoundToInt(3.5f));
        Assert.Equal(-2, Mathf.RoundToInt(-2.5f));
    }

    [Fact]
    public void DeltaAngleWraps()
    {
        Assert.Equal(20f, Mathf.DeltaAngle(350f, 10f), 3);
        Assert.Equal(-20f, Mathf.DeltaAngle(10f, 350f), 3);
    }

    [Fact]
    public void IntRangeExcludesMaxAndSeedRepeats()
    {
        Random.InitState(7);
        var seen = new bool[3];
        int[] first = new int[200];
        for (int i = 0; i < first.Length; i++) seen[first[i] = Random.Range(0, 2)] = true;
        Assert.True(seen[0] && seen[1] && !seen[2]);
        Assert.Equal(5, Random.Range(5, 5));
        Random.InitState(7);
        for (int i = 0; i < first.Length; i++) Assert.Equal(first[i], Random.Range(0, 2));
    }
}
