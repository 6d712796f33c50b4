/*
 * Polls screen size and device orientation each frame and publishes them through static properties
 * and events. Start records the initial values, mapping Unknown, FaceUp and FaceDown to Portrait.
 * Update raises OnResolutionChange when width or height differs. It raises OnOrientationChange
 * when a new orientation appears that is neither unknown nor flat. Setting the static isAlive to
 * false halts polling in every instance.
 */
using System;
using UnityEngine;

public class ScreenChangeDetect : MonoBehaviour
{
    public static Vector2 Resolution { get; private set; }

    public static DeviceOrientation Orientation { get; private set; }

    public static event Action<Vector2> OnResolutionChange;
    public static event Action<DeviceOrientation> OnOrientationChange;

    /// <summary>
    /// Static, so one flag controls every instance's Update.
    /// </summary>
    public static bool isAlive = true;

    private void Start()
    {
        Resolution = new Vector2(Screen.width, Screen.height);

        Orientation = Input.deviceOrientation;
        if (Orientation == DeviceOrientation.Unknown || Orientation == DeviceOrientation.FaceUp || Orientation == DeviceOrientation.FaceDown)
            Orientation = DeviceOrientation.Portrait;
    }

    private void Update()
    {
        if (!isAlive)
            return;

        if (Resolution.x != Screen.width || Resolution.y != Screen.height)
        {
            Resolution = new Vector2(Screen.width, Screen.height);
            OnResolutionChange?.Invoke(Resolution);
        }

        DeviceOrientation detectedOrientation = Input.deviceOrientation;
        // Unknown and flat readings are ignored, so the last upright or landscape orientation is
        // kept.
        if (detectedOrientation != DeviceOrientation.Unknown && detectedOrientation != DeviceOrientation.FaceUp && detectedOrientation != DeviceOrientation.FaceDown
            && Orientation != Input.deviceOrientation)
        {
            Orientation = Input.deviceOrientation;
            OnOrientationChange?.Invoke(Orientation);
        }
    }
    
    /// <summary>
    /// Without an argument the stored Orientation is tested, and only the two landscape values
    /// count.
    /// </summary>
    public static bool IsLandscape(DeviceOrientation? orientation = null)
    {
        if (!orientation.HasValue)
            orientation = Orientation;

        return orientation == DeviceOrientation.LandscapeLeft || orientation == DeviceOrientation.LandscapeRight;
    }
}
