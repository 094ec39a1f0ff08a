/*
 * Samples an AnimationCurve into parallel arrays of positions, unit tangents (slope) and normals,
 * either at a fixed number of equal time steps or at points spaced evenly along the curve's
 * length. The input setters mark the data dirty and each output getter reruns Recalculate when it
 * is, so one rebuild refreshes all six arrays after a change. Positions are relative to the first
 * key's time.
 */
using UnityEngine;

[NodeWindow("Process Curve")]
public class ProcessCurveNodeData : NodeData
{
    /// <summary>
    /// Picks the sampling mode: on spaces points by Step Distance and hides Segments, off uses
    /// Segments and hides Step Distance.
    /// </summary>
    [NodeMemberToggle(DisplayName = "Distance Distribution", HideOn = new string[] { "Segments" }, HideOff = new string[] { "Distance" })]
    public bool DistanceDistribution;
    bool dirty;
    [SerializeField]
    AnimationCurve curve;
    [SerializeField]
    int segments;
    [SerializeField]
    float distance;
    /// <summary>
    /// Result caches, replaced wholesale by Recalculate; the getters hand out these arrays
    /// themselves, not copies.
    /// </summary>
    float[] positionX;
    float[] positionY;
    float[] normalX;
    float[] normalY;
    float[] slopeX;
    float[] slopeY;

    [NodeInput]
    public AnimationCurve Curve
    {
        get
        {
            return curve;
        }
        set
        {
            curve = value;
            dirty = true;
        }
    }
    [NodeInput]
    public int Segments
    {
        get
        {
            return segments;
        }
        set
        {
            segments = value;
            dirty = true;
        }
    }
    [NodeInput(DisplayName = "Step Distance")]
    public float Distance
    {
        get
        {
            return distance;
        }
        set
        {
            distance = value;
            dirty = true;
        }
    }


    [NodeOutput]
    public float[] PositionX
    {
        get
        {
            if (dirty)
                Recalculate();
            return positionX;
        }
        set { }
    }
    [NodeOutput]
    public float[] PositionY
    {
        get
        {
            if (dirty)
                Recalculate();
            return positionY;
        }
        set { }
    }
    [NodeOutput]
    public float[] NormalX
    {
        get
        {
            if (dirty)
                Recalculate();
            return normalX;
        }
        set { }
    }
    [NodeOutput]
    public float[] NormalY
    {
        get
        {
            if (dirty)
                Recalculate();
            return normalY;
        }
        set { }
    }
    [NodeOutput]
    public float[] SlopeX
    {
        get
        {
            if (dirty)
                Recalculate();
            return slopeX;
        }
        set { }
    }
    [NodeOutput]
    public float[] SlopeY
    {
        get
        {
            if (dirty)
                Recalculate();
            return slopeY;
        }
        set { }
    }

    void Recalculate()
    {
        // No curve or no keys yields six empty arrays rather than null.
        if (curve == null || curve.keys.Length == 0)
        {
            positionX = new float[0];
            positionY = new float[0];
            normalX = new float[0];
            normalY = new float[0];
            slopeX = new float[0];
            slopeY = new float[0];
            return;
        }
        // The clamps write back into the serialized fields, so a Segments of 0 reads back as 1 and
        // a Distance of 0 as 0.1.
        segments = Mathf.Max(1, segments);
        distance = Mathf.Max(0.1f, distance);
        float minimumTime = curve.keys[0].time;
        float maximumTime = curve.keys[curve.keys.Length - 1].time;
        float curveLength = maximumTime - minimumTime;
        float deltaTime = 1.0f; 
        float traveled = 0.0f;
        int splits;
        if (DistanceDistribution)
        {
            // Distance mode first samples in fixed steps of 0.1, ending on the last key. For example,
            // a span of 2.05 gives ceil(20.5) + 1 = 22 samples at x = 0 to 2.0 and 2.05. A span of 0
            // gives one sample.
            deltaTime = 0.1f;
            splits = Mathf.CeilToInt(curveLength / deltaTime) + 1;
        }
        else
        {
            // Segment mode: a curve from time 0 to 2 with 4 segments gives deltaTime 0.5 and 5
            // samples at x = 0, 0.5, 1, 1.5, 2.
            deltaTime = curveLength / (segments > 0 ? segments : 1);
            splits = segments + 1;
        }
        // coordinates holds the samples; result holds each sample's unit tangent, filled here only
        // in segment mode and rebuilt in distance mode.
        Vector2[] coordinates = new Vector2[splits];
        Vector2[] result = new Vector2[splits];
        Vector2 lastCoordinate;
        Vector2 previousCoordinate = Vector2.zero;

        // Half-width of the time window used for the central-difference tangent.
        float precision = 0.01f;
        float beforeTime, beforeValue, afterTime, afterValue;
        for (int i = 0; i < splits; i++)
        {
            // x is relative to the first key's time, so positions start at 0; x is capped at the span.
            lastCoordinate = new Vector2(Mathf.Min(i * deltaTime, curveLength), curve.Evaluate(minimumTime + Mathf.Min(i * deltaTime, curveLength)));
            coordinates[i] = lastCoordinate;
            if (i > 0)
            {
                // traveled sums the straight-line lengths between successive samples,
                // approximating the curve's length.
                traveled += (lastCoordinate - previousCoordinate).magnitude;
            }
            previousCoordinate = lastCoordinate;
            if (!DistanceDistribution)
            {
                // The first and last samples are given a flat tangent (1, 0) instead of a central
                // difference.
                if (i == 0 || i == splits - 1)
                {
                    result[i] = new Vector2(1, 0);
                }
                else
                {
                    beforeTime = i * deltaTime - precision;
                    beforeValue = curve.Evaluate(minimumTime + beforeTime);
                    afterTime = i * deltaTime + precision;
                    afterValue = curve.Evaluate(minimumTime + afterTime);
                    // Central difference: the chord from 0.01 before to 0.01 after the sample,
                    // normalised; e.g. values 1.0 and 1.02 give (0.02, 0.02), which becomes
                    // (0.707, 0.707).
                    result[i] = new Vector2(afterTime - beforeTime, afterValue - beforeValue).normalized;
                }
            }
        }

        if (DistanceDistribution)
        {
            // Point count is traveled / distance rounded, with at least 2; e.g. traveled 10 and
            // distance 3 give round(3.33) = 3, and a traveled length of 0 gives 2.
            splits = (int)Mathf.Max(2, Mathf.Round(distance > 0 ? traveled / distance : 2));
            positionX = new float[splits];
            positionY = new float[splits];
            normalX = new float[splits];
            normalY = new float[splits];
            slopeX = new float[splits];
            slopeY = new float[splits];
            result = new Vector2[splits];
            Vector2 resultPos = coordinates.Length > 0 ? coordinates[0] : new Vector2();
            Vector2 currentCoords;
            Vector2 diffCoords;

            Vector2[] cachedCoordinates = new Vector2[splits];

            float sectionRemaining;
            float targetDistance = 0.0f;
            // Spacing is traveled / (splits - 1); with 10 and 3 that is 5. The first slot is the
            // start sample and the last slot is pinned to the final sample afterwards.
            float traveledDistance = traveled / (float)(splits - 1);
            int splitIndex = 1, resultCount = cachedCoordinates.Length;
            cachedCoordinates[0] = resultPos;
            result[0] = new Vector2(1, 0);

            // Walks the polyline of samples one section at a time, from resultPos to the next
            // sample, stopping once every slot is filled.
            for (int i = 0; i < coordinates.Length && splitIndex < resultCount; i++)
            {
                currentCoords = coordinates[i];
                diffCoords = currentCoords - resultPos;
                sectionRemaining = diffCoords.magnitude;
                while (sectionRemaining > 0 && splitIndex < cachedCoordinates.Length)
                {
                    // targetDistance is the distance still needed before the next point; it is
                    // refilled to the full spacing after each point and carries over into the next
                    // section when a section runs out first.
                    if (targetDistance <= 0)
                        targetDistance = traveledDistance;
                    if (sectionRemaining < targetDistance)
                    {
                        targetDistance -= sectionRemaining;
                        sectionRemaining = 0.0f;
                    }
                    else
                    {
                        sectionRemaining -= targetDistance;
                        // Advances x by the spacing times the section direction's x share, then
                        // takes y from the curve itself, so placed points lie on the curve rather
                        // than on the chord.
                        resultPos = new Vector2(resultPos.x + (diffCoords.normalized.x * targetDistance), curve.Evaluate((resultPos.x + (diffCoords.normalized.x * targetDistance)) + minimumTime));
                        cachedCoordinates[splitIndex] = resultPos;
                        // The last slot gets a flat tangent as in segment mode; splitIndex starts
                        // at 1, so the first slot is never reached here and is set above.
                        if (splitIndex == 0 || splitIndex == resultCount - 1)
                        {
                            result[splitIndex] = new Vector2(1, 0);
                        }
                        else
                        {
                            beforeTime = resultPos.x - precision;
                            beforeValue = curve.Evaluate(minimumTime + beforeTime);
                            afterTime = resultPos.x + precision;
                            afterValue = curve.Evaluate(minimumTime + afterTime);
                            result[splitIndex] = new Vector2(afterTime - beforeTime, afterValue - beforeValue).normalized;
                        }
                        targetDistance = 0.0f;
                        splitIndex++;
                    }
                }
                // The next section starts at this sample, whatever points were placed along the
                // current one.
                resultPos = currentCoords;
            }
            // Slots the walk did not reach get a flat tangent.
            while (splitIndex < resultCount)
            {
                result[splitIndex++] = new Vector2(1, 0);
            }
            if (coordinates.Length > 0)
            {
                // The last point is pinned to the final sample, so the output ends at the curve's
                // last key.
                cachedCoordinates[cachedCoordinates.Length - 1] = coordinates[coordinates.Length - 1];
            }
            for (int i = 0; i < splits; i++)
            {
                positionX[i] = cachedCoordinates[i].x;
                positionY[i] = cachedCoordinates[i].y;
                // Normal is the tangent rotated 90 degrees counterclockwise: tangent (0.6, 0.8)
                // gives normal (-0.8, 0.6).
                normalX[i] = -result[i].y;
                normalY[i] = result[i].x;
                slopeX[i] = result[i].x;
                slopeY[i] = result[i].y;
            }
        }
        else
        {
            positionX = new float[splits];
            positionY = new float[splits];
            normalX = new float[splits];
            normalY = new float[splits];
            slopeX = new float[splits];
            slopeY = new float[splits];
            for (int i = 0; i < splits; i++)
            {
                positionX[i] = coordinates[i].x;
                positionY[i] = coordinates[i].y;
                normalX[i] = -result[i].y;
                normalY[i] = result[i].x;
                slopeX[i] = result[i].x;
                slopeY[i] = result[i].y;
            }
        }
        // Cleared last, after all six arrays are assigned.
        dirty = false;
    }
}
