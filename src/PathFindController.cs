/*
 * Finds grid paths with a bidirectional wave search. The map has two nodes per cell along each
 * axis, walls come from the level's obstacle map, and Pos converts between world positions and
 * nodes. FindPath floods outward from start and end together, one ring of eight-way neighbours per
 * step. When a node from one side touches a node owned by the other, both parent chains are joined
 * and reduced to the nodes where the direction turns. All search state lives in shared fields and
 * is reset at the start of each search.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class PathFindController
{
	public readonly PathMap map;

	Pos _startPos;
	Pos _endPos;

	readonly List<Pos> _pathResult = new List<Pos> ();

	readonly List<int> _currentWave = new List<int>();
	readonly List<int> _nextWave = new List<int>();

	/// <summary>
	/// Builds a 4 by 4 map with walls at [1,1] and [2,2], then searches from [0,0] to [3,3].
	/// </summary>
	public PathFindController()
	{
		map = new PathMap(3 + 1, 3 + 1);
	
		var wallPos = new Pos(1, 1);
		var wallNode = map[wallPos];
		wallNode.state = PathNode.OpenState.Wall;

		wallPos = new Pos(2, 2);
		wallNode = map[wallPos];
		wallNode.state = PathNode.OpenState.Wall;

		var start = new Pos(0, 0);
		var end = new Pos(3, 3);
		FindPath(start, end);
	}

	public PathFindController(LevelData level)
	{
		map = new PathMap(ControlData.instance.mapCellSize.width * 2, ControlData.instance.mapCellSize.height * 2);

		foreach(var item in level.obstacleMap)
		{
			var wallPos = new Pos(item.x, item.y);
			var wallNode = map[wallPos];
			wallNode.state = PathNode.OpenState.Wall;
		}
	}

	/// <summary>
	/// Drops the first and last nodes and appends the exact end. The list holds turn centers
	/// followed by end, or only end when no path was found.
	/// </summary>
	public List<Vector3> FindPath(Vector3 start, Vector3 end)
	{
		FindPath(new Pos(start), new Pos(end));

		var result = new List<Vector3> (Mathf.Max (1, _pathResult.Count));
		for (var i=1; i<_pathResult.Count-1; i++)
		{
			result.Add (_pathResult[i].ModelPos);
		}
		result.Add (end);
		return result;
	}

	void FindPath(Pos start, Pos end)
	{
		// Clear keeps walls but wipes the previous search.
		foreach (var node in map.nodeList)
		{
			node.Clear();
		}
		_pathResult.Clear();
		_currentWave.Clear();

		// Start and end seed the same front with wave 1, so both sides grow one ring per step.
		_startPos = start;
		var startNode = map[_startPos];
		startNode.state = PathNode.OpenState.Start;
		startNode.wave = 1;
		_currentWave.Add(map.GetIndex(_startPos));

		_endPos = end;
		var endNode = map[_endPos];
		endNode.state = PathNode.OpenState.End;
		endNode.wave = 1;
		_currentWave.Add(map.GetIndex(_endPos));

		// The node count bounds the number of rings a search can need.
		for (var waveIndex = 1; waveIndex < map.nodeList.Length; waveIndex++)
		{
			if(NextWave(waveIndex))
			{
				break;
			}
		}
	}

	/// <summary>
	/// Returns true when the fronts meet or no new node was reached. A free neighbour takes the
	/// owner state of the node that reached it and stores the offset back to it. The first side to
	/// claim a node keeps it.
	/// </summary>
	bool NextWave(int waveIndex)
	{
		bool interlock = false;
		_nextWave.Clear();
		foreach (var waveNodeIndex in _currentWave)
		{
			var waveNode = map.nodeList[waveNodeIndex];
			var waveNodePos = map.GetPoint(waveNodeIndex);
			foreach (var near in waveNodePos.GetNear())
			{
				if(map.IsOutside(near))
				{
					continue;
				}

				var nearNode = map[near];
				if(nearNode.IsFree)
				{
					nearNode.state = waveNode.state;
					nearNode.wave = waveIndex + 1;
					nearNode.prevNode = waveNodePos - near;
					_nextWave.Add(map.GetIndex(near));
				} else if(waveNode.state == PathNode.OpenState.Start && nearNode.state == PathNode.OpenState.End ||
				          waveNode.state == PathNode.OpenState.End   && nearNode.state == PathNode.OpenState.Start)
				{
					GetPath(waveNodePos, near);
					return true;
				}
			}
		}
		
		// An empty next front means neither side can grow, so no path exists and _pathResult stays
		// empty.
		if(_nextWave.Count <= 0)
		{
			interlock = true;
		}
		_currentWave.Clear();
		_currentWave.AddRange(_nextWave);

		return interlock;
	}

	/// <summary>
	/// nodePos is on the current front and nearPos belongs to the other side. Each chain runs back
	/// to its seed, so the start-side chain is reversed to make the result run from start to end.
	/// </summary>
	void GetPath(Pos nodePos, Pos nearPos)
	{
		var endNode = map[nodePos];
		var pathEnd = GetPathList(nodePos);
		var pathStart = GetPathList(nearPos);

		if(endNode.state == PathNode.OpenState.Start)
		{
			pathEnd.Reverse();
			_pathResult.AddRange(pathEnd);
			_pathResult.AddRange(pathStart);
		} else {
			pathStart.Reverse();
			_pathResult.AddRange(pathStart);
			_pathResult.AddRange(pathEnd);
		}

		// Keeps the first node, the last node and every node where the step direction changes. For
		// example [0,0],[1,0],[2,0],[2,1] becomes [0,0],[2,0],[2,1]. pathEnd is reused as the
		// buffer.
		if(_pathResult.Count > 2)
		{
			pathEnd.Clear();
			pathEnd.Add(_pathResult[0]);
			for(var i=1; i<_pathResult.Count-1; i++)
			{
				var pos = _pathResult[i] - _pathResult[i-1];
				var next = _pathResult[i+1] - _pathResult[i];
				if(pos.x != next.x || pos.y != next.y)
				{
					pathEnd.Add (_pathResult [i]);
				}
			}
			pathEnd.Add(_pathResult[_pathResult.Count-1]);
			_pathResult.Clear();
			_pathResult.AddRange(pathEnd);
		}
	}

	/// <summary>
	/// Follows stored offsets until a seed's zero offset. The node's wave equals the chain length,
	/// so it serves as the list capacity.
	/// </summary>
	List<Pos> GetPathList(Pos lastPos)
	{
		var currentNode = map[lastPos];
		var result = new List<Pos>(currentNode.wave) { lastPos };

		while (!currentNode.prevNode.IsZero)
		{
			lastPos += currentNode.prevNode;
			currentNode = map[lastPos];
			result.Add(lastPos);
		}
		return result;
	}

	public class PathMap
	{
		public readonly int width;
		public readonly int height;
		public readonly PathNode[] nodeList;

		public PathMap (int x, int y)
		{
			width = x;
			height = y;
			nodeList = new PathNode[x * y];
			for(var i=0; i<nodeList.Length; i++)
			{
				nodeList[i] = new PathNode();
			}
		}

		/// <summary>
		/// Points off the map return node 0 instead of throwing.
		/// </summary>
		public PathNode this[Pos point]
		{
			get 
			{
				if(IsOutside(point))
				{
					return nodeList[0];
				}
				return nodeList [GetIndex(point)];
			}
		}

		/// <summary>
		/// The inverse of row-major GetIndex: with width 4, index 7 gives [3,1].
		/// </summary>
		public Pos GetPoint(int index)
		{
			var x = index % width;
			var y = (index - x) / width;
			return new Pos (x, y);
		}

		public int GetIndex(Pos point)
		{
			return point.y * width + point.x;
		}

		public bool IsOutside(Pos point)
		{
			if(point.x < 0 || point.x >= width)
			{
				return true;
			}
			if(point.y < 0 || point.y >= height)
			{
				return true;
			}
			return false;
		}

		public void Print()
		{
			for (var y = 0; y < height; y++)
			{
				var arrayBuilder = new StringBuilder ();
				for (var x = 0; x < width; x++)
				{
					var node = nodeList [y * width + x];
					if (node.state == PathNode.OpenState.Wall)
					{
						arrayBuilder.AppendFormat ("#.");
					} else
					{
						arrayBuilder.AppendFormat ("{0}.", node.wave);
					}
				}
				Debug.Log(arrayBuilder);
			}
		}
	}

	public struct Pos
	{
		public static readonly Pos Zero = new Pos(0 ,0);
		public readonly int x;
		public readonly int y;

		public Pos(int newX, int newY)
		{
			x = newX;
			y = newY;
		}

		/// <summary>
		/// Each axis is scaled by two per cell and floored, so one node covers half a cell.
		/// </summary>
		public Pos(Vector3 modelPos)
		{
			x = Mathf.FloorToInt(modelPos.x * 2 / ControlData.instance.cellSize.width);
			y = Mathf.FloorToInt(modelPos.y * 2 / ControlData.instance.cellSize.height);
		}

		/// <summary>
		/// Returns the node's center. With cell width 4, x = 3 gives 6 + 1 = 7, the middle of the
		/// span 6 to 8.
		/// </summary>
		public Vector3 ModelPos { 
			get { 
				return new Vector3 (x * ControlData.instance.cellSize.width / 2 + ControlData.instance.cellSize.width / 4,
				                    y * ControlData.instance.cellSize.height / 2 + ControlData.instance.cellSize.height / 4);
			}
		}

		public static Pos operator+ (Pos c1, Pos c2)
		{
			return new Pos(c1.x + c2.x, c1.y + c2.y);
		}

		public static Pos operator- (Pos c1, Pos c2)
		{
			return new Pos(c1.x - c2.x, c1.y - c2.y);
		}

		public int SqrMagnitude(Pos point)
		{
			return (point.x - x) * (point.x - x) + (point.y - y) * (point.y - y);
		}

		/// <summary>
		/// The four straight neighbours come before the four diagonals, which fixes the order in
		/// which nodes enter the next front.
		/// </summary>
		public IEnumerable<Pos> GetNear()
		{
			yield return new Pos (x + 1, y + 0);
			yield return new Pos (x - 1, y + 0);
			yield return new Pos (x + 0, y + 1);
			yield return new Pos (x + 0, y - 1);

			yield return new Pos (x + 1, y + 1);
			yield return new Pos (x + 1, y - 1);
			yield return new Pos (x - 1, y + 1);
			yield return new Pos (x - 1, y - 1);
		}

		public bool IsZero
		{
			get
			{
				return x == 0 && y == 0;
			}
		}

		public override string ToString()
		{
			return string.Format ("[{0},{1}]", x, y);
		}
	}

	public class PathNode
	{
		public enum OpenState
		{
			None = 0,
			Start = 1,
			End = 2,
			Wall
		}

		public OpenState state;
		public Pos prevNode;
		public int wave;

		public PathNode ()
		{
		}

		/// <summary>
		/// Walls keep wave 0, but their Wall state keeps them from ever being free.
		/// </summary>
		public bool IsFree
		{
			get
			{
				return state == OpenState.None && wave == 0;
			}
		}

		/// <summary>
		/// Walls survive a reset. Other nodes return to unvisited, and the zero back offset is what
		/// GetPathList treats as the end of a chain.
		/// </summary>
		public void Clear ()
		{
			if (state != OpenState.Wall)
			{
				state = OpenState.None;
			} 
			prevNode = Pos.Zero;
			wave = 0;
		}
	}
}
