/*
 * Holds, for one location, a completion flag and an ability-used flag per level, each indexed by
 * the level's position in the location's level list. Instances are built from a fresh completion,
 * from a copy, or from a saved LocationComplete. FixByLocation pads both lists with false up to
 * the level count so that indexes stay valid. IsLevelComplete turns a level id into that index
 * through LocationData.IconDic.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LocationProgress
{
    /// <summary>
    /// The level modes counted as difficulties, by their index in the location's level list.
    /// </summary>
    public enum DifficultyLevel
    {
        Normal = 0,
        Hard = 1
    }

    public readonly int locationId;
    public readonly List<bool> levelCompleteList = new List<bool>(3);
    public readonly List<bool> useAbilityList = new List<bool>(3);

    /// <summary>
    /// index must be below the location's level count after padding, or the indexer throws.
    /// </summary>
    public LocationProgress(LocationData location, int index, bool useAbility)
    {
        locationId = location.id;

        FixByLocation(location);

        levelCompleteList[index] = true;
        useAbilityList[index] = useAbility;
    }

    /// <summary>
    /// Copies the flag values into new lists, so changes to the copy leave the source untouched.
    /// </summary>
    public LocationProgress(LocationProgress progress)
    {
        locationId = progress.locationId;
        levelCompleteList.AddRange(progress.levelCompleteList);
        useAbilityList.AddRange(progress.useAbilityList);
    }

    /// <summary>
    /// An unknown save id returns early, leaving locationId 0 and both lists empty. Saved arrays
    /// longer than the level list throw, and shorter ones leave the rest false.
    /// </summary>
    public LocationProgress(PlayerSave.LocationComplete save)
    {
        if (LocationData.IconDic.ContainsKey(save.id) == false)
            return;

        var location = LocationData.IconDic[save.id];
        locationId = location.id;

        FixByLocation(location);

        if (save.levelComplete != null)
        {
            for (int i = 0; i < save.levelComplete.Length; i++)
            {
                levelCompleteList[i] = save.levelComplete[i];
            }
        }

        if (save.useAbility != null)
        {
            for (int i = 0; i < save.useAbility.Length; i++)
            {
                useAbilityList[i] = save.useAbility[i];
            }
        }
    }

    /// <summary>
    /// Overwrites both flags, so passing false clears an earlier completion. It always returns
    /// true.
    /// </summary>
    public bool UpdateStars(bool starCont, int index, bool useAbility)
    {
        useAbilityList[index] = useAbility;
        levelCompleteList[index] = starCont;
        return true;
    }

    /// <summary>
    /// Only grows the lists and never trims them.
    /// </summary>
    public void FixByLocation(LocationData location)
    {
        while (levelCompleteList.Count < location.levelList.Count)
        {
            levelCompleteList.Add(false);
        }

        while (useAbilityList.Count < location.levelList.Count)
        {
            useAbilityList.Add((false));
        }
    }

    public void FixByLocation(ChapterData.LocationIcon location)
    {
        while (levelCompleteList.Count < location.LevelList.Count)
        {
            levelCompleteList.Add(false);
        }

        while (useAbilityList.Count < location.LevelList.Count)
        {
            useAbilityList.Add((false));
        }
    }

    /// <summary>
    /// Throws if locationId is missing from IconDic. It returns false for a level outside the
    /// location or beyond the stored flags.
    /// </summary>
    public bool IsLevelComplete(int levelId)
    {
        var location = LocationData.IconDic[locationId];
        var index = location.levelList.IndexOf(levelId);

        if (index < 0)
            return false;

        if (index >= levelCompleteList.Count)
            return false;

        return levelCompleteList[index];
    }

    /// <summary>
    /// Reads entries 0 to 2, so it needs at least three levels.
    /// </summary>
    public override string ToString()
    {
        return string.Format("{0}/{1}/{2}", levelCompleteList[0], levelCompleteList[1], levelCompleteList[2]);
    }
}
