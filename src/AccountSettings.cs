/*
 * Runs the account sign-in screen. Start finds the scene's FileSystemManager, registers this
 * component on it and wires the buttons. Sign-in posts the email, the password and the manager's
 * hwid. On success the returned data goes through the manager's Decrypt, is split into four parts,
 * is stored through AccountUpdate and is shown in the manager's accountDisplay. Each failure stage
 * writes its own line to message.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;
using System;

public class AccountSettings : MonoBehaviour
{
    public GameObject nonIOSPanel;
    public GameObject IOSPanel;
    public GameObject loginPanel;
    public Button cancelIOS;
    public Button cancelButton;
    public Button signInButton;
    public Button newAccountButton;
    public Button activationButton;
    public TMP_InputField emailInput;
    public TMP_InputField passwordInput;
    public TMP_Text accountTypeText;
    public TMP_Text expiryDate;
    public TMP_Text message;
    /// <summary>
    /// Endpoint that SendLoginRequest posts the login form to.
    /// </summary>
    private const string LoginUrl = "https://accounts.example/V3Validation.php";
    private UserSettings settings;
    private FileSystemManager fileSystemManager;

    // Response class to handle the server response
    [Serializable]
    public class ServerResponse
    {
        /// <summary>
        /// JsonUtility matches these fields to JSON keys by name; keys missing from the body keep
        /// their defaults, so a reply without "success" takes the failure branch.
        /// </summary>
        public bool success;
        public string data;
        public string error;
    }

    void Start()
    {
        // Clear the message text initially
        message.text = "";

        // A FileSystemManager must exist in the scene, since the next line dereferences the result
        // straight away.
        fileSystemManager = FindObjectOfType<FileSystemManager>();
        // Gives the manager a reference to this component so that code on the manager can reach
        // it.
        fileSystemManager.accountSettings = GetComponent<AccountSettings>();

        // Subscribe to button click events
        cancelButton.onClick.AddListener(CloseLoginPanel);
        // Sign-in is only reachable through this listener, so fileSystemManager is already set
        // when the coroutine uses it.
        signInButton.onClick.AddListener(HandleSignIn);
        newAccountButton.onClick.AddListener(HandleNewAccount);
        activationButton.onClick.AddListener(OpenLoginPanel);

        // Ensure Standalone Subscription panel is active
        if (nonIOSPanel != null)
        {
            // The standalone panel starts shown and the iOS panel starts hidden.
            nonIOSPanel.SetActive(true);
        }

        if (IOSPanel != null)
        {
            IOSPanel.SetActive(false);
        }

    }

    public void SetActivateButtonText(string val)
    {
        // The comparison is exact and case-sensitive: "trial" gets the green activate styling,
        // while "Free", null or any other value falls to the premium styling.
        if (val == "free" || val == "trial")
        {
            activationButton.GetComponentInChildren<TMP_Text>().text = "ACTIVATE ACCOUNT";
            activationButton.GetComponent<Image>().color = Color.green;
            activationButton.GetComponentInChildren<TMP_Text>().color = Color.black;
        }
        else
        {
            activationButton.GetComponentInChildren<TMP_Text>().text = "PREMIUM ACCOUNT";
            activationButton.GetComponent<Image>().color = Color.blue;
            activationButton.GetComponentInChildren<TMP_Text>().color = Color.yellow;
        }
    }

    void CloseLoginPanel()
    {
        loginPanel.SetActive(false);
        // Clearing the message keeps text from an earlier attempt from showing the next time the
        // panel opens.
        message.text = ""; // Clear the login message pane
    }

    void OpenLoginPanel()
    {
        loginPanel.SetActive(true);
        message.text = ""; // Clear the login message pane
    }

    void HandleNewAccount()
    {
        // Open new account signup page
        Application.OpenURL("https://accounts.example/login.php");
    }

    void HandleSignIn()
    {
        // Retrieve credentials from input fields
        string email = emailInput.text.Trim();
        string password = passwordInput.text.Trim();

        // Runs after trimming, so an input of only spaces becomes "" and no request is sent.
        if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
        {
            message.text = "Please enter your email and password.";
            return;
        }

        // Runs as a coroutine so the frame loop keeps going while the request is in flight.
        StartCoroutine(SendLoginRequest(email, password));
    }

    IEnumerator SendLoginRequest(string email, string password)
    {
        // Create a form with email, password, and hardware ID
        WWWForm form = new WWWForm();
        form.AddField("email", email);
        form.AddField("password", password);
        form.AddField("hwid", fileSystemManager.hwid);

        // The using block disposes the request when the coroutine ends, including through yield
        // break.
        using (UnityWebRequest www = UnityWebRequest.Post(LoginUrl, form))
        {
            yield return www.SendWebRequest();

            // Only connection and HTTP status failures stop here; any other non-success result
            // goes on to parsing.
            if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
            {
                message.text = "Connection error. Please try again.";
                yield break;
            }

            string jsonResponse = www.downloadHandler.text;

            // Exceptions from parsing, Decrypt, AccountUpdate or the display update all end in the
            // generic error message.
            try
            {
                // Parse the server response
                ServerResponse response = JsonUtility.FromJson<ServerResponse>(jsonResponse);

                if (response != null)
                {
                    if (response.success)
                    {
                        string encryptedData = response.data;
                        string decryptedData = fileSystemManager.Decrypt(encryptedData);
                        // The decrypted text must split into exactly email|password|expiry|type; a
                        // '|' inside any field gives more than four parts and the format error.
                        string[] dataParts = decryptedData.Split('|');

                        if (dataParts.Length == 4)
                        {
                            string email2 = dataParts[0];
                            string password2 = dataParts[1];
                            string expiryDateStr = dataParts[2]; // Unix timestamp
                            string accountType = dataParts[3];

             
                            // The panel closes only after the four-part check passes.
                            CloseLoginPanel();

                            // The manager receives the still-encrypted string, not the split
                            // parts.
                            fileSystemManager.AccountUpdate(encryptedData);

                            string formattedExpiryDateStr = "N/A";
                            // A non-numeric expiry leaves "N/A". A value outside the range
                            // DateTimeOffset accepts throws and is caught below. A valid value is
                            // shown as UTC in 24-hour time.
                            if (long.TryParse(expiryDateStr, out long expiryTimestamp))
                            {
                                DateTime expiryDate = DateTimeOffset.FromUnixTimeSeconds(expiryTimestamp).UtcDateTime;
                                formattedExpiryDateStr = expiryDate.ToString("dddd, MMMM dd, yyyy HH:mm");
                            }

                            // Any type other than exactly "free", "trial" included, gets the
                            // subscription text with its expiry.
                            if (accountType != "free")
                            {
                                fileSystemManager.accountDisplay.text =
                                    "SUBSCRIPTION\n" +
                                    "<color=yellow>" + "\uF8D9 " + accountType + "</color> " +
                                    "\n" +
                                    "<color=green>" + "\uF017 " + formattedExpiryDateStr + "</color>";

                            }
                            else
                            {
                                fileSystemManager.accountDisplay.text =
                                    "<color=red>FREE ACCOUNT</color>";

                            }


                        }
                        else
                        {

                            message.text = "Unexpected response format.";
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(response.error))
                        {
                            // Shows the server's error text as it is, unless it contains the
                            // activation-limit phrase, which swaps in fixed wording.
                            message.text = response.error;

                            // Check for specific error messages and set a custom message
                            if (response.error.Contains("Maximum activations reached"))
                            {
                                message.text = "Maximum activations reached for this account.";
                            }
                        }
                        else
                        {
                            message.text = "Login failed. Please check your details.";
                        }

                    }
                } else
                {
                    message.text = "Invalid server response.";
                }
            }
            catch (Exception)
            {
                message.text = "An error occurred. Please try again.";
            }
        }
    }

    public void OpenPrivacyPolicy()
    {
        Application.OpenURL("https://accounts.example/legal/Privacy");
    }

    public void OpenEULA()
    {
        Application.OpenURL("https://accounts.example/legal/EULA");
    }
}
