/*
 * Keeps the app's saved state under the persistent data path: a Playlists folder holding
 * playlists.txt and a JSON settings file. The settings also hold an account code, which is a
 * Base64 AES string of four '|'-separated fields: device id, unique string, Unix seconds and
 * account type. Awake creates the folder and files; Start then decodes the account code, checks
 * its device id and timestamp, and sets the account text on screen. Every failure path in Start
 * ends in ActivateFreeAccount, which writes a new free code. Each Update method rereads the whole
 * settings file and writes it back, and Encrypt and Decrypt are also used by other components to
 * build and read account codes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Security;
using UnityEngine.EventSystems;


/// <summary>
/// JsonUtility writes and reads these public fields; the constructor values are what LoadSettings
/// returns when no settings file exists yet.
/// </summary>
[Serializable]
public class UserSettings
{
    public int FontIndex;
    public float FontSize;
    public int Theme;
    public int IntroCounter;
    public bool autoPlay;
    public bool autoNext;
    public float masterVolume;
    public bool autoScroll;
    /// <summary>
    /// The default "free" is not a valid ciphertext, so Decrypt returns null for it and Start falls
    /// back to ActivateFreeAccount.
    /// </summary>
    public string accountCode;

    public UserSettings()
    {
        // Default values
        FontIndex = 0;
        FontSize = 30f;
        Theme = 0;
        IntroCounter = 5;
        autoPlay = false;
        autoNext = false;
        masterVolume = 1f;
        autoScroll = true;
        accountCode = "free";
    }
}

public class FileSystemManager : MonoBehaviour
{
    /// <summary>
    /// Joined with playlistsLocation, so the settings file sits inside the Playlists folder next to
    /// playlists.txt.
    /// </summary>
    private string settingsFileName = "settings.json";
    public string userEmail;
    public bool isPremiumUser;
    public int trialDaysRemaining;
    public Button upgradeButton;
    public string tracksLocation;
    public string playlistsLocation;
    public string settingsLocation;
    public TMP_FontAsset[] fonts;
    /// <summary>
    /// The UTF-8 bytes of this string serve as both key and IV, so it must encode to exactly 16
    /// bytes; AES accepts only 16-byte IVs and 16/24/32-byte keys, and any other length makes
    /// Encrypt and Decrypt return null.
    /// </summary>
    private const string EncryptionKey = "REPLACE_WITH_KEY";
    /// <summary>
    /// Compared with the first field of a decoded account code to tie the code to this device.
    /// </summary>
    public string hwid;
    private Player player;
    public string accountType;
    public TMP_Text accountDisplay;

    public AccountSettings accountSettings;

    /// <summary>
    /// Order matters: InitializeDirectories sets playlistsLocation, which the other two
    /// initializers use to build their paths; running in Awake means the files exist before any
    /// component's Start reads settings.
    /// </summary>
    void Awake()
    {
        InitializeDirectories();
        InitializePlaylistsFile();
        InitializeSettingsFile();
        hwid = SystemInfo.deviceUniqueIdentifier;
        accountSettings = FindObjectOfType<AccountSettings>();
    }

    void Start()
    {
        // Set the target frame rate and other settings
        Application.targetFrameRate = 30;
        // Unity ignores targetFrameRate while vSyncCount is nonzero, so vSync is turned off; the
        // physics step is set to the same 1/30 s.
        QualitySettings.vSyncCount = 0;
        Time.fixedDeltaTime = 1f / 30f;
        Input.multiTouchEnabled = true;
        // A pointer must move 30 pixels before a drag starts, so small finger movement on a tap
        // still counts as a click.
        EventSystem.current.pixelDragThreshold = 30;

        UserSettings settings = LoadSettings();
        player = FindObjectOfType<Player>();

        // Check if accountCode exists
        if (string.IsNullOrEmpty(settings.accountCode))
        {
            // No account found; default to free account
            Debug.LogWarning("No account code found. Defaulting to free account.");
            ActivateFreeAccount(settings);

            // Update the UI for no account
            if (accountSettings != null)
            {
                accountSettings.accountTypeText.text = "no account";
                accountSettings.expiryDate.text = "";
            }
            return;
        }

        // Returns null for a code that is not valid Base64 or does not decrypt, which leads to the
        // final else branch.
        string decryptedDetails = Decrypt(settings.accountCode);

        if (decryptedDetails != null)
        {
            string[] parts = decryptedDetails.Split('|');

            // Expects exactly hwid|unique|unixSeconds|type; any other field count is treated as
            // invalid account data.
            if (parts.Length == 4)
            {
                string hwidFromCode = parts[0];
                string uuid = parts[1];
                string checkDate = parts[2];
                string accountType = parts[3]; // Store account type
                this.accountType = accountType;

                // Display account type
                if (accountDisplay)
                {
                    accountDisplay.text = $"{accountType}";
                }

                DateTime expiryDateTime = DateTimeOffset.FromUnixTimeSeconds(0).UtcDateTime;

                // Show account status in the UI
                    accountDisplay.text = $"SUBSCRIPTION\n<color=yellow>\uF8D9 {accountType}</color> <color=green>\uF017 {expiryDateTime.ToString("dddd, MMMM dd, yyyy HH:mm")}</color>";
                // Validate HWID and expiry date
                if (hwidFromCode != this.hwid)
                {
                    Debug.LogWarning("HWID mismatch. Defaulting to free account.");
                    // A code made on another device is replaced by a free one for this device.
                    ActivateFreeAccount(settings);
                    return;
                }

                // Validate expiry and grace period
                ValidateDates(checkDate, accountType, this.hwid, settings);
            }
            else
            {
                Debug.LogError("Invalid account format in settings. Defaulting to free account.");
                ActivateFreeAccount(settings);

                // Update the UI for invalid account data
                if (accountSettings != null)
                {
                    accountSettings.accountTypeText.text = "invalid account";
                    accountSettings.expiryDate.text = "";
                }
            }
        }
        else
        {
            Debug.LogError("Failed to decrypt account data. Defaulting to free account.");
            ActivateFreeAccount(settings);
        }
    }


    /// <summary>
    /// The type string "free" selects the red free label; any other type is shown with its expiry
    /// string. The accountSettings panel is optional and skipped when none was found.
    /// </summary>
    private void UpdateAccountDisplay(string type, string expiry = "")
    {
        if (accountSettings != null)
        {
            accountSettings.SetActivateButtonText(type);
            accountSettings.accountTypeText.text = type;
            accountSettings.expiryDate.text = expiry;
        }

        if (type != "free")
        {
            accountDisplay.text = $"SUBSCRIPTION\n<color=yellow>\uF8D9 {type}</color> <color=green>\uF017 {expiry}</color>";
        }
        else
        {
            accountDisplay.text = $"<color=red>FREE ACCOUNT</color>";
        }
    }

    /// <summary>
    /// Keeps the unique string from the current code if it decodes to four fields. Otherwise
    /// uniqueString stays null and interpolates as empty, giving "hwid||ts|free". The timestamp is
    /// one year before now, so the stored date is already in the past. Example:
    /// "dev|abc|ts|premium" becomes "dev|abc|&lt;now minus one year&gt;|free".
    /// </summary>
    private void ActivateFreeAccount(UserSettings settings)
    {
        string decryptedDetails = Decrypt(settings.accountCode);
        string uniqueString = null;
        if (decryptedDetails != null)
        {
            string[] parts = decryptedDetails.Split('|');
            if (parts.Length == 4)
            {
                    uniqueString = parts[1];
            }
        }
        accountType = "free";
        var freeDate = DateTimeOffset.UtcNow.AddYears(-1);
        string encryptFree = Encrypt($"{hwid}|{uniqueString}|{freeDate.ToUnixTimeSeconds()}|free");

        settings.accountCode = encryptFree;
        SaveSettings(settings);

        // Update the UI for free account
        UpdateAccountDisplay("free", "");
    }

    /// <summary>
    /// expiryDateTime minus now is positive while the subscription is valid. Example: expiry 2.3
    /// days ago gives TotalDays −2.3, which is the grace case and shows 5 − 2.3 = 2.7, formatted
    /// with "0" as "3". Expiry 6 days ago gives −6, so the code is rewritten as free.
    /// </summary>
    public void ValidateDates(string checkDate, string accountType, string hwidFromCode, UserSettings settings)
    {
        try
        {
            // HWID mismatch
            if (hwid != hwidFromCode)
            {
                ActivateFreeAccount(settings);
                return;
            }

            // Parse checkDate as Unix timestamp
            if (long.TryParse(checkDate, out long expiryTimestamp))
            {
                DateTime expiryDateTime = DateTimeOffset.FromUnixTimeSeconds(expiryTimestamp).UtcDateTime;
                DateTime currentDateUTC = DateTime.UtcNow;
                TimeSpan timeSinceExpiry = expiryDateTime - currentDateUTC;

                // In the valid case, the else branch further down also runs and replaces
                // accountDisplay's text with the long date format.
                if (timeSinceExpiry.TotalSeconds >= 0)
                {
                    UpdateAccountDisplay(accountType, expiryDateTime.ToLongDateString());
                }

                // Handle expiration logic
                if (timeSinceExpiry.TotalSeconds < 0)
                {
                    upgradeButton.gameObject.SetActive(true);

                    // TotalDays >= -5 means the expiry passed no more than five days ago.
                    if (timeSinceExpiry.TotalDays >= -5) // Grace period
                    {
                        accountDisplay.text = $"<color=orange>GRACE PERIOD</color>\n<color=yellow>{5 - Math.Abs(timeSinceExpiry.TotalDays):0} days remaining</color>";
                        if (accountSettings != null)
                        {
                            accountSettings.accountTypeText.text = "grace period";
                            accountSettings.expiryDate.text = "Premium expired - Grace Period Active";
                        }
                    }
                    else
                    {
                        // Expired subscription
                        string decryptedDetails = Decrypt(settings.accountCode);
                        string uniqueString = null;
                        string[] parts = decryptedDetails.Split('|');
                        if (parts.Length == 4)
                        {
                             uniqueString = parts[1];
                        }
                        // Keeps the original checkDate, so the new free code stays expired and the
                        // next Start lands in this branch again.
                        string encrypFree = Encrypt($"{hwid}|{uniqueString}|{checkDate}|free");

                        // AccountUpdate saves the new code to the settings file and sets
                        // accountType from its fourth field.
                        AccountUpdate(encrypFree);
                        this.accountType = "free";
                        accountDisplay.text = $"<color=red>FREE ACCOUNT</color>";
                        if (accountSettings != null)
                        {
                            accountSettings.accountTypeText.text = accountType;
                            accountSettings.expiryDate.text = "expired";
                        }
                    }
                }
                else
                {
                    if (upgradeButton != null)
                    {
                        // The upgrade offer is hidden while the subscription is still valid.
                        upgradeButton.gameObject.SetActive(false);
                    }
                    accountDisplay.text = $"SUBSCRIPTION\n<color=yellow>\uF8D9 {accountType}</color> \n<color=green>\uF017 {expiryDateTime.ToString("dddd, MMMM dd, yyyy HH:mm")}</color>";
                    if (accountSettings != null)
                    {
                        accountSettings.accountTypeText.text = accountType;
                        accountSettings.expiryDate.text = expiryDateTime.ToString("dddd, MMMM dd, yyyy HH:mm");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception ends validation silently, leaving whatever UI changes were already
            // made.
            return;
        }

    }

    /// <summary>
    /// Saves the given code as-is before decoding it, so a code that fails to decode is still
    /// stored; only a four-field decode updates accountType.
    /// </summary>
    public void AccountUpdate(string val)
    {
        var settings = LoadSettings();

            settings.accountCode = val;

        SaveSettings(settings);

        string decryptedDetails = Decrypt(val);

        if (decryptedDetails != null)
        {
            string[] parts = decryptedDetails.Split('|');

            if (parts.Length == 4)
            {
                accountType = parts[3];

                if (long.TryParse(parts[2], out long expiryTimestamp))
                {
                    DateTime expiryDateTime = DateTimeOffset.FromUnixTimeSeconds(expiryTimestamp).UtcDateTime;
                    string accountStatus = expiryDateTime.ToLongDateString();
                }
            }
        }
    }
    /// <summary>
    /// UTF-8 text is AES-encrypted with PKCS7 padding and returned as Base64; any exception,
    /// including a bad key or IV length, yields null.
    /// </summary>
    public string Encrypt(string plaintext)
    {
        try
        {
            string encryptionKey = EncryptionKey;
            byte[] plaintextBytes = Encoding.UTF8.GetBytes(plaintext);
            byte[] keyBytes = Encoding.UTF8.GetBytes(encryptionKey);
            byte[] ivBytes = Encoding.UTF8.GetBytes(encryptionKey); // IV is the same as key

            using (var aes = Aes.Create())
            {
                aes.Key = keyBytes;
                aes.IV = ivBytes;
                aes.Padding = PaddingMode.PKCS7;

                using (var encryptor = aes.CreateEncryptor(aes.Key, aes.IV))
                {
                    byte[] cipherBytes = encryptor.TransformFinalBlock(plaintextBytes, 0, plaintextBytes.Length);
                    return Convert.ToBase64String(cipherBytes);
                }
            }

        }
        catch (Exception ex)
        {
            return (null);
        }
    }

    /// <summary>
    /// Must run first in Awake, since playlistsLocation is the base path for both other files.
    /// </summary>
    void InitializeDirectories()
    {
        string path = Path.Combine(Application.persistentDataPath, "Playlists");
        playlistsLocation = path;

        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
    }

    void InitializePlaylistsFile()
    {
        string playlistFilePath = Path.Combine(playlistsLocation, "playlists.txt");

        if (!File.Exists(playlistFilePath))
        {
            // An empty JSON array, so the playlists file always has valid content to parse.
            File.WriteAllText(playlistFilePath, "[]");
        }
    }

    /// <summary>
    /// RedoSettings runs only if Start found a Player; a call made earlier still saves the value.
    /// </summary>
    public void UpdateFontSize(float val)
    {
        UserSettings settings = LoadSettings();
        settings.FontSize = val;
        SaveSettings(settings);
        Debug.Log($"Updated font size in settings to: {val}");
        if (player)
        {
                player.RedoSettings();
        }
    }

    public void UpdateLyricsFont(int val)
    {
        UserSettings settings = LoadSettings();
        settings.FontIndex = val;
        SaveSettings(settings);
        Debug.Log($"Updated font index in settings to: {val}");
        if (player)
        {
            player.RedoSettings();
        }

    }

    public void UpdatePlayerColours(int val)
    {
        UserSettings settings = LoadSettings();
        settings.Theme = val;
        SaveSettings(settings);
        if (player)
        {
            player.RedoSettings();
        }

    }

    /// <summary>
    /// Text that does not parse as an integer is ignored and nothing is saved.
    /// </summary>
    public void UpdateIntroCounter(string val)
    {
        if (int.TryParse(val, out int introCounter))
        {
            UserSettings settings = LoadSettings();
            settings.IntroCounter = introCounter;
            SaveSettings(settings);
            if (player)
            {
                player.RedoSettings();
            }
        }
    }

    /// <summary>
    /// This method and the autoNext, autoScroll and volume setters below save without notifying the
    /// player.
    /// </summary>
    public void UpdateAutoPlay(bool val)
    {
        UserSettings settings = LoadSettings();
        settings.autoPlay = val;
        SaveSettings(settings);
    }

    public void UpdateAutoNext(bool val)
    {
        UserSettings settings = LoadSettings();
        settings.autoNext = val;
        SaveSettings(settings);
    }

    public void UpdateAutoScroll(bool val)
    {
        UserSettings settings = LoadSettings();
        settings.autoScroll = val;
        SaveSettings(settings);
    }

    public void UpdateMasterVolume(float val)
    {
        UserSettings settings = LoadSettings();
        settings.masterVolume = val;
        SaveSettings(settings);
    }

    void InitializeSettingsFile()
    {
        // Depends on playlistsLocation having been set by InitializeDirectories.
        settingsLocation = Path.Combine(playlistsLocation, settingsFileName);

        if (!File.Exists(settingsLocation))
        {
            // Generate the default accountCode on initialization
            string encrypFree = Encrypt($"{hwid}|NotRegistered|{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}|free");

            // masterVolume and autoScroll are not set here, so the constructor defaults of 1 and
            // true are kept.
            UserSettings defaultSettings = new UserSettings
            {
                FontIndex = 0,
                FontSize = 30f,
                Theme = 0,
                IntroCounter = 5,
                autoPlay = false,
                autoNext = false,
                accountCode = encrypFree // Include accountCode by default
            };
            SaveSettings(defaultSettings);
        }
    }


    /// <summary>
    /// Writes pretty-printed JSON and replaces the whole file, so callers must pass a fully loaded
    /// settings object.
    /// </summary>
    public void SaveSettings(UserSettings settings)
    {
        string json = JsonUtility.ToJson(settings, true);
        File.WriteAllText(settingsLocation, json);
    }

    /// <summary>
    /// Returns a new object on each call; a missing file gives constructor defaults without
    /// creating the file.
    /// </summary>
    public UserSettings LoadSettings()
    {
        if (File.Exists(settingsLocation))
        {
            string json = File.ReadAllText(settingsLocation);
            return JsonUtility.FromJson<UserSettings>(json);
        }
        else
        {
            return new UserSettings();

        }
    }

    /// <summary>
    /// Copies both files into the export folder, overwriting existing copies.
    /// </summary>
    public void ExportAllUserData(string exportPath)
    {
        if (!Directory.Exists(exportPath))
        {
            Directory.CreateDirectory(exportPath);
        }

        File.Copy(Path.Combine(playlistsLocation, "playlists.txt"), Path.Combine(exportPath, "playlists.txt"), true);
        File.Copy(settingsLocation, Path.Combine(exportPath, settingsFileName), true);
    }

    /// <summary>
    /// Each file is copied only if it exists and overwrites the local copy. An imported account
    /// code is validated on the next Start.
    /// </summary>
    public void ImportAllUserData(string importPath)
    {
        string playlistSourcePath = Path.Combine(importPath, "playlists.txt");
        string settingsSourcePath = Path.Combine(importPath, settingsFileName);

        if (File.Exists(playlistSourcePath))
        {
            File.Copy(playlistSourcePath, Path.Combine(playlistsLocation, "playlists.txt"), true);
        }

        if (File.Exists(settingsSourcePath))
        {
            File.Copy(settingsSourcePath, settingsLocation, true);
        }
    }

    public bool DirectoryExists(string path)
    {
        return Directory.Exists(path);
    }

    /// <summary>
    /// Reverses Encrypt with the same key and IV. It returns null for null or non-Base64 input, for
    /// data that is not a whole number of blocks, and for bad padding.
    /// </summary>
    public string Decrypt(string encryptedString)
    {
        try
        {
            string encryptionKey = EncryptionKey;
            byte[] encryptedBytes = Convert.FromBase64String(encryptedString);
            byte[] keyBytes = Encoding.UTF8.GetBytes(encryptionKey);
            byte[] ivBytes = Encoding.UTF8.GetBytes(encryptionKey); // IV is the same as key

            using (var aes = Aes.Create())
            {
                aes.Key = keyBytes;
                aes.IV = ivBytes;
                aes.Padding = PaddingMode.PKCS7;

                using (var decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
                {
                    byte[] decryptedBytes = decryptor.TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length);
                    return Encoding.UTF8.GetString(decryptedBytes);
                }
            }

        }
        catch (Exception ex)
        {
            return null;
        }
    }
}
