/*
 * Example menu screen that takes a product entered in a text field and, on a button press, asks
 * the Facebook canvas payment dialog to buy one unit of it, passing the outcome to HandleResult.
 */
using Facebook.Unity.Example;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Events;

namespace Facebook.Unity.Example
{
    class Pay : MenuBase
    {
        string payProduct = string.Empty;


        protected override void GetGui()
        {
            LabelAndTextField("Product: ", ref payProduct);


            if (Button("Call Pay"))
            {
                CallFBPay();
            }

            GUILayout.Space(10);
        }


        void CallFBPay()
        {
            // The quantity is fixed at 1 and every optional argument is null. The product is
            // whatever text is in the field at click time, empty if nothing was typed.
            FB.Canvas.Pay(
                product: payProduct,
                action: "purchaseitem",
                quantity: 1,
                quantityMin: null,
                quantityMax: null,
                requestId: null,
                pricepointId: null,
                testCurrency: null,
                callback: this.HandleResult);
        }
      

    }
}
