/*
 * Fills the popup's title and description from an ability, or from its first modificator when
 * fromModificator is set, so that list must be non-empty.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class AbilityPopup : BasePanel
    {
        [SerializeField] private Text title;
        [SerializeField] private Text description;

        public void Load(AbilityData ability, bool fromModificator = false)
        {
            title.text = fromModificator ? ability.modificatorList[0].title : ability.title;
            description.text = fromModificator ? ability.modificatorList[0].description : ability.description;
        }
    }
}
