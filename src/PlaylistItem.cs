using UnityEngine;
using TMPro;
using UnityEngine.UI;  // Required for UI elements
using System.IO;
using UnityEngine.UI.Extensions;

public class PlayListItem : MonoBehaviour
{
    public TextMeshProUGUI playlistNameTxt;  // Assign this in the inspector
    public Button saveButton;                // Assign this in the inspector
    public Button cancelButton;              // Assign this in the inspector
    public int playlistID;
    public Button deleteButton;
    public Button editButton;
    public Button viewButton;
    public Button playButton;
    public TMP_InputField playlistNameField; // Assign this in the inspector
    private string originalName;

    [System.Serializable]
    public struct PlayLists
    {
        public string playlist;
        public int plID;
        public string time;
    }

    

    [System.Serializable]
    public struct Songs
    {
        public string Song;
        public float Speed;
    }

    private void Start()
    {
        // Set up the button listeners
        deleteButton.onClick.AddListener(DeletePlaylist);
        editButton.onClick.AddListener(EditPlaylist);
        saveButton.onClick.AddListener(SavePlaylistName);
        cancelButton.onClick.AddListener(CancelEdit);
        viewButton.onClick.AddListener(ViewPlaylist);
        playButton.onClick.AddListener(PlayPlaylist);

        saveButton.gameObject.SetActive(false);           // Hide the save button initially
        cancelButton.gameObject.SetActive(false);         // Hide the cancel button initially
        playlistNameField.gameObject.SetActive(false);    // Hide the input field initially
    }

    private void EditPlaylist()
    {
        playlistNameTxt.gameObject.SetActive(false);      // Hide display text
        playlistNameField.text = playlistNameTxt.text;    // Populate input field with current name
        originalName = playlistNameField.text;            // Store the original name
        playlistNameField.gameObject.SetActive(true);     // Show input field

        editButton.gameObject.SetActive(false);           // Hide edit button during editing
        saveButton.gameObject.SetActive(true);            // Show save button
        cancelButton.gameObject.SetActive(true);          // Show cancel button
        playButton.gameObject.SetActive(false);
        viewButton.gameObject.SetActive(false);
    }

    private void SavePlaylistName()
    {
        string newName = playlistNameField.text.Trim();
        if (newName != originalName && !string.IsNullOrEmpty(newName))
        {
            UpdatePlaylistNameInJson(originalName, newName);
            playlistNameTxt.text = newName;
            originalName = newName;
            Debug.Log("Playlist name updated to: " + newName);
        }
        playButton.gameObject.SetActive(true);
        viewButton.gameObject.SetActive(true);
        ResetUIAfterEdit();
    }

    private void CancelEdit()
    {
        playlistNameField.gameObject.SetActive(false);    // Hide input field
        playlistNameTxt.gameObject.SetActive(true);       // Show original text
        playButton.gameObject.SetActive(true);
        viewButton.gameObject.SetActive(true);
        ResetUIAfterEdit();
    }

    private void ResetUIAfterEdit()
    {
        playlistNameField.gameObject.SetActive(false);    // Hide input field
        playlistNameTxt.gameObject.SetActive(true);       // Show display text
        saveButton.gameObject.SetActive(false);           // Hide save button
        cancelButton.gameObject.SetActive(false);         // Hide cancel button
        editButton.gameObject.SetActive(true);            // Show edit button
    }

    private void UpdatePlaylistNameInJson(string oldName, string newName)
    {
        string filePath = Path.Combine(Application.persistentDataPath, "Playlists", "playlists.txt");
        if (File.Exists(filePath))
        {
            string jsonText = File.ReadAllText(filePath);

            // Find this playlist's own entry by its ID, as other playlists may share its name
            PlayLists[] list = JsonHelper.getJsonArray<PlayLists>(jsonText);
            int index = System.Array.FindIndex(list, pl => pl.plID == playlistID);

            // Rename it and write the list back as JSON, which escapes quotes in the new name
            if (index >= 0)
            {
                list[index].playlist = newName;
                File.WriteAllText(filePath, JsonHelper.ToJson(list));
                Debug.Log("Updated JSON with new playlist name.");
            }
            else
            {
                Debug.LogWarning("Original playlist name not found in JSON.");
            }
        }
        else
        {
            Debug.LogError("Playlist JSON file not found.");
        }
    }



    private void DeletePlaylist()
    {
        string fileName = Path.Combine(Application.persistentDataPath, "Playlists", "playlists.txt");
        StreamReader playlistText = new StreamReader(fileName);
        Debug.Log("I pressed the delete button");
        string playlistsJson = playlistText.ReadToEnd();
        playlistText.Close();
        PlayLists[] list = JsonHelper.getJsonArray<PlayLists>(playlistsJson);

        // Path to the specific playlist file
        string playlistFilePath = Path.Combine(Application.persistentDataPath, "Playlists", $"playlist-{playlistID}.txt");

        // Check if the playlist file exists and delete it
        if (File.Exists(playlistFilePath))
        {
            File.Delete(playlistFilePath);
            Debug.Log("Deleted playlist file: " + playlistFilePath);
        }
        string newContent = "";
        foreach (PlayLists playlist in list)
        {
            if (playlist.plID != playlistID)
            {
                newContent = newContent
                    + "," + JsonUtility.ToJson(playlist) + "\r";
            }
        }
        if (newContent.StartsWith(","))
        {
            newContent = newContent.Substring(1);
        }
        newContent = "[" + newContent + "]";
        
        
        // Write the modified content back to the playlists file
        using (StreamWriter sw = new StreamWriter(fileName, false)) // Use 'false' to truncate the file before writing
        {
            sw.Write(newContent);
            sw.Close();
        }

        FindObjectOfType<PlaylistManager>().EmptyLists();
        FindObjectOfType<PlaylistManager>().LoadPlaylists();
        // Remove this playlist item from the UI
        Destroy(gameObject);
    }

    private void ViewPlaylist()
    {
        
        Debug.Log("View playlist with ID: " + playlistID);
        FindObjectOfType<PlaylistManager>().LoadPlaylistTracks(playlistID, playlistNameTxt.text);
    }

    private void PlayPlaylist()
    {
        PlayerPrefs.SetInt("playlistID", playlistID);
        PlayerPrefs.SetString("playlistTitle", playlistNameTxt.text);
        UnityEngine.SceneManagement.SceneManager.LoadScene("player");
    }
}
