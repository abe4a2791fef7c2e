using UnityEngine;
using UnityEngine.UI; // Required for interacting with Unity UI elements
using UnityEngine.SceneManagement; // Required for switching between scenes
using System.Collections; 
using System.IO;


public class Navigation : MonoBehaviour
{
    public Button upGrade;
    public Button settings;
    public Button tracks;
    public Button playlists;
    public Button helpButton;
    public Button exitButton;

    void Start() 
    {
        // Assign button click events to SceneControl with scene names as strings
        tracks.onClick.AddListener(() => SceneControl("tracks"));
        settings.onClick.AddListener(() => SceneControl("settings"));
        upGrade.onClick.AddListener(() => SceneControl("upgrade"));
        playlists.onClick.AddListener(() => SceneControl("playlists"));
        helpButton.onClick.AddListener(() => SceneControl("help"));
        exitButton.onClick.AddListener(() => SceneControl("exit"));

        // Map scene names to their respective buttons
        sceneButtonMap = new System.Collections.Generic.Dictionary<string, Button>
        {
            { "tracks", tracks },
            { "settings", settings },
            { "upgrade", upGrade },
            { "playlists", playlists },
            { "help", helpButton }
        };

        // Highlight the button corresponding to the current scene
        HighlightButton(SceneManager.GetActiveScene().name);

        // Delete the Unity folder after 1 second
        StartCoroutine(RemoveUnityFolder());

        upGrade.gameObject.SetActive(false); // Hide Upgrade button by default

    }

    System.Collections.IEnumerator RemoveUnityFolder() {
        yield return new WaitForSeconds(1f);
            string unityLogPath = Path.Combine(Application.persistentDataPath, "Unity");
            if (Directory.Exists(unityLogPath))
            {
                Directory.Delete(unityLogPath, true);
                Debug.Log("Unity folder deleted.");
            }
    }

    // Map of scene names to buttons
    private System.Collections.Generic.Dictionary<string, Button> sceneButtonMap;

    // Highlight the button for the current scene by scene name
    private void HighlightButton(string sceneName)
    {
        if (sceneButtonMap.TryGetValue(sceneName, out var button))
        {
            button.GetComponent<Image>().color = new Color(0f, 0f, 0.97f); // Highlight the button
        }
        else
        {
            Debug.LogWarning("Scene name not found in button map.");
        }
    }

    // Handle navigation requests and load the requested scene
    private void SceneControl(string sceneSelect)
    {
        switch (sceneSelect)
        {
            case "tracks":
                Debug.Log("Switching to Tracks scene...");
                SceneManager.LoadScene("tracks");
                break;

            case "settings":
                Debug.Log("Switching to Settings scene...");
                SceneManager.LoadScene("settings");
                break;

            case "upgrade":
                // Debug log for Upgrade button click
                Debug.Log("Opening Upgrade page...");
                Application.OpenURL("https://prompter-vendor.example/lyrics-prompter-software-prices");
                break;

            case "playlists":
                Debug.Log("Switching to Playlists scene...");
                SceneManager.LoadScene("playlists");
                break;

            case "help":
                // Debug log for Help button click
                Debug.Log("Opening Help page...");
                Application.OpenURL("https://prompter-vendor.example/Support");
                break;

            case "exit":
                Application.Quit(); // Close the application
                break;

            default:
                Debug.LogWarning("Unknown scene selected.");
                break;
        }
    }
}
