/*
 * Checks that a WSun turns its forward direction about ten degrees over ten seconds of frames.
 */
using UnityEngine;
using Xunit;

public class CoreTests
{
    [Fact]
    public void SunTurnsOneDegreeASecondOfFrames()
    {
        TestGame.Fresh();
        GameObject sun = new GameObject("Sun");
        sun.AddComponent<WSun>();
        Vector3 before = sun.transform.forward;

        UnityHost.RunSeconds(10f);

        Assert.Equal(10f, Vector3.Angle(before, sun.transform.forward), 1);
    }
}
