/*
 * When the attached button is clicked, lets the user pick one text file in a native dialog. A
 * coroutine then loads the file's contents into a Text component.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class CanvasSampleOpenFileText : MonoBehaviour, UnityEngine.EventSystems.IPointerDownHandler
{
    public Text output;
    public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {

    }

    private void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        var paths = SFB.StandaloneFileBrowser.OpenFilePanel("Title", "", "txt", false);
        if (paths.Length > 0)
        {
            // Only the first path is used. It is turned into an absolute file URI so that WWW can
            // load it.
            StartCoroutine(OutputRoutine(new System.Uri(paths[0]).AbsoluteUri));
        }
    }

    private System.Collections.IEnumerator OutputRoutine(string url)
    {
        var loader = new WWW(url);
        yield return loader;
        output.text = loader.text;
    }
}
