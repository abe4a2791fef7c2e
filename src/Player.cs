using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.IO;
using System;
using System.Globalization;
using UnityEngine.Events;
using UnityEngine.Networking;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;

using UnityEngine.Purchasing;



#if UNITY_IOS
using UnityEngine.iOS;
using System.Runtime.InteropServices; // Required for calling native code
#endif
using UnityEngine.InputSystem;







public class Player : MonoBehaviour
{
    public GameObject BPMPanel;
    public bool hasAudio = true;
    public GameObject playControls;
    public TextMeshProUGUI BPMDrum;
    public TMP_InputField BPMInputField;
    public GameObject keyboardIcon;
    public TextMeshProUGUI BeatCounter;
    private Button lastClickedButton;
    public AudioSource audioPlayer;
    public TextMeshProUGUI songTitle;
    public Image songProgressBar;
    public Slider progressSlider;
    public TMP_InputField lyricsDisplay; // TMP_InputField reference
    public ScrollRect lyricsScrollRect; // Reference to the ScrollRect component
    public Slider trackVolumeSlider;
    public Slider masterVolumeSlider;
    public TextMeshProUGUI playlistTitle;
    public Transform playlistContainer; // Reference to the playlistContainer object
    public Button playPauseButton;
    public Button nextTrackButton;
    public Button previousTrackButton;
    public Button stopButton;
    public Toggle autoNextButton;
    public Toggle autoPlayButton;
    private TextMeshProUGUI autoplayText;
    private TextMeshProUGUI autonextText;
    private FileSystemManager fileSystemManager;
    public GameObject autoPlayCounter;
    private TextMeshProUGUI autoPlayCounterText;
    public Button scrollSpeedIncreaseButton;
    public Button scrollSpeedDecreaseButton;
    public Toggle editLyrics;
    public GameObject proEditor;
    public Toggle proEditorToggle;

    public Button settingsCloseButton;

    public Toggle autoScrollToggle;
    public Toggle doubleSpacingToggle;
    public TextMeshProUGUI scrollSpeedValueText;
    public Button lyricsPaneExpander;
    public bool isPlaying = false;
    Color defaultColor = new Color32(55, 54, 54, 255);
    Color activeColor = Color.red;
    public float scrollSpeed = 10f;
    AudioSource audioSource;
    public List<GameObject> trackButtons = new List<GameObject>();

    [System.Serializable]
    public struct Songs
    {
        public string Song;
        public float duration;

        public Songs(string song, float duration)
        {
            Song = song;
            this.duration = duration;
        }
    }


    [System.Serializable]
    public struct SongDetails
    {
        public float Speed;
        public bool DoubleSpace;
        public float trackVolume;
    }

    private int playlistID;
    private UserSettings settings;
    private bool trackFinished = false;
    public int currentTrackIndex = 0;
    private int introCounter;
    public TMP_Dropdown fontDropdown;
    public Slider fontSizeSlider;
    public TMP_Dropdown colorDropdown;
    public TMP_InputField introCounterInput;
    public TextMeshProUGUI fontSizeTxt;
    public Image fontBackgroundColour;
    public GameObject settingsPanel;
    private CanvasGroup settingsPanelCanvas;

    private Image beatBar;

    public bool canSave;




    void Start()
    {
        beatBar = beatBarImage.GetComponent<Image>();
        BPMPanel.SetActive(false);
        keyboardIcon.SetActive(false);

        //Hide the settings panel
        settingsPanelCanvas = settingsPanel.GetComponent<CanvasGroup>();
        settingsPanelCanvas.alpha = 0f;
        settingsPanelCanvas.blocksRaycasts = false;
        settingsPanelCanvas.interactable = false;


        fileSystemManager = FindObjectOfType<FileSystemManager>();
        autoPlayCounter.SetActive(false);
        autoPlayCounterText = autoPlayCounter.GetComponentInChildren<TextMeshProUGUI>();
        audioSource = GetComponent<AudioSource>();
        playlistID = PlayerPrefs.GetInt("playlistID");
        LoadPlaylist(playlistID);
        UpdatePlayPauseButton(false);
        playPauseButton.onClick.AddListener(TogglePlayPause);
        nextTrackButton.onClick.AddListener(MoveToNextTrack);
        previousTrackButton.onClick.AddListener(MoveToPreviousTrack);
        stopButton.onClick.AddListener(StopTrack);
        autoNextButton.onValueChanged.AddListener(ToggleAutoNext);
        autoPlayButton.onValueChanged.AddListener(ToggleAutoPlay);
        trackVolumeSlider.onValueChanged.AddListener(UpdateTrackVolume);
        masterVolumeSlider.onValueChanged.AddListener(UpdateMasterVolume);
        autoScrollToggle.onValueChanged.AddListener(ToggleAutoScroll);
        doubleSpacingToggle.onValueChanged.AddListener(ToggleDoubleSpacing);
        scrollSpeedIncreaseButton.onClick.AddListener(IncreaseScrollSpeed);
        scrollSpeedDecreaseButton.onClick.AddListener(DecreaseScrollSpeed);

        lyricsPaneExpander.onClick.AddListener(ExpandLyricsPane);

        settings = fileSystemManager.LoadSettings();
        fontDropdown.value = settings.FontIndex;
        fontSizeSlider.value = settings.FontSize;
        fontSizeTxt.fontSize = fontSizeSlider.value;

        colorDropdown.value = settings.Theme;
        introCounterInput.text = settings.IntroCounter.ToString();

         fontSizeTxt.font = fileSystemManager.fonts[settings.FontIndex];


        if (settings.Theme == 0)
        {
            fontBackgroundColour.color = Color.black;
            fontSizeTxt.color = Color.white;
        }
        else
        {
            fontBackgroundColour.color = Color.white;
            fontSizeTxt.color = Color.black;
        }

        AudioListener.volume = settings.masterVolume;
        masterVolumeSlider.value = settings.masterVolume;
        autoScrollToggle.isOn = settings.autoScroll;

        introCounter = settings.IntroCounter;
        autoPlayCounterText.text = introCounter.ToString();

        if (settings.autoNext == true)
        {
            autoNextButton.isOn = true;
        }
        if (settings.autoPlay == true)
        {
            autoPlayButton.isOn = true;
        }

        lyricsDisplay.textComponent.font = fileSystemManager.fonts[settings.FontIndex];
        lyricsDisplay.textComponent.fontSize = settings.FontSize;

        if (settings.Theme == 0)
        {
            lyricsScrollRect.GetComponent<Image>().color = Color.black;  // Set ScrollRect background to black
            lyricsDisplay.textComponent.color = Color.white;  // Set TMP_Text color to white
        }
        else
        {
            lyricsScrollRect.GetComponent<Image>().color = Color.white;  // Set ScrollRect background to white
            lyricsDisplay.textComponent.color = Color.black;  // Set TMP_Text color to black
        }

        lyricsDisplay.text = "Select a track to get started";

       

        autoScrollToggle.onValueChanged.AddListener((bool isOn) =>
        {
            if (isOn && isPlaying)
            {
                StartAutoScroll();
            }
            else
            {
                StopAutoScroll();
            }
        });

        //adjust lyrics display line spacing
        lyricsDisplay.textComponent.lineSpacing = 15f;
        lyricsDisplay.textComponent.paragraphSpacing = 80f;

        autoplayText = autoNextButton.GetComponent<TextMeshProUGUI>();
        autonextText = autoNextButton.GetComponent<TextMeshProUGUI>();


        StartCoroutine(UpdateSettings());

        lyricsDisplay.interactable = false;
        editLyrics.gameObject.SetActive(false);
    }

    public void ToggleSettingsPanel()
    {
        Debug.Log("clicking the settings button");
        if (settingsPanelCanvas.alpha == 0f)
        {
            settingsPanelCanvas.alpha = 1f;
            settingsPanelCanvas.interactable = true;
            settingsPanelCanvas.blocksRaycasts = true;
        }
        else
        {
            settingsPanelCanvas.alpha = 0f;
            settingsPanelCanvas.interactable = false;
            settingsPanelCanvas.blocksRaycasts = false;
        }

    }

    

    public void RedoSettings()
    {
        //set the settings again after updating them

        
     

        settings = fileSystemManager.LoadSettings();
        introCounter = settings.IntroCounter;
        autoPlayCounterText.text = introCounter.ToString();
        autoScrollToggle.isOn = settings.autoScroll;
        masterVolumeSlider.value = settings.masterVolume;
        

        if (settings.autoNext == true)
        {
            autoNextButton.isOn = true;
        }
        if (settings.autoPlay == true)
        {
            autoPlayButton.isOn = true;
        }


        lyricsDisplay.textComponent.font = fileSystemManager.fonts[settings.FontIndex];
        lyricsDisplay.textComponent.fontSize = settings.FontSize;

        if (settings.Theme == 0)
        {
            lyricsScrollRect.GetComponent<Image>().color = Color.black;  // Set ScrollRect background to black
            lyricsDisplay.textComponent.color = Color.white;  // Set TMP_Text color to white
        }
        else
        {
            lyricsScrollRect.GetComponent<Image>().color = Color.white;  // Set ScrollRect background to white
            lyricsDisplay.textComponent.color = Color.black;  // Set TMP_Text color to black
        }
    }

    public void ChangeBackgroundColour()
    {
        if (colorDropdown.value == 0)
        {
            fontBackgroundColour.color = Color.black;
            fontSizeTxt.color = Color.white;
        }
        else
        {
            fontBackgroundColour.color = Color.white;
            fontSizeTxt.color = Color.black;
        }
    }

    public void UpdateFont()
    {

        if (fontDropdown.value == 0)
            fontSizeTxt.font = fileSystemManager.fonts[0];
        else
            fontSizeTxt.font = fileSystemManager.fonts[1];

    }

    public void UpdateFontTextSize()
    {
        fontSizeTxt.fontSize = fontSizeSlider.value;
    }

    public void EditLyrics()
    {
        keyboardIcon.transform.position = new Vector3(-20000, 0, 0);
        if (editLyrics.isOn)
        {
            proEditor.SetActive(true);
            proEditorToggle.isOn = false;
            keyboardIcon.SetActive(true);
            if(audioSource.isPlaying == true)
            {
                TogglePlayPause();
            }
            playControls.SetActive(false);
            playlistContainer.gameObject.SetActive(false);
            Debug.Log("turning on display");
            lyricsDisplay.interactable = true;
        }
        else
        {
            Debug.Log("turning off display");
            keyboardIcon.SetActive(false);

            lyricsDisplay.interactable = false;
            proEditor.SetActive(false);
            proEditorToggle.isOn = false;
            playControls.SetActive(true);
            playlistContainer.gameObject.SetActive(true);
            SaveLyrics();
        }
    }

    public void SaveLyrics()
    {
        string songFolderPath = Path.Combine(Application.persistentDataPath, currentSongName);
        string[] txtFiles = Directory.Exists(songFolderPath) ? Directory.GetFiles(songFolderPath, "*.txt") : new string[0];
        string lyricsFilePath = txtFiles.Length > 0 ? txtFiles[0] : Path.Combine(songFolderPath, "lyrics.txt");

        if (Directory.Exists(songFolderPath))
        {
            // Drops the blank lines that LoadTrack pads the display with ("\n" before, "\n\n\n\n" after).
            File.WriteAllText(lyricsFilePath, System.Text.RegularExpressions.Regex.Replace(lyricsDisplay.text, @"^\n|\n\n\n\n\z", ""));
            Debug.Log("Lyrics saved to file: " + lyricsFilePath);
        }
        else
        {
            Debug.LogError("Folder not found: " + songFolderPath);
        }

    }
    
    public void ActivateProEditor()
    {
        if (proEditorToggle.isOn)
        {
            Debug.Log("activating pro editor");
            lyricsDisplay.richText = false;
        }
        else
        {
            lyricsDisplay.richText = true;
            Debug.Log("de-activating pro editor");
        }
    }

    // Method to save BPM to file
    public void SaveBPMToFile(string songName, int bpm)
    {
        // variable for the BPM folder
        string bpmFolderPath = Path.Combine
            (Application.persistentDataPath, songName, "BPM");
        // check if the folder doesn't already exist
        if (!Directory.Exists(bpmFolderPath))
        {
            //if it doesn't then crate one
            Directory.CreateDirectory(bpmFolderPath);
        }
        //Save the file as BPM/BPM.txt
        File.WriteAllText(Path.Combine(bpmFolderPath, "BPM.txt"), bpm.ToString());
    }

    // Method to load BPM from file
    public int LoadBPMFromFile(string songName)
    {
        //create the base bpm if one doesn't exist
        //path to the folder where all the bpm files should be
        string bpmFolderPath = Path.Combine
            (Application.persistentDataPath, songName, "BPM");
        //If this folder doesn't exist then create a new one
        if (!Directory.Exists(bpmFolderPath))
        {
            Directory.CreateDirectory(bpmFolderPath);
        }
        //path to the BPM.txt file
        string bpmFilePath = Path.Combine(bpmFolderPath, "BPM.txt");

        //Check if the BPM.txt file doesn't exist
        if (!File.Exists(bpmFilePath))
        {
            //Make a new one with the default file data
            File.WriteAllText(bpmFilePath, "125"); 
            return 125;
        }
        //if the fole does exist
        //read the contents of the file and set 
        if (int.TryParse(File.ReadAllText(bpmFilePath), out int bpm))
        {
            return bpm;
        }
        return 125;
    }


    public void OnBPMInputChanged()
    {
        if (int.TryParse(BPMInputField.text, out int bpm))
        {
            Debug.Log("saving bpm as " + bpm);
            SaveBPMToFile(currentSongName, bpm);
        }
    }


    IEnumerator IntroCounter()
    {
        string songName = trackButtons[currentTrackIndex].
            GetComponentInChildren<TextMeshProUGUI>().text;
        LoadTrack(songName);
        Debug.Log("Next track: " + songName);
        autoPlayCounter.SetActive(true);
        for (int countdown = introCounter; countdown > 0; countdown--)
        {
            autoPlayCounterText.text = countdown.ToString();
            yield return new WaitForSeconds(1);
        }

        TogglePlayPause();
        autoPlayCounter.SetActive(false);
        if (autoScrollToggle.isOn)
        {
            StartAutoScroll();



        }
    }

    bool isLyricsPaneExpanded = false;

    private void ExpandLyricsPane()
    {
        RectTransform lyricsPaneRectTransform = lyricsScrollRect.GetComponent<RectTransform>();

        if (isLyricsPaneExpanded)
        {
            lyricsPaneRectTransform.offsetMax =
                new Vector2(-482, lyricsPaneRectTransform.offsetMax.y);
            lyricsPaneExpander.GetComponentInChildren<TextMeshProUGUI>().text = "\uF35A";
        }
        else
        {
            lyricsPaneRectTransform.offsetMax =
                new Vector2(-153, lyricsPaneRectTransform.offsetMax.y);
            lyricsPaneExpander.GetComponentInChildren<TextMeshProUGUI>().text = "\uF359";
        }

        isLyricsPaneExpanded = !isLyricsPaneExpanded;
    }
    private void LoadPlaylist(int id)
    {
        playlistTitle.text = PlayerPrefs.GetString("playlistTitle");
        string playlistFile = Path.Combine(Application.persistentDataPath,
            "Playlists", "playlist-"+id.ToString() +".txt");
        if (!File.Exists(playlistFile))
        {
            Debug.LogError("Playlist file not found for ID " + id + ".");
            return;
        }

        Songs[] songs = JsonHelper.getJsonArray<Songs>(File.ReadAllText(playlistFile));

        foreach (Transform child in playlistContainer)
        {
            Destroy(child.gameObject);
        }

        foreach (Songs track in songs)
        {
            if (Directory.Exists(Path.Combine(Application.persistentDataPath, track.Song)))
            {
                GameObject songButton = Instantiate(Resources.Load("playerTrack"),
                   playlistContainer) as GameObject;
                songButton.GetComponentInChildren<TextMeshProUGUI>().text = track.Song;
                trackButtons.Add(songButton);

                string SongDetailsPath = Path.Combine
                    (Application.persistentDataPath, track.Song, "SD", "SongDetails.txt");

                if (File.Exists(SongDetailsPath))
                {
                    using (StreamReader jsonReader = new StreamReader(SongDetailsPath))
                    {
                        string jsonContent = jsonReader.ReadToEnd();
                        SongDetails[] songDetails = JsonHelper.getJsonArray<SongDetails>(jsonContent);
                        scrollSpeed = songDetails[0].Speed / 10;
                        doubleSpacingToggle.isOn = songDetails[0].DoubleSpace;
                        trackVolumeSlider.value = Mathf.Max(songDetails[0].trackVolume, 0.05f);
                        audioSource.volume = trackVolumeSlider.value;
                    }
                }
                else
                {
                    Directory.CreateDirectory(Path.Combine
                        (Application.persistentDataPath, track.Song, "SD"));
                    File.WriteAllText(Path.Combine
                        (Application.persistentDataPath,
                        track.Song, "SD", "SongDetails.txt"),
                        "[{\"Speed\":150,\"DoubleSpace\":\"True\",\"trackVolume\":1}]");

                    Debug.Log(SongDetailsPath);

                    using (StreamWriter detailsWriter = new StreamWriter(SongDetailsPath, false))
                    {
                        detailsWriter.Write("[{\"Speed\":120,\"DoubleSpace\":\"True\",\"trackVolume\":1}]");
                        scrollSpeed = 12;
                        doubleSpacingToggle.isOn = true;
                        trackVolumeSlider.value = 1;
                    }
                }

                scrollSpeedValueText.text = Math.Round(
                    scrollSpeed * 10, 2).ToString();
                audioSource.volume = trackVolumeSlider.value;

                songButton.GetComponent<Image>().color = defaultColor;







                Button buttonComponent = songButton.GetComponent<Button>();
                buttonComponent.onClick.AddListener(() =>
                {
                    LoadTrack(track.Song);
                    if (lastClickedButton != null)
                    {
                        lastClickedButton.GetComponent<Image>().color = defaultColor;
                    }

                    buttonComponent.GetComponent<Image>().color = activeColor;
                    lastClickedButton = buttonComponent;






                });
            }
        }
    }

    IEnumerator UpdateSettings()
    {
        yield return new WaitForSeconds(2f);
        if (canSave == true)
        {
            fileSystemManager.UpdateMasterVolume(masterVolumeSlider.value);
            StreamReader reader = new StreamReader(Application.persistentDataPath + "/Playlists/playlist-" + playlistID.ToString() + ".txt");
            reader.ReadToEnd();
            reader.Close();
            string SongDetailsPath = Path.Combine
                (Application.persistentDataPath, songTitle.text, "SD", "SongDetails.txt");
            if (File.Exists(SongDetailsPath))
            {
                using (StreamWriter detailsWriter = new StreamWriter(SongDetailsPath, false))
                {
                    detailsWriter.Write("[{\"Speed\":" + scrollSpeedValueText.text + ",\"DoubleSpace\":\"" +
                        doubleSpacingToggle.isOn.ToString() + "\",\"trackVolume\":" +
                        trackVolumeSlider.value.ToString(CultureInfo.InvariantCulture) + "}]");
                    detailsWriter.Close();
                }

                scrollSpeed = float.Parse(scrollSpeedValueText.text);
            }
        }
        canSave=false;
        StartCoroutine(UpdateSettings());
    }
    private string currentSongName;

    private void LoadTrack(string songName)
    {
        currentSongName = songName;
        editLyrics.gameObject.SetActive(true);
        editLyrics.isOn = false;
        lyricsDisplay.GetComponent<CanvasGroup>().alpha = 0;
        StopTrack();
        Vector3 lyricsDisplayPosition = lyricsScrollRect.content.localPosition;
        lyricsDisplayPosition.y = 0;
        lyricsScrollRect.content.localPosition = lyricsDisplayPosition;
        string songFolderPath = Path.Combine(Application.persistentDataPath, songName);
        string[] txtFiles = Directory.GetFiles(songFolderPath, "*.txt");
        string lyricsFilePath = Path.Combine(Application.persistentDataPath, songName,
            txtFiles.Length > 0 ? txtFiles[0] : "lyrics.txt");

        if (File.Exists(lyricsFilePath))
        {
            string lyricsContent = File.ReadAllText(lyricsFilePath);

            if (!string.IsNullOrWhiteSpace(lyricsContent))
            {
                lyricsDisplay.text = "\n" + lyricsContent+"\n\n\n\n";
            }
            else
            {
                lyricsDisplay.text = "NO LYRICS FOR " + songName;
            }
            

        }
        else
        {
            lyricsDisplay.text = "Lyrics not available for this track.";
            Debug.LogWarning("Lyrics file not found for song: " + songName);
        }


        string[] audioFiles = Directory.GetFiles(songFolderPath, "*.mp3").
            Concat(Directory.GetFiles(songFolderPath, "*.wav")).
            ToArray();



        if (audioFiles.Length > 0)
        {
            BPMPanel.SetActive(false);

            string audioPath = audioFiles[0];
            AudioType audioType = audioPath.EndsWith(".mp3") ? AudioType.MPEG : AudioType.WAV;

            StartCoroutine(LoadAudioClip(audioPath, audioType));
            songTitle.text = songName;
            songProgressBar.fillAmount = 0;
            progressSlider.value = 0;

            Debug.Log("Audio path is: " + audioPath);
        }
        else
        {
            Debug.Log("No audio file found for the specified song: " + songName +
                ". Generating blank clip.");
            BPMPanel.SetActive(true);

            BPMInputField.text = LoadBPMFromFile(songName).ToString();

            // Create a new audio clip dynamically
            int sampleRate = 44100; // Standard sample rate
            int seconds = 300; // Duration of blank audio (5 minutes)
            int samples = sampleRate * seconds;
            AudioClip blankClip = AudioClip.Create("BlankClip", samples, 1, sampleRate, false);

            // Fill the clip with blank data
            float[] data = new float[samples];
            blankClip.SetData(data, 0);

            // Assign the blank audio clip
            audioSource.clip = blankClip;
            songTitle.text = songName;
            songProgressBar.fillAmount = 0;
            progressSlider.value = 0;

            Debug.Log("Blank audio clip loaded and playing.");
        }

        if (lastClickedButton != null)
        {

            lastClickedButton.GetComponent<Image>().color = defaultColor;
        }

        currentTrackIndex = trackButtons.FindIndex(button =>
            button.GetComponentInChildren<TextMeshProUGUI>().text == songName);

        if (currentTrackIndex >= 0)
        {
            // Highlight the newly loaded track button
            lastClickedButton = trackButtons[currentTrackIndex].GetComponent<Button>();
            lastClickedButton.GetComponent<Image>().color = activeColor;
        }

        using (StreamReader jsonReader = new StreamReader(Path.Combine
            (Application.persistentDataPath, songName, "SD", "SongDetails.txt")))
        {
            string jsonContent = jsonReader.ReadToEnd();
            SongDetails[] songDetails = JsonHelper.getJsonArray<SongDetails>(jsonContent);
            scrollSpeed = songDetails[0].Speed / 10;
            doubleSpacingToggle.isOn = songDetails[0].DoubleSpace;
            trackVolumeSlider.value = songDetails[0].trackVolume;
            audioSource.volume = trackVolumeSlider.value;
            scrollSpeedValueText.text = songDetails[0].Speed.ToString();
            lyricsDisplay.textComponent.lineSpacing = songDetails[0].DoubleSpace ? 15 : 0;
            lyricsDisplay.textComponent.paragraphSpacing = songDetails[0].DoubleSpace ? 80 : 0;
            StartCoroutine(ReshowLyrics());
        }
    }

    IEnumerator ReshowLyrics()
    {
        float op = 0f;
        while (lyricsDisplay.GetComponent<CanvasGroup>().alpha < 1)
        {
            lyricsDisplay.GetComponent<CanvasGroup>().alpha = op;
            op += Time.deltaTime;
            yield return null;
        }
    }


    private IEnumerator LoadAudioClip(string filePath, AudioType audioType)
    {
        if (!File.Exists(filePath))
        {
            Debug.LogError("File not found at path: " + filePath);
        }
        else
        {
            filePath = filePath.Replace("\\", "/");

            string finalURL;

            // Handle file paths for different platforms
            if (Application.platform == RuntimePlatform.Android)
            {
                finalURL = "file://" + filePath;
                Debug.Log("Android path detected.");
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                finalURL = "file://" + filePath;
                Debug.Log("iOS path detected.");
            }
            else if (Application.platform == RuntimePlatform.OSXPlayer ||
                     Application.platform == RuntimePlatform.OSXEditor)
            {
                finalURL = "file://" + filePath;
                Debug.Log("macOS path detected.");

            }
            else
            {
                finalURL = "file:///" + filePath;
                Debug.Log("Other platform path detected."); // Default case for other platforms
            }

            Debug.Log("Final file URL: " + finalURL);

            using (UnityWebRequest uwr = UnityWebRequestMultimedia.GetAudioClip(finalURL, audioType))
            {
                yield return uwr.SendWebRequest();

                if (uwr.result == UnityWebRequest.Result.Success)
                {
                    audioSource.clip = DownloadHandlerAudioClip.GetContent(uwr);
                    Debug.Log("Audio is now playing.");
                }
                else
                {
                    Debug.LogError("Error loading audio clip: " + uwr.error);
                }
            }
        }
    }


    private void MoveToNextTrack()
    {
        StopTrack();

        // Check if there are any tracks available
        if (trackButtons.Count > 0 && audioPlayer.clip == null)
        {
            string songName = trackButtons[currentTrackIndex].
                GetComponentInChildren<TextMeshProUGUI>().text;
            LoadTrack(songName);
            Debug.Log("loading the first song");
            return;
        }
        else if (trackButtons.Count > 0 && currentTrackIndex < trackButtons.Count - 1)
        {
            // Check if there are more tracks and move to the next one
            currentTrackIndex++; // Increment index without wrapping around
            string songName = trackButtons[currentTrackIndex].
                GetComponentInChildren<TextMeshProUGUI>().text;
            LoadTrack(songName);
            Debug.Log("Next track: " + songName);
        }
        else
        {
            // If it's the last track, stop and do nothing
            Debug.Log("No more tracks available to play next.");
        }
    }

    private void MoveToPreviousTrack()
    {
        StopTrack();

        // Check if there are any tracks available
        if (trackButtons.Count > 0 && currentTrackIndex > 0)
        {
            // Move to the previous track
            currentTrackIndex--; // Decrement index without wrapping around
            string songName = trackButtons[currentTrackIndex].
                GetComponentInChildren<TextMeshProUGUI>().text;
            LoadTrack(songName);
            Debug.Log("Previous track: " + songName);
        }
        else
        {
            // If no tracks are available or it's the first track, do nothing
            Debug.Log("No previous tracks available to play.");
        }
    }

    private void StopTrack()
    {
        songProgressBar.fillAmount = 0;
        progressSlider.value = 0;
        if (audioPlayer.isPlaying == true)
        {
            TogglePlayPause();
        }
        audioSource.Stop();
        audioSource.time = 0;

        Vector3 lyricsDisplayPosition = lyricsScrollRect.content.localPosition;
        lyricsDisplayPosition.y = 0;
        lyricsScrollRect.content.localPosition = lyricsDisplayPosition;
        trackFinished = false;
    }

    private void ToggleAutoNext(bool isOn)
    {
        fileSystemManager.UpdateAutoNext(isOn);
        Debug.Log("Auto Next toggled");
    }

    private void ToggleAutoPlay(bool isOn)
    {
        fileSystemManager.UpdateAutoPlay(isOn);
        Debug.Log("Auto Play toggled");
    }

    public void IncreaseScrollSpeed()
    {
        string SongDetailsPath =
            Path.Combine(Application.persistentDataPath, songTitle.text, "SD", "SongDetails.txt");
        float newSpeed = float.Parse(scrollSpeedValueText.text);
        newSpeed++;
        using (StreamWriter detailsWriter = new StreamWriter(SongDetailsPath, false))
        {
            detailsWriter.Write("[{\"Speed\":" + newSpeed.ToString() + ",\"DoubleSpace\":\"" +
                doubleSpacingToggle.isOn.ToString() +
                "\",\"trackVolume\":" + trackVolumeSlider.value.ToString(CultureInfo.InvariantCulture) + "}]");
            detailsWriter.Close();
        }
        scrollSpeed = newSpeed;

        scrollSpeedValueText.text = newSpeed.ToString();
    }

    public void DecreaseScrollSpeed()
    {
        string SongDetailsPath =
            Path.Combine(Application.persistentDataPath, songTitle.text, "SD", "SongDetails.txt");
        float newSpeed = float.Parse(scrollSpeedValueText.text);
        newSpeed--;
        using (StreamWriter detailsWriter = new StreamWriter(SongDetailsPath, false))
        {
            detailsWriter.Write("[{\"Speed\":" + newSpeed.ToString() + ",\"DoubleSpace\":\"" +
                doubleSpacingToggle.isOn.ToString() + "\",\"trackVolume\":" +
                trackVolumeSlider.value.ToString(CultureInfo.InvariantCulture) + "}]");
            detailsWriter.Close();
        }
        scrollSpeed = newSpeed;
        scrollSpeedValueText.text = newSpeed.ToString();
    }

    private void OnTrackEnd()
    {
        // Check if it's the last track in the playlist
        if (currentTrackIndex >= trackButtons.Count - 1)
        {
            Debug.Log("Reached the last track. Stopping autoplay.");
            TogglePlayPause(); // Stop playback
            trackFinished = true;
        }
        else if (autoNextButton.isOn)
        {
            MoveToNextTrack(); // Load the next track's lyrics

            if (autoPlayButton.isOn)
            {
                StartCoroutine(IntroCounter());
            }


        }
        else
        {
            TogglePlayPause(); // Stop playback if auto-next is off
            trackFinished = true;
        }
    }

    private void UpdateTrackVolume(float volume)
    {
        audioSource.volume = volume;
        canSave = true;
    }

    private void UpdateMasterVolume(float volume)
    {
        AudioListener.volume = volume;
        canSave = true;
    }

    private void ToggleAutoScroll(bool isOn)
    {
        Debug.Log("Auto Scroll: " + isOn);
        fileSystemManager.UpdateAutoScroll(isOn);
    }

    private void ToggleDoubleSpacing(bool isOn)
    {
        lyricsDisplay.textComponent.lineSpacing = isOn ? 15 : 0;
        lyricsDisplay.textComponent.paragraphSpacing = isOn ? 80 : 0;
        canSave = true;
    }

    private void UpdatePlayPauseButton(bool isPlaying)
    {
        playPauseButton.GetComponentInChildren<TextMeshProUGUI>().text =
            isPlaying ? "\uF04C" : "\uF04B";
    }

    private Coroutine autoScrollCoroutine;
    private void StartAutoScroll()
    {
        if (autoScrollCoroutine == null)
        {
            autoScrollCoroutine = StartCoroutine(AutoScroll());
        }
    }

    private void StopAutoScroll()
    {
        if (autoScrollCoroutine != null)
        {
            StopCoroutine(autoScrollCoroutine);
            autoScrollCoroutine = null;
        }
    }

    private void TogglePlayPause()
    {
        if (!trackFinished)
        {
            if (audioPlayer.clip != null)
            {
                if (isPlaying)
                {
                    // Pause playback

                    
                    editLyrics.gameObject.SetActive(true);
                    editLyrics.isOn = false;

                    audioSource.Pause();
                    UpdatePlayPauseButton(false);
                    StopAutoScroll();
                    StopProgressBarUpdate();


                }
                else
                {
                    // Start or resume playback
                    editLyrics.gameObject.SetActive(false);
                    editLyrics.isOn = false;
                    audioSource.Play();
                    UpdatePlayPauseButton(true);
                    StartProgressBarUpdate();
                    if (autoScrollToggle.isOn)
                    {
                        StartAutoScroll();
                    }
                }
                isPlaying = !isPlaying; // Toggle play/pause state
            }
        }
    }

    private IEnumerator AutoScroll()
    {
        while (audioSource.isPlaying && autoScrollToggle.isOn)
        {
            // Scroll the content
            float scrollSpeedLocal;
            if (!float.TryParse(scrollSpeedValueText.text, out scrollSpeedLocal))
            {
                scrollSpeedLocal = 10f;
                Debug.LogWarning("Scroll speed input is not a valid number. Using default scroll speed.");
            }


            Vector3 lyricsDisplayPosition = lyricsScrollRect.content.localPosition;
            lyricsDisplayPosition.y += Time.deltaTime * (scrollSpeedLocal / 10);

            lyricsScrollRect.content.localPosition = lyricsDisplayPosition;
            yield return null;
        }
    }

    private Coroutine progressBarCoroutine;

    private void StartProgressBarUpdate()
    {
        if (progressBarCoroutine == null)
        {
            progressBarCoroutine = StartCoroutine(UpdateProgressBar());
        }
    }

    private void StopProgressBarUpdate()
    {
        if (progressBarCoroutine != null)
        {
            StopCoroutine(progressBarCoroutine);
            progressBarCoroutine = null;
        }
    }

    public void SongSLiderTime()
    {
        audioSource.time = progressSlider.value;
    }
    private IEnumerator UpdateProgressBar()
    {
        while (audioSource.isPlaying)
        {
            float progress = audioSource.time / audioSource.clip.length;
            songProgressBar.fillAmount = progress;
            progressSlider.maxValue = audioSource.clip.length;
            progressSlider.value = audioSource.time;

            if (audioSource.time >= audioSource.clip.length - .1f) // Account for small 
                                                                   //discrepancies in timing
            {
                OnTrackEnd();
                yield break;
            }

            yield return null;
        }
    }

    // EaseInOutQuad function
    private float EaseInOutQuad(float t)
    {
        return t < 0.5 ? 2 * t * t : 1 - Mathf.Pow(-2 * t + 2, 2) / 2;
    }

    private int beatCount = 1;
    private float flashDuration = 0.2f; // Time to keep the bar at high alpha
    private int previousBPM = -1; // Initialize previous BPM to an invalid value
    private float nextBeatTime;
    private bool isFlashing;
    private bool showAnd;

    void Update()
    {
        // Check if the audio is playing
        if (audioPlayer.isPlaying && int.TryParse(BPMInputField.text, out int bpm) && bpm > 0)
        {
            // Calculate the frequency (beats per second)
            float frequency = bpm / 60f;

            // Smooth movement using PingPong
            float pingPongValue = Mathf.PingPong(Time.time * frequency, 1);

            // Apply the easing function to create a smooth slowdown effect
            float easedValue = EaseInOutQuad(pingPongValue);

            // Map the eased value to a range
            float xPosition = Mathf.Lerp(-barTravelDistance, barTravelDistance, easedValue);
            // Update the beat bar's position
            beatBarImage.anchoredPosition = new Vector2(xPosition + 110, beatBarImage.anchoredPosition.y);

            // Adjust transparency based on the beat position
            float alpha = Mathf.Lerp(0.2f, 1f, easedValue); // Minimum alpha is 0.2, max is 1
            Color currentColor = beatBar.color;
            beatBar.color = new Color(currentColor.r, currentColor.g, currentColor.b, alpha);
        }
        else
        {
            // Reset the bar to the center position with a default alpha with no audio
            beatBarImage.anchoredPosition = new Vector2(0, beatBarImage.anchoredPosition.y);
            Color currentColor = beatBar.color;
            beatBar.color = new Color(currentColor.r, currentColor.g, currentColor.b, 0.2f); // Default alpha preset at 0.2f
        }


        if (!autoPlayButton.isOn)
        {
            autoPlayButton.GetComponentInChildren<TextMeshProUGUI>().color = Color.green;
        }
        else
        {

            // Pulsing red-to-yellow animation
            Color startColor = Color.red;
            Color endColor = Color.yellow;
            float pulseTime = Mathf.PingPong(Time.time, 1f); // Normalizes the time
            autoPlayButton.GetComponentInChildren<TextMeshProUGUI>().color =
                Color.Lerp(startColor, endColor, pulseTime);
        }

        // Autonext Button text changing color
        if (!autoNextButton.isOn)
        {
            autoNextButton.GetComponentInChildren<TextMeshProUGUI>().color = Color.red;
        }
        else
        {
            // Pulsing red-to-yellow animation
            Color startColor = Color.red;
            Color endColor = Color.yellow;
            autoNextButton.GetComponentInChildren<TextMeshProUGUI>().color =
                Color.Lerp(startColor, endColor, Mathf.PingPong(Time.time, 1f));
        }



    }

    public void InlineEditor()
    {
        lyricsDisplay.richText = !lyricsDisplay.richText;

    }
    public void OpenKeyboard()
    {
        // Cross-platform fallback for Android
        Debug.Log("Native text editor only available on iOS.");
    }


    private void Awake()
    {
        Instance = this;
    }

    public void ReceiveUpdatedLyrics(string updatedLyrics)
    {
        InlineEditor();
        Debug.Log("Received updated lyrics: " + updatedLyrics);
        lyricsDisplay.text = updatedLyrics;
        EditLyrics();


    }
    public static Player Instance;

    private NewControls inputActions;

    void OnEnable()
    {
        inputActions = new NewControls();
        inputActions.PlayerControls.Enable();
        inputActions.PlayerControls.PlayPause.performed += OnPlayPause;
        inputActions.PlayerControls.Next.performed += OnNext;
    }

    void OnDisable()
    {
        inputActions.PlayerControls.PlayPause.performed -= OnPlayPause;
        inputActions.PlayerControls.Next.performed -= OnNext;
        inputActions.PlayerControls.Disable();
    }

    private void OnPlayPause(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        Debug.Log("i clicked the sapce bar");

        if (!editLyrics.isOn)
        {
            TogglePlayPause();
        }
    }

    private void OnNext(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        Debug.Log("OnNext triggered by: " + context.control.path); // Debug log to see the source of the event

        if (!editLyrics.isOn)
        {
            MoveToNextTrack();
        }

    }
    [Header("BPM")]
    public float barTravelDistance = 5f; // Maximum distance the bar can travel from the center

    public RectTransform beatBarImage; // The bar that will move left and right


}
