using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;


public class DropHandler : MonoBehaviour
{

    public bool allowPlayListItem; // Whether this list allows PlayListItem
    public bool allowPlayListTrack; // Whether this list allows PlayListTrack

    // Method to handle drop event
    public void HandleOnElementDropped(ReorderableListEventStruct eventStruct)
    {
        GameObject droppedItem = eventStruct.DroppedObject;
        ReorderableList PlayListFromList = eventStruct.FromList;

        // Check if the dropped item is of an allowed type for this list
        if ((allowPlayListItem && droppedItem.GetComponent<PlayListItem>() != null) ||
            (allowPlayListTrack && droppedItem.GetComponent<PlayListTrack>() != null))
        {
            Debug.Log("Item allowed in this list.");

        }
        else
        {
            Debug.Log("Item not allowed in this list. Returning to original list.");
            if (PlayListFromList != null)
            {
                // Move the item back to the original list
                Transform droppedTransform = droppedItem.transform;
                droppedTransform.SetParent(PlayListFromList.Content);
                droppedTransform.SetSiblingIndex(eventStruct.FromIndex);
                Debug.Log("Object moved back to the original list.");
                
            }
        }
    }
}
