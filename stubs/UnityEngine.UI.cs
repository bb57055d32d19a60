// Stand-in for Unity's UI package (UnityEngine.UI): plain holders, and a layout rebuild that
// stacks a rect's children vertically. Not Unity.
using System.Linq;
using TMPro;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public bool raycastTarget = true;
    }

    public class LayoutElement : MonoBehaviour
    {
        public bool ignoreLayout;
        public int layoutPriority = 1;
        public float minWidth = -1f, preferredWidth = -1f, flexibleWidth = -1f;
        public float minHeight = -1f, preferredHeight = -1f;
    }

    public class RectMask2D : MonoBehaviour
    {
    }

    public class ContentSizeFitter : MonoBehaviour
    {
    }

    public static class LayoutRebuilder
    {
        private const float Padding = 8f;

        /// <summary>
        /// Each active child gets its height (a set preferred height, else a text's preferred
        /// height at its width, else its own); the rect gets the sum and the padding.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform rect)
        {
            float height = 2 * Padding;
            foreach (RectTransform child in Enumerable.Range(0, rect.childCount).Select(rect.GetChild).OfType<RectTransform>())
            {
                if (!child.gameObject.activeSelf) continue;
                var layout = child.GetComponent<LayoutElement>();
                var text = child.GetComponent<TMP_Text>();
                float h = layout != null && layout.preferredHeight >= 0f && !layout.ignoreLayout ? layout.preferredHeight
                    : text != null ? text.GetPreferredValues(text.text, child.rect.width, 0f).y
                    : child.rect.height;
                SetHeight(child, h);
                height += h;
            }
            SetHeight(rect, height);
        }

        private static void SetHeight(RectTransform rect, float height)
        {
            float stretched = rect.rect.height - rect.sizeDelta.y;
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, height - stretched);
        }
    }
}
