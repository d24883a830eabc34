/*
 * Counts objects on the chosen layers inside its trigger. When that count moves between empty and
 * occupied, it adds or removes one press on its linked door or launch plate and lights or darkens
 * a material. Because changes happen only on those transitions, each plate adds at most one press.
 */
using System.Collections.Generic;
using UnityEngine;

public class Plate : MonoBehaviour
{
    private List<GameObject> pressingObjects = new List<GameObject>();

    [SerializeField] private Door door;
    [SerializeField] private LaunchPlate launchPlate;
    [SerializeField] private LayerMask pressingLayers;
    [SerializeField] private Material materialToChange;

    public bool pressed;

    private void Start()
    {
        // The plate starts dark until it is pressed.
        materialToChange.EnableKeyword("_EMISSION");
        materialToChange.SetColor("_EmissionColor", new Color(0, 0, 0));
    }

    private void FixedUpdate()
    {
        for(int i = 0; i < pressingObjects.Count; i++)
        {
            // Destroyed objects give no exit callback, so they are dropped here, and i-- keeps the
            // index on the entry that shifted into this slot.
            if(pressingObjects[i] == null)
            {
                pressingObjects.Remove(pressingObjects[i]);
                i--;
            }
        }

        // Check if any pressing objects are on the button
        if ((pressingObjects.Count > 0) && pressed == false)
        {
            pressed = true;
            ActivateButton();
        }
        else if ((pressingObjects.Count <= 0) && pressed == true)
        {
            pressed = false;
            DeactivateButton();
        }
    }

    private void OnTriggerEnter(Collider collider)
    {
        // Check if the collider matches any of the specified layers
        if ((pressingLayers & (1 << collider.gameObject.layer)) != 0 && !pressingObjects.Contains(collider.gameObject))
        {
            // 1 << layer tests the object's layer in the mask, so layer 3 checks bit value 8.
            // Contains keeps one entry per object.
            pressingObjects.Add(collider.gameObject);
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        // Check if the collider matches any of the specified layers
        if ((pressingLayers & (1 << collider.gameObject.layer)) != 0 && pressingObjects.Contains(collider.gameObject))
        {
            pressingObjects.Remove(collider.gameObject);
        }
    }

    private void ActivateButton()
    {
        // If both targets are set, only the door is driven. With pressesNeeded 2, two held plates
        // sharing a door give 2 and open it.
        if (door != null)
        {
            materialToChange.SetColor("_EmissionColor", new Color(0, 0.145f, 0.188f));
            door.buttonPresses++;
        }
        else if (launchPlate != null)
        {
            materialToChange.SetColor("_EmissionColor", new Color(0, 0.145f, 0.188f));
            launchPlate.buttonPresses++;
        }
    }

    private void DeactivateButton()
    {
        if (door != null)
        {
            materialToChange.SetColor("_EmissionColor", new Color(0, 0.0f, 0.0f));
            door.buttonPresses--;
        }
        else if (launchPlate != null)
        {
            materialToChange.SetColor("_EmissionColor", new Color(0, 0.0f, 0.0f));
            launchPlate.buttonPresses--;
        }
    }
}
