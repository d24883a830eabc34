using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Opens once the summed presses from linked plates reach pressesNeeded and eases back when any
/// plate is released; with pressesNeeded of zero it is always open.
/// </summary>
public class Door : MonoBehaviour
{
    [SerializeField] private int pressesNeeded;
    public float buttonPresses;
    private Vector3 originalPosition;
    [SerializeField] private Vector3 desiredPosition;
    [SerializeField] private float doorSpeed;

    // Start is called before the first frame update
    void Start()
    {
        originalPosition = transform.position;
    }

    void FixedUpdate()
    {
        if(buttonPresses >= pressesNeeded)
        {
            OpenDoor();
            return;
        }
        CloseDoor();
    }

    /// <summary>
    /// Moves the door towards its open position.
    /// </summary>
    private void OpenDoor()
    {
        // The target is an offset from the start position, not a world position; lerping by a
        // fixed fraction each step slows near the target and never quite lands on it.
        transform.position = Vector3.Lerp(transform.position, originalPosition +  desiredPosition, doorSpeed * Time.fixedDeltaTime);
    }

    /// <summary>
    /// Moves the door back towards its original position.
    /// </summary>
    private void CloseDoor()
    {
        transform.position = Vector3.Lerp(transform.position, originalPosition, doorSpeed * Time.fixedDeltaTime);
    }
}
