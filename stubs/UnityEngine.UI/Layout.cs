// Stand-in for UnityEngine.UI's HorizontalLayoutGroup and VerticalLayoutGroup (Unity UI package): active children placed in a row/column by size and spacing, from the upper left corner.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class HorizontalOrVerticalLayoutGroup : UIBehaviour
    {
        public float spacing;
        // When set, the group sizes its children on that axis: along the row/column they share
        // the group's length, across it they take the group's size.
        public bool childControlWidth;
        public bool childControlHeight;

        protected abstract bool IsVertical { get; }

        private void LateUpdate()
        {
            // This stub lays out its children every LateUpdate; Unity's group recomputes only
            // after it is marked dirty and rebuilt.
            ApplyLayout();
        }

        // Places the active children now.
        internal void ApplyLayout()
        {
            RectTransform group = (RectTransform)transform;
            List<RectTransform> children = new List<RectTransform>();
            foreach (Transform child in group)
            {
                if (child.gameObject.activeSelf)
                {
                    children.Add((RectTransform)child);
                }
            }
            if (children.Count == 0)
            {
                return;
            }
            bool vertical = IsVertical;
            Vector2 size = group.sizeDelta;
            float left = -group.pivot.x * size.x;
            float top = (1f - group.pivot.y) * size.y;
            bool controlAlong = vertical ? childControlHeight : childControlWidth;
            bool controlAcross = vertical ? childControlWidth : childControlHeight;
            float groupAlong = vertical ? size.y : size.x;
            // Controlled children split the length evenly here, while Unity weighs their minimum,
            // preferred and flexible sizes; this stub also has no padding, child alignment or
            // force-expand.
            float share = (groupAlong - spacing * (children.Count - 1)) / children.Count;
            float offset = 0f;
            foreach (RectTransform child in children)
            {
                Vector2 childSize = child.sizeDelta;
                if (controlAlong || controlAcross)
                {
                    float width = vertical ? (controlAcross ? size.x : childSize.x) : (controlAlong ? share : childSize.x);
                    float height = vertical ? (controlAlong ? share : childSize.y) : (controlAcross ? size.y : childSize.y);
                    childSize = new Vector2(width, height);
                    child.sizeDelta = childSize;
                }
                if (vertical)
                {
                    child.anchoredPosition = new Vector2(left + childSize.x * child.pivot.x, top - offset - childSize.y * (1f - child.pivot.y));
                    offset += childSize.y + spacing;
                }
                else
                {
                    child.anchoredPosition = new Vector2(left + offset + childSize.x * child.pivot.x, top - childSize.y * (1f - child.pivot.y));
                    offset += childSize.x + spacing;
                }
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override bool IsVertical
        {
            get { return false; }
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override bool IsVertical
        {
            get { return true; }
        }
    }
}
