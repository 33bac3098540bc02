/*
 * Registers one empty TileAssetData per tile asset id. Load clears first, and a repeated id
 * throws.
 */
using System.Collections.Generic;

public class TileAssetData {
	public TileAssetData()
	{
	}

	public static readonly Dictionary<int, TileAssetData> TileAssetDic = new Dictionary<int, TileAssetData>(100);

	public static void Load(GameServer.JSONContainer lib)
	{
		TileAssetDic.Clear();
		foreach (var item in lib.response.tileAsset)
		{
			TileAssetDic.Add(item.id, new TileAssetData());
		}
    }
}
