/*
 * On button click, asks for a save path in a native dialog suggesting sample.txt, then writes a
 * fixed example string there.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class CanvasSampleSaveFileText : MonoBehaviour, UnityEngine.EventSystems.IPointerDownHandler
{
    public Text output;

    private string _data = "Example text created by StandaloneFileBrowser";

    public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {

    }
    private void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    public void OnClick()
    {
        var path = SFB.StandaloneFileBrowser.SaveFilePanel("Title", "", "sample", "txt");
        // Writing is skipped when the dialog returns no path.
        if (!string.IsNullOrEmpty(path))
        {
            // WriteAllText replaces any existing file at that path.
            File.WriteAllText(path, _data);
        }
    }
}
