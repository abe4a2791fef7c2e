using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using UnityEngine;
using UnityEngine.UI;
using SFB;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;

/// <summary>
/// Builds the library list from the subfolders of persistentDataPath and imports new audio files
/// into one folder per track.
/// </summary>
public class TracksManager : MonoBehaviour
{

    /// <summary>
    /// Holds full directory paths as returned by GetDirectories; display names are taken with
    /// Path.GetFileName.
    /// </summary>
    public string[] songNames;
    private string path;
    private string tracksLocation;
    public GameObject addTracksButton;
    public GameObject addLyricsTrack;
    public GameObject uploadButton;
    public GameObject cancelButton;
    public string[] selectedTracks;

    public GameObject uploadPanel;
    public GameObject yourTracksPanel;
    public GameObject lyricsPanel;

    public TMP_InputField searchInputField;
    public GameObject sanatizingOverLay;

    public List<string> uploadedTracksForFixingNames;

    public TextMeshProUGUI loadingTracksText;
    public Image loadingBarForTracks;
    public GameObject resetButton;


    private void Start()
    {
        sanatizingOverLay.SetActive(false);
        uploadButton.SetActive(false);
        cancelButton.SetActive(false);
        GetSongs(); // Load songs on start
    }

    /// <summary>
    /// Removes the pending-upload rows, then reloads the library list.
    /// </summary>
    public void ClearTrackListDisplay()
    {
        foreach (Transform child in uploadPanel.transform)
        {
            Destroy(child.gameObject);
        }
        GetSongs();
        uploadButton.SetActive(false);
        addTracksButton.SetActive(true);
        cancelButton.SetActive(false);
    }

    // Method to open file picker using StandaloneFileBrowser
    public void AddTracks()
    {
        // Open a file picker for audio files (mp3 and wav)
        var extensions = new[] {
        new ExtensionFilter("Audio Files", "mp3", "wav"),
    };

        // Allow multiselection by passing true to the function
        string[] paths = StandaloneFileBrowser.OpenFilePanel("Select Audio Files", "", extensions, true);

        // Check if files are selected
        if (paths.Length > 0 && !string.IsNullOrEmpty(paths[0]))
        {
            selectedTracks = paths; // Store the selected paths in the array
            foreach (var track in selectedTracks)
            {
                Debug.Log("Selected file: " + track);
            }

            // Call DisplaySelectedTracks to display all selected files
            DisplaySelectedTracks();

            // Hide AddTracks button after a file is selected
            addTracksButton.SetActive(false);
        }
        else
        {
            Debug.Log("No files selected.");
        }
    }

    // Method to display the selected tracks in the uploadPanel
    void DisplaySelectedTracks()
    {
        // Loop through each selected track and instantiate a UI element for it
        foreach (var track in selectedTracks)
        {
            // Extract just the file name from the path
            string fileName = System.IO.Path.GetFileNameWithoutExtension(track);

            // Instantiate the uploadListing prefab inside the uploadPanel
            GameObject trackListObj = Instantiate(Resources.Load("uploadListing"), uploadPanel.transform) as GameObject;

            // Set the UI text to the selected file name
            trackListObj.GetComponentInChildren<TextMeshProUGUI>().text = fileName;

            // Optionally, adjust the position to avoid overlap
            trackListObj.transform.localPosition = Vector2.zero;

            Debug.Log("Selected track: " + track);
        }

        // Show the upload button and cancel button
        uploadButton.SetActive(true);
        cancelButton.SetActive(true);

        // Hide the add tracks button
        addTracksButton.SetActive(false);
    }

    // Method to copy the selected file(s) to persistent data path
    public void CopyFileToFolder()
    {
        // Get the persistent data path
        string dataPath = Application.persistentDataPath;

        // Each file gets a folder named after it without the extension, e.g. "Song.mp3" gives
        // Song/Song.mp3, Song/lyrics.txt and Song/SD/SongDetails.txt. "Song.mp3" and "Song.wav"
        // share one folder.
        foreach (var selectedTrack in selectedTracks)
        {
            // Extract just the file name from the path
            string fileName = System.IO.Path.GetFileNameWithoutExtension(selectedTrack);

            // Define the folder path where the file will be saved
            string folderPath = Path.Combine(dataPath, fileName);

            // Create the folder if it doesn't exist
            Directory.CreateDirectory(folderPath);

            // Create SD folder inside the named folder
            Directory.CreateDirectory(Path.Combine(folderPath, "SD"));

            // Define the destination path (inside the folder) for the extracted file
            string destinationPath = Path.Combine(folderPath, System.IO.Path.GetFileName(selectedTrack));


            // Copy the file to the new location
            System.IO.File.Copy(selectedTrack, destinationPath, true);

            // These folder paths feed SanatizeTracks and then SanatizeFolders, which clears the
            // list at the end.
            uploadedTracksForFixingNames.Add(folderPath);

            // After copying the track, create a blank lyrics.txt file for editing
            string lyricsFilePath = System.IO.Path.Combine(folderPath, "lyrics.txt");
            // Re-importing a file with the same name overwrites an existing lyrics.txt with an
            // empty one.
            System.IO.File.WriteAllText(lyricsFilePath, ""); // Writes an empty file
            Debug.Log("Created empty lyrics file at " + lyricsFilePath);


            // Create a default SongDetails.txt file
            string songDetailsPath = Path.Combine(folderPath, "SD", "SongDetails.txt");
            // Default playback settings: Speed 120, DoubleSpace stored as the string "True", and
            // trackVolume 1.
            File.WriteAllText(songDetailsPath, @"[{""Speed"":120,""DoubleSpace"":""True"",""trackVolume"":1}]");
            Debug.Log("Created default SongDetails at " + songDetailsPath);

            // Optionally, write JSON content inside the file
            using (StreamWriter sw = new StreamWriter(songDetailsPath))
            {
                sw.Write(@"[{""Speed"":120,""DoubleSpace"":""True"",""trackVolume"":1}]");
            }
        }

        // This list still shows the unsanitized folder names; SanatizeFolders refreshes it after
        // each rename.
        ClearTrackListDisplay();

        Debug.Log("All selected files have been copied and renamed for testing.");
        uploadButton.SetActive(false);
        addTracksButton.SetActive(true);
        cancelButton.SetActive(false);

        // Renaming runs as a coroutine after all copies are done, so the overlay and progress bar
        // can update between steps.
        StartCoroutine(SanatizeTracks());
    }
    

    /// <summary>
    /// File names are cleaned first, while the stored folder paths are still valid. Renaming the
    /// folders afterwards changes those paths.
    /// </summary>
    IEnumerator SanatizeTracks()
    {

        loadingTracksText.text = "Cleaning Tracks Names";

        sanatizingOverLay.SetActive(true);
        // Iterate through the selected track directories
        for (int i = 0; i < uploadedTracksForFixingNames.Count; i++)
        {
            string trackDirectory = uploadedTracksForFixingNames[i];

            // Sanitize both the audio files and the directory names
            string[] audioFiles = Directory.GetFiles(trackDirectory, "*.*")
                .Where(file => file.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".wav", StringComparison.OrdinalIgnoreCase))
                .ToArray();

            // Sanitize each audio file's name within the directory
            foreach (var audioFile in audioFiles)
            {
                string currentFileName = Path.GetFileNameWithoutExtension(audioFile);
                string extension = Path.GetExtension(audioFile);
                // Every character that is not a letter or digit becomes a space, e.g.
                // "Don't-Stop.mp3" becomes "Don t Stop.mp3".
                string sanitizedFileName = Regex.Replace(currentFileName, @"[^a-zA-Z0-9]", " ") + extension;

                if (currentFileName + extension != sanitizedFileName)
                {
                    string newAudioPath = Path.Combine(trackDirectory, sanitizedFileName);
                    try
                    {
                        // File.Move throws IOException if the cleaned name already exists; that
                        // file is logged and keeps its old name.
                        File.Move(audioFile, newAudioPath);
                        Debug.Log("Sanitized and renamed: " + audioFile + " -> " + newAudioPath);
                    }
                    catch (IOException ex)
                    {
                        Debug.LogError("Failed to sanitize file " + audioFile + ": " + ex.Message);
                    }
                }
            }

            // Update progress bar
            loadingBarForTracks.fillAmount = Mathf.Clamp01((float)(i + 1) / uploadedTracksForFixingNames.Count);
            yield return new WaitForSeconds(0.1f); // Optional delay for progress visibility
        }

        Debug.Log("All tracks sanitized.");
        // A one-second pause before the folder phase starts.
        yield return new WaitForSeconds(1f);

        // Now sanitize folder names
        StartCoroutine(SanatizeFolders());
    }

    IEnumerator SanatizeFolders()
    {
        Debug.Log("Starting track sanitization...");

        loadingTracksText.text = "Cleaning Folder Names";
        // Iterate through the list of uploaded track folder paths
        for (int i = 0; i < uploadedTracksForFixingNames.Count; i++)
        {
            string path = uploadedTracksForFixingNames[i];

            // Directly work with the path string
            string directoryName = Path.GetFileName(path); // Extract the directory name

            // Sanitize the directory name by removing special characters
            string sanitizedDirectoryName = Regex.Replace(directoryName, @"[^a-zA-Z0-9]", " ");

            // If the directory name was sanitized, attempt to rename the directory
            if (directoryName != sanitizedDirectoryName)
            {
                // The new name stays in the same parent directory.
                string newDirectoryPath = Path.Combine(Path.GetDirectoryName(path), sanitizedDirectoryName);
                try
                {
                    // Rename the directory to the sanitized name
                    Directory.Move(path, newDirectoryPath);
                    // Only the local variable changes; the list entry keeps the old path, and the
                    // list is cleared after the loop.
                    path = newDirectoryPath; // Update the path to the new sanitized directory path
                    Debug.Log("Sanitized and renamed folder: " + directoryName + " -> " + sanitizedDirectoryName);
                }
                catch (IOException ex)
                {
                    Debug.LogError("Failed to sanitize folder " + path + ": " + ex.Message);
                }
            }

            // Update progress bar
            loadingBarForTracks.fillAmount = Mathf.Clamp01((float)(i + 1) / uploadedTracksForFixingNames.Count);
            yield return new WaitForSeconds(0.1f); // Optional delay for progress visibility
            // Refreshes the library after each folder so renamed entries show up while the loop
            // runs.
            GetSongs();
        }
        sanatizingOverLay.SetActive(false);
        Debug.Log("All tracks and folders sanitized.");

        // Cleared so the next import starts with an empty list.
        uploadedTracksForFixingNames.Clear();
    }


    // This method cleans up unused audio files from persistent data
    public void CleanupUnusedFiles()
    {
        // Get the path of the persistent data folder
        string tracksDir = Application.persistentDataPath;
        // GetFiles is not recursive here, so only loose audio files at the top level are deleted;
        // files inside track folders are left alone.
        var audioFiles = Directory.GetFiles(tracksDir, "*.*")
            .Where(file => file.EndsWith(".mp3") || file.EndsWith(".wav"))
            .ToArray();
        foreach (var file in audioFiles)
        {
            try
            {
                File.Delete(file); // Delete unused audio files
            }
            catch (IOException)
            {
                // Skip files that can't be deleted
            }
        }
    }

    // Method to load song names (folder names) from persistent data path and instantiate them in the trackContent
    public void GetSongs()
    {
        // A reload also clears any active search and hides the reset button.
        searchInputField.text = null;
        resetButton.SetActive(false);
        // Clear existing tracks in the panel
        foreach (Transform child in yourTracksPanel.transform)
        {
            Destroy(child.gameObject);
        }

        // Clear the previously stored song names and load all folders in the persistent directory
        songNames = null; // Clear the array before adding new song names

        // Get all directories inside the persistent data path
        string persistentPath = Application.persistentDataPath + tracksLocation;
        // EndsWith drops the Playlists folder, but also any track folder whose name ends in
        // "Playlists", e.g. "My Playlists".
        songNames = Directory.GetDirectories(persistentPath).Where(dir => !dir.EndsWith("Playlists")).ToArray();

        // Instantiate a UI element for each song folder
        foreach (var songFolder in songNames)
        {
            string songName = Path.GetFileName(songFolder); // Extract just the folder name

            // Instantiate a song listing UI element and set its name to the folder name
            GameObject songListObj = Instantiate(Resources.Load("trackListing")) as GameObject;
            songListObj.GetComponent<TrackListingManager>().trackName.text = songName;
            // Reparenting keeps the world scale, so the local scale is reset to 1 afterwards.
            songListObj.transform.parent = yourTracksPanel.transform;
            songListObj.transform.localScale = new Vector3(1, 1, 1);
        }
    }

    public void SearchTracks()
    {
        resetButton.SetActive(true);
        // Both sides are lowercased, so matching ignores case. An empty query matches every
        // folder, because Contains("") is true.
        string query = searchInputField.text.Trim().ToLower();

        // Clear existing tracks in the panel
        foreach (Transform child in yourTracksPanel.transform)
        {
            Destroy(child.gameObject);
        }

        // Get matching directories based on search query
        string persistentPath = Application.persistentDataPath + tracksLocation;
        string[] matchingSongs = Directory.GetDirectories(persistentPath)
            .Where(dir => !dir.EndsWith("Playlists") && Path.GetFileName(dir).ToLower().Contains(query))
            .ToArray();

        if (matchingSongs.Length > 0)
        {
            foreach (var songFolder in matchingSongs)
            {
                string songName = Path.GetFileName(songFolder);
                GameObject songListObj = Instantiate(Resources.Load("trackListing")) as GameObject;
                songListObj.GetComponent<TrackListingManager>().trackName.text = songName;
                songListObj.transform.parent = yourTracksPanel.transform;
                songListObj.transform.localScale = new Vector3(1, 1, 1);
            }
        }
        else
        {
            Debug.Log("No matching tracks found.");
        }
    }

    /// <summary>
    /// The folder name is fixed, so a second call reuses the same folder and overwrites its lyrics
    /// with an empty file.
    /// </summary>
    public void AddBlankTrack()
    {
        // Define the base path for the new track
        string blankTrackFolder = Path.Combine(Application.persistentDataPath, "01 Blank Track (EDIT NOW)");

        // Create the folder if it doesn't exist
        Directory.CreateDirectory(blankTrackFolder);

        // Create the 'SD' folder inside the track folder
        Directory.CreateDirectory(Path.Combine(blankTrackFolder, "SD"));

        // Create an empty lyrics.txt file in the track folder
        string lyricsFilePath = Path.Combine(blankTrackFolder, "lyrics.txt");
        File.WriteAllText(lyricsFilePath, ""); // Create an empty lyrics file
        Debug.Log("Created empty lyrics file at " + lyricsFilePath);

        // Create a default SongDetails.txt file within the 'SD' folder
        string songDetailsPath = Path.Combine(blankTrackFolder, "SD", "SongDetails.txt");
        File.WriteAllText(songDetailsPath, @"[{""Speed"":120,""DoubleSpace"":""True"",""trackVolume"":1}]");
        Debug.Log("Created default SongDetails at " + songDetailsPath);

        // Optionally, you could also add more JSON content inside the SongDetails.txt
        using (StreamWriter sw = new StreamWriter(songDetailsPath))
        {
            sw.Write(@"[{""Speed"":120,""DoubleSpace"":""True"",""trackVolume"":1}]");

            ClearTrackListDisplay();
        }
    }


}
