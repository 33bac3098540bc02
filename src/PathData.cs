/*
 * Turns a level path's point list into a polyline and answers queries on it, either by distance
 * along the path or by nearness to it. The constructor fills pointList and segmentList together,
 * so segmentList[i] is the length from pointList[i] to pointList[i+1], and totalLength is their
 * sum. The length indexer and GetDirection walk these running lengths to find a segment.
 * GetNearest and GetDistance check every segment through GetNormal.
 */
using System;
using System.Collections.Generic;
using GameServer;
using UnityEngine;

public class PathData
{
    public readonly float            totalLength;
    public readonly int              id;
    public readonly bool             isProcession;
    public readonly List<Vector3>    pointList = new List<Vector3>();
    public readonly List<float>      segmentList = new List<float>();
    
    public PathData(LevelLibItem.Map.Path libItem)
    {        
        id           = libItem.pathId;
        isProcession = libItem.isProcession;

        foreach (LevelLibItem.Map.Path.Point point in libItem.points)
        {
            pointList.Add(new Vector3( point.x, point.y, point.z));
        }

        for (int i = 0; i < pointList.Count - 1; i++)
        {
            float ln = (pointList[i + 1] - pointList[i]).magnitude;
            segmentList.Add(ln);
            totalLength += ln;
        }        
    }
    
    public int Count              { get { return pointList.Count; } }
    public Vector3 StartPoint     { get { return pointList[0]; } }
    public Vector3 LastPoint      { get { return pointList[pointList.Count - 1]; } }
    
    /// <summary>
    /// Walks the segments, adding up their lengths until the running total reaches length, then
    /// interpolates inside that segment. With points (0,0,0), (3,4,0) and (3,4,10), the segments
    /// are 5 and 10. Length 8 skips the first segment (ln becomes 5) and lerps the second by
    /// (8-5)/10 = 0.3, giving (3,4,3). A negative length lands in the first segment with a negative
    /// factor, which Vector3.Lerp clamps to the start point. A length past totalLength falls
    /// through to LastPoint.
    /// </summary>
    public Vector3 this[float length]
    {
        get
        {
            if(pointList.Count <= 0)                return Vector3.zero;
            if(pointList.Count <= 1)                return pointList[0];
            
            float ln = 0.0f;
            for (int i = 0; i < segmentList.Count; i++)
            {
                float segment = segmentList[i];
                if (ln + segment >= length)
                {
                    return Vector3.Lerp(pointList[i], pointList[i + 1], (length - ln) / segment);
                }
                ln += segment;
            }   

            return LastPoint;
        }
    }

    /// <summary>
    /// Returns the unnormalized vector of the segment that holds length, chosen the same way as the
    /// indexer. Lengths at or beyond totalLength use the last segment, and fewer than two points
    /// give Vector3.forward.
    /// </summary>
    public Vector3 GetDirection(float length)
    {
        if(pointList.Count < 2) return Vector3.forward;
        
        if (length >= totalLength)
            return pointList[pointList.Count - 1] - pointList[pointList.Count - 2];

        float ln = 0.0f;
        for (int i = 0; i < segmentList.Count; i++)
        {
            float segment = segmentList[i];
            if (ln + segment >= length)
            {
                return pointList[i + 1] - pointList[i];
            }
            ln += segment;
        }  

        return pointList[pointList.Count - 1] - pointList[pointList.Count - 2];
    }

    /// <summary>
    /// Distance along the path for a point lying on it. The point counts when it is a segment's
    /// start, or is collinear with the segment (dot product within 0.001 of 1) and no farther from
    /// its start than the segment's length. Otherwise it returns totalLength.
    /// </summary>
    public float GetLen(Vector3 pos)
    {
        float normal = 0.0f;
        
        for (int i = 0; i < pointList.Count - 1; i++)
        {
            Vector3 p1 = pos -  pointList[i] ;
            Vector3 p2 = pointList[i + 1] - pointList[i];
            
            if ( p1.sqrMagnitude <= p2.sqrMagnitude)
            {
                float dot = Vector3.Dot(p1.normalized, p2.normalized);

                // A pos equal to the segment start gives a zero p1, whose normalized dot product
                // would not be near 1, so that case is accepted separately.
                if (p1.sqrMagnitude == 0f || Math.Abs(dot - 1) < 0.001f)
                {
                    return normal + p1.magnitude;
                }
            }
            normal += p2.magnitude;
        }

        return normal;
    }

    public Vector3 GetNearest(Vector3 pos)
    {
        float dist = float.MaxValue;
        Vector3 nearLineStart = Vector3.zero;
        Vector3 nearLineFinish = Vector3.zero;

        // Ties keep the earlier segment because the comparison is strict. With fewer than two
        // points the loop never runs, GetNormal gets two zero vectors, and the result is
        // Vector3.zero.
        for (int i = 0; i + 1 < Count; i++)
        {
            float curDist = GetDist(pos, pointList[i], pointList[i+1]);
            if (curDist < dist)
            {
                dist = curDist;
                nearLineStart = pointList[i];
                nearLineFinish = pointList[i + 1];
            }
        }

        return GetNormal(pos, nearLineStart, nearLineFinish);
    }

    public float GetDistance(Vector3 pos)
    {
        float dist = float.MaxValue;

        // Returns float.MaxValue when there are fewer than two points, since no segment is
        // measured.
        for (int i = 0; i + 1 < Count; i++)
        {
            float curDist = GetDist(pos, pointList[i], pointList[i + 1]);
            if (curDist < dist)
            {
                dist = curDist;
            }
        }

        return dist;
    }

    private float GetDist(Vector3 pos, Vector3 lineStart, Vector3 lineFinish)
    {
        Vector3 normal = GetNormal(pos, lineStart, lineFinish);

        return (pos - normal).magnitude;
    }

    /// <summary>
    /// Returns the point on the segment closest to pos. It projects pos onto the segment direction
    /// and clamps the result to the endpoints. For the segment (0,0,0)-(10,0,0), pos (4,3,0)
    /// projects to 4 and returns (4,0,0), while pos (-2,1,0) projects to -2 and returns lineStart.
    /// </summary>
    private Vector3 GetNormal(Vector3 pos, Vector3 lineStart, Vector3 lineFinish)
    {

        Vector3 v = pos - lineStart;

        Vector3 leftDir =  (lineFinish - lineStart).normalized;
        float projectOnLine = Vector3.Dot(leftDir, v);

        
        if (projectOnLine <= 0) return lineStart;

        float dist = Vector3.Distance(lineStart, lineFinish);
        if (projectOnLine >= dist) return lineFinish;

        Vector3 toHeight = leftDir * projectOnLine;

        Vector3 res = lineStart + toHeight;
        
        return res;
    }
}
