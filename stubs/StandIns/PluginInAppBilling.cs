// Stand-in for Plugin.InAppBilling (not served by NuGet here): a billing service that answers
// unpaid, so no purchase completes. Only a test's own call may set CompletePurchases.
using System;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType { InAppPurchase, Subscription }
    public enum PurchaseState { Purchased, Canceled, PaymentPending, Unknown }
    public enum PurchaseError { GeneralError, UserCancelled, PaymentNotAllowed }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error) : base("Payment not completed (" + error + ")") { PurchaseError = error; }
        public PurchaseError PurchaseError { get; }
    }

    public class InAppBillingPurchase
    {
        public PurchaseState State { get; set; }
        public string TransactionIdentifier { get; set; }
        public string PurchaseToken { get; set; }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync(bool enablePendingPurchases = true);
        Task DisconnectAsync();
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null);
        Task<bool> FinalizePurchaseAsync(string transactionIdentifier);
    }

    public static class CrossInAppBilling
    {
        /// <summary>For a test's own call only: lets the next purchases complete.</summary>
        public static bool CompletePurchases;

        public static IInAppBilling Current { get; } = new Billing();

        class Billing : IInAppBilling
        {
            public Task<bool> ConnectAsync(bool enablePendingPurchases = true) => Task.FromResult(true);
            public Task DisconnectAsync() => Task.CompletedTask;
            public Task<bool> FinalizePurchaseAsync(string transactionIdentifier) => Task.FromResult(CompletePurchases);

            public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null)
            {
                // No store dialog appears: unless CompletePurchases is set, the call throws
                // PaymentNotAllowed; otherwise it succeeds at once with a random id and a token of
                // productId, a dot and that id, ignoring itemType and the account ids.
                if (!CompletePurchases)
                    throw new InAppBillingPurchaseException(PurchaseError.PaymentNotAllowed);
                string id = Guid.NewGuid().ToString("N");
                return Task.FromResult(new InAppBillingPurchase { State = PurchaseState.Purchased, TransactionIdentifier = id, PurchaseToken = productId + "." + id });
            }
        }
    }
}
