/*
 * Grows this RectTransform's height by the gap between the screen height and the safe area height,
 * minus offset.
 */
using UnityEngine;

public class SafeArea : MonoBehaviour
{
    private RectTransform panel;
    public float offset;

    private void Awake()
    {
        this.panel = GetComponent<RectTransform>();
    }
    void Start()
    {
        float positionChange = Screen.currentResolution.height - Screen.safeArea.height;
        // Example: a height of 2400 with a safe area of 2320 gives 80; with an offset of 20 the
        // height grows by 60.
        if(positionChange != 0)
            this.panel.sizeDelta = new Vector2(this.panel.sizeDelta.x, this.panel.sizeDelta.y + positionChange - this.offset);
    }
}
