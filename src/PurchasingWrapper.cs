using System;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The game's store: registers the products with Unity IAP, buys them, and reports each purchase
/// to onSucces (with the product id) and its receipt to the server; a failed or cancelled
/// purchase goes to onFail.
/// </summary>
public class PurchasingWrapper : IStoreListener
{
    public Action<string> onSucces;
    public Action onFail;

    private IStoreController controller;

    public PurchasingWrapper(string[] productIds)
    {
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (var id in productIds)
        {
            if (!string.IsNullOrEmpty(id))
                builder.AddProduct(id, IsConsumable(id) ? ProductType.Consumable : ProductType.NonConsumable);
        }
        UnityPurchasing.Initialize(this, builder);
    }

    public void BuyProductID(string productId)
    {
        Product product = GetProduct(productId);
        if (product == null || !product.availableToPurchase)
        {
            Debug.LogErrorFormat("BuyProductID: product {0} can't be bought", productId);
            if (onFail != null)
                onFail();
            return;
        }
        controller.InitiatePurchase(product);
    }

    /// <summary>
    /// The store's localized price, or an empty text while the store is not ready.
    /// </summary>
    public string GetPriceString(string productId)
    {
        Product product = GetProduct(productId);
        return product != null ? product.metadata.localizedPriceString : string.Empty;
    }

    public int GetPriceInt(string productId)
    {
        Product product = GetProduct(productId);
        return product != null ? (int)product.metadata.localizedPrice : 0;
    }

    public void OnInitialized(IStoreController storeController, IExtensionProvider extensions)
    {
        controller = storeController;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.LogErrorFormat("Purchasing initialization failed: {0}", error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        Product product = args.purchasedProduct;
        string productId = product.definition.id;

        if (product.definition.type == ProductType.NonConsumable && Main.Instance.player != null)
            Main.Instance.player.SaveBoughtUnconsumable(productId);

        if (onSucces != null)
            onSucces(productId);

        // On Google Play the transaction id is the purchase token that the server verifies.
        Main.Instance.LogManager.VerifyPurchase(BankTypeData.GetByPackId(productId), product.definition.storeSpecificId, Application.identifier, product.transactionID);
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.LogFormat("Purchase of {0} failed: {1}", product.definition.id, failureReason);
        if (onFail != null)
            onFail();
    }

    private Product GetProduct(string productId)
    {
        return controller != null ? controller.products.WithID(productId) : null;
    }

    /// <summary>
    /// A bank pack marked not consumable is bought once; heroes and spins are consumable.
    /// </summary>
    private static bool IsConsumable(string productId)
    {
        int bankId = BankTypeData.GetByPackId(productId);
        return bankId <= 0 || BankTypeData.itemDic[bankId].consumable;
    }
}
