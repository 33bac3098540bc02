/*
 * Displays one dropped resource as a "+count" label with its icon, and can redraw the count
 * doubled.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelDropItem : MonoBehaviour
{
    [SerializeField]
    private Text countText;
    [SerializeField]
    private Image iconImage;

    public IResourceItem Data { get; private set; }

    public void Load(IResourceItem data)
    {
        Data = data;
        countText.text = string.Format("+{0}", data.Quantity);

        var sprite = data.Sprite;

        if (sprite != null) {
            iconImage.sprite = sprite;
            // A positive coefficient resizes the icon to its native size times that factor, for
            // the two listed fragment types only. The value -1 leaves the laid-out size untouched.
            var scaleCoefficient = data.TypeId == FragmentTypeData.HollyBooze ? 0.45454544f
                : data.TypeId == FragmentTypeData.RallyMonk ? 1.2f / 1.8f
                : -1;
            if (scaleCoefficient > 0) {
                iconImage.SetNativeSize();
                iconImage.rectTransform.sizeDelta *= scaleCoefficient;
            }
        }
    }

    /// <summary>
    /// Reads Data, so Load must have run first. A quantity of 3 shows +6.
    /// </summary>
    public void SetX2Count()
    {
        countText.text = string.Format("+{0}", Data.Quantity * 2);
    }
}
