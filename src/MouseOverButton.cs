/*
 * While the pointer is over this UI element, swaps the system cursor for a hand texture loaded
 * from Resources. The default cursor comes back when the pointer leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MouseOverButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{

    public Texture2D cursor;
    public bool isButton = true;
    void Start()
    {
        // Replaces any texture assigned in the inspector.
        cursor = Resources.Load("cursorHand") as Texture2D;

    }
    #region IPointerEnterHandler implementation

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (isButton)
        {
            Cursor.SetCursor(cursor, Vector2.zero, CursorMode.Auto);
        }
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }

    #endregion
}
