// Stand-in for the engine's Gradient: colour and alpha keys blended for real, only the members the game calls.
using System;

namespace UnityEngine
{
    public class Gradient
    {
        private GradientColorKey[] m_ColorKeys;
        private GradientAlphaKey[] m_AlphaKeys;

        // A new gradient is opaque white, as in the engine.
        public Gradient()
        {
            m_ColorKeys = new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
            m_AlphaKeys = new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        }

        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])m_ColorKeys.Clone(); }
            set { m_ColorKeys = SortColorKeys(value); }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
            set { m_AlphaKeys = SortAlphaKeys(value); }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = SortColorKeys(colorKeys);
            m_AlphaKeys = SortAlphaKeys(alphaKeys);
        }

        public Color Evaluate(float time)
        {
            Color color = Color.white;
            int n = m_ColorKeys.Length;
            if (n > 0)
            {
                int i = Segment(n, k => m_ColorKeys[k].time, time);
                if (i < 0)
                {
                    color = m_ColorKeys[0].color;
                }
                else if (i >= n - 1)
                {
                    color = m_ColorKeys[n - 1].color;
                }
                else
                {
                    GradientColorKey a = m_ColorKeys[i];
                    GradientColorKey b = m_ColorKeys[i + 1];
                    color = Color.Lerp(a.color, b.color, Fraction(a.time, b.time, time));
                }
            }
            float alpha = 1f;
            int m = m_AlphaKeys.Length;
            if (m > 0)
            {
                int i = Segment(m, k => m_AlphaKeys[k].time, time);
                if (i < 0)
                {
                    alpha = m_AlphaKeys[0].alpha;
                }
                else if (i >= m - 1)
                {
                    alpha = m_AlphaKeys[m - 1].alpha;
                }
                else
                {
                    GradientAlphaKey a = m_AlphaKeys[i];
                    GradientAlphaKey b = m_AlphaKeys[i + 1];
                    alpha = Mathf.Lerp(a.alpha, b.alpha, Fraction(a.time, b.time, time));
                }
            }
            color.a = alpha;
            return color;
        }

        // Index of the last key at or before time: -1 before the first key, count - 1 at or after the last.
        private static int Segment(int count, Func<int, float> timeOf, float time)
        {
            int index = -1;
            for (int i = 0; i < count; i++)
            {
                if (timeOf(i) <= time)
                {
                    index = i;
                }
            }
            return index;
        }

        private static float Fraction(float start, float end, float time)
        {
            return end > start ? (time - start) / (end - start) : 1f;
        }

        private static GradientColorKey[] SortColorKeys(GradientColorKey[] keys)
        {
            GradientColorKey[] copy = keys == null ? new GradientColorKey[0] : (GradientColorKey[])keys.Clone();
            Array.Sort(copy, (a, b) => a.time.CompareTo(b.time));
            return copy;
        }

        private static GradientAlphaKey[] SortAlphaKeys(GradientAlphaKey[] keys)
        {
            GradientAlphaKey[] copy = keys == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])keys.Clone();
            Array.Sort(copy, (a, b) => a.time.CompareTo(b.time));
            return copy;
        }
    }
}
