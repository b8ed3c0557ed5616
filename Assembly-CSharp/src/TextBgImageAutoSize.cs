/*
 * Sizes this layout group around its Text targets: each gets TextFixedWidth and its preferred
 * height at the padded top-left, and the group takes their joint bounds plus right and bottom
 * padding.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TextBgImageAutoSize : LayoutGroup
{
    public float TextFixedWidth = 100;
    public Text[] Targets = new Text[0];

    public override void CalculateLayoutInputVertical ()
    {

    }

    public override void SetLayoutHorizontal ()
    {
        for (int i = 0; i < Targets.Length; i++) {
            Targets [i].rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, TextFixedWidth);
        }

    }

    public override void SetLayoutVertical ()
    {
        Vector2 min = Vector2.zero;
        Vector2 max = Vector2.zero;
        for (int i = 0; i < Targets.Length; i++) {   
            RectTransform t = Targets [i].rectTransform;
            // Axis 1 is vertical; the preferred height uses the width that SetLayoutHorizontal set
            // earlier in the layout pass.
            t.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, LayoutUtility.GetPreferredSize (t, 1));
            t.anchoredPosition = new Vector2 (padding.left, -padding.top);
            Vector2 temp = t.offsetMin;
            Vector2 temp2 = t.offsetMax;
            if (temp.x < min.x) {
                min.x = temp.x;
            }
            if (temp.y < min.y) {
                min.y = temp.y;
            }
            if (temp2.x > max.x) {
                max.x = temp2.x;
            }
            if (temp2.y > max.y) {
                max.y = temp2.y;
            }
        }
        // The bounds start at zero, so the origin is always included; e.g. offsets from (0,-50) to
        // (110,0) with right and bottom padding 5 give (115, 55).
        rectTransform.sizeDelta = max - min + new Vector2 (padding.right, padding.bottom);
    }
}
