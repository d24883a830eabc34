using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test a job, through the game's scripts as the stand-in runs their frames.
/// </summary>
public class JobTests
{
    private static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Host.Frame();
        }
    }

    [Fact]
    public void PlateOpensItsDoorWhileAnObjectIsOnItAndLetsItEaseBack()
    {
        Door door = new GameObject("Door").AddComponent<Door>();
        Host.Set(door, "pressesNeeded", 1);
        Host.Set(door, "desiredPosition", new Vector3(0, 3, 0));
        Host.Set(door, "doorSpeed", 2f);
        GameObject plateObject = new GameObject("Plate");
        plateObject.AddComponent<BoxCollider>().isTrigger = true;
        Plate plate = plateObject.AddComponent<Plate>();
        Host.Set(plate, "door", door);
        Host.Set(plate, "pressingLayers", (LayerMask)(1 << 9));
        Host.Set(plate, "materialToChange", new Material("Plate"));
        GameObject body = new GameObject("Body") { layer = 9 };
        body.AddComponent<BoxCollider>();
        body.AddComponent<Rigidbody>().isKinematic = true;
        body.transform.position = new Vector3(5, 0, 0);
        Frames(2);
        Assert.Equal(0, door.transform.position.y);

        body.transform.position = Vector3.zero;
        Frames(3);
        float rising = door.transform.position.y;
        Frames(30);
        Assert.True(plate.pressed);
        Assert.InRange(rising, 0.01f, door.transform.position.y - 0.5f);

        body.transform.position = new Vector3(5, 0, 0);
        float open = door.transform.position.y;
        Frames(30);
        Assert.False(plate.pressed);
        Assert.InRange(door.transform.position.y, 0.01f, open - 0.5f);
    }
}
