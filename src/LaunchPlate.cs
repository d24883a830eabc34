/*
 * Runs a plate that tilts open, tilts back and waits a cooldown, over and over, while enough
 * pressure plates hold it, and flings the player if they are on it as it opens. Plates raise
 * buttonPresses. FixedUpdate turns that count into openingAndClosing, which the coroutine started
 * in Start reads at the top of each cycle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LaunchPlate : MonoBehaviour
{
    [SerializeField] private int pressesNeeded;
    public float buttonPresses;
    private Vector3 originalRotation;
    [SerializeField] private Vector3 desiredRotation;
    [SerializeField] private float openSpeed;
    [SerializeField] private float closeSpeed;
    [SerializeField] private float cooldown;

    private bool openingAndClosing;
    private bool opened;
    private bool closed;

    [SerializeField] private bool playerOnPlate;
    [SerializeField] private float launchForce;
    [SerializeField] private float arcHeight;
    [SerializeField] private Rigidbody player;
    [SerializeField] private Player playerScript;
    private bool playerLaunched;

    // Start is called before the first frame update
    void Start()
    {
        // The rest rotation is identity whatever the plate's scene rotation, so desiredRotation is
        // an Euler offset from zero.
        originalRotation = Vector3.zero;
        StartCoroutine(OpenAndClosePlate());
    }

    void FixedUpdate()
    {
        // The coroutine reads the flag only between cycles, so releasing the plates mid-cycle
        // still lets the open, close and cooldown finish.
        if (buttonPresses >= pressesNeeded)
        {
            openingAndClosing = true;
        }
        else
        {
            openingAndClosing = false;
        }
    }

    /// <summary>
    /// Opens and closes a plate, with a cooldown.
    /// </summary>
    private IEnumerator OpenAndClosePlate()
    {
        while (true)
        {
            if (!openingAndClosing)
            {
                yield return null;
            }
            else
            {
                while (!opened)
                {
                    OpenPlate();
                    yield return new WaitForFixedUpdate();
                }

                opened = false;

                while (!closed)
                {
                    ClosePlate();
                    yield return new WaitForFixedUpdate();
                }

                closed = false;
                // After the wait the loop checks the flag again and starts another cycle if the
                // plates are still held.
                yield return new WaitForSeconds(cooldown);
            }
        }
    }

    private void OpenPlate()
    {
        // openSpeed is degrees per call and the coroutine calls this once per physics step, so 90
        // degrees at 3 per step takes 30 steps.
        transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.Euler(originalRotation + desiredRotation), openSpeed);

        if (transform.rotation == Quaternion.Euler(originalRotation + desiredRotation))
        {
            opened = true;
        }

        // playerLaunched limits the launch to once per opening, and ClosePlate clears it.
        if (playerOnPlate && !playerLaunched)
        {
            LaunchPlayer();
        }
    }

    private void ClosePlate()
    {
        transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.Euler(originalRotation), closeSpeed);

        if (transform.rotation == Quaternion.Euler(originalRotation))
        {
            closed = true;
        }

        playerLaunched = false;
    }

    private void OnTriggerEnter(Collider collider)
    {
        if (collider.gameObject.layer == 9) // if the trigger hits the player
        {
            playerOnPlate = true;
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        if (collider.gameObject.layer == 9) // if the trigger hits the player
        {
            playerOnPlate = false;
        }
    }

    private void LaunchPlayer()
    {
        // Player skips its own movement input while this is set, so this velocity holds until
        // Player sees it grounded.
        playerScript.isBeingLaunched = true;
        playerLaunched = true;

        // The velocity is in world space: launchForce 10 and arcHeight 5 give (0, 5, -10).
        Vector3 launchVelocity = (Vector3.back * launchForce) + (Vector3.up * arcHeight);
        player.linearVelocity = launchVelocity;
    }
}
