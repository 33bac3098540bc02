/*
 * Records one fired ability: its fire time, landing point, AbilityData and squared radius, and
 * converts itself to and from AbilityModelReplay. When the buff uses a path, the landing point
 * becomes the last point of the path nearest to the chosen position. The replay constructor
 * restores fireTime, position, data and radius2, and leaves buffId, processionPath and isAbility
 * at their defaults.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class AbilityModel
{
    public readonly int buffId;
    public readonly float fireTime;
    public readonly Vector3 position;
    public readonly AbilityData data;
    public readonly float radius2;
    public readonly PathData processionPath;
    public readonly bool isAbility;

    public bool isEnabled;

    public AbilityModel(float time, Vector3 pos, BuffTypeData buffData, LevelModel level)
    {
        buffId = buffData.id;
        fireTime = time;
        isEnabled = true;
        data = buffData.ability;
        radius2 = data.Radius * data.Radius;
        // Counts as an ability only when the buff's price lists no resources.
        isAbility = buffData.price.ResourceList.Count == 0;

        if (buffData.usePath)
        {
            // Seeding with the first path gives the search a candidate before any distance is
            // compared.
            processionPath = level.data.pathDict.Values.FirstOrDefault();
            var minDist = float.MaxValue;
            foreach (var path in level.data.pathDict.Values)
            {
                var dist = path.GetDistance(pos);
                if (dist < minDist)
                {
                    processionPath = path;
                    minDist = dist;
                }
            }

            // The model is placed at the end of the nearest path, not at the position passed in.
            position = processionPath.LastPoint;
        }
        else
        {
            position = pos;
        }
    }

    public AbilityModel(AbilityModelReplay replay)
    {
        fireTime = replay.fireTime;
        position = replay.position;
        isEnabled = true;
        data = new AbilityData(replay.dataIndex, replay.dataTitle, replay.dataDescription, replay.dataModificatorList);
        radius2 = replay.radius2;
    }


    public IEnumerable<EnemyModel> GetTargetInArea(LevelModel level)
    {
        return data.GetTargetInArea(level, fireTime, position);
    }

    public AbilityModelReplay Serialize()
    {
        // The ability data is written out in full so a replay can rebuild AbilityData without the
        // library item; dataType repeats dataIndex.
        var result = new AbilityModelReplay
        {
            buffId = buffId,
            fireTime = fireTime,
            position = position,
            dataType = data.index, //don't deserialize
            radius2 = radius2,

            dataIndex = data.index,
            dataTitle = data.title,
            dataDescription = data.description,
            dataModificatorList = new int[data.modificatorList.Count]
        };
        // Modificator ids are stored in list order, and the replay constructor resolves them back
        // through ModificatorTypeDic.
        for (var i = 0; i < data.modificatorList.Count; i++)
        {
            result.dataModificatorList[i] = data.modificatorList[i].id;
        }
        return result;
    }
}
