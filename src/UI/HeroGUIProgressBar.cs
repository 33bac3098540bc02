/*
 * Shows one fixed stat rating for a hero as a row of fill items: Load picks the hero's value array
 * by id, and SetValue takes the entry at this component's Type, so each bar instance displays one
 * stat.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI
{
    public class HeroGUIProgressBar : MonoBehaviour
    {
        [SerializeField] List<GameObject> fillItemList;
        [SerializeField] Type type;

        /// <summary>
        /// Each array holds one entry per Type value, in enum order.
        /// </summary>
        readonly int[] chaplainBlondyValues = new[] { 2, 2, 2, 0 };
        readonly int[] abbotDrunkelValues = new[] { 2, 1, 3, 3 };
        readonly int[] cardinalBorgiaValues = new[] { 3, 2, 3, 0 };
        readonly int[] erelimValues = new[] { 3, 3, 4, 1 };

        public void Load(int heroId)
        {
            switch (heroId)
            {
                case HeroTypeData.ChaplainBlondy:
                    SetValue(chaplainBlondyValues);
                    break;
                case HeroTypeData.AbbotDrunkel:
                    SetValue(abbotDrunkelValues);
                    break;
                case HeroTypeData.CardinalBorgia:
                    SetValue(cardinalBorgiaValues);
                    break;
                case HeroTypeData.Erelim:
                    SetValue(erelimValues);
                    break;
                default:
                    // Unknown ids leave the bar unchanged and only log an error.
                    Debug.LogErrorFormat("There is no values for hero with id {0}", heroId);
                    break;
            }
        }

        void SetValue(int[] valueList)
        {
            // Example: Type force is index 1, so abbotDrunkelValues lights 1 item.
            SetProgressBar(valueList[(int)type]);
        }

        void SetProgressBar(int value)
        {
            foreach (var p in fillItemList)
                p.SetActive(false);

            // Lights the first value items; value must not exceed the number of fill items.
            for (int i = 0; i < value; i++)
                fillItemList[i].SetActive(true);
        }

        enum Type
        {
            health,
            force,
            abilityForce,
            distance
        }
    }
}
