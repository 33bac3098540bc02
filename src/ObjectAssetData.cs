/*
 * Stores the footprint size of each map object asset by id in ObjectAssetDic;
 * LevelData.LoadObjects reads it when placing objects.
 */
using System.Collections.Generic;

public class ObjectAssetData {
    public static readonly Dictionary<int, ObjectAssetData> ObjectAssetDic = new Dictionary<int, ObjectAssetData>();
    public readonly ControlData.Size size;

    public ObjectAssetData(GameServer.ObjectAssetLibItem libItem) {
        this.size = new ControlData.Size {
            width = libItem.size.width,
            height = libItem.size.height
        };
    }

    public static void Load(GameServer.JSONContainer lib) {
        // The dictionary is cleared before refilling, and a repeated id makes Add throw
        // ArgumentException.
        ObjectAssetDic.Clear();
        foreach (var libItem in lib.response.objectAsset) {
            ObjectAssetDic.Add(libItem.id, new ObjectAssetData(libItem));
        }
    }
}
