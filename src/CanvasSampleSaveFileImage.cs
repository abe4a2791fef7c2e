/*
 * Builds a 100 by 100 solid red PNG once in Awake. On each button click, it writes those bytes to
 * the path chosen in a native save dialog.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class CanvasSampleSaveFileImage : MonoBehaviour, UnityEngine.EventSystems.IPointerDownHandler
{
    public Text output;

    private byte[] _textureBytes;

    private void Awake()
    {
        var width = 100;
        var height = 100;
        var tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        for (var x = 0; x < width; x++)
        {
            for (var y = 0; y < height; y++)
            {
                tex.SetPixel(x, y, Color.red);
            }
        }
        tex.Apply();
        // Only the encoded PNG bytes are kept. The texture is destroyed right after so it does not
        // stay in memory.
        _textureBytes = tex.EncodeToPNG();
        Destroy(tex);
    }
    public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {

    }
    private void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    public void OnClick()
    {
        var path = SFB.StandaloneFileBrowser.SaveFilePanel("Title", "", "sample", "png");
        // A null or empty path means no file was chosen, so nothing is written.
        if (!string.IsNullOrEmpty(path))
        {
            File.WriteAllBytes(path, _textureBytes);
        }
    }
}
