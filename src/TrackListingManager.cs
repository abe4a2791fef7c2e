using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static TrackListingManager;

/// <summary>
/// One row in the track list. Its trackName text is also the folder name under persistentDataPath,
/// so every file operation below depends on that text.
/// </summary>
public class TrackListingManager : MonoBehaviour
{
    [System.Serializable]
    public struct Songs
    {
        public string Song;
        public float Speed;
    }

    public Button replaceTrackButton;
    public Button deleteButton;

    public Button saveButton;
    public Button editButton;
    public Button cancelEditButton;

    public TMP_InputField inputField;
    public TextMeshProUGUI trackName;
    public LyricsEditor lyricsEditor;


    private string oldName;

    private void Start()
    {
        // Passing true also searches inactive objects, so the editor is found while it is hidden.
        lyricsEditor = FindObjectOfType<LyricsEditor>(true);
        inputField.gameObject.SetActive(false);
        saveButton.gameObject.SetActive(false);
        cancelEditButton.gameObject.SetActive(false);
        replaceTrackButton.onClick.AddListener(ReplaceTrack);
        editButton.onClick.AddListener(EditTrackName);
        saveButton.onClick.AddListener(SaveTrackName);
        deleteButton.onClick.AddListener(DeleteTrack);
        cancelEditButton.onClick.AddListener(CancelEdit);
        // Reassigning the cleaned text fires this event again, but the second pass removes
        // nothing, so it stops there.
        inputField.onValueChanged.AddListener(ValidateInput);
    }

    private void ReplaceTrack()
    {
        // Start the coroutine to open the file browser
        StartCoroutine(ShowFileBrowserForTrackReplacement());
    }

    private IEnumerator ShowFileBrowserForTrackReplacement()
    {
        // Set up the filters for file types
        SimpleFileBrowser.FileBrowser.SetFilters(false, new SimpleFileBrowser.FileBrowser.Filter("Audio Files", ".mp3", ".wav"), new SimpleFileBrowser.FileBrowser.Filter("All Files", ".*"));
        SimpleFileBrowser.FileBrowser.SetDefaultFilter(".mp3"); // Set default filter to show MP3 files first

        // Wait until user selects a file in the file browser
        yield return SimpleFileBrowser.FileBrowser.WaitForLoadDialog(false, false, null, "Select New Audio File", "Select");

        if (SimpleFileBrowser.FileBrowser.Success)
        {
            // Multi-selection is off in the dialog call, so only the first entry is used.
            string selectedFile = SimpleFileBrowser.FileBrowser.Result[0]; // Get the selected file path
            Debug.Log("New file selected: " + selectedFile);

            // Replace old audio file with the new one
            ReplaceOldAudioFile(selectedFile);
        }
        else
        {
            Debug.LogWarning("No file selected.");
        }
    }

    /// <summary>
    /// EndsWith is case-sensitive, so only lowercase .mp3 and .wav endings are removed; lyrics.txt
    /// and the SD folder stay.
    /// </summary>
    private void RemoveOldAudioFiles(string trackFolderPath)
    {
        // Get all .mp3 and .wav files in the track folder
        var oldAudioFiles = Directory.GetFiles(trackFolderPath, "*.*")
            .Where(file => file.EndsWith(".mp3") || file.EndsWith(".wav"))
            .ToArray();

        foreach (var file in oldAudioFiles)
        {
            try
            {
                // A failed delete is logged and the loop continues with the remaining files.
                File.Delete(file); // Delete each old audio file
                Debug.Log("Deleted old file: " + file);
            }
            catch (IOException ex)
            {
                Debug.LogError("Error deleting file: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// The old audio is deleted before the copy, so if the copy then fails the folder is left with
    /// no audio file.
    /// </summary>
    private void ReplaceOldAudioFile(string newFilePath)
    {

        // Get the track folder path based on stored track name
        string trackFolderPath = Path.Combine(Application.persistentDataPath, trackName.text);
        if (Directory.Exists(trackFolderPath))
        {
            // Remove old audio files first
            RemoveOldAudioFiles(trackFolderPath);

            // Copy the chosen file into the existing folder
            string newFileName = SanitizeFileName(newFilePath);
            // File.Copy without overwrite throws IOException if a file with this name is still in
            // the folder.
            string newFileDestination = Path.Combine(trackFolderPath, newFileName);

            try
            {
                File.Copy(newFilePath, newFileDestination); // Copy new file into folder
                Debug.Log("Replaced old file with new file: " + newFilePath + " -> " + newFileDestination);
            }
            catch (IOException ex)
            {
                Debug.LogError("Error replacing file: " + ex.Message);
            }
        }
        else
        {
            Debug.LogError("Track folder not found.");
        }
    }


    /// <summary>
    /// When permission is missing this only requests it and returns; the user has to start the pick
    /// again.
    /// </summary>
    public void ReplaceTrackForMobile()
    {
        // Check for permissions
        if (NativeFilePicker.CheckPermission() != NativeFilePicker.Permission.Granted)
        {
            Debug.LogWarning("Permission not granted for file access.");
            NativeFilePicker.RequestPermission();
            return;
        }

        // Define file types to pick
        string[] fileTypes;

        if (Application.platform == RuntimePlatform.Android)
        {
            // Android filters by MIME type; iOS below uses uniform type identifiers instead.
            fileTypes = new string[] { "audio/mpeg", "audio/wav" };
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            fileTypes = new string[] { "public.audio", "public.mp3", "com.microsoft.waveform-audio" };
        }
        else
        {
            Debug.LogWarning("Unsupported platform for mobile track replacement.");
            return;
        }

        // Pick file and handle the result
        NativeFilePicker.PickFile((path) =>
        {
            if (!string.IsNullOrEmpty(path))
            {
                Debug.Log("Selected file: " + path);
                ReplaceOldAudioFile(path);
            }
            else
            {
                Debug.Log("No file selected.");
            }
        }, fileTypes);
    }

    // Function to sanitize the file name
    private string SanitizeFileName(string filePath)
    {
        string fileName = Path.GetFileNameWithoutExtension(filePath);
        // Keeps letters, digits and hyphens, e.g. "Don't_Stop.mp3" becomes "Don t Stop.mp3". The
        // extension is kept as it is.
        string sanitizedName = Regex.Replace(fileName, @"[^a-zA-Z0-9-]", " "); // Replace special chars with spaces
        return sanitizedName + Path.GetExtension(filePath); // Append extension
    }

    private void ValidateInput(string text)
    {
        // Remove invalid characters
        string sanitized = Regex.Replace(text, @"[^a-zA-Z0-9 _-]", "");

        // Only update if changes were made
        if (sanitized != text)
        {
            inputField.text = sanitized; // Reassign sanitized text
        }
    }

    public void EditTrackName()
    {
        editButton.gameObject.SetActive(false);
        saveButton.gameObject.SetActive(true);
        cancelEditButton.gameObject.SetActive(true);
        inputField.gameObject.SetActive(true);
        // oldName is captured here and is what SaveTrackName compares against and renames from.
        inputField.text = trackName.text;
        trackName.gameObject.SetActive(false);
        // Save old name for renaming
        oldName = trackName.text;

        // Enable input and prepare for typing
        inputField.interactable = true;
        inputField.Select();
        inputField.ActivateInputField();
    }

    public void SaveTrackName()
    {
        // Sanitize input (remove invalid characters)
        string sanitizedInput = Regex.Replace(inputField.text.Trim(), @"[^a-zA-Z0-9 _-]", "");

        if (oldName != sanitizedInput)
        {
            RenameDirectoryAndUpdateJson(oldName, sanitizedInput);
        }

        // Reset UI to non-edit mode
        editButton.gameObject.SetActive(true);
        saveButton.gameObject.SetActive(false);
        cancelEditButton.gameObject.SetActive(false);
        inputField.gameObject.SetActive(false);
        trackName.gameObject.SetActive(true);
    }

    public void CancelEdit()
    {
        // Revert to old name
        inputField.text = oldName;

        // Reset UI
        editButton.gameObject.SetActive(true);
        saveButton.gameObject.SetActive(false);
        cancelEditButton.gameObject.SetActive(false);
        inputField.gameObject.SetActive(false);
        trackName.gameObject.SetActive(true);
    }

    private void RenameDirectoryAndUpdateJson(string oldTrackName, string newTrackName)
    {
        // Ensure we only operate within the persistentDataPath
        string basePath = Application.persistentDataPath;

        // Construct old and new paths using sanitized names
        string oldPath = Path.Combine(basePath, oldTrackName);
        string newPath = Path.Combine(basePath, newTrackName);

        // Ensure both paths are valid and that the old path exists
        if (Directory.Exists(oldPath) && !Directory.Exists(newPath))
        {
            Directory.Move(oldPath, newPath);
            trackName.text = newTrackName; // Update display with the sanitized name

            // Update JSON reference (if applicable)
            UpdateTrackNameInJson(oldTrackName, newTrackName);

            Debug.Log($"Renamed track from {oldTrackName} to {newTrackName}.");
        }
        else
        {
            Debug.LogWarning("Rename failed. Either the old path does not exist, or a folder with the new name already exists.");
        }
    }

    private void UpdateTrackNameInJson(string oldName, string newName)
    {
        // The Playlists folder must exist, otherwise GetFiles throws DirectoryNotFoundException.
        // Only the playlist-N.txt files hold tracks; playlists.txt holds the playlists' own names.
        string[] playlistFiles = Directory.GetFiles(Application.persistentDataPath + "/Playlists", "playlist-*.txt");

        foreach (var file in playlistFiles)
        {
            string jsonContent = File.ReadAllText(file);
            // Matches the name only as a whole quoted string, so renaming "Intro" leaves "Intro 2"
            // untouched. Any JSON string equal to the old name is replaced.
            if (jsonContent.Contains("\"" + oldName + "\""))
            {
                jsonContent = jsonContent.Replace("\"" + oldName + "\"", "\"" + newName + "\"");
                File.WriteAllText(file, jsonContent);
                Debug.Log($"Updated JSON reference in {Path.GetFileName(file)}.");
            }
        }
    }



    /// <summary>
    /// Removes the folder and everything in it. The row is destroyed even when the folder is not
    /// found.
    /// </summary>
    public void DeleteTrack()
    {
        string dataPath = Application.persistentDataPath;
        string trackFolderPath = Path.Combine(dataPath, trackName.text);

        if (Directory.Exists(trackFolderPath))
        {
            Directory.Delete(trackFolderPath, true);
            Debug.Log($"Deleted track folder: {trackFolderPath}");
        }

        // Destroy the current object (assuming it's the UI element for this track listing)
        Destroy(gameObject);
    }

    public void EditFile()
    {
        // Define the path to the track folder
        string dataPath = Application.persistentDataPath;
        string trackFolderPath = Path.Combine(dataPath, trackName.text);

        // Find all .txt files in the folder
        string[] txtFiles = Directory.Exists(trackFolderPath) ? Directory.GetFiles(trackFolderPath, "*.txt") : new string[0];

        lyricsEditor.trackName.text = "Edit lyrics for: " + trackName.text;
        // Gives the editor a reference back to this row.
        lyricsEditor.editSongListButton = this;

        // Check if the folder exists and contains .txt files
        if (Directory.Exists(trackFolderPath) && txtFiles.Length > 0)
        {
            // Get the first .txt file in the folder
            string fileToOpen = txtFiles[0];

            // Use the folder path as needed
            Debug.Log("Our folder is: " + trackFolderPath);

            // Read and load the content of the selected .txt file
            string lyricsContent = File.ReadAllText(fileToOpen);

            // Store the path of the file for live editing
            lyricsEditor.lyricsFilePath = fileToOpen;

            // Display the lyrics editor UI
            lyricsEditor.gameObject.SetActive(true);

            // Display the content in the input field for editing
            lyricsEditor.lyricsInputField.text = lyricsContent;

            Debug.Log("Lyrics loaded for editing.");
        }
        else
        {
            Debug.LogWarning("No lyrics file found in folder: " + trackFolderPath);

            // Display an empty input field for new lyrics entry
            lyricsEditor.lyricsInputField.text = "Add your lyrics here.";
            lyricsEditor.gameObject.SetActive(true); // Make sure to show the editor UI
        }
    }


    public void CancelLyrics()
    {
        // Clear the input field
        lyricsEditor.lyricsInputField.text = "";

        // Hide the lyrics editor UI
        lyricsEditor.gameObject.SetActive(false);
    }

    public void SaveLyrics()
    {
        // Define the path to the track folder
        string dataPath = Application.persistentDataPath;
        string trackFolderPath = Path.Combine(dataPath, trackName.text);

        // Find all .txt files in the folder
        string[] txtFiles = Directory.Exists(trackFolderPath) ? Directory.GetFiles(trackFolderPath, "*.txt") : new string[0];

        // Check if the folder contains .txt files to overwrite or create a new one if not
        string lyricsFilePath = txtFiles.Length > 0 ? txtFiles[0] : Path.Combine(trackFolderPath, "lyrics.txt");

        // Check if the track folder exists
        if (Directory.Exists(trackFolderPath))
        {
            File.WriteAllText(lyricsFilePath, lyricsEditor.lyricsInputField.text);
            Debug.Log("Lyrics saved to file: " + lyricsFilePath);
        }
        else
        {
            Debug.LogError("Folder not found: " + trackFolderPath);
        }

        // Hide the lyrics editor UI after saving
        lyricsEditor.gameObject.SetActive(false);
    }



}
