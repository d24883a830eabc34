/*
 * Tests for a block-placing game, each driven through a scene loaded and advanced by the Scenes
 * helper. SceneTests reloads SampleScene before every test and gives helpers that place blocks and
 * count jumps. Each JobTests case feeds held inputs for a number of frames, then asserts on the
 * player, camera, blocks, sounds, plates, door or active scene. Play strings give a frame count
 * followed by the inputs held for those frames, or a click on a named control.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a freshly loaded SampleScene as example/ builds it, played through the
/// stand-in's frames.
/// </summary>
public abstract class SceneTests
{
    protected SceneTests()
    {
        // xUnit builds a new instance per test, so every test starts from a reloaded scene; the
        // idle frame lets its start-up run before any input.
        Scenes.Load("SampleScene");
        Scenes.Play("1");
    }

    protected static Vector3 Velocity => Scenes.player.GetComponent<Rigidbody>().linearVelocity;

    protected static string Look(GameObject block) => block.GetComponent<MeshRenderer>().material.name;

    /// <summary>
    /// Takes the tool out, looks 45 degrees down and places a block on the floor at (0, 0.25, 1.6).
    /// Its front face then stays in view.
    /// </summary>
    protected static GameObject PlaceAhead()
    {
        Scenes.Play("1 Tab");
        Scenes.Play("1 Mouse_Y=-45");
        Scenes.Play("1 Mouse0");
        return Scenes.Blocks()[0];
    }

    /// <summary>
    /// Takes the tool out, turns right and places a block on the launch plate's plate.
    /// </summary>
    protected static void PlaceOnLaunchPlatePlate()
    {
        Scenes.Play("1 Tab");
        Scenes.Play("1 Mouse_X=90 Mouse_Y=-22");
        Scenes.Play("1 Mouse0");
    }

    /// <summary>
    /// Runs frames with the input held and counts the times the player is sent upwards.
    /// </summary>
    protected static int Rises(int frames, out float highest)
    {
        int rises = 0;
        highest = 0;
        for (int i = 0; i < frames; i++)
        {
            // Resting is judged before the frame, so a rise counts only on the frame the vertical
            // speed first passes 1, not on each frame it stays above.
            bool resting = Velocity.y <= 1;
            Host.Frame();
            rises += resting && Velocity.y > 1 ? 1 : 0;
            // Clamp keeps the largest height seen, capped at 99: with highest 2, a position of 1.5
            // leaves 2 and a position of 3 gives 3.
            highest = Mathf.Clamp(Scenes.player.transform.position.y, highest, 99);
        }
        return rises;
    }
}

/// <summary>
/// One test a job.
/// </summary>
public class JobTests : SceneTests
{
    [Fact]
    public void MainMenuShowsTheCursorAndStartGameLoadsSampleScene()
    {
        Cursor.visible = false;
        Scenes.Load("MainMenu");
        Scenes.Play("1");
        // The main menu must free and show the cursor even though it was hidden above.
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
        Scenes.Play("click StartGame");
        Assert.Equal("SampleScene", SceneManager.GetActiveScene().name);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void BackToMenuLoadsMainMenu()
    {
        Scenes.Load("Complete");
        Scenes.Play("click BackToMenu");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void QuitGameQuits()
    {
        bool quit = false;
        Action onQuit = () => quit = true;
        Application.quitting += onQuit;
        Scenes.Load("MainMenu");
        Scenes.Play("click QuitGame");
        // The handler is removed before the assert so a failure cannot leave it attached to later
        // tests.
        Application.quitting -= onQuit;
        Assert.True(quit);
    }

    [Fact]
    public void MouseTurnsThePlayerAndTiltsTheCameraNoFurtherThanStraightDown()
    {
        // A downward turn of 120 degrees is past vertical, so the camera pivot facing exactly down
        // shows the tilt is clamped, while the 90 degree turn points the player along +x.
        Scenes.Play("1 Mouse_X=90 Mouse_Y=-120");
        Assert.Equal(1, Scenes.player.transform.forward.x, 3);
        Assert.Equal(-1, Scenes.pistol.transform.parent.forward.y, 3);
    }

    [Fact]
    public void AxesMoveThePlayerAtItsSpeedKeepingItsVerticalVelocity()
    {
        Scenes.Play("10 Vertical=1");
        // Ten frames at speed 5 cover one unit, so each frame advances 0.02 seconds.
        Assert.Equal("(0.00, 1.00, 1.00)", Scenes.player.transform.position.ToString());
        Scenes.Play("1 Space");
        Scenes.Play("3 Horizontal=1");
        Assert.Equal(5, Velocity.x, 3);
        // The upward speed from the jump survives the sideways input instead of being reset.
        Assert.InRange(Velocity.y, 4, 5);
    }

    [Fact]
    public void HeldSpaceJumpsOncePerGrounding()
    {
        Scenes.Play("1 Space");
        // Two rises in 70 frames show the held jump fires again only after each landing.
        Assert.Equal(2, Rises(70, out _));
    }

    [Fact]
    public void TabShowsAndHidesThePistolAndPreviewAndClearsTheHighlight()
    {
        Scenes.Play("1 Tab");
        Assert.True(Scenes.pistol.activeSelf);
        Scenes.Play("1 Mouse_Y=-45");
        Assert.True(Scenes.preview.gameObject.activeSelf);
        Scenes.Play("1 Mouse0");
        Scenes.Play("1");
        // The idle frame lets the new block be found in view and highlighted.
        Assert.Equal("Removing", Look(Scenes.Blocks()[0]));
        Scenes.Play("1 Tab");
        Assert.False(Scenes.pistol.activeSelf);
        Assert.False(Scenes.preview.gameObject.activeSelf);
        Assert.Equal("Blank", Look(Scenes.Blocks()[0]));
    }

    [Fact]
    public void LeftClickPlacesABlockAtThePreviewAndAnObstructionHidesIt()
    {
        GameObject block = PlaceAhead();
        Assert.Equal("(0.00, 0.25, 1.60)", block.transform.position.ToString());
        Assert.True(Scenes.placeSound.isPlaying);

        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        // Console output is captured to read the obstruction message, and restored before any
        // assert can throw.
        Console.SetOut(log);
        Scenes.Play("1 Mouse_X=45 Mouse_Y=45");
        Console.SetOut(console);
        Assert.Contains("Obstruction detected: Wall", log.ToString());
        Assert.False(Scenes.preview.gameObject.activeSelf);
    }

    [Fact]
    public void ABlockInViewIsHighlightedAndRightClickDestroysIt()
    {
        GameObject block = PlaceAhead();
        Scenes.Play("1");
        Assert.Equal("Removing", Look(block));
        // Looking up takes the block out of view and drops its highlight; looking back down while
        // right-clicking deletes it in that same frame.
        Scenes.Play("1 Mouse_Y=15");
        Assert.Equal("Blank", Look(block));
        Scenes.Play("1 Mouse1 Mouse_Y=-15");
        Assert.True(block == null);
        Assert.Empty(Scenes.Blocks());
        Assert.True(Scenes.destroySound.isPlaying);
    }

    [Fact]
    public void EachPlacedBlockWeakensThePlayerAndRemovingItEasesThat()
    {
        PlaceAhead();
        Scenes.Play("2 Vertical=1");
        // With one block placed, forward speed drops from 5 to 4 and the vignette rises to 0.2;
        // the jump that follows is also lower than the 4 to 5 seen without blocks.
        Assert.Equal(4, Velocity.z, 3);
        Assert.Equal(0.2f, Scenes.vignette.intensity.value, 3);
        Scenes.Play("1 Space");
        Scenes.Play("1");
        Assert.InRange(Velocity.y, 3.7f, 3.9f);

        // The wait lets the player land before the block is removed, so the next speed check is
        // made on the ground.
        Scenes.Play("60");
        Scenes.Play("1 Mouse1");
        Scenes.Play("2 Vertical=1");
        Assert.Equal(5, Velocity.z, 3);
        Assert.Equal(0, Scenes.vignette.intensity.value);
    }

    [Fact]
    public void RPutsThePlayerBackAtTheCheckpointAndRemovesTheBlocks()
    {
        GameObject block = PlaceAhead();
        Scenes.Play("20 Horizontal=1 Space");
        Scenes.Play("1 R");
        Assert.Equal("(0.00, 1.00, 0.00)", Scenes.player.transform.position.ToString());
        // The reset clears velocity as well as moving the player back to the start point.
        Assert.Equal("(0.00, 0.00, 0.00)", Velocity.ToString());
        Assert.True(block == null);
        Assert.Empty(Scenes.Blocks());
    }

    [Fact]
    public void TheBlockDespawnerRemovesTheBlocksAndBecomesTheCheckpoint()
    {
        GameObject block = PlaceAhead();
        // Walking backwards for 45 frames crosses the despawner, which clears the blocks and sets
        // a checkpoint near z = -3 that the later reset returns to.
        Scenes.Play("45 Vertical=-1");
        Assert.True(block == null);
        Assert.Empty(Scenes.Blocks());
        Scenes.Play("20 Vertical=1");
        Scenes.Play("1 R");
        Assert.InRange(Scenes.player.transform.position.z, -3.2f, -3);
    }

    [Fact]
    public void TheFinishLoadsComplete()
    {
        Scenes.Play("140 Vertical=-1");
        Assert.Equal("Complete", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void APlateIsPressedWhileThePlayerIsOnItAndDrivesItsDoor()
    {
        Material material = Scenes.doorPlate.GetComponent<MeshRenderer>().material;
        Scenes.Play("40 Vertical=1");
        Assert.True(Scenes.doorPlate.pressed);
        Assert.True(material.IsKeywordEnabled("_EMISSION"));
        Assert.Equal(1, Scenes.door.buttonPresses);
        // While pressed the plate glows with this emission colour and counts as one press on the
        // door; stepping off returns both to zero.
        Assert.Equal(new Color(0, 0.145f, 0.188f), material.GetColor("_EmissionColor"));
        Scenes.Play("40 Vertical=-1");
        Assert.False(Scenes.doorPlate.pressed);
        Assert.Equal(0, Scenes.door.buttonPresses);
        Assert.Equal(new Color(0, 0, 0), material.GetColor("_EmissionColor"));
    }

    [Fact]
    public void TheDoorEasesOpenWhilePressedAndBackAfter()
    {
        Scenes.Play("40 Vertical=1");
        Scenes.Play("100");
        // After 100 more frames the door has eased up near 4.4, then settles back near 1.6 once
        // released.
        Assert.InRange(Scenes.door.transform.position.y, 4.3f, 4.5f);
        Scenes.Play("40 Vertical=-1");
        Scenes.Play("100");
        Assert.InRange(Scenes.door.transform.position.y, 1.5f, 1.7f);
    }

    [Fact]
    public void ABlockOnItsPlateMakesTheLaunchPlateLaunchThePlayerWithoutSteering()
    {
        PlaceOnLaunchPlatePlate();
        // Putting the tool away and turning back to face the launch plate before walking onto it.
        Scenes.Play("1 Tab Mouse_X=180 Mouse_Y=22");
        Scenes.Play("45 Vertical=1");
        Assert.True(Scenes.launchPlatePlate.pressed);
        Scenes.Play("1");
        // Frames run until the launch starts, with a limit of 200 so the test cannot loop forever.
        for (int i = 0; i < 200 && !Scenes.player.isBeingLaunched; i++)
        {
            Host.Frame();
        }
        Assert.Equal("(0.00, 6.00, -8.00)", Velocity.ToString());
        Scenes.Play("10 Horizontal=1");
        // Sideways input during the launch leaves the launch velocity unchanged.
        Assert.Equal(0, Velocity.x);
        Assert.Equal(-8, Velocity.z);
    }
}
