using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// A UI row that shows one ability's stats as text. Create instantiates the
    /// "GUI/HeroAbilityItem" prefab from Resources under a parent. Load then writes each
    /// AbilityData value into its serialized Text field with ToString.
    /// </summary>
    public class HeroAbilityItem : MonoBehaviour
    {
        [SerializeField]
        Text title;
        [SerializeField]
        Text description;

        [SerializeField]
        Text targetCount;

        [SerializeField]
        Text radius;

        [SerializeField]
        Text damage;

        [SerializeField]
        Text damageDps;
        [SerializeField]
        Text damageAoe;

        [SerializeField]
        Text slowdownPercent;

        [SerializeField]
        Text slowdownDuration;

        [SerializeField]
        Text poisonDps;

        [SerializeField]
        Text poisonDuration;

        [SerializeField]
        Text healPercent;

        [SerializeField]
        Text healValue;

        [SerializeField]
        Text dpsDamageCoef;
        [SerializeField]
        Text dpsAttackSpeedCoef;
        [SerializeField]
        Text dpsDurationCoef;

        [SerializeField]
        Text spawnCount;
        [SerializeField]
        Text spawnInterval;
        [SerializeField]
        Text deathSpawnCount;

        [SerializeField]
        Text shieldAbsorb;
        [SerializeField]
        Text shieldDuration;
        [SerializeField]
        Text shieldAoe;

        public static HeroAbilityItem Create( Transform parent)
        {
            var go = Instantiate(Resources.Load("GUI/HeroAbilityItem")) as GameObject;
            var heroAbilityItem = go.GetComponent<HeroAbilityItem>();
            // worldPositionStays false keeps the prefab's local layout under the new parent.
            go.transform.SetParent(parent, false);
            return heroAbilityItem;
        }

        public void Load(AbilityData data)
        {
            title.text = data.title.ToString();
            description.text = data.description.ToString();

            targetCount.text = data.TargetCount.ToString();

            radius.text = data.Radius.ToString();

            damage.text = data.Damage.ToString();

            // These two fields get fixed label strings instead of ability values.
            damageDps.text = "damageDps";
            damageAoe.text = "damageAoe";

            slowdownPercent.text = data.SlowPercent.ToString();
            slowdownDuration.text = data.SlowDuration.ToString();

            poisonDps.text = data.PoisonDamage.ToString();
            poisonDuration.text = data.PoisonDuration.ToString();

            healPercent.text = data.HealPercent.ToString();
            healValue.text = data.HealValue.ToString();

            dpsDamageCoef.text = data.DamageBoost.ToString();
            dpsAttackSpeedCoef.text = data.AttackSpeedBoost.ToString();
            dpsDurationCoef.text = data.DurationBoost.ToString();

            spawnCount.text = data.SpawnCount.ToString();

            // The spawn interval label shows the ability's Cooldown value.
            spawnInterval.text = data.Cooldown.ToString();

            deathSpawnCount.text = data.DeathSpawnCount.ToString();

            shieldAbsorb.text = data.ShieldAbsorb.ToString();
            shieldDuration.text = data.ShieldDuration.ToString();
            shieldAoe.text = data.ShieldAoe.ToString();
        }

        /// <summary>
        /// Fills the same fields as Load(data). levelView is not read here.
        /// </summary>
        public void Load(AbilityData data, LevelView levelView)
        {
            Load(data);
        }

    }

}
