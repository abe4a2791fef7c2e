/*
 * Runs the iOS subscription screen through Unity IAP. Start hides the status UI, begins store
 * setup and reads the encrypted account code saved through FileSystemManager. If the expiry in
 * that code has passed, a coroutine polls once a second until the store is ready, then checks the
 * store receipts for an active plan. The store controller and extension provider are static fields
 * shared by all instances and set only in OnInitialized, and IsInitialized guards every store
 * call. A completed purchase writes a new encrypted account record with an expiry worked out
 * locally, then runs the status check again.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using TMPro;
using UnityEngine.UI;

public class IOSNEWSubChecker : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Static, so a controller obtained through one instance's initialization is seen by every
    /// instance; it stays null until OnInitialized runs.
    /// </summary>
    private static IStoreController storeController;
    private static IExtensionProvider storeExtensionProvider;
    /// <summary>
    /// These IDs are registered in InitializeIAP, looked up in CheckSubscriptionStatus and matched
    /// in GetSubscriptionType and CalculateExpiryDate, so all four places must agree.
    /// </summary>
    public const string PRODUCT_ID_MONTHLY = "com.fenvotor.audiocue3.monthly";
    public const string PRODUCT_ID_6MONTHLY = "com.fenvotor.audiocue3.6monthly";
    public const string PRODUCT_ID_YEARLY = "com.fenvotor.audiocue3.yearly";

    public Button monthlyButton;
    public Button sixMonthlyButton;
    public Button yearlyButton;
    public Button restoreButton;
    public TextMeshProUGUI subsMessage;
    public GameObject normalPricesBox;
    private FileSystemManager fileSystemManager;
    /// <summary>
    /// Becomes true only after StartSubsCheck has run CheckSubscriptionStatus; Start reads it
    /// before launching that coroutine.
    /// </summary>
    private bool hasCheckedSubscription = false;

    void Start()
    {
        // Both stay hidden until a check finds an active subscription; CheckProductSubscription
        // then shows subsMessage.
        subsMessage.gameObject.SetActive(false);
        normalPricesBox.SetActive(false);
        // Initialization finishes later, through OnInitialized, so the receipt check below cannot
        // run right away and is handed to a polling coroutine.
        InitializeIAP();
        fileSystemManager = FindObjectOfType<FileSystemManager>(); 
        string encryptedAccountCode = fileSystemManager.LoadSettings().accountCode;
        string decryptedData = fileSystemManager.Decrypt(encryptedAccountCode);
        // The decrypted record is pipe-separated, and index 2 holds the expiry in Unix seconds.
        // For example, "a|b|1700000000|monthly" gives an expiry 1700000000 seconds after the
        // epoch, in UTC. With fewer than three parts, the whole check is skipped and the restore
        // button stays visible. A non-numeric third part makes long.Parse throw.
        string[] decryptedParts = decryptedData.Split('|');
        if (decryptedParts.Length >= 3)
        {
            var expiresAt = DateTimeOffset.FromUnixTimeSeconds(long.Parse(decryptedParts[2])).UtcDateTime;
            // An expired local record sends the question to the store. Otherwise the local
            // subscription still counts as current, so the restore button is hidden.
            if (DateTime.UtcNow > expiresAt && !hasCheckedSubscription)
            {
                StartCoroutine(StartSubsCheck());
            }
            else
            {
                restoreButton.gameObject.SetActive(false);
            }
        }

        // Each lambda captures its own product constant, so one BuySubscription serves all three
        // buttons. Unassigned buttons are skipped.
        if (monthlyButton != null) monthlyButton.onClick.AddListener(() => BuySubscription(PRODUCT_ID_MONTHLY));
        if (sixMonthlyButton != null) sixMonthlyButton.onClick.AddListener(() => BuySubscription(PRODUCT_ID_6MONTHLY));
        if (yearlyButton != null) yearlyButton.onClick.AddListener(() => BuySubscription(PRODUCT_ID_YEARLY));
        if (restoreButton != null) restoreButton.onClick.AddListener(RestorePurchases);
    }

    /// <summary>
    /// Waits one second, then either runs the check or starts a fresh copy of itself. Polling
    /// continues until OnInitialized has filled both store fields, so it keeps going if
    /// initialization fails.
    /// </summary>
    IEnumerator StartSubsCheck()
    {
        yield return new WaitForSeconds(1);
        if (IsInitialized())
        {
            CheckSubscriptionStatus();
            hasCheckedSubscription = true;
        }
        else
        {
            StartCoroutine(StartSubsCheck());
        }
    }


    /// <summary>
    /// Registers the three products as subscriptions and starts asynchronous initialization, with
    /// this component as the listener. Registration is skipped when the shared static fields are
    /// already set.
    /// </summary>
    private void InitializeIAP()
    {
        if (IsInitialized())
        {
            return;
        }

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.AddProduct(PRODUCT_ID_MONTHLY, ProductType.Subscription);
        builder.AddProduct(PRODUCT_ID_6MONTHLY, ProductType.Subscription);
        builder.AddProduct(PRODUCT_ID_YEARLY, ProductType.Subscription);

        UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized()
    {
        // Both fields are assigned together in OnInitialized, so this is true exactly once that
        // callback has run.
        return storeController != null && storeExtensionProvider != null;
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("Unity IAP initialized successfully.");
        storeController = controller;
        storeExtensionProvider = extensions;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.LogError($"Unity IAP initialization failed: {error}");
    }

    /// <summary>
    /// Starts a purchase only if the catalogue has the product and reports it purchasable; the
    /// result arrives later in ProcessPurchase or OnPurchaseFailed. If the store is not ready, it
    /// starts initialization again and drops this click, so the user has to press again.
    /// </summary>
    public void BuySubscription(string productId)
    {
        if (!IsInitialized())
        {
            Debug.LogError("IAP not initialized yet.");
            InitializeIAP();
            return;
        }

        var product = storeController.products.WithID(productId);
        Debug.Log("Attempting to purchase: " + productId);

        if (product != null && product.availableToPurchase)
        {
            storeController.InitiatePurchase(product);
        }
        else
        {
            Debug.LogError($"Product {productId} is not available.");
        }
    }

    /// <summary>
    /// Checks all three products, and each active one overwrites subsMessage in the order monthly,
    /// 6-monthly, yearly, so a yearly plan's text wins. An active yearly plan greys out the monthly
    /// and six-monthly buttons. An active six-monthly plan greys out only monthly. An active
    /// monthly plan alone changes no button.
    /// </summary>
    public void CheckSubscriptionStatus()
    {
        if (IsInitialized())
        {
            bool isMonthlyActive = CheckProductSubscription(PRODUCT_ID_MONTHLY, "Monthly");
            bool is6MonthlyActive = CheckProductSubscription(PRODUCT_ID_6MONTHLY, "6-Monthly");
            bool isYearlyActive = CheckProductSubscription(PRODUCT_ID_YEARLY, "Yearly");

            if (isYearlyActive)
            {
                SetButtonState(false, monthlyButton);
                SetButtonState(false, sixMonthlyButton);
            }
            else if (is6MonthlyActive)
            {
                SetButtonState(false, monthlyButton);

            }

        }
        else
        {
            Debug.LogWarning("IAP is not initialized.");
        }
    }
    /// <summary>
    /// Asks the Apple extension to restore transactions. On success it checks status, then reloads
    /// the active scene, which rebuilds this component and runs Start again. On failure it only
    /// logs.
    /// </summary>
    private void RestorePurchases()
    {
        if (IsInitialized())
        {
            Debug.Log("Restoring purchases...");
            storeExtensionProvider.GetExtension<IAppleExtensions>().RestoreTransactions((result) =>
            {
                if (result)
                {
                    Debug.Log("Successfully restored purchases.");
                    CheckSubscriptionStatus();
                    UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
                }
                else
                {
                    Debug.LogError("Failed to restore purchases.");
                }
            });
        }
        else
        {
            Debug.LogError("IAP is not initialized.");
        }
    }
    /// <summary>
    /// A product counts as active when it has a receipt and the expiry from SubscriptionManager is
    /// later than the current UTC time. Success also hides the restore button and fills
    /// subsMessage, so calling this has UI side effects.
    /// </summary>
    private bool CheckProductSubscription(string productId, string subscriptionName)
    {
        var product = storeController.products.WithID(productId);
        if (product != null && product.receipt != null)
        {
            var subscriptionManager = new SubscriptionManager(product, null);
            var expiryDate = subscriptionManager.getSubscriptionInfo().getExpireDate();
            if (expiryDate > DateTime.UtcNow)
            {
                Debug.Log($"{subscriptionName} subscription is active and expires on {expiryDate}");
                restoreButton.gameObject.SetActive(false);
                subsMessage.gameObject.SetActive(true);
                subsMessage.text = subscriptionName + " subscription is active and expires on " + expiryDate;
                return true;
            }
        }
        Debug.Log($"{subscriptionName} subscription is NOT ACTIVE");
        return false;
    }

    /// <summary>
    /// Expects each button to have a TMP_Text child, whose colour follows the button's interactable
    /// state.
    /// </summary>
    private void SetButtonState(bool isActive, Button button)
    {
        if (button != null)
        {
            button.interactable = isActive;
            button.GetComponentInChildren<TMP_Text>().color = isActive ? Color.white : Color.gray;
        }
    }


    /// <summary>
    /// Unity IAP calls this for each completed transaction. The expiry is not read from the
    /// receipt: it is the current time plus the plan length. Returning Complete tells the store the
    /// transaction is handled and need not be delivered again, even when the receipt was empty.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)

    {

        Debug.Log("Purchase completed: " + args.purchasedProduct.definition.id);



        // Check if receipt exists and process subscription information

        if (!string.IsNullOrEmpty(args.purchasedProduct.receipt))

        {

            Debug.Log("Receipt is valid, processing subscription...");



            // A yearly purchase made at UTC time t expires at t plus one year. An unrecognised ID
            // gets the current time, so the record is already expired.
            DateTime expiryDate = CalculateExpiryDate(args.purchasedProduct.definition.id);

            long expiryTimestamp = new DateTimeOffset(expiryDate).ToUnixTimeSeconds();

            string subscriptionType = GetSubscriptionType(args.purchasedProduct.definition.id);



            // The field order must match the parsing in Start, which reads index 2 as Unix
            // seconds.
            string accountData = $"{fileSystemManager.hwid}|dummyCode|{expiryTimestamp}|{subscriptionType}";

            string encryptedAccountData = fileSystemManager.Encrypt(accountData);

            fileSystemManager.AccountUpdate(encryptedAccountData);



            Debug.Log($"Subscription updated with expiry date: {expiryDate} and type: {subscriptionType}");
            // Checks the store receipts again a second later, so the status text and button states
            // reflect the new purchase.
            StartCoroutine(StartSubsCheck());
        }

        else

        {

            Debug.LogError("Receipt is empty or null. Cannot process subscription.");

        }



        return PurchaseProcessingResult.Complete;

    }
    /// <summary>
    /// Gives the fourth field of the stored record; IDs outside the three constants map to
    /// "unknown".
    /// </summary>
    private string GetSubscriptionType(string productId)
    {
        if (productId == PRODUCT_ID_MONTHLY)
            return "monthly";
        else if (productId == PRODUCT_ID_6MONTHLY)
            return "6-monthly";
        else if (productId == PRODUCT_ID_YEARLY)
            return "yearly";
        else
            return "unknown";
    }

    /// <summary>
    /// AddMonths clamps to the last day of a shorter month, so a monthly purchase on the 31st
    /// before a 30-day month expires on the 30th.
    /// </summary>
    private DateTime CalculateExpiryDate(string productId)
    {
        if (productId == PRODUCT_ID_MONTHLY)
            return DateTime.UtcNow.AddMonths(1);
        else if (productId == PRODUCT_ID_6MONTHLY)
            return DateTime.UtcNow.AddMonths(6);
        else if (productId == PRODUCT_ID_YEARLY)
            return DateTime.UtcNow.AddYears(1);
        else
            return DateTime.UtcNow;
    }




    public void OpenSubscriptionManagementPage()
    {
        Application.OpenURL("https://apps.apple.com/account/subscriptions");
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
    }

    /// <summary>
    /// The overload that carries a message forwards to the one without it, so the message text is
    /// not logged.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error, string message)
    {
        OnInitializeFailed(error);
    }
}
