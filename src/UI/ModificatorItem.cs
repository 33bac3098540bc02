/*
 * Builds and fills one row of a modifier list. Create instantiates the row prefab and activates
 * its ResistView, SpawnView or DefaultView child, depending on whether modifier data is given and
 * what its type is. It then parents the whole prefab and returns the ModificatorItem on the chosen
 * child. The caller then uses the matching Load overload: either resistance values, or modifier
 * stats with a type-specific headline and value.
 */
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

namespace UI {
    public class ModificatorItem : MonoBehaviour  {
        [SerializeField]
        private Text title           = null;
        [SerializeField]
        private Text dinamicTitle    = null;
        [SerializeField]
        private Text dinamicText     = null;
        [SerializeField]
        private Text cooldownText    = null;
        [SerializeField]
        private Text durationText    = null;
        [SerializeField]
        private Text rangeText       = null;
        [SerializeField]
        private Text targetText      = null;
        [SerializeField]
        private Text targetCountText = null;
        [SerializeField]
        private Text radiusMaxText   = null;
        [SerializeField]
        private Text radiusMinText   = null;

        [SerializeField]
        private Text hpSpawnText           = null;
        [SerializeField]
        private Text hpregenSpawnText      = null;
        [SerializeField]
        private Text radiusFocusSpawnText  = null;
        [SerializeField]
        private Text damageSpawnText       = null;

        [SerializeField]
        private Text damageResistText      = null;
        [SerializeField]
        private Text aoeResistText         = null;
        [SerializeField]
        private Text slowdownResistText    = null;
        [SerializeField]
        private Text poisonResistText      = null;
        [SerializeField]
        private Text tagResistText         = null;

        public static ModificatorItem Create(Transform parent, ModificatorTypeData modificatorData = null, ResistTypeData resistData = null) {
            GameObject prefab = Instantiate(Main.Instance.Prefabs.GetGui("GUI/ModificatorPanelItem"));

            Transform view = null;

            // A null modifierData selects ResistView regardless of resistData. Spawn modifiers get
            // their own view, and every other type gets the default one.
            if(modificatorData == null) {
                view = prefab.transform.Find("ResistView");
            } else {
                if(modificatorData.type == ModificatorTypeData.ModificatorType.Spawn) {
                    view = prefab.transform.Find("SpawnView");
                } else {
                    view = prefab.transform.Find("DefaultView");
                }
            }

            view.gameObject.SetActive(true);
            ModificatorItem item = view.GetComponent<ModificatorItem>();
            // The prefab root is reparented rather than the view, so the returned item stays
            // inside its prefab under the parent.
            prefab.transform.SetParent(parent, false);

            return item;
        }

        public void Load(ResistTypeData data) {
            damageResistText.text = data.damage.ToString();
            aoeResistText.text = data.aoe.ToString();
            slowdownResistText.text = data.slowdown.ToString();
            poisonResistText.text = data.poison.ToString();

            // Tag names are appended to whatever the text already holds, with no separator, so
            // tags A and B add "AB".
            foreach(TagTypeData tagData in data.tagList) {
                tagResistText.text += tagData.name;
            }
        }

        public void Load(ModificatorTypeData data) {
            cooldownText.text = data.cooldown.ToString();
            durationText.text = data.duration.ToString();
            rangeText.text    = data.range.ToString();

            // Appended the same way as in the resist overload.
            foreach(TagTypeData tagData in data.tagList) {
                targetText.text += tagData.name;
            }

            targetCountText.text = data.targetCount.ToString();

            // The radius texts are skipped for Spawn, which uses the SpawnView chosen in Create.
            if(data.type != ModificatorTypeData.ModificatorType.Spawn) {
                radiusMaxText.text = data.radiusMax.ToString();
                radiusMinText.text = data.radiusMin.ToString();
            }

            switch(data.type) {
                case ModificatorTypeData.ModificatorType.Boost:
                    // A Boost shows the damage boost when it is non-zero, otherwise the attack
                    // speed boost; damageBoost 0 with attackSpeedBoost 15 gives "Attack Boost" and
                    // 15.
                    if(data.damageBoost != 0) {
                        title.text = dinamicTitle.text = "Damage Boost";
                        dinamicText.text = data.damageBoost.ToString();
                    } else {
                        title.text = dinamicTitle.text = "Attack Boost";
                        dinamicText.text = data.attackSpeedBoost.ToString();
                    }

                    break;
                case ModificatorTypeData.ModificatorType.Damage:
                    title.text = dinamicTitle.text = "Damage";
                    dinamicText.text = data.damage.ToString();
                    break;
                case ModificatorTypeData.ModificatorType.Poison:
                    title.text = dinamicTitle.text = "Poison";
                    dinamicText.text = data.damage.ToString();
                    break;
                case ModificatorTypeData.ModificatorType.Heal:
                    title.text = dinamicTitle.text = "Heal";

                    // Percent healing wins when positive: healPercent 20 shows "20%", while 0
                    // falls back to the flat healValue.
                    if(data.healPercent > 0) {
                        dinamicText.text = data.healPercent + "%";
                    } else {
                        dinamicText.text = data.healValue.ToString();
                    }

                    break;
                case ModificatorTypeData.ModificatorType.Shield:
                    title.text = dinamicTitle.text = "Shield";
                    dinamicText.text = data.shieldAbsorb.ToString();
                    break;
                case ModificatorTypeData.ModificatorType.Slowdown:
                    title.text = dinamicTitle.text = "Slowdown";
                    dinamicText.text = data.slowPercent + "%";
                    break;
                case ModificatorTypeData.ModificatorType.Spawn:
                    // Spawn sets only title, not dinamicTitle, and reads the spawned soldier's
                    // stats from SoldierTypeDic by spawnId, which must be present there.
                    title.text = "Spawn";
                    SoldierTypeData soldierData = SoldierTypeData.SoldierTypeDic[data.spawnId];
                    hpSpawnText.text = soldierData.hp.ToString();
                    hpregenSpawnText.text = soldierData.hpregen.ToString();
                    // The soldier stores the focus radius squared, so the square root is shown;
                    // radiusFocus2 of 9 prints 3.
                    radiusFocusSpawnText.text = Mathf.Sqrt(soldierData.radiusFocus2).ToString();
                    // Requires the soldier to have at least one ability.
                    damageSpawnText.text = soldierData.abilityList[0].Damage.ToString();
                    break;
                default:
                    break;
            }
        }
    }
}
