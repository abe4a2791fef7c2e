/*
 * Handles iOS subscription purchases through Unity IAP and reconciles the stored account record
 * with store receipts. Start wires the three purchase buttons to BuySubscription and the restore
 * button to CheckSubscriptionStatus. That method reads each product's receipt expiry and rewrites
 * the encrypted account code when the receipt's expiry is later than the stored one. The store
 * handles are static fields set only in OnInitialized, and IsInitialized guards each store action.
 * Purchases are recorded through FileSystemManager.AccountUpdate, while reconciliation saves
 * through LoadSettings and SaveSettings.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.UI;

public class IOSSubscriptionManager : MonoBehaviour, IStoreListener
{
    private static IStoreController storeController; // The Unity Purchasing system.
    private static IExtensionProvider storeExtensionProvider; // Purchasing extensions.

    /// <summary>
    /// These IDs must match the IDs compared in GetSubscriptionType and CalculateExpiryDate; an ID
    /// missing there is stored as "unknown" with an immediate expiry.
    /// </summary>
    public const string PRODUCT_ID_MONTHLY = "com.fenvotor.audiocue3.monthly";
    public const string PRODUCT_ID_6MONTHLY = "com.fenvotor.audiocue3.6monthly";
    public const string PRODUCT_ID_YEARLY = "com.fenvotor.audiocue3.yearly";
    public Button monthlyButton;
    public Button sixMonthlyButton;
    public Button yearlyButton;
    public Button restoreButton;
    /// <summary>
    /// Set in Start and used by ProcessPurchase; DebugSubscriptionStatus looks the manager up again
    /// into a local variable of the same name.
    /// </summary>
    private FileSystemManager fileSystemManager;

    void Start()
    {
        fileSystemManager = FindObjectOfType<FileSystemManager>();
        InitializeIAP();
        if (monthlyButton != null) monthlyButton.onClick.AddListener(() => BuySubscription(PRODUCT_ID_MONTHLY));
        if (sixMonthlyButton != null) sixMonthlyButton.onClick.AddListener(() => BuySubscription(PRODUCT_ID_6MONTHLY));
        if (yearlyButton != null) yearlyButton.onClick.AddListener(() => BuySubscription(PRODUCT_ID_YEARLY));
        // The restore button runs the reconciliation between receipts and the stored record rather
        // than asking the store to restore transactions.
        if (restoreButton != null) restoreButton.onClick.AddListener(CheckSubscriptionStatus);
    }

    /// <summary>
    /// Registers three subscription products, then starts asynchronous initialization that reports
    /// back to this listener. It is skipped when the shared static store fields are already filled.
    /// </summary>
    private void InitializeIAP()
    {
        if (IsInitialized())
        {
            Debug.Log("Unity IAP is already initialized.");
            return;
        }

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.AddProduct(PRODUCT_ID_MONTHLY, ProductType.Subscription);
        builder.AddProduct(PRODUCT_ID_6MONTHLY, ProductType.Subscription);
        builder.AddProduct(PRODUCT_ID_YEARLY, ProductType.Subscription);

        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// Initialization is not retried here, so a click before OnInitialized only logs an error. A
    /// started purchase finishes later in ProcessPurchase or OnPurchaseFailed.
    /// </summary>
    public void BuySubscription(string productId)
    {
        if (!IsInitialized())
        {
            Debug.LogError("Unity IAP is not initialized. Cannot process purchase.");
            return;
        }

        var product = storeController.products.WithID(productId);
        if (product != null && product.availableToPurchase)
        {
            Debug.Log($"Attempting to purchase product: {productId}");
            storeController.InitiatePurchase(product);
        }
        else
        {
            Debug.LogError($"Product {productId} is not available for purchase.");
        }
    }

    /// <summary>
    /// Runs the per-product reconciliation in order monthly, 6-monthly, yearly. Each call reloads
    /// settings, so the saved result is the latest receipt expiry found, with that product's type.
    /// Example: stored 1000, monthly receipt 1500, yearly receipt 2000. Monthly saves 1500, then
    /// yearly compares against 1500 and saves 2000 as yearly.
    /// </summary>
    private void CheckSubscriptionStatus()
    {
        if (!IsInitialized())
        {
            Debug.LogError("Unity IAP is not initialized. Cannot check subscription status.");
            return;
        }

        var productMonthly = storeController.products.WithID(PRODUCT_ID_MONTHLY);
        var product6Monthly = storeController.products.WithID(PRODUCT_ID_6MONTHLY);
        var productYearly = storeController.products.WithID(PRODUCT_ID_YEARLY);


        DebugSubscriptionStatus(productMonthly, "Monthly");
        DebugSubscriptionStatus(product6Monthly, "6-Monthly");
        DebugSubscriptionStatus(productYearly, "Yearly");
    }

    /// <summary>
    /// Exceptions from receipt parsing, decryption or long.Parse are caught and logged, so one bad
    /// product does not stop the others from being checked.
    /// </summary>
    private void DebugSubscriptionStatus(Product product, string subscriptionName)
    {
        // A missing receipt is logged as not active. A present receipt is compared only with the
        // stored expiry, not with the current time.
        if (product != null && product.receipt != null)
        {
            var subscriptionManager = new SubscriptionManager(product, null);
            try
            {
                var expiryDate = subscriptionManager.getSubscriptionInfo().getExpireDate();
                Debug.Log($"{subscriptionName} Subscription Expiration Date from Apple: {expiryDate}");

                // Load stored settings
                FileSystemManager fileSystemManager = FindObjectOfType<FileSystemManager>();
                var settings = fileSystemManager.LoadSettings();
                string encryptedAccountCode = settings.accountCode;
                string decryptedData = fileSystemManager.Decrypt(encryptedAccountCode);
                string[] decryptedParts = decryptedData.Split('|');

                // Ensure the decryptedParts array contains valid data
                if (decryptedParts.Length >= 3)
                {
                    var storedExpiryDate = DateTimeOffset.FromUnixTimeSeconds(long.Parse(decryptedParts[2])).UtcDateTime;
                    string subscriptionType = GetSubscriptionType(product.definition.id); // Get the type from the product ID

                    // Only a strictly later receipt expiry is written, so repeated presses never
                    // move the stored expiry backwards. An equal or earlier expiry leaves settings
                    // untouched. The rebuilt record keeps the first two stored fields and replaces
                    // the rest.
                    if (expiryDate > storedExpiryDate)
                    {
                        // Update the encrypted data with the new expiration date and type
                        string updatedData = $"{decryptedParts[0]}|{decryptedParts[1]}|{new DateTimeOffset(expiryDate).ToUnixTimeSeconds()}|{subscriptionType}";
                        string encryptedAccountData = fileSystemManager.Encrypt(updatedData);

                        // Save the updated settings
                        settings.accountCode = encryptedAccountData;
                        fileSystemManager.SaveSettings(settings);

                        Debug.Log("Subscription expiry and type updated and saved.");
                    }
                    else
                    {
                        Debug.Log("Stored expiry date is up-to-date.");
                    }
                }
                else
                {
                    Debug.LogError("Decrypted account details have an invalid format.");
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed to parse subscription info for {subscriptionName} subscription: {e.Message}");
            }
        }
        else
        {
            Debug.LogWarning($"{subscriptionName} subscription is NOT active.");
        }
    }


    private bool IsInitialized()
    {
        return storeController != null && storeExtensionProvider != null;
    }

    /// <summary>
    /// The only place the static store fields are set; until this runs, every store action is
    /// refused.
    /// </summary>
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
    /// Works out the expiry from the current time and the plan length, not from the receipt. It
    /// then encrypts a pipe-separated record of the hwid, the expiry in Unix seconds and the plan
    /// type, and passes it to AccountUpdate. Complete is returned whether or not the receipt was
    /// present.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        Debug.Log("Purchase completed: " + args.purchasedProduct.definition.id);

        // Check if receipt exists and process subscription information
        if (!string.IsNullOrEmpty(args.purchasedProduct.receipt))
        {
            Debug.Log("Receipt is valid, processing subscription...");

            // A six-month purchase gives now plus six months, which the next line turns into Unix
            // seconds.
            DateTime expiryDate = CalculateExpiryDate(args.purchasedProduct.definition.id);
            long expiryTimestamp = new DateTimeOffset(expiryDate).ToUnixTimeSeconds();
            string subscriptionType = GetSubscriptionType(args.purchasedProduct.definition.id);

            string accountData = $"{fileSystemManager.hwid}|{expiryTimestamp}|{subscriptionType}";
            string encryptedAccountData = fileSystemManager.Encrypt(accountData);
            fileSystemManager.AccountUpdate(encryptedAccountData);

            Debug.Log($"Subscription updated with expiry date: {expiryDate} and type: {subscriptionType}");
        }
        else
        {
            Debug.LogError("Receipt is empty or null. Cannot process subscription.");
        }

        return PurchaseProcessingResult.Complete;
    }
    /// <summary>
    /// Gives the type stored in the record's last field; other IDs map to "unknown".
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
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.LogError($"Purchase failed for product {product.definition.id}: {failureReason}");
    }
    /// <summary>
    /// Unrecognised IDs get the current time, so their record is already expired by the next check.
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

    /// <summary>
    /// Asks the Apple extension to restore earlier transactions. Restored purchases arrive through
    /// ProcessPurchase; this callback only logs whether the restore succeeded.
    /// </summary>
    public void RestorePurchases()
    {
        if (!IsInitialized())
        {
            Debug.LogError("Unity IAP is not initialized. Cannot restore purchases.");
            return;
        }

        Debug.Log("Restoring purchases...");
        storeExtensionProvider.GetExtension<IAppleExtensions>().RestoreTransactions((result) =>
        {
            Debug.Log($"Restore purchases completed: {result}");
        });
    }




    /// <summary>
    /// Forwards to the single-argument overload, so the message text is not logged.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error, string message)
    {
        OnInitializeFailed(error);
    }


}
