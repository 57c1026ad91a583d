/*
 * Boots to the title menu with the options loaded and starts a free ride, checking that the rider
 * spawns within 0.1 of the start point. After a second of forward Rider/Move it must have gone
 * over 2 m along the start point's forward while still on the ground.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void BootReachesTheMainMenuAndFreeRideSpawnsARiderThatRides()
    {
        WQuatadexMainMenu menu = TestGame.Boot();
        Assert.Equal(menu.menus.title, WMenu.currentMenu);
        Assert.True(WGame.game.stuff.optionsMenu.optionsLoaded);

        WQuatadexSystem system = TestGame.Ride(menu);
        WRider rider = system.rider;
        Vector3 start = WQuatadexSceneLevel.level.spStartPoint.transform.position;
        Assert.True(Vector3.Distance(start, rider.transform.position) < 0.1f, "the rider did not spawn at the start point");

        UnityHost.Drive("Rider/Move", new Vector2(0, 1));
        UnityHost.RunSeconds(1f);

        Vector3 moved = rider.transform.position - start;
        Assert.True(Vector3.Dot(moved, WQuatadexSceneLevel.level.spStartPoint.transform.forward) > 2f, "driving Rider/Move did not move the rider forward");
        Assert.Equal(WRider.s_onGround, rider.state.state);
        Assert.Empty(UnityHost.Errors);
    }
}
