/// <summary>
/// Immutable record pairing an enemy id with its type, its group and a spawn time that defaults to
/// zero.
/// </summary>
public class EnemyData
{
	public readonly float spawnTime;
	public readonly GroupData groupData;
	public readonly EnemyTypeData typeData;
	public readonly int id;

	public EnemyData(int id, EnemyTypeData typeData, GroupData groupData, float spawnTime = 0)
	{
		this.id = id;
		this.spawnTime = spawnTime;
		this.groupData = groupData;
		this.typeData = typeData;
	}
}
