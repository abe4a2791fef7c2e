/*
 * Tests IOSNEWSubChecker on the upgrade scene with two stores. In the first test the scene runs
 * alone, and the log shows every purchase declined and restore failing. The second test hands
 * PaidStore straight to the checker's store callbacks, reloads the scene and checks the account
 * display and the plan buttons.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using Xunit;

public class UpgradeTests
{
    [Fact]
    public void TheUnpaidStoreDeclinesEveryPurchaseAndRestoresNothing()
    {
        using (Host host = new Host())
        {
            string output = host.Run("load upgrade", "wait 0.1", "click IOSNEWSubChecker.monthlyButton", "click IOSNEWSubChecker.sixMonthlyButton",
                "click IOSNEWSubChecker.yearlyButton", "wait 1.2", "click IOSNEWSubChecker.restoreButton", "call IOSNEWSubChecker.OpenSubscriptionManagementPage");
            foreach (string id in new[] { IOSNEWSubChecker.PRODUCT_ID_MONTHLY, IOSNEWSubChecker.PRODUCT_ID_6MONTHLY, IOSNEWSubChecker.PRODUCT_ID_YEARLY })
            {
                Assert.Contains("Attempting to purchase: " + id + "\nStore: the purchase of " + id + " was declined.", output);
            }
            Assert.Contains("Yearly subscription is NOT ACTIVE", output);
            Assert.Contains("Failed to restore purchases.", output);
            Assert.Contains("Open URL: https://apps.apple.com/account/subscriptions", output);
            // Nothing was bought, so the decrypted account code still ends in "|free".
            Assert.EndsWith("|free", Host.Find<FileSystemManager>().Decrypt(Host.Find<FileSystemManager>().LoadSettings().accountCode));
        }
    }

    /// <summary>Test-only: a store whose yearly product holds a receipt.</summary>
    private class PaidStore : IStoreController, IExtensionProvider
    {
        /// <summary>
        /// Only the yearly product carries a receipt: JSON whose expireDate is one year ahead in
        /// round-trip "o" format. The other two get null.
        /// </summary>
        public ProductCollection products { get; } = new ProductCollection(new[]
        {
            new Product(new ProductDefinition(IOSNEWSubChecker.PRODUCT_ID_MONTHLY, ProductType.Subscription), null),
            new Product(new ProductDefinition(IOSNEWSubChecker.PRODUCT_ID_6MONTHLY, ProductType.Subscription), null),
            new Product(new ProductDefinition(IOSNEWSubChecker.PRODUCT_ID_YEARLY, ProductType.Subscription), "{\"expireDate\":\"" + DateTime.UtcNow.AddYears(1).ToString("o") + "\"}")
        });

        /// <summary>
        /// This store never starts a purchase; the test calls ProcessPurchase itself.
        /// </summary>
        public void InitiatePurchase(Product product)
        {
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            // No extension is offered; every request gets default(T).
            return default(T);
        }
    }

    [Fact]
    public void APaidPurchaseBecomesTheSubscriptionAndGreysTheCheaperButtons()
    {
        // The checker's non-public static fields are captured here and all set to null in finally,
        // so state from the paid purchase does not reach later tests.
        FieldInfo[] statics = typeof(IOSNEWSubChecker).GetFields(BindingFlags.Static | BindingFlags.NonPublic);
        using (Host host = new Host())
        {
            try
            {
                host.Run("load upgrade", "wait 0.1");
                IOSNEWSubChecker checker = Host.Find<IOSNEWSubChecker>();
                PaidStore store = new PaidStore();
                // PaidStore serves as both the controller and the extension provider.
                checker.OnInitialized(store, store);
                checker.ProcessPurchase(new PurchaseEventArgs(store.products.WithID(IOSNEWSubChecker.PRODUCT_ID_YEARLY)));
                // The scene is loaded again, so the checker is looked up anew before its buttons
                // are read.
                host.Run("load upgrade", "wait 0.1", "call IOSNEWSubChecker.CheckSubscriptionStatus");
                checker = Host.Find<IOSNEWSubChecker>();
                Assert.Contains("yearly", Host.Find<FileSystemManager>().accountDisplay.text);
                Assert.StartsWith("SUBSCRIPTION", Host.Find<FileSystemManager>().accountDisplay.text);
                Assert.False(Host.Find<FileSystemManager>().upgradeButton.gameObject.activeSelf);
                Assert.False(checker.monthlyButton.interactable || checker.sixMonthlyButton.interactable);
                Assert.True(checker.yearlyButton.interactable);
                Assert.StartsWith("Yearly subscription is active", checker.subsMessage.text);
            }
            finally
            {
                statics.ToList().ForEach(f => f.SetValue(null, null));
            }
        }
    }
}
