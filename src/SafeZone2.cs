/*
 * Resizes a chosen RectTransform to the screen's safe-area aspect ratio. The canvas scaler matches
 * height in landscape and width in portrait. Start subscribes to ScreenChangeDetect's static
 * events, and OnDestroy unsubscribes. A resize runs once after the first frame. After that it runs
 * when both a resolution and an orientation change have been seen, or when orientation moves
 * between two landscape sides. Each resize clears both flags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SafeZone2 : MonoBehaviour
{
    private RectTransform canvasRect;
    private CanvasScaler canvasScaler;

    /// <summary>
    /// A single static WaitForEndOfFrame instance is reused by every yield in all instances.
    /// </summary>
    private static readonly YieldInstruction waitFor = new WaitForEndOfFrame();

    public RectTransform transformToResize;

    bool resolutionChanged;
    bool orientationChanged;

    DeviceOrientation currentCanvasOrientation;

    IEnumerator Start()
    {
        canvasRect = GetComponent<RectTransform>();
        canvasScaler = GetComponent<CanvasScaler>();

        ScreenChangeDetect.OnResolutionChange += ResolutionChanged;
        ScreenChangeDetect.OnOrientationChange += OrientationChanged;

        // The first adjustment waits one end of frame after subscribing.
        yield return waitFor;

        StartCoroutine(AdjustTransformSize());
    }

    void OnDestroy()
    {
        ScreenChangeDetect.OnResolutionChange -= ResolutionChanged;
        ScreenChangeDetect.OnOrientationChange -= OrientationChanged;
    }

    void ResolutionChanged(Vector2 screenSize)
    {
        if (transformToResize == null)
            return;

        resolutionChanged = true;

        if (orientationChanged)
        {
            StartCoroutine(AdjustTransformSize());
        }
    }

    void OrientationChanged(DeviceOrientation orientation)
    {
        if (transformToResize == null)
            return;

        orientationChanged = true;

        // A turn from one landscape side to the other resizes at once, without waiting for a
        // resolution change.
        if (resolutionChanged || (ScreenChangeDetect.IsLandscape(currentCanvasOrientation) && ScreenChangeDetect.IsLandscape(orientation)))
        {
            StartCoroutine(AdjustTransformSize());
        }
    }

    IEnumerator AdjustTransformSize()
    {
        resolutionChanged = orientationChanged = false;

        Rect s = Screen.safeArea;
        float safeAspect = s.width / s.height;
        // A zero-size safe area gives 0/0, which is NaN, and the resize is skipped.
        if (float.IsNaN(safeAspect))
        {
            yield break;
        }

        currentCanvasOrientation = ScreenChangeDetect.Orientation;


        if (ScreenChangeDetect.IsLandscape())
        {
            canvasScaler.matchWidthOrHeight = 1;
            // The wait lets the new match value reach canvasRect before its size is read.
            yield return waitFor;

            // For example, a canvas height of 1080 and a 2200 by 1080 safe area give an aspect of
            // about 2.04 and a width of about 2200.
            float targetWidth = canvasRect.rect.height * safeAspect;
            // In LandscapeLeft the transform is pinned to the right edge, and to the left edge
            // otherwise.
            bool leftSafe = (ScreenChangeDetect.Orientation == DeviceOrientation.LandscapeLeft);
            transformToResize.anchorMin = new Vector2(leftSafe ? 1 : 0, 0);
            transformToResize.anchorMax = new Vector2(leftSafe ? 1 : 0, 1);
            transformToResize.pivot = new Vector2(leftSafe ? 1 : 0, 0.5f);

            // With anchors stretched top to bottom, a height delta of 0 fills the full canvas
            // height.
            transformToResize.sizeDelta = new Vector2(targetWidth, 0);
        }
        else
        {
            canvasScaler.matchWidthOrHeight = 0;
            yield return waitFor;

            // For example, a canvas width of 1080 and a 1080 by 2200 safe area give an aspect of
            // about 0.49 and a height of about 2200.
            float targetHeight = canvasRect.rect.width / safeAspect;

            transformToResize.anchorMin = new Vector2(0, 0.5f);
            transformToResize.anchorMax = new Vector2(1, 0.5f);
            transformToResize.pivot = new Vector2(0.5f, 0.5f);

            // With anchors stretched side to side, a width delta of 0 fills the full canvas width.
            transformToResize.sizeDelta = new Vector2(0, targetHeight);
        }
    }

}
