/*
 * Drives the loaded scene through Scenes.Play input scripts and Host.Set field overrides, then
 * checks the plates, door, launch plate, player and placement preview against the rules the jobs
 * depend on. Each test runs from the state SceneTests sets up, and some tests reload SampleScene
 * between cases.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// The rules that the jobs rest on, related cases grouped.
/// </summary>
public class RuleTests : SceneTests
{
    [Fact]
    public void PlateDrivesOnlyItsDoorWhenBothAreSetAndStaysUnlitWithNeither()
    {
        Host.Set(Scenes.doorPlate, "launchPlate", Scenes.launchPlate);
        // Clearing this plate's target leaves it driving nothing, so the emission check below
        // expects black even while it is pressed.
        Host.Set(Scenes.launchPlatePlate, "launchPlate", null);
        Scenes.Play("40 Vertical=1");
        Assert.Equal(1, Scenes.door.buttonPresses);
        Assert.Equal(0, Scenes.launchPlate.buttonPresses);

        Scenes.Play("40 Vertical=-1");
        Scenes.Play("1 Mouse_X=90");
        Scenes.Play("40 Vertical=1");
        Assert.True(Scenes.launchPlatePlate.pressed);
        Assert.Equal(new Color(0, 0, 0), Scenes.launchPlatePlate.GetComponent<MeshRenderer>().material.GetColor("_EmissionColor"));
    }

    [Fact]
    public void PlateStaysPressedWhileAnyObjectIsOnItAndADestroyedOneLeavesIt()
    {
        PlaceOnLaunchPlatePlate();
        Scenes.Play("1 Tab Mouse_Y=22");
        Scenes.Play("40 Vertical=1");
        Scenes.Play("40 Vertical=-1");
        Assert.True(Scenes.launchPlatePlate.pressed);
        Assert.Equal(1, Scenes.launchPlate.buttonPresses);
        // The assertions after this expect the placed object to be gone, the plate released and
        // the launch plate's press count back at zero.
        Scenes.Play("2 R");
        Assert.False(Scenes.launchPlatePlate.pressed);
        Assert.Equal(0, Scenes.launchPlate.buttonPresses);
    }

    [Fact]
    public void DoorNeedingNoPressesOpensWithNoPlatePressed()
    {
        Host.Set(Scenes.door, "pressesNeeded", 0);
        Scenes.Play("50");
        Assert.InRange(Scenes.door.transform.position.y, 3.5f, 4.5f);
    }

    [Fact]
    public void LaunchPlateCompletesACycleOnceBegunEvenIfReleased()
    {
        Scenes.launchPlate.buttonPresses = 1;
        Scenes.Play("1");
        // Releasing the press after one frame checks that a cycle already under way is not
        // cancelled.
        Scenes.launchPlate.buttonPresses = 0;
        float widest = 0;
        for (int i = 0; i < 50; i++)
        {
            Host.Frame();
            // Using Clamp with the running maximum as its lower bound keeps the largest angle
            // seen, capped at 90: with widest at 12, an angle of 20 gives 20 and an angle of 5
            // keeps 12.
            widest = Mathf.Clamp(Quaternion.Angle(Quaternion.identity, Scenes.launchPlate.transform.rotation), widest, 90);
        }
        Assert.Equal(30, widest, 2);
        Assert.Equal(Quaternion.identity, Scenes.launchPlate.transform.rotation);
    }

    [Fact]
    public void LaunchPlateLaunchesAPlayerStandingOnItOncePerOpening()
    {
        Host.Set(Scenes.launchPlate, "launchForce", 0f);
        Host.Set(Scenes.launchPlate, "arcHeight", 2f);
        Host.Set(Scenes.launchPlate, "openSpeed", 0.5f);
        Scenes.launchPlate.buttonPresses = 1;
        Scenes.Play("1 Mouse_X=-90");
        Scenes.Play("45 Vertical=1");
        Scenes.Play("1");
        // Two rises within 300 frames show one launch per opening while the player stays on the
        // plate.
        Assert.Equal(2, Rises(300, out float highest));
        Assert.InRange(highest, 1.1f, 1.3f);
    }

    [Fact]
    public void CoyoteTimeLetsAJumpThroughJustAfterLeavingTheGroundButNotLaterOrWhileLaunched()
    {
        Assert.True(JumpsAfterFalling(3, false));
        // Reloading and playing one frame resets the player before the next case.
        Scenes.Load("SampleScene");
        Scenes.Play("1");
        Assert.False(JumpsAfterFalling(20, false));
        Scenes.Load("SampleScene");
        Scenes.Play("1");
        Assert.False(JumpsAfterFalling(3, true));
    }

    /// <summary>
    /// Lifts the player to a height of 5 so it falls, waits the given frames, then presses Space
    /// and reports whether the player gained upward velocity.
    /// </summary>
    private static bool JumpsAfterFalling(int frames, bool launched)
    {
        Scenes.player.isBeingLaunched = launched;
        Scenes.player.transform.position = new Vector3(0, 5, 0);
        Scenes.Play(frames.ToString());
        Scenes.Play("2 Space");
        return Velocity.y > 0;
    }

    [Fact]
    public void WeakeningStopsAtZeroSpeed()
    {
        Host.Set(Scenes.player, "moveSpeedDeterioration", 0.5f);
        PlaceAhead();
        Scenes.Play("2 Vertical=-1");
        // With deterioration at 0.5, speed must stop at exactly zero rather than turning negative.
        Assert.Equal(0, Velocity.z);
    }

    [Fact]
    public void PreviewIsUnplaceableWhileAirborneOrOverlappingAndPlaceableAgainAfter()
    {
        Scenes.Play("1 Tab");
        Scenes.Play("1 Mouse_Y=-45");
        Scenes.Play("1 Space");
        Scenes.Play("5");
        Assert.False(Scenes.preview.placeable);
        Scenes.Play("1 Mouse0");
        Assert.Empty(Scenes.Blocks());
        // After 60 frames the player is expected to have landed, so the preview becomes placeable
        // again.
        Scenes.Play("60");
        Assert.True(Scenes.preview.placeable);

        // 80 degrees down, the preview reaches into the player.
        Scenes.Play("1 Mouse_Y=-35");
        Scenes.Play("2");
        Assert.False(Scenes.preview.placeable);
        Scenes.Play("1 Mouse0");
        Assert.Empty(Scenes.Blocks());
        // Undoing the 35-degree tilt lifts the preview out of the player, so it is placeable again
        // one frame later.
        Scenes.Play("1 Mouse_Y=35");
        Scenes.Play("1");
        Assert.True(Scenes.preview.placeable);
    }
}
