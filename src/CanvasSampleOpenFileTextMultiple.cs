/*
 * When the button is clicked, lets the user pick several files in one native dialog and converts
 * each path to a file URI. A coroutine then loads the files one after another and puts their
 * combined text into one Text component.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[RequireComponent(typeof(Button))]
public class CanvasSampleOpenFileTextMultiple : MonoBehaviour, UnityEngine.EventSystems.IPointerDownHandler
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
        // The final true asks the dialog for multiple selection.
        var paths = SFB.StandaloneFileBrowser.OpenFilePanel("Open File", "", "", true);
        if (paths.Length > 0)
        {
            var uri = new List<string>(paths.Length);
            for (var i = 0; i < paths.Length; i++)
            {
                uri.Add(new System.Uri(paths[i]).AbsoluteUri);
            }
            StartCoroutine(OutputRoutine(uri.ToArray()));
        }
    }

    private System.Collections.IEnumerator OutputRoutine(string[] urlArr)
    {
        var outputText = "";
        for (var i = 0; i < urlArr.Length; i++)
        {
            var loader = new WWW(urlArr[i]);
            // Each load waits for the previous one, so texts are appended in selection order with
            // no separator. The Text is set only after every file has loaded.
            yield return loader;
            outputText += loader.text;
        }
        output.text = outputText;
    }
}
