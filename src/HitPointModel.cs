/*
 * Records a quantity over time as a piecewise-linear curve clamped between 0 and maxValue, stored
 * as a list of break nodes sorted by start time. Each node holds the value at its start and a rate
 * of change, and after each edit a node's start value is recomputed from the node before it, so
 * clamping and earlier changes carry forward. Writers either add a rate from a time onward
 * (AddRate, which the impulse methods use) or split the curve at an interval's ends and rewrite
 * the rates inside it, then rechain the start values. Readers find the node active at a time and
 * evaluate it, or scan for when the curve first reaches 0 or maxValue. Serialize and the replay
 * constructor copy the node list to and from a plain data form.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class HitPointModel
{
    /// <summary>
    /// Tolerance: rates and impulses smaller than this are dropped, start times this close are
    /// treated as the same node, and it is added to the hit times computed in MinTime and MaxTime.
    /// </summary>
    public const float MIN_VALUE = 0.001f;
    /// <summary>
    /// Length of the interval over which AppendShortImpulse spreads its change, ending at the given
    /// finish time.
    /// </summary>
    public const float SHORT_TIME = 0.1f;

    #region private member
    /// <summary>
    /// Kept sorted by startTime; each node governs the interval up to the next node's start. Clear
    /// leaves a single node at time 0, and the read methods index this list without an emptiness
    /// check.
    /// </summary>
    readonly List<BreakNode> _nodeList = new List<BreakNode>(10);
    public readonly float maxValue;
    /// <summary>
    /// Start value of the node Clear creates and of nodes inserted ahead of the first node.
    /// </summary>
    readonly float _deafultValue;
    #endregion
    public HitPointModel(float max = 100f, float value = 0f)
    {
        maxValue = max;
        _deafultValue = value;
        Clear();
    }
    /// <summary>
    /// Copies each node's time, start value, rate and cap as stored, without rechaining start
    /// values.
    /// </summary>
    public HitPointModel(HitPointModelReplay replay)
    {
        maxValue = replay.maxValue;
        _deafultValue = replay.deafultValue;
        _nodeList.Clear();
        foreach (var node in replay.nodeList)
        {
            _nodeList.Add(new BreakNode(node));
        }
    }
    /// <summary>
    /// Last node in time order; the list must not be empty.
    /// </summary>
    BreakNode LastNode
    {
        get { return _nodeList[_nodeList.Count - 1]; }
    }
    /// <summary>
    /// Evaluates the last node starting at or before time; for a time before the first node, node 0
    /// returns its start value.
    /// </summary>
    public float this[float time]
    {
        get
        {
            int i = GetBefore(time);
            if (i < 0)
            {
                i = 0;
            }
            var node = _nodeList[i];
            return node.GetValue(time);
        }
    }

    /// <summary>
    /// Rate of the node active at time; before the first node, node 0's rate.
    /// </summary>
    public float GetRate(float time)
    {
        int i = GetBefore(time);
        if (i < 0)
        {
            i = 0;
        }
        var node = _nodeList[i];
        return node.rateValue;
    }

    /// <summary>
    /// True when the active node's rate is under MIN_VALUE in size.
    /// </summary>
    public bool IsStable(float time)
    {
        int i = GetBefore(time);
        if (i < 0)
        {
            i = 0;
        }
        var node = _nodeList[i];
        return node.IsStable;
    }

    /// <summary>
    /// Returns the first time at or after startTime at which the value reaches 0. A node's MinTime
    /// counts only if it falls before the next node starts, since later nodes may change the rate;
    /// if none qualifies, the last node's MinTime is returned unchecked, which is float.MaxValue
    /// when it is not falling.
    /// </summary>
    public float DeathTime(float startTime = 0)
    {
        for (int i = 0; i < _nodeList.Count - 1; i++)
        {
            var min = _nodeList[i].MinTime;
            if (min < startTime)
            {
                continue;
            }
            if (min < _nodeList[i + 1].startTime)
            {
                return min;
            }
        }
        return LastNode.MinTime;
    }

    /// <summary>
    /// Same scan as DeathTime but for reaching maxValue, starting from the first node with no lower
    /// time bound.
    /// </summary>
    public float FullTime
    {
        get
        {
            for (int i = 0; i < _nodeList.Count - 1; i++)
            {
                var max = _nodeList[i].MaxTime;
                if (max < _nodeList[i + 1].startTime)
                {
                    return max;
                }
            }
            return LastNode.MaxTime;
        }
    }


    /// <summary>
    /// Index of the last node whose startTime is at or before time, or -1 when the list is empty or
    /// time precedes the first node. Example with nodes at 0, 2 and 5: time 3 gives 1, time 5 gives
    /// 2, time -1 gives -1.
    /// </summary>
    int GetBefore(float time)
    {
        if (_nodeList.Count < 1)
        {
            return -1;
        }
        if (_nodeList[0].startTime > time)
        {
            return -1;
        }
        for (int i = 1; i < _nodeList.Count; i++)
        {
            if (_nodeList[i].startTime > time)
            {
                return i - 1;
            }
        }
        return _nodeList.Count - 1;
    }

    /// <summary>
    /// Debug text: the node count in brackets, then each node wrapped in underscores, e.g. [1]_0s:0
    /// + 0*t_.
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.AppendFormat("[{0}]", _nodeList.Count);
        foreach (var node in _nodeList)
        {
            builder.AppendFormat("_{0}_", node);
        }
        return builder.ToString();
    }

    

    /// <summary>
    /// Raises the value by 1 over the first half of the interval and lowers it by 1 + MIN_VALUE
    /// over the second. Example start 2, duration 4: middle 4, rate +0.5 on [2,4] and -0.5005 on
    /// [4,6], so unless clamping intervenes the value ends 0.001 below where it began.
    /// </summary>
    public void AppendBuff(float startTime, float duration)
    {
        var stop = startTime + duration;
        var middle = (startTime + stop) / 2;
        AppendImpulse(startTime, middle, 1f);
        AppendImpulse(middle, stop, -1f - MIN_VALUE);
    }

    /// <summary>
    /// Applies the whole change over the SHORT_TIME before finishTime, so it is fully in place at
    /// finishTime. Example finishTime 5, impulse 10: rate 100 over [4.9, 5].
    /// </summary>
    public void AppendShortImpulse(float finishTime, float impulse)
    {
        if (Mathf.Abs(impulse) < MIN_VALUE)
        {
            return;
        }
        this.AppendImpulse(finishTime - SHORT_TIME, finishTime, impulse);
    }

    /// <summary>
    /// Turns a total change into a constant rate over the interval: the rate is added at startTime
    /// and removed again at stopTime, leaving later rates unchanged. Example value 6 over [1, 4]:
    /// +2 from 1, -2 from 4.
    /// </summary>
    public void AppendImpulse(float startTime, float stopTime, float value)
    {
        // Unity's assert only logs; the checks below still return early for tiny values and empty
        // or reversed intervals.
        Debug.AssertFormat(stopTime > startTime, "AppendImpulse start {0} stop {1} val {2}", startTime, stopTime, value);
        if (Mathf.Abs(value) < MIN_VALUE)
        {
            return;
        }
        if (stopTime <= startTime)
        {
            return;
        }
        var impulseForce = value / (stopTime - startTime);
        AddRate(startTime, impulseForce);
        AddRate(stopTime, -impulseForce);
    }

    /// <summary>
    /// Within [startTime, stopTime), sets positive rates that do not exceed hpregen to 0; larger
    /// positive rates and zero or negative rates stay. Example hpregen 2: rates 1.5, 3, -1 become
    /// 0, 3, -1.
    /// </summary>
    public void CutRegenerate(float startTime, float stopTime, float hpregen)
    {
        // Splitting the curve at both ends makes the rate edits below stop exactly at stopTime,
        // where a node keeps the old rate.
        AddNodes(startTime, stopTime);
        foreach (var node in _nodeList)
        {
            if (node.startTime < startTime)
            {
                continue;
            }
            if (node.startTime >= stopTime)
            {
                continue;
            }
            // Positive
            if (node.rateValue <= 0)
            {
                continue;
            }
            if (node.rateValue <= hpregen)
            {
                node.rateValue = 0;
            }
        }
        // Rates in the window changed, so start values from startTime onward are rechained.
        UpdateNodes(startTime);
    }

    /// <summary>
    /// Replaces the rate of every node starting in [startTime, stopTime) with boostRate, whatever
    /// it was.
    /// </summary>
    public void AppendBoost(float startTime, float stopTime, float boostRate)
    {
        AddNodes(startTime, stopTime);
        foreach (var node in _nodeList)
        {
            if (node.startTime < startTime)
            {
                continue;
            }
            if (node.startTime >= stopTime)
            {
                continue;
            }
            node.rateValue = boostRate;
        }
        UpdateNodes(startTime);
    }

    /// <summary>
    /// Clamps rates of nodes starting in the window to -maxRate..maxRate. Example maxRate 2: 5
    /// becomes 2, -5 becomes -2, 1 stays.
    /// </summary>
    public void AppendSlow(float startTime, float stopTime, float maxRate)
    {

        AddNodes(startTime, stopTime);
        foreach (var node in _nodeList)
        {
            if (node.startTime < startTime)
            {
                continue;
            }
            if (node.startTime >= stopTime)
            {
                continue;
            }
            if (node.rateValue > maxRate)
            {
                node.rateValue = maxRate;
            }
            if (node.rateValue < -maxRate)
            {
                node.rateValue = -maxRate;
            }
        }
        UpdateNodes(startTime);
    }

    /// <summary>
    /// Caps only rising rates at maxRate inside the window; falling rates are untouched. Example
    /// maxRate 1: 3 becomes 1, -4 stays.
    /// </summary>
    public void AppendPoison(float startTime, float stopTime, float maxRate)
    {
        AddNodes(startTime, stopTime);
        foreach (var node in _nodeList)
        {
            if (node.startTime < startTime)
            {
                continue;
            }
            if (node.startTime >= stopTime)
            {
                continue;
            }
            if (node.rateValue > maxRate)
            {
                node.rateValue = maxRate;
            }
        }
        UpdateNodes(startTime);
    }


    #region private api
    /// <summary>
    /// Adds rate from startTime onward. An existing node within MIN_VALUE of startTime takes the
    /// extra rate directly; otherwise a new node is inserted carrying the rate already active there
    /// plus the new one. Then each node from there to the end has its start value recomputed from
    /// its predecessor before the rate is added to it, so every start value reflects the previous
    /// segment's updated rate.
    /// </summary>
    public void AddRate(float startTime, float rate)
    {
        if (Mathf.Abs(rate) < MIN_VALUE)
        {
            return;
        }
        BreakNode currNode = null;
        int index = 0;

        for (; index < _nodeList.Count; index++)
        {
            if (Mathf.Abs(_nodeList[index].startTime - startTime) < MIN_VALUE)
            {
                currNode = _nodeList[index];
                break;
            }
        }
        if (currNode != null)
        {
            currNode.rateValue += rate;
        }
        else
        {
            // Read before insertion, so this is the rate active at startTime; before the first
            // node it is node 0's rate.
            var rate_before = GetRate(startTime);
            // The default start value survives only if the node lands at index 0; elsewhere the
            // loop below overwrites it.
            currNode = new BreakNode(startTime, rate + rate_before, maxValue) { startValue = _deafultValue };
            _nodeList.Add(currNode);
            // Sorting restores time order; IndexOf then finds where the new node landed.
            _nodeList.Sort(BreakNode.Compare);
            index = _nodeList.IndexOf(currNode);
        }

        for (int i = index; i < _nodeList.Count; i++)
        {
            BreakNode node = _nodeList[i];
            // Node 0 has no predecessor and keeps its start value.
            if (i > 0)
            {
                node.Update(_nodeList[i - 1]);
            }
            // The node at index already holds the added rate, so only later nodes get it.
            if (i > index)
            {
                node.rateValue += rate;
            }
        }
    }

    /// <summary>
    /// Drains any positive value in the SHORT_TIME ending at time, overshooting by MIN_VALUE so the
    /// clamped value reaches 0, then truncates the curve at time with ClearFrom.
    /// </summary>
    public void ZeroFrom(float time)
    {
        var val = this[time];
        if (val > 0)
        {
            AppendShortImpulse(time, -val - MIN_VALUE);
        }
        ClearFrom(time);
    }

    /// <summary>
    /// Removes the nodes after time and ends the curve with a zero-rate node at time. A model with
    /// one node is left as is.
    /// </summary>
    public void ClearFrom(float time)
    {
        if (_nodeList.Count <= 1)
        {
            return;
        }
        
        // Read before any removal so it reflects the full curve.
        var val = this[time];
        // Keeps at least one node even if all start after time.
        while (_nodeList.Count > 1 && _nodeList[_nodeList.Count - 1].startTime > time)
        {
            _nodeList.RemoveAt(_nodeList.Count - 1);
        }
        // A node already at time (within MIN_VALUE) is reused and stopped rather than duplicated.
        if (Math.Abs(_nodeList[_nodeList.Count - 1].startTime - time) <= MIN_VALUE)
        {
            _nodeList[_nodeList.Count - 1].rateValue = 0f;
        }
        else
        {
            _nodeList.Add(new BreakNode(time, 0f, maxValue));

        }
        // Stands only when the node has no predecessor; otherwise Update below replaces it.
        _nodeList[_nodeList.Count - 1].startValue = val;
        if (_nodeList.Count >= 2)
        {
            var before = _nodeList[_nodeList.Count - 2];
            // For a fractional value the preceding rate is scaled, which moves the end value.
            // Example: predecessor at 0 with start 0 and rate 0.1, time 5, value 0.5: the rate
            // becomes 0.2 and the value at 5 becomes 1. Falling from 1 at rate -0.1, the rate
            // becomes -0.2 and the value at 5 becomes 0.
            if (val < 1 && val > 0)
            {
                if (before.rateValue > 0)
                {
                    before.rateValue /= val;
                }
                else
                    if (before.rateValue < 0)
                    {
                        before.rateValue /= 1 - (val);
                    }
            }

            // Recomputes the final node's start value from the possibly rescaled predecessor.
            _nodeList[_nodeList.Count - 1].Update(before);
        }
    }

    /// <summary>
    /// Resets to a single flat node at time 0 holding the default value.
    /// </summary>
    public void Clear()
    {
        _nodeList.Clear();
        var def = new BreakNode(0f, 0f, maxValue) { startValue = _deafultValue };
        _nodeList.Add(def);
    }

    /// <summary>
    /// Ensures nodes start exactly at startTime and stopTime. Each inserted node copies the rate
    /// active there, so the curve is unchanged until the caller edits the window; its start value
    /// is a placeholder until UpdateNodes runs. Times are compared exactly here, not with
    /// MIN_VALUE.
    /// </summary>
    void AddNodes(float startTime, float stopTime)
    {
        int i = _nodeList.Count - 1;
        for (; i >= 0; i--)
        {
            if (_nodeList[i].startTime <= startTime)
            {
                break;
            }
        }
        // startTime precedes every node: the new first node takes node 0's rate and the default
        // value.
        if (i < 0)
        {
            var node = new BreakNode(startTime, _nodeList[0].rateValue, maxValue) { startValue = _deafultValue };
            _nodeList.Add(node);
        }
        else if (_nodeList[i].startTime < startTime)
        {
            var node = new BreakNode(startTime, _nodeList[i].rateValue, maxValue);
            _nodeList.Add(node);
        }
        // Sorting before the second search lets it see the node just added.
        _nodeList.Sort(BreakNode.Compare);

        int j = 0;
        for (; j < _nodeList.Count; j++)
        {
            if (_nodeList[j].startTime > stopTime)
            {
                break;
            }
        }
        // j now indexes the last node starting at or before stopTime, or -1 if none.
        j--;
        if (j < 0)
        {
            var node = new BreakNode(stopTime, _nodeList[0].rateValue, maxValue) { startValue = _deafultValue };
            _nodeList.Add(node);
        }
        else if (_nodeList[j].startTime < stopTime)
        {
            var node = new BreakNode(stopTime, _nodeList[j].rateValue, maxValue);
            _nodeList.Add(node);
        }
        _nodeList.Sort(BreakNode.Compare);
    }

    /// <summary>
    /// Recomputes start values in order from the first node starting at or after startTime; index 0
    /// is never recomputed since it has no predecessor.
    /// </summary>
    void UpdateNodes(float startTime)
    {
        int startIndex = 0;
        for (; startIndex < _nodeList.Count; startIndex++)
        {
            if (_nodeList[startIndex].startTime >= startTime)
            {
                break;
            }
        }
        if (startIndex <= 0)
            startIndex = 1;
        for (int index = startIndex; index < _nodeList.Count; index++)
        {
            _nodeList[index].Update(_nodeList[index - 1]);
        }
    }
    #endregion    
    /// <summary>
    /// Copies the cap, the default value and every node into a replay object that the replay
    /// constructor reads back.
    /// </summary>
    public HitPointModelReplay Serialize()
    {
        HitPointModelReplay result = new HitPointModelReplay
        {
            maxValue = maxValue,
            deafultValue = _deafultValue,
            nodeList = new HitPointModelReplay.BreakNodeReplay[_nodeList.Count]
        };
        for (int i = 0; i < _nodeList.Count; i++)
        {
            result.nodeList[i] = _nodeList[i].Serialize();
        }
        return result;
    }
    #region sub class
    /// <summary>
    /// One segment: value startValue at startTime, changing by rateValue per time unit until the
    /// next node starts; _maxValue caps it and MinValue (0) floors it.
    /// </summary>
    class BreakNode
    {
        private readonly float _maxValue;
        public readonly float startTime;
        public float startValue;
        public float rateValue;
        public BreakNode(float time, float rate, float maxValue)
        {
            startTime = time;
            startValue = 0f;
            rateValue = rate;
            _maxValue = maxValue;
        }
        public BreakNode(HitPointModelReplay.BreakNodeReplay replay)
        {
            _maxValue = replay.maxValue;
            startTime = replay.startTime;
            startValue = replay.startValue;
            rateValue = replay.rateValue;
        }
        public bool IsStable { get { return Mathf.Abs(rateValue) < MIN_VALUE; } }

        static readonly float MinValue = 0f;
        /// <summary>
        /// Takes the predecessor's value at this node's start time, which carries clamping forward.
        /// </summary>
        public void Update(BreakNode prevNode)
        {
            startValue = prevNode.GetValue(startTime);
        }

        /// <summary>
        /// Linear value clamped to [0, cap]; times at or before startTime, and near-zero rates,
        /// return startValue. Example start 10 at time 1, rate -2, cap 100: time 3 gives 6, time 8
        /// gives 0.
        /// </summary>
        public float GetValue(float time)
        {
            if (time <= startTime)
            {
                return startValue;
            }
            if (IsStable)
            {
                return startValue;
            }
            var delta = rateValue * (time - startTime);
            var result = startValue + delta;
            if (result > _maxValue)
            {
                return _maxValue;
            }
            if (result < MinValue)
            {
                return MinValue;
            }
            return result;
        }

        /// <summary>
        /// Orders nodes by startTime for List.Sort.
        /// </summary>
        public static int Compare(BreakNode first, BreakNode second)
        {
            return first.startTime.CompareTo(second.startTime);
        }

        /// <summary>
        /// Time this segment would reach 0 if it ran on, plus MIN_VALUE: startTime when already at
        /// or below 0, float.MaxValue when not falling. Example start 10 at time 1, rate -2: 1 +
        /// 0.001 + 5 = 6.001.
        /// </summary>
        public float MinTime
        {
            get
            {
                if (startValue <= MinValue)
                {
                    return startTime;
                }
                if (rateValue < 0)
                {
                    return startTime + MIN_VALUE - startValue / rateValue;
                }
                return float.MaxValue;
            }
        }

        /// <summary>
        /// Counterpart for reaching the cap. Example cap 100, start 90 at time 2, rate 5: 2 + 0.001
        /// + 2 = 4.001.
        /// </summary>
        public float MaxTime
        {
            get
            {
                if (startValue >= _maxValue)
                {
                    return startTime;
                }
                if (rateValue > 0)
                {
                    return startTime + MIN_VALUE + (_maxValue - startValue) / rateValue;
                }
                return float.MaxValue;
            }
        }

        /// <summary>
        /// Time, then 's:', start value, ' + ', rate and '*t'.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}s:{1} + {2}*t", startTime, startValue, rateValue);

        }

        /// <summary>
        /// Snapshot of all four fields in the replay form.
        /// </summary>
        public HitPointModelReplay.BreakNodeReplay Serialize()
        {
            HitPointModelReplay.BreakNodeReplay result = new HitPointModelReplay.BreakNodeReplay
            {
                startTime = this.startTime,
                rateValue = this.rateValue,
                startValue = this.startValue,
                maxValue = _maxValue
            };
            return result;
        }
    }
    #endregion
}
