/*
 * Sets this object's Image to one of three currency sprites chosen by type id and can write a
 * count into a Text.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

[RequireComponent(typeof(Image))]
public class CurrencyIconLoader : MonoBehaviour
{
    [SerializeField] private Sprite silverSprite;
    [SerializeField] private Sprite gemSprite;
    [SerializeField] private Sprite goldSprite;


    public void Load(int type)
    {
        var img = GetComponent<Image>();
        // Type 5 picks goldSprite, type 2 picks gemSprite, and any other id falls back to
        // silverSprite; SetNativeSize then resizes the Image to the chosen sprite.
        GetComponent<Image>().sprite = type == 5 ? goldSprite : (type == 2 ? gemSprite : silverSprite);
        img.SetNativeSize();
    }

    public void Show(int type, string count, Text countText)
    {
        Load(type);

        if (countText != null)
            countText.text = count;
    }

    /// <summary>
    /// Uses only the first currency entry, e.g. quantity 30 with multiply 2 shows "60"; an empty
    /// Currency list returns false and changes nothing.
    /// </summary>
    public bool ShowFirst(ResourceData price, Text countText, int multiply = 1)
    {
        if (!price.Currency.Any())
        {
            return false;
        }

        var p = price.Currency.First();
        Load(p.TypeId);
        if (countText != null)
            countText.text = (multiply * p.Quantity).ToString();

        return true;
    }
}
