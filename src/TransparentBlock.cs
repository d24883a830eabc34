/*
 * Decides whether the block preview may be placed and swaps its material to match. Update blocks
 * placement while the player is airborne and restores it on landing. Trigger overlap blocks it and
 * exit restores it, and Player also calls BecomePlacable.
 */
using UnityEngine;

public class TransparentBlock : MonoBehaviour
{
    public bool placeable;
    public bool updatedGrounded;

    [SerializeField] private MeshRenderer meshRenderer;
    [SerializeField] private Player player;

    [SerializeField] private Material unplaceableMaterial;
    [SerializeField] private Material originalMaterial;

    // Start is called before the first frame update
    void Start()
    {
        // The material is cached before any swap so BecomePlacable can restore it.
        originalMaterial = meshRenderer.material;
        placeable = true;
    }

    private void Update()
    {
        if(!player.isGrounded)
        {
            if(placeable)
            {
                BecomeUnplacable();
            }

            updatedGrounded = false;
        }
        
        if(player.isGrounded)
        {
            // updatedGrounded restores placement only on the first grounded frame, so blocking by
            // an overlap is not undone on every later frame.
            if(!updatedGrounded)
            {
                if(!placeable)
                {
                    BecomePlacable();
                }

                updatedGrounded = true;
            }
        }
    }

    private void OnTriggerStay(Collider collider)
    {
        if(placeable) 
        {
            BecomeUnplacable(); 
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        if(!placeable) 
        {
            BecomePlacable(); 
        }
    }

    /// <summary>
    /// Allows block placement onto the targeted material.
    /// </summary>
    public void BecomePlacable()
    {
        placeable = true;
        meshRenderer.material = originalMaterial;
    }

    /// <summary>
    /// Disallows block placement onto the targeted material.
    /// </summary>
    public void BecomeUnplacable()
    {
        placeable = false;
        meshRenderer.material = unplaceableMaterial;
    }
}
