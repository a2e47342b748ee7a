// Stand-in for the engine's ParticleSystem: plays, emits and ages particles on the game clock (rate, lifetime, duration, loop, max count); nothing is drawn or moved.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        // A value of the engine's curve type; only its constant form is used here.
        [Serializable]
        public struct MinMaxCurve
        {
            float value;

            public MinMaxCurve(float constant)
            {
                value = constant;
            }

            public float constant
            {
                get { return value; }
                set { this.value = value; }
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        // Modules are handles: their values live in the system.
        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get { return system.emissionEnabled; }
                set { system.Advance(); system.emissionEnabled = value; }
            }

            public MinMaxCurve rate
            {
                get { return system.emissionRate; }
                set { system.Advance(); system.emissionRate = value; }
            }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem system;

            internal ShapeModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get { return system.shapeEnabled; }
                set { system.shapeEnabled = value; }
            }

            public ParticleSystemShapeType shapeType
            {
                get { return system.shapeType; }
                set { system.shapeType = value; }
            }

            public Mesh mesh
            {
                get { return system.shapeMesh; }
                set { system.shapeMesh = value; }
            }
        }

        public struct EmitParams
        {
            internal bool lifetimeSet;
            float lifetime;

            public Vector3 position { get; set; }

            public Vector3 velocity { get; set; }

            public float startSize { get; set; }

            public float rotation { get; set; }

            public float startLifetime
            {
                get { return lifetime; }
                set { lifetime = value; lifetimeSet = true; }
            }
        }

        float durationValue = 5f;
        bool emissionEnabled = true;
        MinMaxCurve emissionRate = new MinMaxCurve(10f);
        bool shapeEnabled = true;
        ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
        Mesh shapeMesh;

        [NonSerialized] bool awake;
        [NonSerialized] bool playing;
        [NonSerialized] bool emitting;
        [NonSerialized] float playTime;
        [NonSerialized] float lastUpdate;
        [NonSerialized] float emitCarry;
        // When each living particle dies, in game time.
        [NonSerialized] List<float> deaths = new List<float>();

        public float duration
        {
            get { return durationValue; }
        }

        public bool loop { get; set; } = true;

        public bool playOnAwake { get; set; } = true;

        public int maxParticles { get; set; } = 1000;

        public float startLifetime { get; set; } = 5f;

        public float startSpeed { get; set; } = 5f;

        public float gravityModifier { get; set; }

        public float startSize { get; set; } = 1f;

        public Color startColor { get; set; } = Color.white;

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        public ShapeModule shape
        {
            get { return new ShapeModule(this); }
        }

        public bool isPlaying
        {
            get { Advance(); return playing; }
        }

        public int particleCount
        {
            get { Advance(); return deaths.Count; }
        }

        // Brings the system up to the current game time: emits at the emission rate while playing (until the duration
        // ends unless looping) and removes particles whose lifetime is over. A system that plays on awake starts when
        // it is first looked at.
        void Advance()
        {
            float now = Time.time;
            if (!awake)
            {
                awake = true;
                lastUpdate = now;
                playing = emitting = playOnAwake;
            }
            float dt = now - lastUpdate;
            lastUpdate = now;
            if (playing && emitting && dt > 0f)
            {
                float span = loop ? dt : Mathf.Min(dt, durationValue - playTime);
                if (emissionEnabled && span > 0f)
                {
                    emitCarry += emissionRate.constant * span;
                    int n = (int)emitCarry;
                    emitCarry -= n;
                    for (int k = 0; k < n; k++)
                    {
                        AddParticle(now - dt + (k + 0.5f) * span / n + startLifetime);
                    }
                }
                playTime += dt;
                if (loop && durationValue > 0f)
                {
                    playTime %= durationValue;
                }
                else if (!loop && playTime >= durationValue)
                {
                    playTime = durationValue;
                    emitting = false;
                }
            }
            deaths.RemoveAll(t => t <= now);
            if (playing && !emitting && deaths.Count == 0)
            {
                playing = false;
            }
        }

        void AddParticle(float death)
        {
            if (deaths.Count < maxParticles)
            {
                deaths.Add(death);
            }
        }

        IEnumerable<ParticleSystem> Family(bool withChildren)
        {
            yield return this;
            if (withChildren)
            {
                foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
                {
                    if (ps != this)
                    {
                        yield return ps;
                    }
                }
            }
        }

        // Playing a system that already plays changes nothing; otherwise it starts again from the beginning.
        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Family(withChildren))
            {
                ps.Advance();
                if (!ps.playing || !ps.emitting)
                {
                    ps.playing = ps.emitting = true;
                    ps.playTime = 0f;
                    ps.emitCarry = 0f;
                }
            }
        }

        // Stops emitting; particles already out live on until their lifetime ends.
        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Family(withChildren))
            {
                ps.Advance();
                ps.playing = ps.emitting = false;
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Family(withChildren))
            {
                ps.Advance();
                ps.deaths.Clear();
            }
        }

        public void Emit(int count)
        {
            Advance();
            for (int i = 0; i < count; i++)
            {
                AddParticle(Time.time + startLifetime);
            }
        }

        public void Emit(EmitParams emitParams, int count)
        {
            Advance();
            // Only startLifetime takes effect here. Unity also applies the position, velocity,
            // startSize and rotation set in emitParams to the emitted particles, but this stub
            // keeps no per-particle state except when each one dies.
            float lifetime = emitParams.lifetimeSet ? emitParams.startLifetime : startLifetime;
            for (int i = 0; i < count; i++)
            {
                AddParticle(Time.time + lifetime);
            }
        }

        public bool IsAlive(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Family(withChildren))
            {
                ps.Advance();
                if (ps.playing || ps.deaths.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public enum ParticleSystemShapeType
    {
        Sphere = 0,
        Hemisphere = 2,
        Cone = 4,
        Box = 5,
        Mesh = 6,
        Circle = 10,
        MeshRenderer = 13,
        SkinnedMeshRenderer = 14
    }
}
