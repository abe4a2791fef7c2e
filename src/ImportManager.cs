/*
 * Imports track folders from a source folder into a temp folder. Each subfolder is moved under a
 * name stripped to letters, digits and spaces, with a number added if that name is taken; the .mp3
 * and .wav files inside then get the same stripping of their base names. One instance is kept
 * across scene loads and reached through Instance, and later copies destroy themselves in Awake. A
 * folder that fails to move or a file that fails to rename is logged and skipped while the rest of
 * the import continues.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public class ImportManager : MonoBehaviour
{
    public static ImportManager Instance { get; private set; }

    private string mainTracksPath;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A second ImportManager removes its whole GameObject, so Instance stays the first
            // one.
            Destroy(gameObject);
            return;
        }

        // Keeps the singleton alive when scenes change.
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        mainTracksPath = Application.persistentDataPath;
    }

    /// <summary>
    /// Moves and processes files for import, providing feedback via log.
    /// </summary>
    public void ProcessImportedFiles(string sourceFolder, string tempFolder)
    {
        Debug.Log("Processing files from " + sourceFolder + " to " + tempFolder);
        if (!Directory.Exists(sourceFolder))
        {
            Debug.LogError($"Source folder does not exist: {sourceFolder}");
            
            return;
        }

        if (!Directory.Exists(tempFolder))
        {
            Directory.CreateDirectory(tempFolder);
            Debug.Log($"Created temp folder: {tempFolder}");
        }

        // Move and process each track folder
        foreach (string trackFolder in Directory.GetDirectories(sourceFolder))
        {
            string trackFolderName = Path.GetFileName(trackFolder);
            string sanitizedTrackName = SanitizeFolderName(trackFolderName);
            // A name with no letter or digit left gets a plain one, so the folder stays inside tempFolder
            if (sanitizedTrackName == "")
            {
                sanitizedTrackName = "Track";
            }
            string tempTrackFolderPath = Path.Combine(tempFolder, sanitizedTrackName);

            // Handle duplicate track folder names
            tempTrackFolderPath = GetUniqueFolderName(tempTrackFolderPath);

            try
            {
                // Moving removes the folder from the source, so a repeated import of the same
                // source does not see it again.
                Directory.Move(trackFolder, tempTrackFolderPath);
                Debug.Log($"Moved track folder to temp: {sanitizedTrackName}");
            }
            catch (IOException ex)
            {
                Debug.LogError($"Error moving track folder: {ex.Message}");
                // On failure the folder stays in the source and its files are not renamed.
                continue;
            }

            // Clean up and rename files
            ProcessTrackFiles(tempTrackFolderPath);
        }

        Debug.Log("All tracks imported successfully.");
        
    }

    /// <summary>
    /// Only files ending in .mp3 or .wav, in any letter case, are renamed; other files keep their
    /// names.
    /// </summary>
    private void ProcessTrackFiles(string trackFolder)
    {
        // Sanitize filenames
        foreach (string filePath in Directory.GetFiles(trackFolder, "*.*").Where(f => f.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".wav", StringComparison.OrdinalIgnoreCase)).ToArray())
        {
            string fileName = Path.GetFileName(filePath);
            string sanitizedFileName = SanitizeFileName(fileName);
            string sanitizedFilePath = Path.Combine(trackFolder, sanitizedFileName);

            // Rename file if needed
            if (filePath != sanitizedFilePath)
            {

                try
                {
                    // If a file with the sanitized name already exists, Move throws an
                    // IOException, which is logged, and the file keeps its old name.
                    File.Move(filePath, sanitizedFilePath);
                    Debug.Log($"Renamed: {fileName} -> {sanitizedFileName}");
                }
                catch (IOException ex)
                {
                    Debug.LogError($"Error renaming file: {ex.Message}");
                }
            }
        }
    }

    private string SanitizeFolderName(string folderName)
    {
        // Example: "Song #1!" becomes "Song 1"; a name of only symbols becomes empty, which the
        // caller replaces with "Track".
        return Regex.Replace(folderName, @"[^a-zA-Z0-9 ]", "").Trim();
    }

    private string SanitizeFileName(string fileName)
    {
        // The extension is kept unchanged. Example: "My-Song (v2).MP3" becomes "MySong v2.MP3".
        string baseName = Path.GetFileNameWithoutExtension(fileName);
        string extension = Path.GetExtension(fileName);
        string sanitizedBaseName = Regex.Replace(baseName, @"[^a-zA-Z0-9 ]", "").Trim();
        return sanitizedBaseName + extension;
    }

    private string GetUniqueFolderName(string baseFolderPath)
    {
        string uniquePath = baseFolderPath;
        int suffix = 2;

        // Checks only for directories, and the suffix starts at 2, so the first clash for "Song"
        // gives "Song 2".
        while (Directory.Exists(uniquePath))
        {
            uniquePath = $"{baseFolderPath} {suffix}";
            suffix++;
        }

        return uniquePath;
    }
}
