/*
 * Creates one ObjectView per entry of the level's object map, using the index as draw order;
 * TurnOff destroys the layer's GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectLayerView : MonoBehaviour
{
    readonly List<ObjectView> _itemsList = new List<ObjectView>();

    public void CreateAll(LevelView level)
    {
        for (int i = 0; i < level.Model.data.objectMap.Count; i++)
        {
            _itemsList.Add(ObjectView.Create(level, level.Model.data.objectMap[i], i));
        }
    }

    public void TurnOff()
    {
        Destroy(gameObject);
    }
}
