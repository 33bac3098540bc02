using System;

/// <summary>
/// Реплей для модели InventoryModel
/// </summary>
[System.Serializable]
public class InventoryModelReplay
{
    /// <summary>
    ///  Ключ для currencyHistoryDic
    /// </summary>
    public int[] currencyHistoryDicKeys;

    /// <summary>
    /// Ключ для fragmentHistoryDic
    /// </summary>
    public int[] fragmentHistoryDicKeys;

    /// <summary>
    /// Значение для currencyHistoryDic, соотвествующий ключу из currencyHistoryDicKeys
    /// </summary>
    public HitPointModelReplay[] currencyHistoryDicValues;

    /// <summary>
    /// Значение для fragmentHistoryDic, соотвествующий ключу из fragmentHistoryDicKeys
    /// </summary>
    public HitPointModelReplay[] fragmentHistoryDicValues;
}
