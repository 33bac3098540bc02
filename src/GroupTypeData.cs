/*
 * Turns server group definitions into GroupTypeDic, keyed by group id. Each entry lists its
 * enemies' type, timeout and count in source order. The enemy type ids are checked against
 * EnemyTypeDic, so EnemyTypeData.Load must run first for those checks to pass.
 */
using System.Collections.Generic;

public class GroupTypeData
{
	public class Enemy
	{
		public readonly int typeId;
		public readonly float timeout;
		public readonly int count;
		public Enemy(GameServer.GroupTypeLibItem.Enemy enemyLibItem, GameServer.GroupTypeLibItem groupLibItem, int id)
		{
			typeId = enemyLibItem.id;
			// Multiplying by 1f turns the library value into a float.
			timeout = enemyLibItem.timeout * 1f;
			count = enemyLibItem.count;
			Debug.AssertFormat(timeout>0f, "GroupType.Enemy timeout <= 0. Check group id {0} enemy id {1} timeout ", groupLibItem.id, id);
			Debug.AssertFormat(EnemyTypeData.EnemyTypeDic.ContainsKey(typeId), "Enemy id {0} not exist. Check group id {1} typeId", typeId, groupLibItem.id);
			Debug.AssertFormat(count>0, "Group id {0} count = 0", groupLibItem.id);
			// A count of 1 may have any timeout, but a count above 1 needs a positive timeout.
			Debug.AssertFormat(enemyLibItem.count == 1 || (enemyLibItem.timeout > 0 &&  enemyLibItem.count > 1), "Group id {0} timeout = 0 but enemy count > 1", groupLibItem.id);
		}
	}

	public readonly string title;
	public readonly string description;
	public readonly List<Enemy> enemyList = new List<Enemy>();

	/// <summary>
	/// Private, so only Load creates instances. The group id is kept only as the dictionary key.
	/// </summary>
	private GroupTypeData(GameServer.GroupTypeLibItem groupLibItem)
	{
		title = groupLibItem.title;
		description = groupLibItem.description;

		Debug.AssertFormat(groupLibItem.enemy.Length > 0, "Group id {0} enemy.count {1} <= 0", groupLibItem.id, groupLibItem.enemy.Length);

		for (int i = 0; i < groupLibItem.enemy.Length; i++)
			enemyList.Add(new Enemy(groupLibItem.enemy[i], groupLibItem, i));
	}

	public static readonly Dictionary<int, GroupTypeData> GroupTypeDic = new Dictionary<int, GroupTypeData>();
	public static void Load(GameServer.JSONContainer lib)
	{
		GroupTypeDic.Clear();
		foreach (GameServer.GroupTypeLibItem groupLibItem in lib.response.groupType)
		{
			GroupTypeDic.Add(groupLibItem.id, new GroupTypeData(groupLibItem));
		}
	}
}
