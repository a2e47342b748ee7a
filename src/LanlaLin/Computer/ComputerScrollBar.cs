using UnityEngine;

namespace LanlaLin.Computer
{
    // Scrolls a page vertically inside a viewport: the up and down buttons move it a step while
    // pressed, and the handle shows the visible part. Page height is the content's rectangle.
    public class ComputerScrollBar : MonoBehaviour
    {
        [SerializeField] private RectTransform _viewport;
        [SerializeField] private RectTransform _handle;
        [SerializeField] private ComputerClickable _upButton;
        [SerializeField] private ComputerClickable _downButton;
        [SerializeField] private float _step = 50f;

        private RectTransform content;
        private float contentTop;
        private float scroll;
        private float range;

        private void Awake()
        {
            _upButton.Pressed += delegate { ScrollTo(scroll - _step); };
            _downButton.Pressed += delegate { ScrollTo(scroll + _step); };
        }

        // The previous page goes back to its top; a null content leaves nothing to scroll.
        public void SetScrollContent(RectTransform newContent)
        {
            ScrollTo(0f);
            content = newContent;
            if (content != null)
            {
                contentTop = content.localPosition.y;
            }
            Rebuild();
        }

        public void Rebuild()
        {
            range = content != null ? Mathf.Max(0f, content.rect.height - _viewport.rect.height) : 0f;
            ScrollTo(scroll);
        }

        private void ScrollTo(float value)
        {
            scroll = Mathf.Clamp(value, 0f, range);
            if (content != null)
            {
                Vector3 p = content.localPosition;
                content.localPosition = new Vector3(p.x, contentTop + scroll, p.z);
            }

            float track = ((RectTransform)transform).rect.height;
            float handleHeight = range > 0f ? track * _viewport.rect.height / (_viewport.rect.height + range) : track;
            _handle.sizeDelta = new Vector2(_handle.sizeDelta.x, handleHeight);
            float offset = range > 0f ? (track - handleHeight) * (0.5f - scroll / range) : 0f;
            _handle.localPosition = new Vector3(_handle.localPosition.x, offset, _handle.localPosition.z);
        }
    }
}
