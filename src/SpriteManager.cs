/*
 * Unity component that, on Awake, indexes the sprite arrays assigned in the Inspector into
 * dictionaries keyed by sprite name, and serves lookups by name. Dictionary.Add throws on a
 * repeated name, so names must be unique within each dictionary. The objects and tiles arrays
 * share levelDic, so they must not share a name either. Missing names give null, except for level
 * sprites, which fall back to DLCManager and then to testSprite. CheckSprite asserts that every
 * named modificator icon exists among the special icons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sprite manager.
/// </summary>
public class SpriteManager : MonoBehaviour
{
    #region Edit
    /// <summary>
    /// Sprite arrays assigned in the Inspector; each is loaded into the dictionary of the matching
    /// name.
    /// </summary>
    [SerializeField]
    Sprite[] buffIcon;
    [SerializeField]
    Sprite[] towerIcon;
    [SerializeField]
    Sprite[] characterIcon;
    [SerializeField]
    Sprite[] achievementIcon;
    [SerializeField]
    Sprite[] chestIcon;
    [SerializeField]
    Sprite[] currencyIcon;
    [SerializeField]
    Sprite[] fragmentIcon;
    [SerializeField]
    Sprite[] bankIcon;
    [SerializeField]
    Sprite[] enemyIcon;
    [SerializeField]
    Sprite[] levelIcon;
    [SerializeField]
    Sprite[] specialIcon;

    [SerializeField]
    Sprite[] tiles;
    [SerializeField]
    Sprite[] objects;

    /// <summary>
    /// Returned by GetLevelSprite when neither levelDic nor DLCManager provides a sprite.
    /// </summary>
    [SerializeField]
    private Sprite testSprite;
    
    /// <summary>
    /// Holds both the objects and the tiles sprites, keyed by sprite name.
    /// </summary>
    private Dictionary<string, Sprite> levelDic = new Dictionary<string, Sprite>();
    private Dictionary<string, Sprite> buffIconDic = new Dictionary<string, Sprite>();
    private Dictionary<string, Sprite> towerIconDic = new Dictionary<string, Sprite>();
    private Dictionary<string, Sprite> characterIconDic = new Dictionary<string, Sprite>();
    private Dictionary<string, Sprite> achievementIconDic = new Dictionary<string, Sprite>();
    private Dictionary<string, Sprite> chestIconDic = new Dictionary<string, Sprite>();
    private Dictionary<string, Sprite> currencyIconDic = new Dictionary<string, Sprite>();
    private Dictionary<string, Sprite> fragmentIconDic = new Dictionary<string, Sprite>();
    private Dictionary<string, Sprite> bankIconDic = new Dictionary<string, Sprite>();
    private Dictionary<string, Sprite> enemyIconDic = new Dictionary<string, Sprite>();
    private Dictionary<string, Sprite> levelIconDic = new Dictionary<string, Sprite>();
    private Dictionary<string, Sprite> specialIconDic = new Dictionary<string, Sprite>();

    #endregion
    private void Awake()
    {
        // The arrays are read only here, so sprites assigned after Awake are not indexed unless a
        // Load method is called again.
        LoadLevelSprites(objects);
        LoadLevelSprites(tiles);

        LoadBuffIconSprites(buffIcon);
        LoadTowerIconSprites(towerIcon);
        LoadCharacterIconSprites(characterIcon);
        LoadAchievementIconSprites(achievementIcon);
        LoadChestIconSprites(chestIcon);
        LoadCurrencyIconSprites(currencyIcon);
        LoadFragmentIconSprites(fragmentIcon);
        LoadBankIconSprites(bankIcon);
        LoadEnemyIconSprites(enemyIcon);

        LoadLevelIconSprites(levelIcon);
        LoadSpecialIconSprites(specialIcon);
    }

    /// <summary>
    /// Each Load method adds to its dictionary without clearing it, so calling one twice with the
    /// same array throws on the first repeated name.
    /// </summary>
    public void LoadLevelSprites(Sprite[] list)
    {
        foreach (var iconItemText in list)
        {
            levelDic.Add(iconItemText.name, iconItemText);
        }
    }

    public void LoadBuffIconSprites(Sprite[] list)
    {
        foreach (var iconItemText in list)
        {
            buffIconDic.Add(iconItemText.name, iconItemText);
        }
    }

    public void LoadTowerIconSprites(Sprite[] list)
    {
        foreach (var spriteData in list)
        {
            towerIconDic.Add(spriteData.name, spriteData);
        }
    }

    public void LoadCharacterIconSprites(Sprite[] list)
    {
        foreach (var iconItemText in list)
        {
            characterIconDic.Add(iconItemText.name, iconItemText);
        }
    }

    public void LoadAchievementIconSprites(Sprite[] list)
    {
        foreach (var iconItemText in list)
        {
            achievementIconDic.Add(iconItemText.name, iconItemText);
        }
    }

    public void LoadChestIconSprites(Sprite[] list)
    {
        foreach (var iconItemText in list)
        {
            chestIconDic.Add(iconItemText.name, iconItemText);
        }
    }

    public void LoadCurrencyIconSprites(Sprite[] list)
    {
        foreach (var iconItemText in list)
        {
            currencyIconDic.Add(iconItemText.name, iconItemText);
        }
    }

    public void LoadFragmentIconSprites(Sprite[] list)
    {
        foreach (var iconItemText in list)
        {
            fragmentIconDic.Add(iconItemText.name, iconItemText);
        }
    }

    public void LoadBankIconSprites(Sprite[] list)
    {
        foreach (var iconItemText in list)
        {
            bankIconDic.Add(iconItemText.name, iconItemText);
        }
    }

    public void LoadEnemyIconSprites(Sprite[] list)
    {
        foreach (var iconItemText in list)
        {
            enemyIconDic.Add(iconItemText.name, iconItemText);
        }
    }

    public void LoadLevelIconSprites(Sprite[] list)
    {
        foreach (var iconItemText in list)
        {
            levelIconDic.Add(iconItemText.name, iconItemText);
        }
    }

    public void LoadSpecialIconSprites(Sprite[] list)
    {
        foreach (var iconItemText in list)
        {
            specialIconDic.Add(iconItemText.name, iconItemText);
        }
    }

    /// <summary>
    /// Lookup order is levelDic, then DLCManager.LoadSprite, then testSprite when that returns
    /// null.
    /// </summary>
    public Sprite GetLevelSprite(string name)
    {
        return levelDic.ContainsKey(name) ?
            levelDic[name] :
            DLCManager.LoadSprite(name) ?? testSprite;
    }

    public Sprite GetBuffIconSprite(string name)
    {
        return buffIconDic.ContainsKey(name) ? buffIconDic[name] : null;
    }

    /// <summary>
    /// Unlike the other icon getters, a missing tower icon is logged as an error before null is
    /// returned.
    /// </summary>
    public Sprite GetTowerIconSprite(string name)
    {
        Sprite spriteData;
        if (towerIconDic.TryGetValue(name, out spriteData))
        {
            return spriteData;
        }

        Debug.LogErrorFormat("Can't find in towerIconDic: {0}", name);
        return null;
    }    

    public Sprite GetCharacterIconSprite(string name)
    {
        return characterIconDic.ContainsKey(name) ? characterIconDic[name] : null;
    }

    public Sprite GetAchievementIconSprite(string name)
    {
        return achievementIconDic.ContainsKey(name) ? achievementIconDic[name] : null;
    }

    public Sprite GetChestIconSprite(string name)
    {
        return chestIconDic.ContainsKey(name) ? chestIconDic[name] : null;
    }

    public Sprite GetCurrencyIconSprite(string name)
    {
        return currencyIconDic.ContainsKey(name) ? currencyIconDic[name] : null;
    }    

    public Sprite GetFragmentIconSprite(string name)
    {
        return fragmentIconDic.ContainsKey(name) ? fragmentIconDic[name] : null;
    }

    public Sprite GetBankIconSprite(string name)
    {
        return bankIconDic.ContainsKey(name) ? bankIconDic[name] : null;
    }

    public Sprite GetEnemyIconSprite(string name)
    {
        return enemyIconDic.ContainsKey(name) ? enemyIconDic[name] : null;
    }

    public Sprite GetLevelIconSprite(string name)
    {
        return levelIconDic.ContainsKey(name) ? levelIconDic[name] : null;
    }

    public Sprite GetSpecialIconSprite(string name)
    {
        return specialIconDic.ContainsKey(name) ? specialIconDic[name] : null;
    }

    /// <summary>
    /// Only modificators with a non-empty iconName are checked, and only against specialIconDic, so
    /// it must run after Awake.
    /// </summary>
    public void CheckSprite()
    {
        foreach (var modificator in ModificatorTypeData.ModificatorTypeDic.Values)
        {
            if (string.IsNullOrEmpty(modificator.iconName))
            {
                continue;
            }

            Debug.AssertFormat(specialIconDic.ContainsKey(modificator.iconName), "modificator id {0}: can't find sprite {1}", modificator.id, modificator.iconName);
        }
    }
}
