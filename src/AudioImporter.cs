using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using SFB; // Standalone File Browser
using UnityEngine.SceneManagement;
using System;

public class AudioImporter : MonoBehaviour
{
    private string tempImportFolder; // Holds the temp folder location
    private string selectedZipPath; // Stores selected ZIP file path
    public GameObject unzippingPanel;

    public void StartImportProcess()
    {
        // Open file dialog
        var extensions = new[]
        {
            new ExtensionFilter("ZIP Files", "zip")
        };

        string[] paths = StandaloneFileBrowser.OpenFilePanel("Select ZIP File", "", extensions, false);

        // Check if a file was selected
        if (paths.Length > 0 && !string.IsNullOrEmpty(paths[0]))
        {
            selectedZipPath = paths[0];
            Debug.Log("Selected ZIP File: " + selectedZipPath);
            unzippingPanel.SetActive(true);

            // Wait one frame before continuing
            StartCoroutine(DelayedTempFolderCreation());
        }
        else
        {
            Debug.Log("No file selected.");
        }
    }

    private IEnumerator DelayedTempFolderCreation()
    {
        unzippingPanel.SetActive(true); // Ensure it's shown on the next frame
        yield return null; // Wait 1 frame

        CreateTempFolder(); // Folder creation after UI is updated
    }

    private void CreateTempFolder()

    {
        // Generate a random 5-character string
        string randomSuffix = GenerateRandomString(5);
        tempImportFolder = Path.Combine(Application.persistentDataPath, "import_" + randomSuffix);

        // Ensure the directory exists
        if (!Directory.Exists(tempImportFolder))
        {
            Directory.CreateDirectory(tempImportFolder);
            Debug.Log("Created temp folder: " + tempImportFolder);

        }

        // Copy the ZIP file to the temp folder
        MoveZipToTempFolder();

    }

    private void MoveZipToTempFolder()
    {

        // Ensure the ZIP file path is valid
        if (string.IsNullOrEmpty(selectedZipPath) || !File.Exists(selectedZipPath))
        {
            Debug.LogError("Selected ZIP file is missing or invalid.");
            unzippingPanel.SetActive(false); // Hide the panel if something's wrong
            CleanupTempFolder();
            return;
        }

        // Get the filename from the selected ZIP path
        string zipFileName = Path.GetFileName(selectedZipPath);
        string newZipPath = Path.Combine(tempImportFolder, zipFileName);

        // Copy the ZIP file
        try
        {
            File.Copy(selectedZipPath, newZipPath, true);
            Debug.Log("Moved ZIP to: " + newZipPath);

            // Extract ZIP contents
            ExtractZip(newZipPath);
        }
        catch (IOException ex)
        {
            unzippingPanel.SetActive(false); // Hide the panel on error

            Debug.LogError("Error moving ZIP file: " + ex.Message);
            CleanupTempFolder();
        }
    }

    private void ExtractZip(string zipFilePath)
    {
        try
        {

            // Define the extraction directory (same as the ZIP file's folder)
            string extractToFolder = tempImportFolder;

            // Extract the ZIP contents
            ZipFile.ExtractToDirectory(zipFilePath, extractToFolder);
            Debug.Log("Extracted ZIP contents to: " + extractToFolder);

            // Delete the ZIP file after extraction
            File.Delete(zipFilePath);
            Debug.Log("Deleted original ZIP file after extraction.");

            // Check the extracted folder structure before proceeding
            if (ValidateExtractedFolders())
            {
                Debug.Log("Valid structure found. Proceeding to process files...");
                ProcessExtractedFiles();
            }
            else
            {
                unzippingPanel.SetActive(false); // Hide the panel

                Debug.LogError("Invalid structure. Import process stopped.");
                CleanupTempFolder();
            }
        }
        catch (System.Exception ex)
        {
            unzippingPanel.SetActive(false); // Hide the panel
            Debug.LogError("Error extracting ZIP file: " + ex.Message);
            CleanupTempFolder();
        }
    }

    [Serializable]
    private class PlaylistsEntry
    {
        public string playlist;
        public int plID;
        public string time;
    }

    [Serializable]
    private class PlaylistsWrapper
    {
        public List<PlaylistsEntry> playlists;
    }


    private void ProcessExtractedFiles()
    {
        Debug.Log("Processing extracted files...");

        int highestPlID = GetHighestPlID(); // Get highest existing plID

        // Call the coroutine to move track folders
        StartCoroutine(ProcessTrackFoldersCoroutine((renamedTracks) =>
        {
            // After tracks are moved, process playlists
            ProcessPlaylistFiles(renamedTracks, highestPlID);
            CleanupTempFolder();
        }));

    }

    private void ProcessPlaylistFiles(Dictionary<string, string> renamedTracks, int highestPlID)
    {
        // Define source (imported zip) playlist paths
        string importedPlaylistsPath = Path.Combine(tempImportFolder, "DO NOT REMOVE - Playlists");

        // Define local Unity playlists path
        string localPlaylistsPath = Path.Combine(Application.persistentDataPath, "Playlists");
        string localPlaylistsFile = Path.Combine(localPlaylistsPath, "playlists.txt");

        // Ensure the imported playlists folder exists
        if (!Directory.Exists(importedPlaylistsPath))
        {
            Debug.LogWarning("Playlists folder not found in extracted ZIP.");
            return;
        }

        // Load the imported playlists.txt file
        string importedPlaylistsFile = Path.Combine(importedPlaylistsPath, "playlists.txt");

        if (!File.Exists(importedPlaylistsFile))
        {
            Debug.LogError("Imported playlists.txt file not found!");
            return;
        }

        // Read and deserialise the imported JSON data
        string importedJson = File.ReadAllText(importedPlaylistsFile);
        PlaylistsWrapper importedWrapper = JsonUtility.FromJson<PlaylistsWrapper>("{\"playlists\":" + importedJson + "}");
        List<PlaylistsEntry> importedPlaylists = importedWrapper.playlists;

        // Track changes for existing playlists.txt
        List<PlaylistsEntry> existingPlaylists = new List<PlaylistsEntry>();

        // Load existing playlists.txt if it exists
        if (File.Exists(localPlaylistsFile))
        {
            string existingJson = File.ReadAllText(localPlaylistsFile);
            PlaylistsWrapper existingWrapper = JsonUtility.FromJson<PlaylistsWrapper>("{\"playlists\":" + existingJson + "}");
            existingPlaylists = existingWrapper.playlists;
        }

        // List to store new playlist entries
        List<PlaylistsEntry> newPlaylistEntries = new List<PlaylistsEntry>();

        // Loop through each playlist entry from the imported playlists.txt
        foreach (PlaylistsEntry playlist in importedPlaylists)
        {
            // Assign next available plID instead of keeping imported plID
            int newPlID = ++highestPlID;

            // Construct new playlist name with "OLD " prefix
            string newPlaylistName = "OLD " + playlist.playlist;

            // Construct the correct path to the playlist file using the original plID
            string playlistFileName = $"playlist-{playlist.plID}.txt";
            string sourcePlaylistPath = Path.Combine(importedPlaylistsPath, playlistFileName);

            if (!File.Exists(sourcePlaylistPath))
            {
                Debug.LogError("Missing playlist file: " + sourcePlaylistPath);
                continue;
            }

            // Read playlist file content
            string playlistContent = File.ReadAllText(sourcePlaylistPath);

            // Only replace track names, not the plID or other text
            foreach (var track in renamedTracks)
            {
                playlistContent = playlistContent.Replace($"\"{track.Key}\"", $"\"{track.Value}\"");
            }

            // Define the new playlist file name with the new plID
            string newPlaylistFileName = $"playlist-{newPlID}.txt";

            // Write the playlist file under the new plID
            File.WriteAllText(Path.Combine(localPlaylistsPath, newPlaylistFileName), playlistContent);
            Debug.Log($"Renamed & moved '{playlist.playlist}' -> {newPlaylistFileName}");

            // Add the new playlist entry with the "OLD " prefix
            newPlaylistEntries.Add(new PlaylistsEntry()
            {
                playlist = newPlaylistName,  // Store with the "OLD " prefix
                plID = newPlID,
                time = "0"
            });
        }

        // Append new playlists to the existing playlists.txt list
        existingPlaylists.AddRange(newPlaylistEntries);

        // Save updated playlists.txt
        string outputJson = JsonUtility.ToJson(new PlaylistsWrapper { playlists = existingPlaylists });

        outputJson = outputJson.Substring(13, outputJson.Length - 14); // Remove wrapper for proper output
        File.WriteAllText(localPlaylistsFile, outputJson);
        Debug.Log("Playlists successfully updated with correct names.");
    }

    string SanitizeFolderName(string folderName)
    {
        char[] invalidChars = System.IO.Path.GetInvalidFileNameChars();
        return invalidChars.Aggregate(folderName, (current, c) => current.Replace(c.ToString(), "_")).Trim();
    }

    private IEnumerator ProcessTrackFoldersCoroutine(Action<Dictionary<string, string>> onComplete)
    {
        string sourceTracksFolder = Path.Combine(tempImportFolder, "Tracks Go In Here");
        string targetTracksFolder = Application.persistentDataPath;

        Dictionary<string, string> renamedTracks = new Dictionary<string, string>();

        if (!Directory.Exists(sourceTracksFolder))
        {
            Debug.LogWarning("Tracks folder does not exist in the extracted ZIP.");
            onComplete?.Invoke(renamedTracks);
            yield break;
        }

        string[] trackFolders = Directory.GetDirectories(sourceTracksFolder);
        foreach (var folder in trackFolders)
        {
            string originalFolderName = Path.GetFileName(folder);
            string newFolderName = SanitizeFolderName(originalFolderName);
            string newFolderPath = Path.Combine(targetTracksFolder, newFolderName);

            newFolderPath = GetUniqueFolderName(newFolderPath);
            newFolderName = Path.GetFileName(newFolderPath);

            try
            {
                Directory.Move(folder, newFolderPath);
                Debug.Log("Moved track folder: " + originalFolderName + " -> " + newFolderName);

                renamedTracks[originalFolderName] = newFolderName;
            }
            catch (IOException ex)
            {
                Debug.LogError("Error moving track folder " + originalFolderName + ": " + ex.Message);
            }

            yield return new WaitForSeconds(0.1f);
        }

        onComplete?.Invoke(renamedTracks);
    }

    private string GetUniqueFolderName(string folderPath)
    {
        string baseName = folderPath;
        int counter = 2;
        while (Directory.Exists(folderPath))
        {
            folderPath = $"{baseName} {counter}";
            counter++;
        }
            return folderPath;
    }

    private bool ValidateExtractedFolders()
    {
        string playlistsPath = Path.Combine(tempImportFolder, "DO NOT REMOVE - Playlists");
        string tracksPath = Path.Combine(tempImportFolder, "Tracks Go In Here");

        // Check that required folders exist
        if (!Directory.Exists(playlistsPath))
        {
            Debug.LogError("Missing 'DO NOT REMOVE - Playlists' folder in the extracted ZIP.");
            return false;
        }

        if (!Directory.Exists(tracksPath))
        {
            Debug.LogError("Missing 'Tracks Go In Here' folder in the extracted ZIP.");
            return false;
        }

        Debug.Log("Extracted ZIP contains the expected folder structure.");
        return true;
    }

    [Serializable]
    private class PlayListWrapper
    {
        public PlayListEntry[] entries;
    }

    [Serializable]
    private class PlayListEntry
    {
        public string playlist;
        public int plID;
        public string time;
    }

    private int GetHighestPlID()
    {

        string playlistsFilePath = Path.Combine(Application.persistentDataPath, "Playlists", "playlists.txt");

        if (!File.Exists(playlistsFilePath))
        {
            Debug.LogWarning("No playlists.txt file found. Starting from PLID 0.");
            return 0; // Start from 0 if file doesn't exist
        }

        try
        {
            string jsonContent = File.ReadAllText(playlistsFilePath);

            // Fix JSON format by wrapping the entries in an object
            PlayListWrapper wrapper = JsonUtility.FromJson<PlayListWrapper>("{\"entries\":" + jsonContent + "}");
            PlayListEntry[] entries = wrapper.entries;

            int maxPlID = 0;
            foreach (PlayListEntry entry in entries)
            {
                if (entry.plID > maxPlID)
                {
                    maxPlID = entry.plID;
                }
            }

            Debug.Log($"Highest plID found: {maxPlID}");
            return maxPlID;
        }
        catch (Exception e)
        {
            Debug.LogError("Error reading playlists.txt: " + e.Message);
            return 0;
        }
    }

    private void CleanupTempFolder()
    {
        try
        {
            if (Directory.Exists(tempImportFolder))
            {
                Directory.Delete(tempImportFolder, true); // Recursively delete folder & contents
                Debug.Log("Deleted temp import folder: " + tempImportFolder);
                SceneManager.LoadScene("tracks"); // Reload the tracks scene
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Error deleting temp folder: " + ex.Message);
        }
    }

    private string GenerateRandomString(int length)
    {
        const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        char[] stringChars = new char[length];
        System.Random random = new System.Random();

        for (int i = 0; i < length; i++)
        {
            stringChars[i] = chars[random.Next(chars.Length)];
        }
        return new string(stringChars);
    }
}
