/*
 * Applies a chosen sorting layer and order to the Renderer on the same GameObject each time the
 * component is enabled.
 */
using UnityEngine;

public class RenderingOrderSetter : MonoBehaviour
{

    public enum SortingName 
    {
        Default,
        Towers,
        Units,
        UI
    };
    public SortingName sortingName;
    public int sortingOrder;

    /// <summary>
    /// Filled on the first enable and reused afterwards.
    /// </summary>
    private Renderer _cachedRenderer;

    public void OnEnable ()
    {
        if ( _cachedRenderer == null )
        {
            _cachedRenderer = GetComponent<Renderer>();
        }

        _cachedRenderer.sortingLayerName = ConvertEnumValueToString();
        _cachedRenderer.sortingOrder = sortingOrder;
    }


    /// <summary>
    /// Each enum value maps to the sorting layer of the same name, and any other value falls back
    /// to "Default".
    /// </summary>
    private string ConvertEnumValueToString ()
    {
        switch ( sortingName )
        {
            case SortingName.Towers:
                return "Towers";

            case SortingName.Units:
                return "Units";

            case SortingName.UI:
                return "UI";

            default:
                return "Default";
        }
    }
}
