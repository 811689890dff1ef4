using UnityEngine;

public static class Vector2Extensions
{
    // Convert from floats to ints, round results.
    public static Vector2Int ToIntVector2(this Vector2 vector2)
    {
        // Indexing the Vector2 by 0 and 1 reads x then y.
        int[] xy = new int[2];

        for (int i = 0; i < 2; i++)
        {
            xy[i] = Mathf.RoundToInt(vector2[i]);
        }
        return new Vector2Int(xy);
    }
}

// Expose Vector2 with integer values.
public struct Vector2Int
{
    public int x;
    public int y;

    /// <summary>
    /// Reads only the first two elements; the array must have at least two.
    /// </summary>
    public Vector2Int(int[] xy)
    {
        x = xy[0];
        y = xy[1];
    }

    public Vector2Int(int _x, int _y)
    {
        x = _x;
        y = _y;
    }
}
