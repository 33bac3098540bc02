/*
 * Serializable modificator record: id and text, a typeName string, targetCount and target
 * integers, and integer values for range, speeds, timing, damage, slowdown, healing, absorb,
 * radius bounds and boosts. It also holds soldier and enemy ids, prev, cost, abilityuptxt,
 * baseatack and DropLibItem entries.
 */
using System;

namespace GameServer
{
    [System.Serializable]
    public class ModificatorLibItem
    {
        public int id;
        public string title;
        public string description;
        public string typeName;
        public int targetCount;
        public int[] target;
        public int range;
        public int bulletSpeed;
        public int cooldown;
        public int duration;
        public int animationDelay;
        public int animationDuration;
        public int damage;
        public int slowdown;
        public int healPercent;
        public int heal;
        public int absorb;
        public int radiusMin;
        public int radiusMax;
        public int damageBoost;
        public int attackBoost;
        public int soldierId;
        public int enemyId;
        public int levelHpBoost;
        public int currencyBoost;
        public int prev;
        public int cost;
        public string abilityuptxt;
        public bool baseatack;
        
        public DropLibItem[] drop;
    }
}
