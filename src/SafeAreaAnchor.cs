/*
 * Moves a RectTransform up or down once, by an offset derived from the screen's safe-area insets.
 * Start measures the insets and scales them by 1536 over the screen width. Update applies the
 * offset for the chosen alignment at most once, and only if a non-zero inset was found.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class SafeAreaAnchor : MonoBehaviour
{
    public enum Alignment
    {
        TOP,
        BOTTOM
    }

    public Alignment alignment;

    private RectTransform panel;
    private bool safeAreaDetected;
    private bool needUpdate = true;
    private const float kSafeAreaStandardTopOffset = -181.0f;
    private const float kSafeAreaStandardBottomOffset = 181.0f;
    private float safeAreaTopOffset = kSafeAreaStandardTopOffset;
    private float safeAreaBottomOffset = kSafeAreaStandardBottomOffset;

    private void Start()
    {
        panel = GetComponent<RectTransform>();

        Rect safeArea = GetSafeArea();

        float iphoneXSafeAreaTopOffset = safeArea.y;
        float iphoneXSafeAreaBottomOffset = Screen.height - safeArea.y - safeArea.height;

        // For example, a width of 768 with insets of 20 at the top and 34 at the bottom gives a
        // top offset of -68 and a bottom offset of 40.
        if (iphoneXSafeAreaTopOffset != 0 || iphoneXSafeAreaBottomOffset != 0)
        {
            safeAreaDetected = true;

            safeAreaTopOffset = -1f * (1536f / Screen.width * iphoneXSafeAreaBottomOffset);
            safeAreaBottomOffset = 1f * (1536f / Screen.width * iphoneXSafeAreaTopOffset);
        }
    }

    private void Update()
    {
        if (needUpdate)
        {
            if (safeAreaDetected)
            {
                panel.localPosition += new Vector3(0, getOffset(alignment), 0);
                needUpdate = false;
            }
        }
    }

    private float getOffset(Alignment alignment)
    {
        return alignment == Alignment.TOP
            ? safeAreaTopOffset
            : safeAreaBottomOffset;
    }

    /// <summary>
    /// Returns the whole screen, with its origin at zero.
    /// </summary>
    Rect GetSafeArea()
    {
        float x = 0;
        float y = 0;
        float w = Screen.width;
        float h = Screen.height;

        return new Rect(x, y, w, h);
    }
}
