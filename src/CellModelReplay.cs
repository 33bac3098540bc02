using System;
using UnityEngine;

/// <summary>
/// Класс, описывающий ячейку
/// </summary>
[System.Serializable]
public class CellModelReplay
{
    /// <summary>
    /// Ячейка по x
    /// </summary>
    public int x;

    /// <summary>
    /// Ячейка по y
    /// </summary>
    public int y;

    /// <summary>
    /// Позиция ячейки
    /// </summary>
    public Vector3 position;

    /// <summary>
    /// Id ассета для ячейки
    /// </summary>
    public int tileAssetId;

    /// <summary>
    /// Можно ли строить в ячейке
    /// </summary>
    public bool canBuild;

    /// <summary>
    /// Строительство башни в ячейке
    /// </summary>
    public string[] buildingList;

    /// <summary>
    /// Возможная точка пребывания для солдат
    /// </summary>
    public Vector3 soldierPoint;
}
