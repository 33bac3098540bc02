using UnityEngine;
using UnityEngine.UI;
using System.Linq;

/// <summary>
/// Shows the player's star total across completed locations and animates a change. LoadOldStar
/// shows the total without the last completed location's stars. LoadNewStar stores the full total
/// and fires "Animate" if the text differs. UpdateStarCurrency then writes the stored total.
/// </summary>
public class NavigationPanelGUIStarPanel : MonoBehaviour
{
    [SerializeField]
    Text count;

    [SerializeField]
    Animator animator;

    int newCount;


    public void UpdateStarCurrency()
    {
        count.text = newCount.ToString();
    }

    public void LoadOldStar()
    {
        PlayerController player = Main.Instance.player;

        newCount = player.model.locationCompleteDict.Sum(item => item.Value.baseLevelStarCount);

        LocationProgress locationProgress;
        LevelIconData lastCompleteLocation = Main.Instance.LastCompleteLocation;
        // With no last location, or none recorded in the dictionary, the full total is shown.
        if (lastCompleteLocation == null || !player.model.locationCompleteDict.TryGetValue(Main.Instance.LastCompleteLocation.id, out locationProgress))
        {
            count.text = newCount.ToString();
        }
        else
        {
            // A total of 12 with 3 stars from the last location shows 9. A later LoadNewStar sees
            // 12 and animates.
            count.text = (newCount - locationProgress.baseLevelStarCount).ToString();
        }
    }

    public void LoadNewStar()
    {
        PlayerController player = Main.Instance.player;

        newCount = player.model.locationCompleteDict.Sum(item => item.Value.baseLevelStarCount);
        // Compares text, so no animation fires when the shown number already matches.
        if (newCount.ToString() != count.text) animator.SetTrigger("Animate");

    }
}
