/*
 * Runs a playlist editor in which each top-level folder under the persistent data path is one
 * track, playlists.txt in the Playlists folder lists the playlists, and each playlist's songs live
 * in playlist-<ID>.txt beside it. Start loads the playlist panel after a one-second delay, and
 * LoadPlaylistTracks fills the current playlist and the available-tracks list. Drops in
 * ReorderableLists rewrite either playlists.txt or the current playlist file from the on-screen
 * child order. A "free" account type caps playlists at two and tracks at ten.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using UnityEngine;
using TMPro;
using System.Text.RegularExpressions;
using System.Linq;
using UnityEngine.Events;
using static UnityEngine.UI.Extensions.ReorderableList;
using UnityEngine.UI.Extensions;
using UnityEngine.UI;
using Application = UnityEngine.Application;
namespace UnityEngine.UI.Extensions
{
public class PlaylistManager : MonoBehaviour
{
    public GameObject resetButton;
    public TMP_InputField mySearchBox;
    private FileSystemManager fileSystemManager;
    public TextMeshProUGUI timer;

    /// <summary>
    /// ID of the playlist whose tracks are on screen; set by LoadPlaylistTracks and used to pick
    /// the file UpdatePlaylistFile rewrites and the playlist GoSearch reloads.
    /// </summary>
    private int currentPlID;
    private int currentplaylistID;
    private string currentPlaylistName;
    public TextMeshProUGUI playlistName;
    public TMP_InputField playlistNameInput;
    public CanvasGroup popup;

    public TextMeshProUGUI trackCounter;

    public GameObject playlistPanel;
    public GameObject availableList;
    public GameObject actualPlaylist;
    public GameObject addPlaylistButton;
    public GameObject limitText;
    

   

    /// <summary>
    /// fileSystemManager must be found here, because LoadPlaylists and the track methods read its
    /// account type.
    /// </summary>
    void Start(){
        addPlaylistButton.SetActive(false);
        fileSystemManager = FindObjectOfType<FileSystemManager>();

        resetButton.SetActive(false);
        StartCoroutine(LoadPLaylistsLate());

        ReorderableList[] lists = Object.FindObjectsOfType<ReorderableList>();
        foreach (var list in lists)
        {
            list.OnElementDropped.AddListener(ElementDropped);
        }
        
    }

    private IEnumerator LoadPLaylistsLate()
    { 
        
        yield return new WaitForSeconds(1);
        LoadPlaylists();
    }


    
    /// <summary>
    /// Running total, in seconds, summed only by AddTrackToPlaylist; nothing in this class resets
    /// it.
    /// </summary>
    public float totalDuration = 0;
    /// <summary>
    /// Adds one track folder's duration to totalDuration and logs the total as minutes and seconds;
    /// for example, a running total of 185 seconds logs 03:05.
    /// </summary>
    public void AddTrackToPlaylist(string filePath)
    {
        float trackDuration = GetAudioDuration(filePath);
        totalDuration += trackDuration;

        string minutes = Mathf.Floor(totalDuration / 60).ToString("00");
        string seconds = Mathf.Floor(totalDuration % 60).ToString("00");

        
        Debug.Log($"Track added. Total playlist time: {minutes}:{seconds}");
    }

    /// <summary>
    /// Takes a track folder, not a file, and returns the duration of the first file
    /// Directory.GetFiles lists whose name ends in lowercase .mp3 or .wav. A missing folder, no
    /// such file or a read error each logs and returns 0, so callers can sum results without
    /// checks.
    /// </summary>
    private float GetAudioDuration(string folderPath)
    {
        if (Directory.Exists(folderPath))
        {
            // Get the first audio file in the folder
            var audioFiles = Directory.GetFiles(folderPath, "*.*")
                                      .Where(file => file.EndsWith(".mp3") || file.EndsWith(".wav"))
                                      .ToArray();

            if (audioFiles.Length > 0)
            {
                try
                {
                    // Use TagLib to get the duration
                    TagLib.File tagFile = TagLib.File.Create(audioFiles[0]); // Use the first file
                    return (float)tagFile.Properties.Duration.TotalSeconds;
                }
                catch (Exception ex)
                {
                    Debug.LogError($"Error reading audio file: {ex.Message}");
                    return 0;
                }
            }
            else
            {
                Debug.LogWarning($"No audio file found in folder: {folderPath}");
                return 0;
            }
        }
        else
        {
            Debug.LogError($"Folder does not exist: {folderPath}");
            return 0;
        }
    }

    /// <summary>
    /// Playlist entries rewrite playlists.txt; any other dropped object is treated as a track and
    /// rewrites the file of playlist currentPlID.
    /// </summary>
    void ElementDropped(ReorderableListEventStruct droppedStruct)
{
    // Check if the dragged element is a playlist element
    if (droppedStruct.DroppedObject.GetComponent<PlayListItem>())
    {
        Debug.Log("Playlist element detected. Updating playlists file.");
        StartCoroutine(UpdatePlaylistsFile());
    }
    else
    {
        // Update the currently selected playlist file for other elements
        StartCoroutine(UpdatePlaylistFile());
    }
}




    /// <summary>
    /// Waits for the end of the frame, so the panel's child order is read after the rest of that
    /// frame's work has run.
    /// </summary>
    private IEnumerator UpdatePlaylistsFile()
    {
        yield return new WaitForEndOfFrame();
    string playlistsFilePath = Path.Combine(Application.persistentDataPath, "Playlists", "playlists.txt");

    // Retrieve all playlist elements in order
    PlayListItem[] playlistItems = playlistPanel.GetComponentsInChildren<PlayListItem>();

    // This rewrites the whole file in the panel's child order, and every "time" is reset to "0".
    // JsonUtility escapes the names, which a rename may have given quotes or backslashes.
    string newContent = "[" + string.Join(",", playlistItems.Select(item =>
        JsonUtility.ToJson(new PlayLists { playlist = item.playlistNameTxt.text, plID = item.playlistID, time = "0" }))) + "]";

    // Write the updated content to the file
    using (StreamWriter writer = new StreamWriter(playlistsFilePath, false))
    {
        writer.Write(newContent);
    }

    Debug.Log("Playlists order and content updated successfully.");
    }

        /// <summary>
        /// Rewrites playlist-&lt;currentPlID&gt;.txt from the on-screen order of the playlist's
        /// tracks, skipping tracks with an empty songName, and refreshes the track counter and
        /// timer in the same pass.
        /// </summary>
        private IEnumerator UpdatePlaylistFile()
        {
            yield return new WaitForEndOfFrame();
            string playlistFilePath = Path.Combine(Application.persistentDataPath, "Playlists", $"playlist-{currentPlID}.txt");

            // Retrieve all song elements in order
            PlayListTrack[] trackItems = actualPlaylist.GetComponentsInChildren<PlayListTrack>();

            // These are filled inside the Select lambda, which runs only when string.Join
            // enumerates it, so both hold their final values by the time the counter and timer
            // below read them.
            float playlistTotalDuration = 0f;
            int totalTracks = 0;

        // Convert ordered tracks into JSON-like format and calculate total duration
        string fileContent = "[" + string.Join(",", trackItems
        .Where(track => !string.IsNullOrEmpty(track.songName)) // Exclude empty song names
        .Select(track =>
        {
            totalTracks++;
            string trackPath = Path.Combine(Application.persistentDataPath, track.songName);
                float trackDuration = GetAudioDuration(trackPath); // Get the duration of the track
                playlistTotalDuration += trackDuration; // Sum up durations
                // Invariant culture keeps the decimal point a dot, e.g. 187.5, in locales that
                // would write 187,5 and break the number in the file.
                return $"{{\"Song\":\"{track.songName}\", \"Duration\":{trackDuration.ToString(CultureInfo.InvariantCulture)}}}";
            })) + "]";

            if (fileSystemManager.accountType == "free")
            {
                trackCounter.text = "TRACKS: " + totalTracks+" <color=yellow>of 10</color>";
            }
            else
            {
                trackCounter.text = "TRACKS: " + totalTracks;
            }

            // Worked example: 3725 seconds gives floor(62.08) = 62 minutes and floor(5) = 5
            // seconds, shown as 62:05; minutes are not wrapped into hours.
            string minutes = Mathf.Floor(playlistTotalDuration / 60).ToString("00");
            string seconds = Mathf.Floor(playlistTotalDuration % 60).ToString("00");


            timer.text = "\uf2f2 : " + minutes + ":" + seconds;
            // Write the updated content to the file
            using (StreamWriter writer = new StreamWriter(playlistFilePath, false))
            {
                writer.Write(fileContent);
            }
        }

    /// <summary>
    /// Clears the track counter and both track lists; Unity destroys the children at the end of the
    /// frame, not at once.
    /// </summary>
    public void EmptyLists(){
        trackCounter.text = "";
        foreach (Transform child in availableList.transform)
        {
            Destroy(child.gameObject);
        }
        foreach (Transform child in actualPlaylist.transform)
        {
            Destroy(child.gameObject);
        }
    }
    /// <summary>
    /// Shows the name popup by making its CanvasGroup visible, interactive and raycast-blocking,
    /// starting from an empty name field.
    /// </summary>
    public void NewPlaylist(){
        playlistNameInput.text = "";
        popup.alpha = 1;
        popup.interactable = true;
        popup.blocksRaycasts = true;
    }
    /// <summary>
    /// Hides the popup and makes it ignore input, the reverse of NewPlaylist, and clears the typed
    /// name.
    /// </summary>
    public void CancelPlaylist(){
        popup.alpha = 0;
        popup.interactable = false;
        popup.blocksRaycasts = false;
        playlistNameInput.text = "";

    }

    /// <summary>
    /// Shape of one entry in playlists.txt; time is kept as a string, and every path in this class
    /// writes it as "0".
    /// </summary>
    [System.Serializable]
    public class PlayLists
    {
        public string playlist;
        public int plID; // Unique Playlist ID
        public string time;
    }

    /// <summary>
    /// Adds a playlist to playlists.txt and creates its empty track file. The new ID is one above
    /// the largest existing ID, so IDs 1, 4 and 2 give 5, or 1 when there are none; the name keeps
    /// only ASCII letters, digits and spaces, so "Rock &amp; Roll!" becomes "Rock  Roll".
    /// </summary>
    public void AddPlaylist()
    {
        // Validate the playlist name input
        if (string.IsNullOrWhiteSpace(playlistNameInput.text))
        {
            Debug.LogWarning("Playlist name cannot be empty.");
            return;
        }

        // Define the playlists file path
        string playlistsFilePath = Path.Combine(Application.persistentDataPath, "Playlists", "playlists.txt");
        string fileContent;

        // Read the existing playlists file
        using (StreamReader reader = new StreamReader(playlistsFilePath))
        {
            fileContent = reader.ReadToEnd();
        }

        // Convert the JSON-like string into an array of PlayLists
        PlayLists[] existingPlaylists = JsonHelper.getJsonArray<PlayLists>(fileContent);

        // Find the maximum ID in the existing playlists
        int newPlaylistID = existingPlaylists.Length > 0 ? existingPlaylists.Max(pl => pl.plID) + 1 : 1;

        // Sanitize the playlist name
        string sanitizedName = Regex.Replace(playlistNameInput.text.Trim(), @"[^a-zA-Z0-9 ]", ""); // Remove invalid characters

        // Create the new playlist entry
        string newPlaylistEntry = $"{{\"playlist\":\"{sanitizedName}\",\"plID\":{newPlaylistID},\"time\":\"0\"}}";

        // Append the new playlist to the existing JSON array
        if (existingPlaylists.Length == 0)
        {
            // With no parsed entries, the file is replaced by a one-element array, whatever text
            // it held.
            fileContent = $"[{newPlaylistEntry}]";
        }
        else
        {
            // Otherwise the outer brackets are stripped and the new entry is put first, so
            // LoadPlaylists, walking the file in order, lists the newest playlist first.
            fileContent = $"[{newPlaylistEntry},{fileContent.TrimStart('[').TrimEnd(']')}]";
        }

        // Write the updated file content back
        using (StreamWriter writer = new StreamWriter(playlistsFilePath, false))
        {
            writer.Write(fileContent);
        }

        // Create a new blank file for the new playlist
        string playlistFilePath = Path.Combine(Application.persistentDataPath, "Playlists", $"playlist-{newPlaylistID}.txt");
        using (StreamWriter newPlaylistWriter = new StreamWriter(playlistFilePath, false))
        {
            newPlaylistWriter.Write("[]"); // Empty playlist beginning
        }

        Debug.Log($"Playlist '{sanitizedName}' added successfully with ID {newPlaylistID}.");

        // Cancel the playlist creation UI
        CancelPlaylist();
        LoadPlaylists();
    }

    /// <summary>
    /// Rebuilds the playlist panel from playlists.txt in file order, applying the free-account
    /// limits, and resets the timer text.
    /// </summary>
    public void LoadPlaylists()
    {
        timer.text = "\uf2f2 : 0";
    string playlistsFilePath = Path.Combine(Application.persistentDataPath, "Playlists", "playlists.txt");

    if (!File.Exists(playlistsFilePath))
    {
        Debug.LogWarning("No playlists file found. Initializing empty playlists file.");
        // This returns before building any UI, but shows the add button that Start hid.
        File.WriteAllText(playlistsFilePath, "[]");
        addPlaylistButton.SetActive(true);
        return;
    }

    // Clear existing playlist UI items
    foreach (Transform child in playlistPanel.transform)
    {
        Destroy(child.gameObject);
    }

            // Entries past maxPlaylists are skipped on screen but left in the file.
            int maxPlaylists = 1000; // Unlimited for paid accounts
    if (fileSystemManager.accountType == "free")
    {
        // For free accounts, reordering is turned off both on the panel's ReorderableList and on
        // each item below.
        playlistPanel.GetComponentInParent<ScrollRect>().GetComponent<ReorderableList>().enabled = false;
        maxPlaylists = 2; // Limit free accounts to 2 playlists
    }

    int playlistCount = 0; // Keep track of how many playlists are loaded

    addPlaylistButton.SetActive(true);
    limitText.SetActive(false);
    // Read and parse playlists
    string fileContent = File.ReadAllText(playlistsFilePath);
    PlayLists[] plsts = JsonHelper.getJsonArray<PlayLists>(fileContent);

    foreach (PlayLists p in plsts)
    {
        Debug.Log("playlist count is "+playlistCount);

        if (playlistCount < maxPlaylists)
        {
             
                GameObject newPlaylist = Instantiate(Resources.Load("playListListing"), playlistPanel.transform) as GameObject;
            newPlaylist.GetComponentInChildren<TextMeshProUGUI>().text = p.playlist;

            newPlaylist.GetComponent<PlayListItem>().playlistID = p.plID;

                    if (fileSystemManager.accountType == "free")
                    {
                        newPlaylist.GetComponent<PlayListItem>().GetComponent<ReorderableListElement>().enabled = false;
                    }
                        playlistCount++;
        }
    }
    // With maxPlaylists at 2, a count above 1 means both free slots are used, so the add button is
    // replaced by the limit message.
    if(playlistCount >1 && fileSystemManager.accountType == "free"){
            addPlaylistButton.SetActive(false);
        limitText.SetActive(true);
        }
    }
    public void ResetSearch()
    {
        mySearchBox.text = null;
        Search();
    }
    public void Search()
    {
        Debug.Log("searching for " + mySearchBox.text);
        StartCoroutine(GoSearch());
    }
    /// <summary>
    /// Waits for the end of the frame, then reloads the current playlist so the search text filters
    /// the available list; the reset button shows only while there is search text.
    /// </summary>
    IEnumerator GoSearch()
    {
        yield return new WaitForEndOfFrame();
        if (playlistName.text != null)
        {
            LoadPlaylistTracks(currentPlID, playlistName.text);

            resetButton.SetActive(!string.IsNullOrEmpty(mySearchBox.text));
        }
    }

    /// <summary>
    /// Clears both lists and refills them for playlistID, which also becomes currentPlID. The
    /// playlist side lists songs whose folders still exist; the available side lists folders not
    /// named in the file, filtered by the search box. If the playlist file is missing, both lists
    /// stay empty and the counter and timer keep their old text.
    /// </summary>
    public void LoadPlaylistTracks(int playlistID, string currentPlaylistName)
    {
        currentPlID = playlistID;
        playlistName.text = currentPlaylistName;

        if (fileSystemManager.accountType == "free")
        {
            actualPlaylist.GetComponentInParent<ScrollRect>().GetComponent<ReorderableList>().maxItems = 10; // Maximum number of items
        }

        // Clear existing tracks in both lists
        foreach (Transform child in availableList.transform)
        {
            Destroy(child.gameObject);
        }

        


        foreach (Transform child in actualPlaylist.transform)
        {
            Destroy(child.gameObject);
        }

        
        // Get all directories except "Playlists"
        var availableTracks = Directory.GetDirectories(Application.persistentDataPath)
                                       .Where(dir => !dir.EndsWith("Playlists"))
                                       .Select(Path.GetFileName)
                                       .ToList();


        // Path to the current playlist file
        string playlistFilePath = Path.Combine(Application.persistentDataPath, "Playlists", $"playlist-{playlistID}.txt");

        // availableTracks holds folder names whose full path does not end in "Playlists", which
        // keeps the playlist folder out of the track list.
        if (File.Exists(playlistFilePath))
        {
            // Populate Actual Playlist and compute total duration
            PlayListItem.Songs[] playlistTracks = JsonHelper.getJsonArray<PlayListItem.Songs>(File.ReadAllText(playlistFilePath));
            float pl_totalDuration = 0f;
            int plSongCount = 0;

            int playlistMax = 100000; // Unlimited for paid accounts
            if (fileSystemManager.accountType == "free")
            {
                playlistMax = 10; // Limit free accounts to 10 tracks
            }


            foreach (PlayListItem.Songs track in playlistTracks)
            {

                // A song is shown only if its folder still exists and fewer than playlistMax songs
                // are already shown; on a free account, the eleventh valid song and any after it
                // are skipped.
                if (Directory.Exists(Path.Combine(Application.persistentDataPath, track.Song)) && plSongCount<playlistMax)
                {
                    GameObject newTrack = Instantiate(Resources.Load("playListTrack"), actualPlaylist.transform) as GameObject;
                    newTrack.GetComponentInChildren<TextMeshProUGUI>().text = track.Song;

                    // Calculate duration for the track
                    string trackPath = Path.Combine(Application.persistentDataPath, track.Song);
                    float trackDuration = GetAudioDuration(trackPath);
                    pl_totalDuration += trackDuration; // Accumulate total duration
                    plSongCount++;
                }
            }
                

                if (fileSystemManager.accountType == "free")
                {

                    trackCounter.text = ("TRACKS: " + plSongCount+" <color=yellow>of 10</color>");
                }
                else
                {
                    trackCounter.text = ("TRACKS: " + plSongCount);

                }

                // Update timer with total playlist duration

                string minutes = Mathf.Floor(pl_totalDuration / 60).ToString("00");
                string seconds = Mathf.Floor(pl_totalDuration % 60).ToString("00");


            timer.text = "\uf2f2 : "+ minutes +":"+ seconds;

            // Populate Available Tracks (excluding those in the playlist)
            foreach (string trackName in availableTracks)
            {
                    // A folder is offered only if no entry in the playlist file names it, even an
                    // entry hidden by the limit; the search is a case-insensitive substring match,
                    // so "rock" matches "Hard Rock Mix".
                    if (Directory.Exists(Path.Combine(Application.persistentDataPath, trackName)) &&
                   !playlistTracks.Any(t => t.Song == trackName))
            {

                    // Apply search filter if it's not empty
                    if (string.IsNullOrEmpty(mySearchBox.text) || trackName.ToLower().Contains(mySearchBox.text.ToLower()))
                    {

                        GameObject newTrack = Instantiate(Resources.Load("playListTrack"), availableList.transform) as GameObject;
                        newTrack.GetComponentInChildren<TextMeshProUGUI>().text = trackName;
                    }
                }
            }

        }

        Debug.Log($"Loaded available and playlist tracks for playlist ID {playlistID}.");
    }

}
}
