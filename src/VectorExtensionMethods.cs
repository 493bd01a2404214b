/*
 * Return a copy of a vector with one component replaced, as vectors are structs passed by value;
 * (1,2,3).SetY(0) gives (1,0,3).
 */
using UnityEngine;

public static class VectorExtensionMethods
{
    public static Vector2 SetX(this Vector2 vector, float x)
    {
        vector.x = x;
        return vector;
    }

    public static Vector2 SetY(this Vector2 vector, float y)
    {
        vector.y = y;
        return vector;
    }

    public static Vector3 SetY(this Vector3 vector, float y)
    {
        vector.y = y;
        return vector;
    }
}
