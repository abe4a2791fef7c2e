/*
 * Lyrics editing panel: LoadLyrics takes the text and title, and Save and Cancel hand control back
 * to TrackListingManager. After each load, the input field is disabled for 0.2 seconds, then
 * re-enabled with its label rebuilt and the scroll view reset to the top. Awake sets the static
 * Instance to this editor and hides the keyboard icon.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using System.Windows.Forms;
using Debug = UnityEngine.Debug;
using System.Collections.Generic;
using UnityEngine.UI;


public class LyricsEditor : MonoBehaviour
{
    public string lyricsFilePath;
    public GameObject proEditor;
    public GameObject keyboardicon;
    public TMP_InputField lyricsInputField;
    public ScrollRect scrollRect; // Reference to the ScrollRect component
    public TrackListingManager editSongListButton;
    public TextMeshProUGUI trackName;
    public Toggle inlineEditor;
    private TouchScreenKeyboard keyboard;
    public static LyricsEditor Instance;


    public void LoadLyrics(string lyrics, string songTitle)
    {
        inlineEditor.isOn = false;
        lyricsInputField.text = lyrics;
        trackName.text = songTitle;
        StartCoroutine(UpdateTextField());
        RefreshScroll();
    }

    public void InlineEditor()
    {
        // Flips rich-text parsing, so markup tags either format the text or show as typed.
        lyricsInputField.richText = !lyricsInputField.richText;
    }

    public void SaveLyrics()
    {
        editSongListButton.SaveLyrics();
    }
    public void Cancel()
    {
        editSongListButton.CancelLyrics();
    }

    public void RefreshField()
    {
        StartCoroutine(UpdateTextField());
    }

    /// <summary>
    /// The field stays disabled until RefreshScroll runs after the wait; if this coroutine is
    /// stopped midway, the field remains disabled.
    /// </summary>
    public IEnumerator UpdateTextField()
    {
        UnityEngine.Debug.Log("turning off lyrics");
        lyricsInputField.enabled = false;
        yield return new WaitForSeconds(0.2f);
        RefreshScroll();
    }
    public void RefreshScroll()
    {
        // Re-enables the field, rebuilds its label, and sets the normalized position to 1, which
        // is the top of the scroll view.
        lyricsInputField.enabled = true;
        lyricsInputField.ForceLabelUpdate();
        scrollRect.verticalNormalizedPosition = 1f;
    }

    public void OpenKeyboard()
    {
        Debug.Log("Native text editor only available on iOS.");
    }

    private void Awake()
    {
        Instance = this;
        keyboardicon.SetActive(false);
    }
    public void ReceiveUpdatedLyrics(string updatedLyrics)
    {
        // Toggles rich text before replacing the text, so each call switches the display mode.
        InlineEditor();
        Debug.Log("Received updated lyrics: " + updatedLyrics);
        // Update the input field with the received text
        lyricsInputField.text = updatedLyrics;
    }

    string currentLyrics = "";


    void Update()
    {

    }
    public void OnLyricsInputClick()
    {
        OpenKeyboard();
    }
}
