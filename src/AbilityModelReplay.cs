/*
 * Serializable record of one ability use (fire time, position and data fields), stored in
 * LevelModelReplay.abilityList and read back by AbilityModel.
 */
using UnityEngine;

/// <summary>
/// Класс, описывающий применение способности
/// </summary>
[System.Serializable]
public class AbilityModelReplay
{
    public int buffId;
    public float fireTime;
    public Vector3 position;
    public int dataType;
    public float radius2;
    public int dataIndex;
    public string dataTitle;
    public string dataDescription;
    public int[] dataModificatorList;
}
