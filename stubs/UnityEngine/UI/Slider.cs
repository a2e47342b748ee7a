// Stand-in for the engine's UI Slider: value kept within minValue..maxValue (whole numbers if asked); a change raises onValueChanged.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        float minimum;
        float maximum = 1f;
        bool whole;
        float current;
        SliderEvent changed = new SliderEvent();

        public SliderEvent onValueChanged
        {
            get { return changed; }
            set { changed = value; }
        }

        public float minValue
        {
            get { return minimum; }
            set
            {
                minimum = value;
                Set(current);
            }
        }

        public float maxValue
        {
            get { return maximum; }
            set
            {
                maximum = value;
                Set(current);
            }
        }

        public bool wholeNumbers
        {
            get { return whole; }
            set
            {
                whole = value;
                Set(current);
            }
        }

        public float value
        {
            get { return whole ? Mathf.Round(current) : current; }
            set { Set(value); }
        }

        public float normalizedValue
        {
            // Bounds count as equal here only when exactly equal; Unity compares them with
            // Mathf.Approximately.
            get { return minimum == maximum ? 0f : Mathf.InverseLerp(minimum, maximum, value); }
            set { this.value = Mathf.Lerp(minimum, maximum, value); }
        }

        void Set(float input)
        {
            float v = Mathf.Clamp(input, minimum, maximum);
            if (whole)
            {
                v = Mathf.Round(v);
            }
            if (v == current)
            {
                return;
            }
            current = v;
            changed.Invoke(v);
        }
    }
}
