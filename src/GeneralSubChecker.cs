/*
 * Asks a remote server for updated subscription details when the locally stored account code has
 * passed its timestamp. Start decodes the saved code through FileSystemManager and only starts
 * StartSubsCheck if that time is in the past. StartSubsCheck posts the device id and unique string
 * encrypted with the same key. A successful reply carries an encrypted four-field code, which is
 * re-encrypted and handed to AccountUpdate to be saved in the settings file, where
 * FileSystemManager's Start reads it.
 */
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Mirrors the server's JSON reply; data holds a Base64 account code in the same format as the
/// local one.
/// </summary>
[System.Serializable]
public class ServerResponse
{
    public bool success;
    public string data;
}

public class GeneralSubChecker : MonoBehaviour
{
    private string serverURL = "https://subscriptions.example/php/unityCheckSub.php";
    public string hwid;
    public string uniqueString;
    public string accountType;
    public int storedExpiryDate;
    private FileSystemManager fileSystemManager;



    void Start()
    {
        hwid = SystemInfo.deviceUniqueIdentifier;
        fileSystemManager = FindObjectOfType<FileSystemManager>();
        UserSettings settings = FindObjectOfType<FileSystemManager>().LoadSettings();

        string accountCode = settings.accountCode;
        string[] decryptedParts  = FindObjectOfType<FileSystemManager>().Decrypt(accountCode).Split('|');
            // Validate decryption success
        if (decryptedParts.Length >= 3)
        {

            // Field order: [0] device id, [1] unique string, [2] Unix seconds, [3] account type.
            uniqueString = decryptedParts[1];
            accountType = decryptedParts[3];
            DateTime storedExpiryDateTime = DateTimeOffset.FromUnixTimeSeconds(long.Parse(decryptedParts[2])).UtcDateTime;

            // Check expiry date
            if (DateTime.UtcNow > storedExpiryDateTime)
            {
                StartCoroutine(StartSubsCheck(decryptedParts[0], decryptedParts[1]));
            }
        }
        else
        {
            Debug.LogWarning("Insufficient data in the decrypted account details.");
        }
    }

    IEnumerator StartSubsCheck(string hwid, string uniqueString)
    {
        string plaintext = hwid + "|" + uniqueString;
        string encryptedDetails = fileSystemManager.Encrypt(plaintext);


        WWWForm form = new WWWForm();
        // The server reads the encrypted "hwid|uniqueString" pair from this form field.
        form.AddField("encrypted_details", encryptedDetails);

        UnityWebRequest request = UnityWebRequest.Post(serverURL, form);
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            string jsonResponse = request.downloadHandler.text;
            if (!string.IsNullOrEmpty(jsonResponse))
            {
                ServerResponse response = JsonUtility.FromJson<ServerResponse>(jsonResponse);

                if (!response.success)
                {
                    // A failed lookup only logs, and the stored account code stays unchanged.
                    Debug.Log($"No Subscription details");
                }
                else
                {

                    string decodeAccount = response.data;
                    string[] decryptedParts = fileSystemManager.Decrypt(decodeAccount).Split('|');
                    // Validate decryption success
                    if (decryptedParts.Length >= 3)
                    {

                        FileSystemManager fsm = FindObjectOfType<FileSystemManager>();
                        var settings = fsm.LoadSettings();

                        string hwidFromCode = decryptedParts[0];
                        string uuid = decryptedParts[1];
                        string checkDate = decryptedParts[2];
                        string accountType = decryptedParts[3]; // New account type element


                        // Rebuilds the code in the same four-field layout so AccountUpdate can
                        // store it and read its type.
                        string encrypPay = fileSystemManager.Encrypt($"{hwidFromCode}|{uuid}|{checkDate}|{accountType}");


                        fileSystemManager.AccountUpdate(encrypPay);
                        // Validate subscription type and expiry date
                        if (long.TryParse(checkDate, out long expiryTimestamp))
                        {
                            bool isPremium = accountType != "free";
                        }

                    }

                }

            }
        }

    }
}
