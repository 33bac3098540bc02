// Stand-in for the Facebook SDK (Facebook.Unity and its example menu base): no Facebook here; a payment does nothing and nothing is drawn.
using UnityEngine;

namespace Facebook.Unity
{
    public interface IResult
    {
        string RawResult { get; }
    }

    public interface IPayResult : IResult
    {
    }

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public static class FB
    {
        public static class Canvas
        {
            // No payment is made and no result comes back.
            public static void Pay(string product, string action = "purchaseitem", int quantity = 1, int? quantityMin = null, int? quantityMax = null,
                string requestId = null, string pricepointId = null, string testCurrency = null, FacebookDelegate<IPayResult> callback = null)
            {
                Debug.Log("FB.Canvas.Pay: not available, nothing paid (" + product + ")");
            }
        }
    }
}

namespace Facebook.Unity.Example
{
    // Base of the SDK's example menus; with no GUI, buttons are never pressed.
    public abstract class MenuBase : MonoBehaviour
    {
        protected abstract void GetGui();

        protected bool Button(string label)
        {
            return false;
        }

        protected void LabelAndTextField(string label, ref string text)
        {
        }

        protected void HandleResult(IResult result)
        {
            Debug.Log(result == null ? "Null Response" : result.RawResult);
        }
    }
}
