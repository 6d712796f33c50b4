/*
 * Asset pairing a scene name with a ScreenType.
 */
using UnityEngine;

[CreateAssetMenu()]
public class ScreenSO : ScriptableObject
{
    public string SceneName;
    public ScreenType Type;

    public enum ScreenType
    {
        None,
        Full,
        Part
    }
}
