/*
 * Looks up lyrics from a web endpoint by track and artist. FetchLyrics sends a GET with both
 * values URL-escaped as query parameters, parses the JSON reply into LyricsResponse, filters the
 * text and shows it, then enables the Use button. UseLyrics copies the shown text into the scene's
 * LyricsEditor and clears this panel. The loading indicator stays visible for the whole request
 * and is hidden whatever the outcome.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using System.Collections;
using Ookii.Dialogs;
using System.Text.RegularExpressions;

public class LyricsFinder : MonoBehaviour
{
    public TMP_InputField artist;
    public GameObject useButton;

    public TMP_InputField track;
    public TMP_InputField actualLyricsField;
    public TextMeshProUGUI response;
    public UnityEngine.UI.ScrollRect scrollRect;
    public GameObject loadingGif;

    private void Start()
    {
        useButton.SetActive(false);
    }

    public void GetLyricsButton()
    {

        StartCoroutine(FetchLyrics());
    }

    public IEnumerator FetchLyrics()
    {
        response.text = "";
        loadingGif.gameObject.SetActive(true);

        // Escaping stops spaces, ampersands and question marks in the inputs from breaking the
        // query string.
        string url = phpUrl
                           + "?track=" + UnityWebRequest.EscapeURL(track.text)
                           + "&artist=" + UnityWebRequest.EscapeURL(artist.text);

        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                string jsonResponse = request.downloadHandler.text;
                Debug.Log("Raw Lyrics JSON: " + jsonResponse);

                // JsonUtility fills only the fields named lyrics, title and artist. A reply with
                // no lyrics value, or an empty one, falls into the not-found branch.
                LyricsResponse lyricsData = JsonUtility.FromJson<LyricsResponse>(jsonResponse);

                if (lyricsData != null && !string.IsNullOrEmpty(lyricsData.lyrics))
                {
                    string sanitizedLyrics = FormatLyrics(lyricsData.lyrics);
                    response.text = sanitizedLyrics;
                    RefreshScroll();
                    useButton.SetActive(true);
                }
                else
                {
                    response.text = "Lyrics not found.";
                }
            }
            else
            {
                Debug.LogError("Error fetching lyrics: " + request.error);
                response.text = "Error fetching lyrics.";
            }
        }
        loadingGif.gameObject.SetActive(false);
    }

    /// <summary>
    /// Keeps only ASCII letters, digits, whitespace and the listed punctuation, so accented letters
    /// are dropped too. "Héllo  world ♪" becomes "Hllo world". Only runs of spaces collapse; tabs
    /// and newlines stay.
    /// </summary>
    private string FormatLyrics(string lyrics)
    {
        // Remove non-alphanumeric characters, excluding common punctuation and spaces
        lyrics = Regex.Replace(lyrics, @"[^a-zA-Z0-9\s\[\]\(\)\-\.,'""!?;:\n]", "");

        // Replace multiple spaces with a single space
        lyrics = Regex.Replace(lyrics, @"[ ]{2,}", " ");

        return lyrics.Trim();
    }

    private void RefreshScroll()
    {
        actualLyricsField.ForceLabelUpdate();
        scrollRect.verticalNormalizedPosition = 1f;
    }

    /// <summary>
    /// Needs a LyricsEditor in the scene. It copies the filtered text shown in response, not the
    /// raw reply.
    /// </summary>
    public void UseLyrics()
    {
        LyricsEditor lyricsEditor = FindObjectOfType<LyricsEditor>();
        lyricsEditor.lyricsInputField.text = response.text;

        response.text = "";
        useButton.SetActive(false);
        artist.text = "";
        track.text = "";
    }

    private string phpUrl = "https://lyrics-service.example/lyrics/getMyLyrics.php";

    [Serializable]
    private class LyricsResponse
    {
        public string lyrics;
        public string title;
        public string artist;
    }
}
