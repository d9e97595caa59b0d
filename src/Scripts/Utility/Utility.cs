/*
 * Static helpers. Some look up components and children and log an error and return false when the
 * object or the thing sought is missing. Some make random draws: fuzzy rounding, a signed bias and
 * a weighted pick among an enum's values. One rounds to significant figures and one finds where a
 * segment crosses a rectangle. The lookups share CheckRequired for the result and the message, and
 * FindChild for a depth-first search by name.
 */
using UnityEngine;
using System;

public static class Utility
{
    public static bool GetRequiredComponent<T>(GameObject gameObject, ref T component, string message = "") where T : Component
    {
        if (gameObject != null)
        {
            // A non-null object always overwrites component, with null when it has no such
            // component; on a null object the old value stays and the result is false.
            component = gameObject.GetComponent<T>();
        }
        return CheckRequired(component, typeof(T).Name, gameObject, message);
    }

    public static bool GetRequiredComponentInChilden<T>(GameObject gameObject, ref T component, string message = "") where T : Component
    {
        if (gameObject != null)
        {
            component = gameObject.GetComponentInChildren<T>();
        }
        return CheckRequired(component, typeof(T).Name, gameObject, message);
    }

    public static bool GetRequiredChild(GameObject parent, string name, ref GameObject child)
    {
        Transform found = (parent != null) ? FindChild(parent.transform, name) : null;
        if (found != null)
        {
            // child is only written when found, so on a miss it keeps its old value.
            child = found.gameObject;
        }
        return CheckRequired(found, "child '" + name + "'", parent, string.Empty);
    }

    static Transform FindChild(Transform parent, string name)
    {
        foreach (Transform child in parent)
        {
            // Depth first: a child's whole subtree is searched before its next sibling, so the
            // first match in that order wins, not the shallowest one.
            Transform found = (child.name == name) ? child : FindChild(child, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// found is a UnityEngine.Object, so the comparison with null uses Unity's check, which also
    /// treats destroyed objects as missing.
    /// </summary>
    static bool CheckRequired(UnityEngine.Object found, string what, GameObject gameObject, string message)
    {
        if (gameObject != null && found != null)
        {
            return true;
        }
        Debug.LogError("Missing required " + what + " on " + (gameObject != null ? gameObject.name : "null GameObject") + (string.IsNullOrEmpty(message) ? "" : ": " + message));
        return false;
    }

    // A fractional value counts as its whole part plus a chance, equal to the fraction, of one more.
    public static int FuzzyIntToInt(float value)
    {
        int whole = Mathf.FloorToInt(value);
        // 2.3 gives 3 with chance 0.3 and 2 otherwise; -1.5 floors to -2 and gives -1 half the
        // time.
        return (UnityEngine.Random.value < value - whole) ? whole + 1 : whole;
    }

    // A value in [-1, 1]; a larger scalar biases it towards 0.
    public static float GetRandomSignedBias(float scalar)
    {
        // Random.value lies in [0, 1], and a power above 1 pulls it toward 0: with scalar 2, a
        // draw of 0.5 gives 0.25.
        float bias = Mathf.Pow(UnityEngine.Random.value, scalar);
        return (UnityEngine.Random.value < 0.5f) ? -bias : bias;
    }

    public static T GetRandomWeightedOption<T>(Func<T, float> getWeighting) where T : struct, Enum
    {
        T[] options = (T[])Enum.GetValues(typeof(T));
        float totalWeighting = 0f;
        foreach (T option in options)
        {
            totalWeighting += getWeighting(option);
        }

        // Each weight is subtracted from the draw until one covers what is left. With weights 1
        // and 3, a draw of 2 passes the first, leaves 1, and picks the second.
        float random = UnityEngine.Random.Range(0f, totalWeighting);
        foreach (T option in options)
        {
            float weighting = getWeighting(option);
            if (random <= weighting)
            {
                return option;
            }
            random -= weighting;
        }
        // Reached only when rounding leaves the draw above every remaining weight.
        return options[options.Length - 1];
    }

    // Rounds to the given significant figures, with at least the given number of trailing zeroes.
    public static int RoundToSignificantFiguresAndZeroes(float value, int figures, int zeroes)
    {
        if (value == 0f)
        {
            // Zero returns early because Log10(0) is minus infinity.
            return 0;
        }
        int digits = Mathf.FloorToInt(Mathf.Log10(Mathf.Abs(value))) + 1;
        // For 12345 with 2 figures and 1 zero: 5 digits, scale 10^max(3, 1) = 1000, so 12000; for
        // 47: 2 digits, scale 10^max(0, 1) = 10, so 50.
        float scale = Mathf.Pow(10f, Mathf.Max(digits - figures, zeroes));
        return Mathf.RoundToInt(Mathf.Round(value / scale) * scale);
    }

    // The first point where the line from start to end crosses the rect's edge.
    public static bool LineRectIntersect(Vector2 start, Vector2 end, Rect rect, out Vector2 intersection)
    {
        Vector2 dir = end - start;
        Vector2 min = new Vector2(rect.xMin, rect.yMin);
        Vector2 max = new Vector2(rect.xMax, rect.yMax);
        float nearest = float.MaxValue;
        for (int axis = 0; axis < 2; ++axis)
        {
            if (dir[axis] == 0f)
            {
                continue;
            }
            foreach (float edge in new float[] { min[axis], max[axis] })
            {
                // t is where on the segment this edge line is reached, from 0 at start to 1 at
                // end, and other is the other coordinate there, which must lie within the rect's
                // span.
                float t = (edge - start[axis]) / dir[axis];
                float other = start[1 - axis] + dir[1 - axis] * t;
                if (t >= 0f && t <= 1f && t < nearest && other >= min[1 - axis] && other <= max[1 - axis])
                {
                    nearest = t;
                }
            }
        }
        bool intersects = nearest <= 1f;
        // From (0, 0) to (10, 0) through the rect x 2 to 4, y -1 to 1, the edges give t = 0.2 and
        // t = 0.4, so the result is (2, 0); with no crossing the result is end and false.
        intersection = intersects ? start + dir * nearest : end;
        return intersects;
    }
}
