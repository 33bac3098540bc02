/*
 * Keeps a moving unit's path as paired lists of keyframe times and points, plus a progress curve
 * with a maximum of 1 held in a HitPointModel. The indexer uses that curve to interpolate between
 * keyframes. Move appends legs whose duration is distance over speed, and Set places a point
 * instantly. Both first cut away keyframes after their start time, so history can be rewritten
 * from any moment. Slows act on the progress curve.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TargetModel
{
	/// <summary>
	/// Moves shorter than this are ignored, and shorter legs leave direction unchanged.
	/// </summary>
	private const float MIN_DISTANCE = 1f;
	private readonly float _defaultSpeed;
	/// <summary>
	/// Each leg adds an impulse of 1.01 whose sign is opposite to the current progress, so progress
	/// rises on one leg and falls on the next.
	/// </summary>
	private readonly HitPointModel _pathHistory = new HitPointModel(1f, 0);
	private readonly List<float> _timeList = new List<float>(100);
	private readonly List<Vector3> _pointList = new List<Vector3>(100);

	public TargetModel(float speed)
	{
		_defaultSpeed = speed;
	}

	public TargetModel(TargetModelReplay replay)
	{
		_defaultSpeed = replay.defaultSpeed;
		_pathHistory = new HitPointModel(replay.pathHistory);
		_pointList.AddRange(replay.pointList);
		_timeList.AddRange(replay.timeList);
	}
	/// <summary>
	/// Target position model
	/// </summary>
	/// <param name="time">Time moment</param>
	/// <returns>Target position</returns>
	public Vector3 this[float time]
	{
		get
		{
			if (_timeList.Count <= 0)
				return Vector3.zero;

			// finish advances while its keyframe is before time and start trails one behind.
			// Before the first or after the last keyframe the two end up equal, and that point is
			// returned.
			var start = 0;
			var finish = 0;
			for (; _timeList[finish] < time; finish ++)
			{
				start = finish;
				if (finish + 1 >= _timeList.Count)
					break;
			}

			if (start == finish)
				return _pointList[start];	// no changes

			var startTime = _timeList[start];
			var finishTime = _timeList[finish];
			var startPath = _pathHistory[startTime];
			var finishPath = _pathHistory[finishTime];
			// Positive progress at both ends means the leg is already done, so the finish point
			// is returned; non-positive at both ends means it has not begun, so the start point is.
			if (startPath > 0f && finishPath > 0f)
				return _pointList[finish];		// Идем в точку финиша
			if (startPath <= 0f && finishPath <= 0f)
				return _pointList[start];		// Стоим на точке старта
			var startPos = _pointList[start];
			var finishPos = _pointList[finish];
			if ((finishPos - startPos).sqrMagnitude >= MIN_DISTANCE)
				direction = finishPos - startPos;
			// On a falling leg, progress runs from 1 down to 0, so the lerp ends are swapped and
			// the unit still goes from start to finish.
			return startPath > 0f 
				? Vector3.Lerp(finishPos, startPos, _pathHistory[time]) 
				: Vector3.Lerp(startPos, finishPos, _pathHistory[time]);
		}
	}

	public float LastTime   //Last stable position
	{
		get { return _timeList.Count <= 0 ? 0f : _timeList[_timeList.Count - 1]; }
	}

	public Vector3 LastPos
	{
		get { return _timeList.Count <= 0 ? Vector3.zero : _pointList[_timeList.Count - 1]; }
	}

	public Vector3 direction = Vector3.up;

	public void Move(float startTime, Vector3 newPos)
	{
		var startPos = this[startTime];
		var distance = (newPos - startPos).magnitude;
		if (distance < MIN_DISTANCE)
			return;
		var startPath = _pathHistory[startTime];
		// Needs at least one keyframe, placed by Set. A start after the last keyframe adds the
		// current point as a keyframe. A start before it first discards the later keyframes, and
		// an equal start reuses the last one.
		var stableTime = _timeList[_timeList.Count - 1];
		if (startTime > stableTime)
		{
			_pointList.Add(startPos);
			_timeList.Add(startTime);
		}
		else if (stableTime > startTime)
		{
			ClearFrom(startTime);
			_pointList.Add(startPos);
			_timeList.Add(startTime);
		}
		// Speed 2 over distance 10 from time 4 finishes at 9.
		var finishTime = startTime + distance / _defaultSpeed;
		_pathHistory.AppendImpulse(startTime, finishTime, startPath > 0f ? -1.01f : +1.01f);
		_pointList.Add(newPos);
		_timeList.Add(finishTime);
	}

	public void HoldPos(float stopTime)
	{
		// Duplicates the last point at stopTime, so sampling inside that span returns the same
		// point.
		var lastPos = _pointList[_pointList.Count - 1];
		_pointList.Add(lastPos);
		_timeList.Add(stopTime);
	}

	public void Set(float startTime, Vector3 newPos)
	{
		if (_pointList.Count == 0)
		{
			_pointList.Add(newPos);
			_timeList.Add(startTime);
			return;
		}
		var stableTime = _timeList[_timeList.Count - 1];
		var startPath = _pathHistory[startTime];
		// Within a millisecond of the last keyframe, the point is replaced instead of appended.
		if (Mathf.Abs(stableTime - startTime) < 0.001f)
		{
			_pointList[_pointList.Count - 1] = newPos;
			return;
		}
		if (stableTime > startTime)
			ClearFrom(startTime);
		// At the instant of the jump, a positive progress is cancelled back to zero; otherwise one
		// is added.
		_pathHistory.AppendShortImpulse(startTime, startPath > 0 ? -startPath : 1f);
		_pointList.Add(newPos);
		_timeList.Add(startTime);
	}

	private void ClearFrom(float time)
	{
		if (_timeList.Count <= 0)
			return;
		if (_timeList[_timeList.Count - 1] < time)
			return;
		// Keyframes at exactly time are kept.
		while (_timeList.Count > 0 && _timeList[_timeList.Count - 1] > time)
		{
			_timeList.RemoveAt(_timeList.Count - 1);
			_pointList.RemoveAt(_pointList.Count - 1);
		}
		_pathHistory.ClearFrom(time);
	}

	public float AppendSlow(float startTime, float finishTime, float percent, float baseSpeed)
	{
		// Converts the slow percent to the remaining speed: base speed 2 at 25 percent gives 1.5.
		var valuePercent = baseSpeed * (100 - percent) / 100;
		_pathHistory.AppendSlow(startTime, finishTime, valuePercent);
		return _pathHistory.FullTime;
	}

	//Debug
	public override string ToString()
	{
		return "timeList " + _timeList.Count;
	}

	public TargetModelReplay Serialize()
	{
		var replay = new TargetModelReplay
		{
			defaultSpeed = _defaultSpeed,
			pathHistory = _pathHistory.Serialize(),
			pointList = _pointList.ToArray(),
			timeList = _timeList.ToArray()
		};
		return replay;
	}
}
