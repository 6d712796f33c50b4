/*
 * Holds an array of sprites. It counts as empty only when the array is null, not when its length
 * is zero.
 */
using System;
using UnityEngine;

[Serializable]
public class RouteObject
{
    public Sprite[] sprites;

    public bool IsEmpty()
    {
        return sprites == null;
    }

    public Sprite GetSpriteByIndex(int index)
    {
        return sprites[index];
    }
}
