/// <summary>
/// Records one group: its type, its id, its spawn time, and the wave number and path id copied from
/// the given objects.
/// </summary>
public class GroupData
{
	public readonly int id;
	public readonly int type;
	public readonly int waveNumber;
	public readonly int pathId;
	public readonly float spawnTime;

	public GroupData(int type, int id, WaveData waveData, PathData pathData, float spawnTime)
	{
		this.id = id;
		this.type = type;
		waveNumber = waveData.number;
		pathId = pathData.id;
		this.spawnTime = spawnTime;
	}
}
