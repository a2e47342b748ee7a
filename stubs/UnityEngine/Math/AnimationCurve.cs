// Stand-in for the engine's AnimationCurve: keys evaluated for real (cubic Hermite with tangents), only the members the game calls.
using System;

namespace UnityEngine
{
    public class AnimationCurve
    {
        private Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public AnimationCurve()
        {
            m_Keys = new Keyframe[0];
        }

        public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;

        public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

        public Keyframe[] keys
        {
            get { return (Keyframe[])m_Keys.Clone(); }
            set
            {
                Keyframe[] copy = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                // Stable sort by time, so keys given in order keep their order.
                int[] order = new int[copy.Length];
                for (int i = 0; i < order.Length; i++)
                {
                    order[i] = i;
                }
                Array.Sort(order, (a, b) =>
                {
                    int c = copy[a].time.CompareTo(copy[b].time);
                    return c != 0 ? c : a.CompareTo(b);
                });
                m_Keys = new Keyframe[copy.Length];
                for (int i = 0; i < order.Length; i++)
                {
                    m_Keys[i] = copy[order[i]];
                }
            }
        }

        public int length { get { return m_Keys.Length; } }

        public Keyframe this[int index] { get { return m_Keys[index]; } }

        public float Evaluate(float time)
        {
            int n = m_Keys.Length;
            if (n == 0)
            {
                return 0f;
            }
            Keyframe first = m_Keys[0];
            Keyframe last = m_Keys[n - 1];
            if (n == 1)
            {
                return first.value;
            }
            float start = first.time;
            float duration = last.time - start;
            if (time < start || time > last.time)
            {
                WrapMode mode = time < start ? preWrapMode : postWrapMode;
                if (duration <= 0f)
                {
                    return time < start ? first.value : last.value;
                }
                if (mode == WrapMode.Loop)
                {
                    time = start + Mathf.Repeat(time - start, duration);
                }
                else if (mode == WrapMode.PingPong)
                {
                    float t = Mathf.Repeat(time - start, duration * 2f);
                    time = start + (t > duration ? duration * 2f - t : t);
                }
                else
                {
                    return time < start ? first.value : last.value;
                }
            }
            for (int i = 0; i < n - 1; i++)
            {
                if (time < m_Keys[i + 1].time)
                {
                    return Hermite(m_Keys[i], m_Keys[i + 1], time);
                }
            }
            return last.value;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(
                new Keyframe(timeStart, valueStart, 0f, tangent),
                new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            return new AnimationCurve(
                new Keyframe(timeStart, valueStart, 0f, 0f),
                new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        private static float Hermite(Keyframe k0, Keyframe k1, float time)
        {
            float dt = k1.time - k0.time;
            if (dt <= 0f || float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }
            float s = (time - k0.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }
    }
}
