/*
 * Builds each scene in code when SceneManager reports its load, keeps what it makes in static
 * fields, and turns text lines into held input and frames. The static constructor attaches Build
 * to sceneLoaded before any first use of Scenes, so the handler is in place before Load's first
 * request. Load only requests a scene, and the frame it runs ends with the load, which calls
 * Build. Build gives every scene but SampleScene just a Canvas with a UIButton, and fills
 * SampleScene with boxes whose scripts get their private fields by reflection through Set. Play
 * and State reach the scene only through the static fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

/// <summary>
/// The host's part of the engine: builds each scene from code when it loads, wiring the scripts'
/// serialized fields as the scene files would, and tells the scene's state in one line.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Set only when a scene other than SampleScene is built; a click line calls its methods.
    /// </summary>
    public static UIButton button;
    /// <summary>
    /// Null until SampleScene is first built. State uses it to decide whether the level exists, and
    /// once a later load destroys the object it also compares equal to null.
    /// </summary>
    public static Player player;
    public static TransparentBlock preview;
    public static GameObject pistol;
    public static AudioSource placeSound, destroySound;
    public static Vignette vignette;
    public static Plate doorPlate, launchPlatePlate;
    public static Door door;
    public static LaunchPlate launchPlate;

    static Scenes() => SceneManager.sceneLoaded += (scene, mode) => Build(scene.name);

    /// <summary>
    /// Loads a scene and runs the frame at whose end it is built.
    /// </summary>
    public static void Load(string name)
    {
        // This only records the scene as pending. The frame below ends by destroying every object,
        // making the scene active and calling Build, so the new scene's Start runs on the next
        // frame.
        SceneManager.LoadScene(name);
        Host.Frame();
    }

    /// <summary>
    /// Plays one line of input: `N KEY... AXIS=VALUE...` holds those for N frames; `click METHOD`
    /// presses that UIButton method, then runs the frame of the load and the new scene's first.
    /// </summary>
    public static void Play(string line)
    {
        // For "3 Space Mouse_X=0.5" the words are 3, Space and Mouse_X=0.5. A blank line leaves no
        // words and words[0] throws, which is why Program skips such lines.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        bool click = words[0] == "click";
        // Keys are the later words without '='. A click has none, so it releases every key. Axis
        // names turn '_' into spaces, so the example gives "Mouse X" = 0.5. An unknown key, a bad
        // number or the same axis twice throws.
        Host.Hold(words.Skip(1).Where(word => !word.Contains('=') && !click).Select(Enum.Parse<KeyCode>),
            words.Skip(1).Where(word => word.Contains('=')).ToDictionary(word => word.Split('=')[0].Replace('_', ' '),
                word => float.Parse(word.Split('=')[1], CultureInfo.InvariantCulture)));
        if (click)
        {
            // Calls a public parameterless UIButton method by name. A name with no such method
            // makes GetMethod return null, and the call then throws.
            typeof(UIButton).GetMethod(words[1]).Invoke(button, null);
        }
        // A click runs two frames: the first ends with any load the method requested, and the
        // second is the new scene's first, where Start runs. Otherwise the first word is the
        // count; zero or less runs none, but the input stays held.
        for (int frames = click ? 2 : int.Parse(words[0]); frames > 0; frames--)
        {
            Host.Frame();
        }
    }

    /// <summary>
    /// The blocks the player has placed.
    /// </summary>
    public static List<GameObject> Blocks() =>
        (List<GameObject>)typeof(Player).GetField("instantiatedBlocks", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(player);

    private static void Build(string name)
    {
        // Any other name, MainMenu included, gets only the Canvas button.
        if (name != "SampleScene")
        {
            button = new GameObject("Canvas").AddComponent<UIButton>();
            return;
        }
        // Layers here are 6 for ground pieces, 7 blocks, 8 the wall, 9 the player and 2 triggers,
        // which Physics.DefaultRaycastLayers leaves out. The floor's top lies at y = 0.
        Box("Floor", 6, new Vector3(0, -0.5f, 0), new Vector3(40, 1, 40));
        Box("Wall", 8, new Vector3(3, 1.5f, 3), new Vector3(1, 3, 1));
        // Handed to Player as blockToInstantiate. It is kept inactive, so Physics, which skips
        // inactive objects, neither collides with it nor hits it.
        GameObject block = Box("Block", 7, Vector3.zero, Vector3.one * 0.5f);
        block.SetActive(false);

        // A 1 by 2 by 1 box centred at y = 1 spans y 0 to 2, so it starts resting on the floor.
        GameObject body = Box("Player", 9, new Vector3(0, 1, 0), new Vector3(1, 2, 1));
        Rigidbody rigidbody = body.AddComponent<Rigidbody>();
        GameObject eye = new GameObject("Camera");
        eye.transform.parent = body.transform;
        eye.transform.localPosition = new Vector3(0, 0.6f, 0);
        pistol = new GameObject("Pistol");
        pistol.transform.parent = eye.transform;
        VolumeProfile profile = ScriptableObject.CreateInstance<VolumeProfile>();
        vignette = profile.Add<Vignette>();

        // Its kinematic Rigidbody lets trigger contacts with the preview be reported without
        // gravity moving it.
        GameObject ghost = Box("Preview", 2, Vector3.zero, Vector3.one * 0.5f, true);
        ghost.AddComponent<Rigidbody>().isKinematic = true;
        player = body.AddComponent<Player>();
        placeSound = body.AddComponent<AudioSource>();
        destroySound = body.AddComponent<AudioSource>();
        preview = Set(ghost.AddComponent<TransparentBlock>(), "meshRenderer", ghost.GetComponent<MeshRenderer>(), "player", player,
            "unplaceableMaterial", new Material("Unplaceable"), "originalMaterial", new Material("Preview"));
        // Names must match Player's fields, or Host.Set throws MissingFieldException. Ground and
        // interactable use layers 6 and 7 (mask 192); obstruction is layer 8 alone (mask 256).
        Set(player, "transparentBlockScript", preview, "placeBlock", placeSound, "destroyBlock", destroySound,
            "volume", Set(body.AddComponent<Volume>(), "profile", profile), "playerCamera", eye.transform,
            "groundLayer", (LayerMask)(1 << 6 | 1 << 7), "obstructionLayer", (LayerMask)(1 << 8), "interactableLayer", (LayerMask)(1 << 6 | 1 << 7),
            "removingBlockMat", new Material("Removing"), "transparentBlock", ghost, "blockToInstantiate", block, "pistol", pistol,
            "baseMoveSpeed", 5f, "baseJumpForce", 5f, "groundCheckRadius", 1.1f, "moveSpeedDeterioration", 5f, "jumpForceDeterioration", 5f,
            "vignetteDeterioration", 5f, "mouseSensitivity", 1f, "rayDistance", 6f, "coyoteTimeDuration", 0.3f);

        door = Set(Box("Door", 0, new Vector3(0, 1.5f, 9), new Vector3(4, 3, 1)).AddComponent<Door>(),
            "pressesNeeded", 1, "desiredPosition", new Vector3(0, 3, 0), "doorSpeed", 2f);
        launchPlate = Set(Box("LaunchPlate", 2, new Vector3(-4, 1, 0), new Vector3(2, 2, 2), true).AddComponent<LaunchPlate>(),
            "pressesNeeded", 1, "desiredRotation", new Vector3(-30, 0, 0), "openSpeed", 3f, "closeSpeed", 1f, "cooldown", 1f,
            "launchForce", 8f, "arcHeight", 6f, "player", rigidbody, "playerScript", player);
        // The string is both the name prefix of the pad and trigger and the Plate field that
        // receives the driven object.
        doorPlate = Plate(new Vector3(0, 0, 4), "door", door);
        launchPlatePlate = Plate(new Vector3(4, 0, 0), "launchPlate", launchPlate);
        Box("BlockDespawner", 2, new Vector3(0, 1, -4), new Vector3(4, 2, 1), true).tag = "BlockDespawner";
        Box("Finish", 2, new Vector3(0, 1, -14), new Vector3(12, 2, 1), true).tag = "Finishh";
    }

    /// <summary>
    /// A plate: a pad on the floor, and above it a trigger tall enough to hold a placed block.
    /// </summary>
    private static Plate Plate(Vector3 at, string target, UnityEngine.Object driven)
    {
        // A pad 0.5 tall centred 0.24 below the point: at y = 0 it spans -0.49 to 0.01, so it
        // rises 0.01 above the floor.
        Box(target + "Pad", 6, at + new Vector3(0, -0.24f, 0), new Vector3(2, 0.5f, 2));
        GameObject trigger = Box(target + "Plate", 2, at + Vector3.up, new Vector3(2, 2, 2), true);
        // Kinematic, so the trigger still counts contacts with blocks, which carry no Rigidbody,
        // while staying in place.
        trigger.AddComponent<Rigidbody>().isKinematic = true;
        // Pressed by blocks and the player, 1<<7|1<<9 = 640.
        return Set(trigger.AddComponent<Plate>(), target, driven, "pressingLayers", (LayerMask)(1 << 7 | 1 << 9), "materialToChange", trigger.GetComponent<MeshRenderer>().material);
    }

    /// <summary>
    /// A box of plain art: a box collider and a blank material.
    /// </summary>
    private static GameObject Box(string name, int layer, Vector3 position, Vector3 scale, bool trigger = false)
    {
        GameObject box = new GameObject(name) { layer = layer };
        box.transform.position = position;
        box.transform.localScale = scale;
        box.AddComponent<BoxCollider>().isTrigger = trigger;
        box.AddComponent<MeshRenderer>().material = new Material("Blank");
        return box;
    }

    /// <summary>
    /// Arguments alternate name and value: Set(x, "a", 1, "b", 2f) sets a = 1 and b = 2f. An odd
    /// count throws on the missing value.
    /// </summary>
    private static T Set<T>(T target, params object[] fields)
    {
        for (int i = 0; i < fields.Length; i += 2)
        {
            Host.Set(target, (string)fields[i], fields[i + 1]);
        }
        return target;
    }

    /// <summary>
    /// The scene, the cursor and, in SampleScene, what the player and the level show.
    /// </summary>
    public static string State()
    {
        string line = $"{SceneManager.GetActiveScene().name} cursor={Cursor.lockState} visible={Cursor.visible}";
        if (player == null)
        {
            return line;
        }
        Rigidbody body = player.GetComponent<Rigidbody>();
        // launch is the rotation in degrees from identity, so a plate turned 30 degrees about x
        // prints 30deg.
        return line + $" | pos={player.transform.position} vel={body.linearVelocity} grounded={player.isGrounded} launched={player.isBeingLaunched}"
            + $" | pistol={pistol.activeSelf} preview={preview.gameObject.activeSelf} at {preview.transform.position} placeable={preview.placeable}"
            + $" blocks={Blocks().Count} vignette={vignette.intensity.value:F2} | plates={doorPlate.pressed}/{launchPlatePlate.pressed}"
            + $" door={door.transform.position} launch={Quaternion.Angle(Quaternion.identity, launchPlate.transform.rotation):F0}deg";
    }
}
