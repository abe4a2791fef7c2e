/*
 * Panel holding a text field; ClosePanel hides its own GameObject.
 */
using TMPro;
using UnityEngine;

public class PresentIist : MonoBehaviour
{
    public TextMeshProUGUI listText;

    public void ClosePanel()
    {
        this.gameObject.SetActive(false);
    }
}
