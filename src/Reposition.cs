/*
 * Moves a configured list of transforms back to their start spots, or turns each of them to face
 * the world canvas start position. Entries flagged as the player get their PlayerMovement delayed
 * before they are moved.
 */
using System.Collections.Generic;
using Priralio.LocalPlayerMovement;
using UnityEngine;

[System.Serializable]
public class ObjectToReposition
{
    public Transform objectToRepositionT;
    public Transform startSpot;
    public bool isPlayer;
}
public class Reposition : MonoBehaviour
{
    public List<ObjectToReposition> objects;

    public Transform worldCanvasStartPosition;
    private PlayerMovement playerMovement;

    public void RepositionButton()
    {
        int length = objects.Count;
        for (int i = 0; i < length; i++)
        {
            ObjectToReposition objToReposition = objects[i];
            if (objToReposition.isPlayer)
            {
                // The PlayerMovement is fetched from the first player entry and cached; later
                // player entries reuse that same component.
                if (playerMovement == null)
                {
                    playerMovement = objToReposition.objectToRepositionT.GetComponent<PlayerMovement>();
                }
                playerMovement.DelayPlayerMovement();
            }
            objToReposition.objectToRepositionT.position = objToReposition.startSpot.position;
            objToReposition.objectToRepositionT.rotation = objToReposition.startSpot.rotation;
        }
    }

    public void RepositionOnlyRotationButton()
    {
        int length = objects.Count;
        for (int i = 0; i < length; i++)
        {
            ObjectToReposition objToReposition = objects[i];

            // LookRotation uses the full vector from the object to the canvas start point, so a
            // height difference tilts the object as well. startSpot is not used here.
            Quaternion newrot = Quaternion.LookRotation(worldCanvasStartPosition.position - objToReposition.objectToRepositionT.position);
            objToReposition.objectToRepositionT.rotation = newrot;
        }
    }
}
