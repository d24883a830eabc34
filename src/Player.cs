using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

/// <summary>
/// First-person controller: moving, jumping with coyote time, placing and removing blocks, and
/// weakening with the number of blocks placed.
/// </summary>
public class Player : MonoBehaviour
{
    private List<GameObject> instantiatedBlocks = new List<GameObject>();

    private Rigidbody rb;
    [HideInInspector] public bool isGrounded;
    [SerializeField] private TransparentBlock transparentBlockScript;

    // Audio Sources
    [SerializeField] private AudioSource placeBlock;
    [SerializeField] private AudioSource destroyBlock;

    // Vignette
    [SerializeField] private Volume volume;
    private Vignette volumeVignette;

    // Transforms
    [SerializeField] private Transform playerCamera;

    // Layer Masks
    [SerializeField] private LayerMask groundLayer;
    [SerializeField] private LayerMask obstructionLayer;
    [SerializeField] private LayerMask interactableLayer;

    // Materials
    [SerializeField] private Material removingBlockMat;
    private Material originalBlockMat;

    // Blocks
    [SerializeField] private GameObject transparentBlock;
    [SerializeField] private GameObject blockToInstantiate;
    private GameObject blockToRemove;
    private GameObject prevHitBlock; // This is used to store the previously hit block

    // Pistol
    [SerializeField] private GameObject pistol;

    // Movement
    private float moveSpeed;
    [SerializeField] private float baseMoveSpeed;
    private float jumpForce;
    [SerializeField] private float baseJumpForce;
    private float xRotation;
    private bool jumpInput;
    private bool jumpCooldown;
    [SerializeField] private float groundCheckRadius;
    [SerializeField] private float moveSpeedDeterioration;
    [SerializeField] private float jumpForceDeterioration;
    [SerializeField] private float vignetteDeterioration;
    bool placingBlock;
    [SerializeField] private float mouseSensitivity;
    [SerializeField] private float rayDistance;
    private int previousListCount;

    // Coyote Time
    public bool isBeingLaunched;
    public bool onCoyoteTime;
    [SerializeField] private float coyoteTimeDuration;
    public bool coyoteTimeStarted;
    public bool jumped;

    // Checkpoint
    Quaternion checkpointRotation;
    Vector3 checkpointLocation;

    // Start is called before the first frame update
    void Start()
    {
        pistol.SetActive(false);
        rb = GetComponent<Rigidbody>();
        Cursor.lockState = CursorLockMode.Locked;
        // Runs for the player's lifetime to clear isBeingLaunched once grounded again.
        StartCoroutine(CheckLandedFromLaunch());

        moveSpeed = baseMoveSpeed;
        jumpForce = baseJumpForce;

        if (volume.profile.TryGet(out volumeVignette))
        {
            Debug.Log("Vignette effect found!");
        }

        checkpointRotation = transform.rotation;
        checkpointLocation = transform.position;
    }

    private IEnumerator CheckLandedFromLaunch()
    {
        while (true)
        {
            // The delay gives a launched player time to leave the ground before grounding can end
            // the launch.
            yield return new WaitForSeconds(0.2f);
            while (isBeingLaunched)
            {
                if (isGrounded)
                {
                    isBeingLaunched = false;
                }
                yield return null;
            }
            yield return null;
        }
    }

    // Update is called once per frame
    void Update()
    {
        LookAround();
        CheckGrounded();

        // Jumping
        if (Input.GetKey(KeyCode.Space))
        {
            jumpInput = true;
        }
        else
        {
            jumpInput = false;
        }

        if(Input.GetKeyDown(KeyCode.R))
        {
            ResetToCheckpoint();
        }

        // Pistol
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            if (placingBlock)
            {
                pistol.SetActive(false);
                placingBlock = false;
                // Clears any removal highlight so a block is not left with the removing material
                // after the tool is put away.
                ReturnToOldMaterial();
            }
            else if(!placingBlock)
            {
                pistol.SetActive(true);
                placingBlock = true;
                transparentBlockScript.BecomePlacable();    
            }
        }

        // Placing blocks
        if (placingBlock)
        {
            TryPlaceBlock();
        }
        else
        {
            transparentBlock.SetActive(false);
        }
    }

    private void FixedUpdate()
    {
        Move();
        Jump();
        ChangeCharacterStrength();
    }

    private void ResetToCheckpoint()
    {
        transform.position = checkpointLocation;
        transform.rotation = checkpointRotation;
        rb.linearVelocity = Vector3.zero;

        // Blocks already destroyed yield null entries here; Destroy is given the null reference
        // and the list is cleared anyway.
        foreach(GameObject block in instantiatedBlocks)
        {
            Destroy(block);
        }
        instantiatedBlocks.Clear();
    }

    /// <summary>
    /// Moves the player.
    /// </summary>
    private void Move()
    {
        if (!isBeingLaunched)
        {
            float moveX = Input.GetAxis("Horizontal");
            float moveZ = Input.GetAxis("Vertical");

            Vector3 move = transform.right * moveX + transform.forward * moveZ;

            // Vertical velocity is kept so gravity and jumps are not cancelled by horizontal
            // input.
            rb.linearVelocity = new Vector3(move.x * moveSpeed, rb.linearVelocity.y, move.z * moveSpeed);
        }
    }

    /// <summary>
    /// Rotates the players view
    /// </summary>
    private void LookAround()
    {
        float mouseX = Input.GetAxis("Mouse X") * mouseSensitivity;
        float mouseY = Input.GetAxis("Mouse Y") * mouseSensitivity;

        xRotation -= mouseY;
        // Clamping pitch to plus or minus 90 degrees stops the camera flipping over.
        xRotation = Mathf.Clamp(xRotation, -90f, 90f);
        playerCamera.localRotation = Quaternion.Euler(xRotation, 0f, 0f);
        transform.Rotate(Vector3.up * mouseX);
    }

    /// <summary>
    /// Jumps the player.
    /// </summary>
    private void Jump()
    {
        // Apply jump force when on the ground
        if (jumpInput)
        {
            if (isGrounded || onCoyoteTime)
            {
                // jumpCooldown and jumped together allow a single jump per grounding; jumped
                // clears only on ground after the cooldown.
                if (!jumpCooldown && !jumped)
                {
                    rb.AddForce(Vector3.up * jumpForce, ForceMode.Impulse);
                    jumpCooldown = true;
                    jumped = true;
                    StartCoroutine(RefreshJumpCooldown());
                }
            }
        }
    }

    /// <summary>
    /// Changes the characters strength according to how many blocks they have placed.
    /// </summary>
    private void ChangeCharacterStrength()
    {
        // Recomputing only when the count changes avoids rewriting the vignette every step.
        if(previousListCount == instantiatedBlocks.Count) // if count is the same, return
        {
            return;
        }

        previousListCount = instantiatedBlocks.Count;

        // Each block removes baseMoveSpeed / moveSpeedDeterioration; for example base 10 and
        // deterioration 5 remove 2 per block, so 5 blocks reach zero speed.
        float moveSpeedLossPerBlock = baseMoveSpeed / moveSpeedDeterioration;
        float vignettePerBlock = 1 / vignetteDeterioration;

        // Allows movement speed to downgrade progessively as you place more blocks, but allways at the same rate.
        float movementSpeed = baseMoveSpeed - (moveSpeedLossPerBlock * previousListCount);

        // Allows jump force to downgrade progessively as you place more blocks
        float jumpingForce = Mathf.Lerp(baseJumpForce, 0, (previousListCount / jumpForceDeterioration));

        if (movementSpeed < 0)
        {
            movementSpeed = 0;
        }

        if (jumpingForce < 0)
        {
            jumpingForce = 0;
        }

        // Vignette grows by 1 / vignetteDeterioration per block; for example with 4, two blocks
        // give 0.5.
        volumeVignette.intensity.value = previousListCount * vignettePerBlock;

        moveSpeed = movementSpeed;
        jumpForce = jumpingForce;
    }

    /// <summary>
    /// Tries to place a block
    /// </summary>
    private void TryPlaceBlock()
    {
        Ray ray = new Ray(playerCamera.position, playerCamera.forward);

        // Shoot a ray from the camera, if it hits a obstructive layer, do not allow block placement
        RaycastHit nearestHit;
        // The first ray uses every layer so removal and obstruction see whatever is nearest.
        if (Physics.Raycast(ray, out nearestHit, rayDistance))
        {
            HandleBlockRemoval(nearestHit);

            if ((obstructionLayer & (1 << nearestHit.collider.gameObject.layer)) != 0)
            {
                Debug.Log("Obstruction detected: " + nearestHit.collider.name);

                if(transparentBlock.activeSelf)
                {
                    transparentBlock.SetActive(false); 
                }

                prevHitBlock = nearestHit.collider.gameObject;

                return;
            }
        }

        // Shoots a ray from the camera, if it hits a interactable layer, set the position of the transparent block to that blocks position.
        RaycastHit interactableHit;

        if (Physics.Raycast(ray, out interactableHit, rayDistance, interactableLayer))
        {
            if (!transparentBlock.activeSelf) // if the transparent block is not active, make it active
            {
                transparentBlock.SetActive(true); 
            }

            if(prevHitBlock != interactableHit.collider.gameObject) // when the player hits a new block
            {
                // A new target clears the grounded-based unplaceable state left from the last
                // target.
                transparentBlockScript.BecomePlacable(); // overrides the isGrounded function
            }

            // calculates the position of the block relative to where was hit
            Vector3 blockInstantiatePos = GetCorrectBlockPosition(interactableHit); 
            transparentBlock.transform.position = blockInstantiatePos; // moves the preview block

            // Left Click to Spawn Block
            if (Input.GetMouseButtonDown(0)) 
            {
                if(transparentBlockScript.placeable == true)
                {
                    GameObject _block = Instantiate(blockToInstantiate, blockInstantiatePos, Quaternion.identity);                   
                    instantiatedBlocks.Add(_block);
                    placeBlock.Play();
                }
            }

            prevHitBlock = interactableHit.collider.gameObject;
        }
        else // Added so that the transparent block does not remain after moving from a block of interest
        {
            if (transparentBlock.activeSelf)
            {
                transparentBlock.SetActive(false);
            }

            ReturnToOldMaterial();
        }
        Debug.DrawRay(ray.origin, ray.direction * rayDistance, Color.red);
    }

    /// <summary>
    /// Calculates the position of the block relative to where the object was hit
    /// </summary>
    /// <param name="_hit">Hit info from the raycast</param>
    private Vector3 GetCorrectBlockPosition(RaycastHit _hit)
    {
        // The preview is pushed out along the surface normal by half the block's x scale from the
        // hit point, so it sits against the surface.
        float blockOffset = blockToInstantiate.transform.localScale.x / 2;

        // return the position of the hit combined with the normals offset (the hit position plus the direction is normal to the surface)
        return _hit.point + (_hit.normal * blockOffset); 
    }

    /// <summary>
    /// Gives the previously changed block its original material
    /// </summary>
    private void ReturnToOldMaterial()
    {
        if(blockToRemove != null)
        {
            blockToRemove.GetComponent<MeshRenderer>().material = originalBlockMat;
            blockToRemove = null;
        }
    }

    /// <summary>
    /// Handles the block removal process
    /// </summary>
    private void HandleBlockRemoval(RaycastHit hit)
    {
        // Layer 7 marks removable blocks; only one block at a time holds the removing material.
        if(hit.collider.gameObject.layer == 7) // if the hit collider is on the block destroy layer
        {
            if(blockToRemove != null) // there is already a block changed
            {
                if(blockToRemove != hit.collider.gameObject) // the removing block has changed, ensures no unwanted loops
                {
                    blockToRemove.GetComponent<MeshRenderer>().material = originalBlockMat; // return the previous block to its original state
                    blockToRemove = hit.collider.gameObject;
                    MeshRenderer _blockRend = blockToRemove.GetComponent<MeshRenderer>();
                    // The block's current material is saved so it can be put back when the
                    // highlight moves away.
                    originalBlockMat = _blockRend.material;
                    _blockRend.material = removingBlockMat;
                }    
            }
            else // if there is no removing blocks active
            {
                blockToRemove = hit.collider.gameObject;
                MeshRenderer _blockRend = blockToRemove.GetComponent<MeshRenderer>();
                originalBlockMat = _blockRend.material;
                _blockRend.material = removingBlockMat;
            }

            if (Input.GetMouseButtonDown(1))
            {
                // The block is dropped from the list so the strength penalty eases.
                instantiatedBlocks.Remove(blockToRemove); // removes block from list
                Destroy(blockToRemove); // destroys block object
                destroyBlock.Play();
            }
        }
        else
        {
            ReturnToOldMaterial();
        }
    }

    /// <summary>
    /// Checks if the player hits the ground with a raycast.
    /// </summary>
    private void CheckGrounded()
    {
        // A ray of length groundCheckRadius from the pivot; its length must reach the floor below
        // the pivot.
        isGrounded = Physics.Raycast(transform.position, Vector3.down, groundCheckRadius, groundLayer);

        if (isGrounded && !jumpCooldown) // if the player is back on the ground and not setting the cooldown anymore (this ensures the effect)
        {
            jumped = false; // ensures we are back in a state where we can jump again
        }

        // Coyote time starts once per airborne stretch and not while launched; coyoteTimeStarted
        // clears only on landing.
        if(!isGrounded && !coyoteTimeStarted && !isBeingLaunched) // if the player is not grounded and coyote time has not started yet
        {
            onCoyoteTime = true;
            coyoteTimeStarted = true;
            StartCoroutine(CoyoteTime());
            return;
        }

        if (isGrounded)
        {
            coyoteTimeStarted = false;
        }
    }

    /// <summary>
    /// Refreshes the players jump cooldown
    /// </summary>
    private IEnumerator RefreshJumpCooldown()
    {
        // Counts fixed steps, assuming 0.02 seconds each, so about 10 steps and 0.2 seconds at
        // that rate.
        for (float i = 0; i < 0.2f; i += 0.02f)
        {
            yield return new WaitForFixedUpdate();
        }
        jumpCooldown = false;
    }

    /// <summary>
    /// Lets our character still jump for a short time after leaving the ground
    /// </summary>
    private IEnumerator CoyoteTime()
    {
        // Also counts fixed steps at an assumed 0.02 seconds, so real time differs if the physics
        // rate changes.
        for (float time = 0; time < coyoteTimeDuration; time += 0.02f)
        {
            yield return new WaitForFixedUpdate();
        }
        onCoyoteTime = false;
    }


    private void OnTriggerEnter(Collider collider)
    {
        // Block Despawner resets pistol progress
        if(collider.CompareTag("BlockDespawner"))
        {
            foreach (GameObject block in instantiatedBlocks) 
            {
                Destroy(block);
            }

            instantiatedBlocks.Clear();

            checkpointRotation = transform.rotation;
            checkpointLocation = transform.position;
        }

        if(collider.CompareTag("Finishh"))
        {
            SceneManager.LoadScene("Complete");
        }
    }
}
