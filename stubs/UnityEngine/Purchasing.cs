// Stand-in for UnityEngine.Purchasing.Security (Unity IAP): a Google Play receipt as a plain record; nothing validates it here.
using System;

namespace UnityEngine.Purchasing.Security
{
    public enum GooglePurchaseState
    {
        Purchased,
        Cancelled,
        Refunded
    }

    public class GooglePlayReceipt
    {
        public GooglePlayReceipt(string productID, string transactionID, string packageName, string purchaseToken, DateTime purchaseTime, GooglePurchaseState purchaseState)
        {
            this.productID = productID;
            this.packageName = packageName;
            this.purchaseToken = purchaseToken;
        }

        public string productID { get; private set; }
        public string packageName { get; private set; }
        public string purchaseToken { get; private set; }
    }
}
