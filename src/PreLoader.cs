/*
 * Runs once when the scene loads to prepare persistent storage. It creates the Playlists folder,
 * seeds playlists.txt with an empty JSON array and writes a settings.json with an encrypted
 * account code. It then switches to the settings scene. The steps run in a fixed order because the
 * playlists file and the settings path are both built from playlistsLocation, which
 * InitializeDirectories sets. FirstUserSettings is the serialisable shape that JsonUtility writes
 * to settings.json.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PreLoader : MonoBehaviour
{
    public string tracksLocation;
    public string playlistsLocation;
    public string settingsLocation;
    public TMPro.TMP_FontAsset[] fonts;

    private const string EncryptionKey = "REPLACE_WITH_KEY";

    public string hwid;
    public string accountType;

    public AccountSettings accountSettings;

    private void Awake()
    {
        InitializeDirectories();
        InitializePlaylistsFile();
        InitializeSettingsFile();
        hwid = SystemInfo.deviceUniqueIdentifier;
        LoadSettingsScene();
    }

    private void InitializeDirectories()
    {
        // Initialize playlists directory
        string playlistsPath = Path.Combine(Application.persistentDataPath, "Playlists");
        playlistsLocation = playlistsPath;
        if (!Directory.Exists(playlistsPath))
        {
            Directory.CreateDirectory(playlistsPath);
            Debug.Log("Playlists directory created.");
        }
    }

    private void InitializePlaylistsFile()
    {
        string playlistsFilePath = Path.Combine(playlistsLocation, "playlists.txt");
        if (!File.Exists(playlistsFilePath))
        {
            File.WriteAllText(playlistsFilePath, "[]"); // Write an empty JSON array
            Debug.Log("playlists.txt file created with initial content.");
        }
    }

    private string settingsFileName = "settings.json";

    private void InitializeSettingsFile()
    {
        // settings.json sits inside the Playlists folder, not directly under persistentDataPath.
        settingsLocation = Path.Combine(playlistsLocation, settingsFileName);
        if (!File.Exists(settingsLocation))
        {
            // Default settings
            // Create an instance of default settings
            FirstUserSettings defaultSettings = new FirstUserSettings();
            defaultSettings.FontIndex = 0;
            defaultSettings.FontSize = 30;
            defaultSettings.Theme = 0;
            defaultSettings.IntroCounter = 5;
            defaultSettings.autoPlay = false;
            defaultSettings.autoNext = false;
            defaultSettings.accountCode = "trial";

            // Only this instance is saved: constructor defaults plus the encrypted account code.
            FirstUserSettings newSettings = new FirstUserSettings();
            accountType = "free";
            // The plaintext is four pipe-separated fields: the hwid field, a fixed code, the
            // current UTC time in Unix seconds and the account type.
            var data = $"{hwid}|dummyCode|{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}|{accountType}";
            // Encrypt returns null on failure, in which case accountCode is set to null.
            string encryptedData = Encrypt(data);
            newSettings.accountCode = encryptedData;

            SaveSettings(newSettings);
            Debug.Log("settings.json created with default settings in the Playlists folder.");
        }
    }

    /// <summary>
    /// Encrypts UTF-8 text with AES and PKCS7 padding in the default cipher mode and returns
    /// Base64. Both key and IV come from the UTF-8 bytes of EncryptionKey, so the same input always
    /// gives the same output. AES accepts only 16, 24 or 32 byte keys and a 16 byte IV. Any
    /// mismatch throws, which is logged before null is returned.
    /// </summary>
    public string Encrypt(string plaintext)
    {
        try
        {
            string key = EncryptionKey;
            byte[] bytesToBeEncrypted = Encoding.UTF8.GetBytes(plaintext);
            using (var aesAlg = Aes.Create())
            {
                aesAlg.Key = Encoding.UTF8.GetBytes(key);
                aesAlg.IV = Encoding.UTF8.GetBytes(key);
                aesAlg.Padding = PaddingMode.PKCS7;
                using (ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV))
                {
                    // TransformFinalBlock encrypts the whole input in a single call.
                    return Convert.ToBase64String(encryptor.TransformFinalBlock(bytesToBeEncrypted, 0, bytesToBeEncrypted.Length));
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Encryption error: " + ex.Message);
            return null;
        }
    }

    public void SaveSettings(FirstUserSettings settings)
    {
        // The true argument writes indented JSON, and the file is overwritten each time.
        string jsonContent = JsonUtility.ToJson(settings, true);
        File.WriteAllText(settingsLocation, jsonContent);
        Debug.Log("Settings saved to settings.json in the Playlists folder.");
    }

    private void LoadSettingsScene()
    {
        SceneManager.LoadScene("settings");
    }
}

/// <summary>
/// Field names become the JSON keys that JsonUtility writes. The constructor sets the defaults a
/// new settings file gets.
/// </summary>
[System.Serializable]
public class FirstUserSettings
{
    public int FontIndex;
    public float FontSize;
    public int Theme;
    public int IntroCounter;
    public bool autoPlay;
    public bool autoNext;
    public float masterVolume;
    public bool autoScroll;
    public string accountCode;

    public FirstUserSettings()
    {
        FontIndex = 0;
        FontSize = 30;
        Theme = 0;
        IntroCounter = 5;
        autoPlay = false;
        autoNext = false;
        masterVolume = 1f;
        autoScroll = true;
        accountCode = "trial";
    }
}
