// Stand-in for UnityEngine.ParticleSystem: nothing is drawn. The modules keep what the code sets;
// a playing system runs its timeline in the player loop (start delay, duration, loop, bursts and
// rate) and records each particle it emits with the values the main module gives it; with world
// collision its particles meet colliders (rays along their steps) and it sends OnParticleCollision.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemCustomData { Custom1, Custom2 }
    public enum ParticleSystemCustomDataMode { Disabled, Vector, Color }
    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None }
    public enum ParticleSystemRenderSpace { View, World, Local, Facing, Velocity }
    public enum ParticleSystemSortMode { None, Distance, OldestInFront, YoungestInFront }
    public enum ParticleSystemShapeType { Sphere, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, Circle = 10, Edge = 12, Rectangle = 18 }
    public enum ParticleSystemAnimationMode { Grid, Sprites }
    public enum ParticleSystemStopAction { None, Disable, Destroy, Callback }
    public enum ParticleSystemCullingMode { Automatic, PauseAndCatchup, Pause, AlwaysSimulate }
    public enum ParticleSystemRingBufferMode { Disabled, PauseUntilReplaced, LoopUntilReplaced }
    public enum ParticleSystemEmitterVelocityMode { Transform, Rigidbody }
    public enum ParticleSystemCollisionType { Planes, World }
    public enum ParticleSystemCollisionMode { Collision3D, Collision2D }

    [Serializable]
    public struct MinMaxCurve
    {
        public ParticleSystemCurveMode mode;
        public float constantMin, constantMax, curveMultiplier;
        public AnimationCurve curve, curveMin, curveMax;
        public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = constantMax = constant; curveMultiplier = 1f; curve = curveMin = curveMax = null; }
        public MinMaxCurve(float min, float max) { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; curveMultiplier = 1f; curve = curveMin = curveMax = null; }
        public MinMaxCurve(float multiplier, AnimationCurve curve) { mode = ParticleSystemCurveMode.Curve; constantMin = constantMax = multiplier; curveMultiplier = multiplier; this.curve = curve; curveMin = curveMax = null; }
        public float constant { get => constantMax; set { constantMin = constantMax = value; } }
        public float Evaluate(float time) => Evaluate(time, 0.5f);
        public float Evaluate(float time, float lerp)
        {
            switch (mode)
            {
                case ParticleSystemCurveMode.TwoConstants: return Mathf.Lerp(constantMin, constantMax, lerp);
                case ParticleSystemCurveMode.Curve: return curve != null ? curve.Evaluate(time) * curveMultiplier : curveMultiplier;
                // TwoCurves mode ends up here and returns constantMax, so curveMin and curveMax
                // are never read; Unity evaluates both curves and lerps between them.
                default: return constantMax;
            }
        }
        public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
    }

    [Serializable]
    public struct MinMaxGradient
    {
        public ParticleSystemGradientMode mode;
        public Color colorMin, colorMax;
        public Gradient gradient, gradientMin, gradientMax;
        public MinMaxGradient(Color color) { mode = ParticleSystemGradientMode.Color; colorMin = colorMax = color; gradient = gradientMin = gradientMax = null; }
        public MinMaxGradient(Color min, Color max) { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; gradient = gradientMin = gradientMax = null; }
        public MinMaxGradient(Gradient gradient) { mode = ParticleSystemGradientMode.Gradient; colorMin = colorMax = Color.white; this.gradient = gradient; gradientMin = gradientMax = null; }
        public Color color { get => colorMax; set { colorMin = colorMax = value; } }
        /// <summary>
        /// TwoColors, TwoGradients and RandomColor all return colorMax, and the lerp that
        /// AddParticle passes in only serves as the time; Unity picks between the two colors or
        /// gradients.
        /// </summary>
        public Color Evaluate(float time) => mode == ParticleSystemGradientMode.Gradient && gradient != null ? gradient.Evaluate(time) : colorMax;
        public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
    }

    public sealed class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startLifetime { get; set; }
            public float remainingLifetime { get; set; }
            public float startSize { get; set; }
            public Vector3 startSize3D { get; set; }
            public Color32 startColor { get; set; }
            public float rotation { get; set; }
            public Vector3 rotation3D { get; set; }
            public float angularVelocity { get; set; }
            public uint randomSeed { get; set; }
            /// <summary>
            /// Returns the start size and ignores the size-over-lifetime module; Unity applies that
            /// module to the particle's age.
            /// </summary>
            public float GetCurrentSize(ParticleSystem system) => startSize;
            /// <summary>
            /// Returns the start color and ignores the color-over-lifetime module, unlike Unity.
            /// </summary>
            public Color32 GetCurrentColor(ParticleSystem system) => startColor;
        }

        public struct EmitParams
        {
            internal bool m_Position, m_Velocity, m_Lifetime, m_Size, m_Size3D, m_Color, m_Rotation, m_Rotation3D;
            Vector3 m_Pos, m_Vel, m_S3, m_R3; float m_Life, m_SizeV, m_Rot; Color32 m_Col;
            public Vector3 position { get => m_Pos; set { m_Pos = value; m_Position = true; } }
            public Vector3 velocity { get => m_Vel; set { m_Vel = value; m_Velocity = true; } }
            public float startLifetime { get => m_Life; set { m_Life = value; m_Lifetime = true; } }
            public float startSize { get => m_SizeV; set { m_SizeV = value; m_Size = true; } }
            public Vector3 startSize3D { get => m_S3; set { m_S3 = value; m_Size3D = true; } }
            public Color32 startColor { get => m_Col; set { m_Col = value; m_Color = true; } }
            public float rotation { get => m_Rot; set { m_Rot = value; m_Rotation = true; } }
            public Vector3 rotation3D { get => m_R3; set { m_R3 = value; m_Rotation3D = true; } }
            public bool applyShapeToPosition { get; set; }
            public uint randomSeed { get; set; }
            public float angularVelocity { get; set; }
            public void ResetPosition() => m_Position = false;
            public void ResetStartColor() => m_Color = false;
        }

        [Serializable]
        public struct Burst
        {
            public float time { get; set; }
            public MinMaxCurve count { get; set; }
            public short minCount { get => (short)count.constantMin; set => count = new MinMaxCurve(value, maxCount); }
            public short maxCount { get => (short)count.constantMax; set => count = new MinMaxCurve(minCount, value); }
            public int cycleCount { get; set; }
            public float repeatInterval { get; set; }
            public float probability { get; set; }
            public Burst(float time, short count) : this(time, new MinMaxCurve(count)) { }
            public Burst(float time, short minCount, short maxCount) : this(time, new MinMaxCurve(minCount, maxCount)) { }
            public Burst(float time, MinMaxCurve count) { this.time = time; this.count = count; cycleCount = 1; repeatInterval = 0.01f; probability = 1f; }
        }

        // ---- main module data ----
        internal float m_Duration = 5f, m_SimulationSpeed = 1f, m_StartSizeX = 1f, m_StartSizeY = 1f, m_StartSizeZ = 1f;
        internal bool m_Loop = true, m_PlayOnAwake = true, m_StartSize3D, m_Prewarm, m_UseUnscaledTime;
        internal MinMaxCurve m_StartDelay = 0f, m_StartLifetime = 5f, m_StartSpeed = 5f, m_StartSize = 1f, m_StartRotation = 0f, m_GravityModifier = 0f;
        internal MinMaxGradient m_StartColor = Color.white;
        internal int m_MaxParticles = 1000;
        internal ParticleSystemSimulationSpace m_SimulationSpace;
        internal ParticleSystemScalingMode m_ScalingMode = ParticleSystemScalingMode.Local;
        internal ParticleSystemStopAction m_StopAction;
        internal ParticleSystemCullingMode m_CullingMode;
        internal Transform m_CustomSimulationSpace;
        // ---- other modules ----
        internal bool m_EmissionEnabled = true;
        internal MinMaxCurve m_RateOverTime = 10f, m_RateOverDistance = 0f;
        internal List<Burst> m_Bursts = new List<Burst>();
        internal bool m_CustomDataEnabled;
        internal MinMaxGradient m_Custom1 = Color.white, m_Custom2 = Color.white;
        internal ParticleSystemCustomDataMode m_Custom1Mode, m_Custom2Mode;
        internal bool m_SheetEnabled;
        internal ParticleSystemAnimationMode m_SheetMode;
        internal List<Sprite> m_SheetSprites = new List<Sprite>();
        internal int m_TilesX = 1, m_TilesY = 1;
        internal Dictionary<string, bool> m_Enabled = new Dictionary<string, bool>();
        internal Dictionary<string, object> m_Values = new Dictionary<string, object>();

        // ---- state ----
        [NonSerialized] List<Particle> m_Particles = new List<Particle>();
        [NonSerialized] List<Particle> m_Emitted = new List<Particle>();
        [NonSerialized] bool m_Playing, m_Emitting, m_Paused, m_WasActive;
        [NonSerialized] float m_Time, m_RateAccumulator;
        [NonSerialized] int m_NextBurst;

        static readonly List<ParticleSystem> s_Systems = new List<ParticleSystem>();
        static ParticleSystem() { Engine.LateFrame += SimulateAll; Engine.Resetting += () => s_Systems.Clear(); }
        public ParticleSystem() { s_Systems.Add(this); }

        /// <summary>Every particle this system has emitted since it was created or last cleared.</summary>
        public IReadOnlyList<Particle> Emitted => m_Emitted;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public CustomDataModule customData => new CustomDataModule(this);
        public TextureSheetAnimationModule textureSheetAnimation => new TextureSheetAnimationModule(this);
        public ShapeModule shape => new ShapeModule(this, "shape");
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this, "colorOverLifetime");
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this, "sizeOverLifetime");
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this, "velocityOverLifetime");
        public RotationOverLifetimeModule rotationOverLifetime => new RotationOverLifetimeModule(this, "rotationOverLifetime");
        public NoiseModule noise => new NoiseModule(this, "noise");
        public CollisionModule collision => new CollisionModule(this, "collision");
        public TrailModule trails => new TrailModule(this, "trails");
        public LightsModule lights => new LightsModule(this, "lights");
        public SubEmittersModule subEmitters => new SubEmittersModule(this, "subEmitters");
        public ForceOverLifetimeModule forceOverLifetime => new ForceOverLifetimeModule(this, "forceOverLifetime");
        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime => new LimitVelocityOverLifetimeModule(this, "limitVelocityOverLifetime");
        public InheritVelocityModule inheritVelocity => new InheritVelocityModule(this, "inheritVelocity");
        public TriggerModule trigger => new TriggerModule(this, "trigger");

        public bool isPlaying => m_Playing && !m_Paused;
        public bool isEmitting => m_Playing && m_Emitting && !m_Paused;
        public bool isStopped => !m_Playing;
        public bool isPaused => m_Paused;
        public int particleCount => m_Particles.Count;
        public float time { get => m_Time; set => m_Time = value; }
        public uint randomSeed { get; set; }
        public bool useAutoRandomSeed { get; set; } = true;
        public float duration => m_Duration;
        public bool loop => m_Loop;
        public float startLifetime { get => m_StartLifetime.constant; set => m_StartLifetime = value; }
        public float startSize { get => m_StartSize.constant; set => m_StartSize = value; }
        public float startSpeed { get => m_StartSpeed.constant; set => m_StartSpeed = value; }
        public Color startColor { get => m_StartColor.color; set => m_StartColor = value; }
        public float startDelay { get => m_StartDelay.constant; set => m_StartDelay = value; }
        public float playbackSpeed { get => m_SimulationSpeed; set => m_SimulationSpeed = value; }
        public float emissionRate { get => m_RateOverTime.constant; set => m_RateOverTime = value; }
        public bool enableEmission { get => m_EmissionEnabled; set => m_EmissionEnabled = value; }

        IEnumerable<ParticleSystem> Systems(bool withChildren)
            => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            foreach (var ps in Systems(withChildren))
            {
                if (ps.m_Paused) { ps.m_Paused = false; continue; }
                if (!ps.m_Playing || !ps.m_Emitting) { ps.m_Time = 0; ps.m_NextBurst = 0; ps.m_RateAccumulator = 0; }
                ps.m_Playing = true; ps.m_Emitting = true;
            }
        }
        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var ps in Systems(withChildren))
            {
                ps.m_Emitting = false; ps.m_Paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.m_Particles.Clear();
                if (ps.m_Particles.Count == 0) ps.m_Playing = false;
            }
        }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { foreach (var ps in Systems(withChildren)) if (ps.m_Playing) ps.m_Paused = true; }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { foreach (var ps in Systems(withChildren)) { ps.m_Particles.Clear(); ps.m_Emitted.Clear(); } }
        public bool IsAlive() => IsAlive(true);
        public bool IsAlive(bool withChildren) => Systems(withChildren).Any(ps => ps.m_Playing || ps.m_Particles.Count > 0);
        public void Simulate(float t) => Simulate(t, true, true);
        public void Simulate(float t, bool withChildren) => Simulate(t, withChildren, true);
        public void Simulate(float t, bool withChildren, bool restart) => Simulate(t, withChildren, restart, true);
        public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep)
        {
            foreach (var ps in Systems(withChildren))
            {
                if (restart) { ps.m_Particles.Clear(); ps.m_Time = 0; ps.m_NextBurst = 0; }
                ps.m_Playing = true; ps.m_Emitting = true;
                ps.Step(t);
                ps.m_Paused = true;
            }
        }

        public void Emit(int count)
        {
            for (int i = 0; i < count; i++) AddParticle(default, false);
        }
        public void Emit(EmitParams emitParams, int count)
        {
            for (int i = 0; i < count; i++) AddParticle(emitParams, true);
        }
        public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color)
        {
            var p = new EmitParams { position = position, velocity = velocity, startSize = size, startLifetime = lifetime, startColor = color };
            AddParticle(p, true);
        }

        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, m_Particles.Count);
            for (int i = 0; i < n; i++) particles[i] = m_Particles[i];
            return n;
        }
        public int GetParticles(Particle[] particles, int size) => GetParticles(particles.Length > size ? particles.Take(size).ToArray() : particles);
        public void SetParticles(Particle[] particles) => SetParticles(particles, particles.Length);
        public void SetParticles(Particle[] particles, int size)
        {
            m_Particles.Clear();
            for (int i = 0; i < size && i < particles.Length; i++) if (particles[i].remainingLifetime > 0) m_Particles.Add(particles[i]);
        }
        /// <summary>
        /// Does nothing; Unity emits from the sub-emitter at that index.
        /// </summary>
        public void TriggerSubEmitter(int subEmitterIndex) { }

        void AddParticle(EmitParams e, bool useParams)
        {
            if (m_Particles.Count >= m_MaxParticles) return;
            float lerp = Random.value;
            // The shape module is never read: particles without a set position start at the
            // transform (World space) or at the origin (Local and Custom), and they move along
            // Vector3.forward. Unity places and aims each particle by its shape, and in Custom
            // space it uses customSimulationSpace.
            var p = new Particle
            {
                position = useParams && e.m_Position ? e.position : (m_SimulationSpace == ParticleSystemSimulationSpace.World ? transform.position : Vector3.zero),
                velocity = useParams && e.m_Velocity ? e.velocity : Vector3.forward * m_StartSpeed.Evaluate(0, lerp),
                startLifetime = useParams && e.m_Lifetime ? e.startLifetime : m_StartLifetime.Evaluate(0, lerp),
                startSize = useParams && e.m_Size ? e.startSize : (m_StartSize3D ? m_StartSizeX : m_StartSize.Evaluate(0, lerp)),
                startSize3D = useParams && e.m_Size3D ? e.startSize3D : (m_StartSize3D ? new Vector3(m_StartSizeX, m_StartSizeY, m_StartSizeZ) : Vector3.one * m_StartSize.Evaluate(0, lerp)),
                startColor = useParams && e.m_Color ? e.startColor : (Color32)m_StartColor.Evaluate(lerp),
                rotation = useParams && e.m_Rotation ? e.rotation : m_StartRotation.Evaluate(0, lerp) * Mathf.Rad2Deg,
                rotation3D = useParams && e.m_Rotation3D ? e.rotation3D : Vector3.zero,
                randomSeed = useParams ? e.randomSeed : 0,
            };
            p.remainingLifetime = p.startLifetime;
            m_Particles.Add(p);
            m_Emitted.Add(p);
            if (!m_Playing) { m_Playing = true; m_Emitting = false; }
        }

        static void SimulateAll()
        {
            foreach (var ps in s_Systems.ToArray())
            {
                if (!Object.IsAlive(ps)) { s_Systems.Remove(ps); continue; }
                bool active = ps.gameObject != null && ps.gameObject.activeInHierarchy;
                if (active && !ps.m_WasActive && ps.m_PlayOnAwake) { ps.m_Particles.Clear(); ps.m_Playing = false; ps.Play(false); }
                if (!active && ps.m_WasActive) { ps.m_Playing = false; ps.m_Emitting = false; ps.m_Particles.Clear(); }
                ps.m_WasActive = active;
                if (!active || !ps.m_Playing || ps.m_Paused) continue;
                ps.Step((ps.m_UseUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * ps.m_SimulationSpeed);
            }
        }

        void Step(float dt)
        {
            float before = m_Time;
            m_Time += dt;
            // Only the World collision type does anything here, and always through 3D
            // Physics.Raycast; Planes collide with nothing, and Collision2D mode is not honoured,
            // unlike Unity.
            var world = collision.enabled && collision.type == ParticleSystemCollisionType.World;
            bool localSpace = m_SimulationSpace == ParticleSystemSimulationSpace.Local;
            var hits = world ? new Dictionary<GameObject, List<ParticleCollisionEvent>>() : null;
            for (int i = m_Particles.Count - 1; i >= 0; i--)
            {
                // Each particle moves in a straight line at its own velocity: gravityModifier,
                // noise, and the force, velocity, limit and rotation over-lifetime modules are not
                // applied here, as they are in Unity.
                var p = m_Particles[i];
                p.remainingLifetime -= dt;
                // With world collision a particle's step that meets a collider stops there: it dies, or
                // bounces back along the surface's normal, and the collision is reported.
                Vector3 step = world ? (localSpace ? transform.TransformDirection(p.velocity) : p.velocity) * dt : Vector3.zero;
                if (step.sqrMagnitude > 0 && Physics.Raycast(localSpace ? transform.TransformPoint(p.position) : p.position, step, out var hit, step.magnitude, collision.collidesWith))
                {
                    if (!hits.TryGetValue(hit.collider.gameObject, out var list)) hits[hit.collider.gameObject] = list = new List<ParticleCollisionEvent>();
                    list.Add(new ParticleCollisionEvent { intersection = hit.point, normal = hit.normal, velocity = step / dt, colliderComponent = hit.collider });
                    // A lifetimeLoss below 1 takes no lifetime, and the bounce is a full
                    // reflection with no dampen or bounce factor; Unity removes that fraction of
                    // the start lifetime and scales the bounce.
                    if (collision.lifetimeLoss >= 1f) p.remainingLifetime = 0;
                    else p.velocity = Vector3.Reflect(p.velocity, localSpace ? transform.InverseTransformDirection(hit.normal) : hit.normal);
                }
                else p.position += p.velocity * dt;
                if (p.remainingLifetime <= 0) m_Particles.RemoveAt(i); else m_Particles[i] = p;
            }
            if (world) foreach (var (other, events) in hits)
            {
                ParticlePhysicsExtensions.SetCollisionEvents(this, other, events);
                if (!collision.sendCollisionMessages) continue;
                gameObject.SendMessage("OnParticleCollision", other, SendMessageOptions.DontRequireReceiver);
                other.SendMessage("OnParticleCollision", gameObject, SendMessageOptions.DontRequireReceiver);
            }
            if (m_Emitting)
            {
                // Only the constant (constantMax) is used, so a TwoConstants or curve start delay
                // is not randomised or evaluated as Unity does; prewarm is also never read.
                float delay = m_StartDelay.constant;
                float local = m_Time - delay, prev = before - delay;
                if (local >= 0)
                {
                    if (m_EmissionEnabled)
                    {
                        var bursts = m_Bursts.OrderBy(b => b.time).ToList();
                        float cycleStart = m_Loop && m_Duration > 0 ? Mathf.Floor(Mathf.Max(0, prev) / m_Duration) * m_Duration : 0;
                        while (m_NextBurst < bursts.Count && bursts[m_NextBurst].time + cycleStart <= local + 1E-6f)
                        {
                            // A burst fires once per cycle: cycleCount, repeatInterval and
                            // probability are ignored, so every burst always fires and never
                            // repeats within a cycle, unlike Unity.
                            int n = Mathf.RoundToInt(bursts[m_NextBurst].count.Evaluate(0, Random.value));
                            for (int k = 0; k < n; k++) AddParticle(default, false);
                            m_NextBurst++;
                        }
                        // Only rateOverTime's constant is used, so rate curves and TwoConstants
                        // ranges are not evaluated; rateOverDistance never emits anything, unlike
                        // Unity.
                        m_RateAccumulator += m_RateOverTime.constant * Mathf.Min(dt, local);
                        while (m_RateAccumulator >= 1f) { AddParticle(default, false); m_RateAccumulator -= 1f; }
                    }
                    if (local >= m_Duration)
                    {
                        if (m_Loop) { m_NextBurst = 0; m_Time -= m_Duration; }
                        else m_Emitting = false;
                    }
                }
            }
            if (!m_Emitting && m_Particles.Count == 0)
            {
                m_Playing = false;
                if (m_StopAction == ParticleSystemStopAction.Destroy) Object.Destroy(gameObject);
                else if (m_StopAction == ParticleSystemStopAction.Disable) gameObject.SetActive(false);
                else if (m_StopAction == ParticleSystemStopAction.Callback) gameObject.SendMessage("OnParticleSystemStopped", SendMessageOptions.DontRequireReceiver);
            }
        }

        public struct MainModule
        {
            readonly ParticleSystem s;
            internal MainModule(ParticleSystem s) { this.s = s; }
            public float duration { get => s.m_Duration; set => s.m_Duration = value; }
            public bool loop { get => s.m_Loop; set => s.m_Loop = value; }
            public bool prewarm { get => s.m_Prewarm; set => s.m_Prewarm = value; }
            public bool playOnAwake { get => s.m_PlayOnAwake; set => s.m_PlayOnAwake = value; }
            public MinMaxCurve startDelay { get => s.m_StartDelay; set => s.m_StartDelay = value; }
            public float startDelayMultiplier { get => s.m_StartDelay.constant; set => s.m_StartDelay = value; }
            public MinMaxCurve startLifetime { get => s.m_StartLifetime; set => s.m_StartLifetime = value; }
            public float startLifetimeMultiplier { get => s.m_StartLifetime.constant; set => s.m_StartLifetime = value; }
            public MinMaxCurve startSpeed { get => s.m_StartSpeed; set => s.m_StartSpeed = value; }
            public float startSpeedMultiplier { get => s.m_StartSpeed.constant; set => s.m_StartSpeed = value; }
            public bool startSize3D { get => s.m_StartSize3D; set => s.m_StartSize3D = value; }
            public MinMaxCurve startSize { get => s.m_StartSize; set { s.m_StartSize = value; s.m_StartSizeX = value.constant; } }
            public float startSizeMultiplier { get => s.m_StartSizeX; set { s.m_StartSizeX = value; s.m_StartSize = value; } }
            /// <summary>
            /// Only the curve's constant is stored, so a curve or range set on startSizeX,
            /// startSizeY or startSizeZ reads back as a plain constant; Unity keeps the whole
            /// curve.
            /// </summary>
            public MinMaxCurve startSizeX { get => s.m_StartSizeX; set => s.m_StartSizeX = value.constant; }
            public MinMaxCurve startSizeY { get => s.m_StartSizeY; set => s.m_StartSizeY = value.constant; }
            public MinMaxCurve startSizeZ { get => s.m_StartSizeZ; set => s.m_StartSizeZ = value.constant; }
            public float startSizeXMultiplier { get => s.m_StartSizeX; set { s.m_StartSizeX = value; if (!s.m_StartSize3D) s.m_StartSize = value; } }
            public float startSizeYMultiplier { get => s.m_StartSizeY; set => s.m_StartSizeY = value; }
            public float startSizeZMultiplier { get => s.m_StartSizeZ; set => s.m_StartSizeZ = value; }
            public MinMaxCurve startRotation { get => s.m_StartRotation; set => s.m_StartRotation = value; }
            public float startRotationMultiplier { get => s.m_StartRotation.constant; set => s.m_StartRotation = value; }
            public MinMaxCurve startRotationZ { get => s.m_StartRotation; set => s.m_StartRotation = value; }
            public float startRotationZMultiplier { get => s.m_StartRotation.constant; set => s.m_StartRotation = value; }
            /// <summary>
            /// The value lives only in this module copy, and every main access builds a new one, so
            /// a value set here reads back false and affects nothing; Unity stores it on the
            /// system.
            /// </summary>
            public bool startRotation3D { get; set; }
            public MinMaxGradient startColor { get => s.m_StartColor; set => s.m_StartColor = value; }
            public MinMaxCurve gravityModifier { get => s.m_GravityModifier; set => s.m_GravityModifier = value; }
            public float gravityModifierMultiplier { get => s.m_GravityModifier.constant; set => s.m_GravityModifier = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => s.m_SimulationSpace; set => s.m_SimulationSpace = value; }
            public Transform customSimulationSpace { get => s.m_CustomSimulationSpace; set => s.m_CustomSimulationSpace = value; }
            public float simulationSpeed { get => s.m_SimulationSpeed; set => s.m_SimulationSpeed = value; }
            public bool useUnscaledTime { get => s.m_UseUnscaledTime; set => s.m_UseUnscaledTime = value; }
            public ParticleSystemScalingMode scalingMode { get => s.m_ScalingMode; set => s.m_ScalingMode = value; }
            public int maxParticles { get => s.m_MaxParticles; set => s.m_MaxParticles = value; }
            public ParticleSystemStopAction stopAction { get => s.m_StopAction; set => s.m_StopAction = value; }
            public ParticleSystemCullingMode cullingMode { get => s.m_CullingMode; set => s.m_CullingMode = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem s;
            internal EmissionModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.m_EmissionEnabled; set => s.m_EmissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => s.m_RateOverTime; set => s.m_RateOverTime = value; }
            public float rateOverTimeMultiplier { get => s.m_RateOverTime.constant; set => s.m_RateOverTime = value; }
            public MinMaxCurve rateOverDistance { get => s.m_RateOverDistance; set => s.m_RateOverDistance = value; }
            public float rateOverDistanceMultiplier { get => s.m_RateOverDistance.constant; set => s.m_RateOverDistance = value; }
            public MinMaxCurve rate { get => s.m_RateOverTime; set => s.m_RateOverTime = value; }
            public int burstCount { get => s.m_Bursts.Count; set { while (s.m_Bursts.Count > value) s.m_Bursts.RemoveAt(s.m_Bursts.Count - 1); while (s.m_Bursts.Count < value) s.m_Bursts.Add(new Burst(0, 30)); } }
            public void SetBursts(Burst[] bursts) { s.m_Bursts = new List<Burst>(bursts); }
            public void SetBursts(Burst[] bursts, int size) { s.m_Bursts = new List<Burst>(bursts.Take(size)); }
            public int GetBursts(Burst[] bursts) { int n = Math.Min(bursts.Length, s.m_Bursts.Count); for (int i = 0; i < n; i++) bursts[i] = s.m_Bursts[i]; return n; }
            public void SetBurst(int index, Burst burst) => s.m_Bursts[index] = burst;
            public Burst GetBurst(int index) => s.m_Bursts[index];
        }

        public struct CustomDataModule
        {
            readonly ParticleSystem s;
            internal CustomDataModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.m_CustomDataEnabled; set => s.m_CustomDataEnabled = value; }
            public void SetMode(ParticleSystemCustomData stream, ParticleSystemCustomDataMode mode) { if (stream == ParticleSystemCustomData.Custom1) s.m_Custom1Mode = mode; else s.m_Custom2Mode = mode; }
            public ParticleSystemCustomDataMode GetMode(ParticleSystemCustomData stream) => stream == ParticleSystemCustomData.Custom1 ? s.m_Custom1Mode : s.m_Custom2Mode;
            public void SetColor(ParticleSystemCustomData stream, MinMaxGradient gradient)
            {
                if (stream == ParticleSystemCustomData.Custom1) { s.m_Custom1 = gradient; s.m_Custom1Mode = ParticleSystemCustomDataMode.Color; }
                else { s.m_Custom2 = gradient; s.m_Custom2Mode = ParticleSystemCustomDataMode.Color; }
            }
            public MinMaxGradient GetColor(ParticleSystemCustomData stream) => stream == ParticleSystemCustomData.Custom1 ? s.m_Custom1 : s.m_Custom2;
            /// <summary>
            /// This and SetVector do nothing, so vector custom data is not kept, unlike Unity.
            /// </summary>
            public void SetVectorComponentCount(ParticleSystemCustomData stream, int count) { }
            public void SetVector(ParticleSystemCustomData stream, int component, MinMaxCurve curve) { }
        }

        public struct TextureSheetAnimationModule
        {
            readonly ParticleSystem s;
            internal TextureSheetAnimationModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.m_SheetEnabled; set => s.m_SheetEnabled = value; }
            public ParticleSystemAnimationMode mode { get => s.m_SheetMode; set => s.m_SheetMode = value; }
            public int numTilesX { get => s.m_TilesX; set => s.m_TilesX = value; }
            public int numTilesY { get => s.m_TilesY; set => s.m_TilesY = value; }
            public int spriteCount => s.m_SheetSprites.Count;
            public void AddSprite(Sprite sprite) => s.m_SheetSprites.Add(sprite);
            public void RemoveSprite(int index) => s.m_SheetSprites.RemoveAt(index);
            public Sprite GetSprite(int index) => s.m_SheetSprites[index];
            public void SetSprite(int index, Sprite sprite)
            {
                while (s.m_SheetSprites.Count <= index) s.m_SheetSprites.Add(null);
                s.m_SheetSprites[index] = sprite;
            }
        }

        /// <summary>The modules that nothing here reads: each keeps its enabled flag and values.</summary>
        public class Module
        {
            protected readonly ParticleSystem s; readonly string k;
            internal Module(ParticleSystem s, string key) { this.s = s; k = key; }
            public bool enabled { get => s.m_Enabled.TryGetValue(k, out var e) && e; set => s.m_Enabled[k] = value; }
            protected T Get<T>(string n, T d) => s.m_Values.TryGetValue(k + "." + n, out var v) && v is T t ? t : d;
            protected void Set<T>(string n, T v) => s.m_Values[k + "." + n] = v;
        }
        public class ShapeModule : Module
        {
            internal ShapeModule(ParticleSystem s, string k) : base(s, k) { }
            public ParticleSystemShapeType shapeType { get => Get("shapeType", ParticleSystemShapeType.Cone); set => Set("shapeType", value); }
            public float radius { get => Get("radius", 1f); set => Set("radius", value); }
            public float angle { get => Get("angle", 25f); set => Set("angle", value); }
            public float arc { get => Get("arc", 360f); set => Set("arc", value); }
            public Vector3 position { get => Get("position", Vector3.zero); set => Set("position", value); }
            public Vector3 rotation { get => Get("rotation", Vector3.zero); set => Set("rotation", value); }
            public Vector3 scale { get => Get("scale", Vector3.one); set => Set("scale", value); }
            public Mesh mesh { get => Get<Mesh>("mesh", null); set => Set("mesh", value); }
            public MeshRenderer meshRenderer { get => Get<MeshRenderer>("meshRenderer", null); set => Set("meshRenderer", value); }
            public SkinnedMeshRenderer skinnedMeshRenderer { get => Get<SkinnedMeshRenderer>("skinnedMeshRenderer", null); set => Set("skinnedMeshRenderer", value); }
            public Sprite sprite { get => Get<Sprite>("sprite", null); set => Set("sprite", value); }
            public float radiusThickness { get => Get("radiusThickness", 1f); set => Set("radiusThickness", value); }
            public Vector3 boxThickness { get => Get("boxThickness", Vector3.zero); set => Set("boxThickness", value); }
        }
        public class ColorOverLifetimeModule : Module { internal ColorOverLifetimeModule(ParticleSystem s, string k) : base(s, k) { } public MinMaxGradient color { get => Get("color", new MinMaxGradient(Color.white)); set => Set("color", value); } }
        public class SizeOverLifetimeModule : Module { internal SizeOverLifetimeModule(ParticleSystem s, string k) : base(s, k) { } public MinMaxCurve size { get => Get("size", new MinMaxCurve(1f)); set => Set("size", value); } public float sizeMultiplier { get => size.constant; set => size = value; } public bool separateAxes { get => Get("separateAxes", false); set => Set("separateAxes", value); } }
        public class VelocityOverLifetimeModule : Module
        {
            internal VelocityOverLifetimeModule(ParticleSystem s, string k) : base(s, k) { }
            public MinMaxCurve x { get => Get("x", new MinMaxCurve(0f)); set => Set("x", value); }
            public MinMaxCurve y { get => Get("y", new MinMaxCurve(0f)); set => Set("y", value); }
            public MinMaxCurve z { get => Get("z", new MinMaxCurve(0f)); set => Set("z", value); }
            public float speedModifierMultiplier { get => Get("speedModifierMultiplier", 1f); set => Set("speedModifierMultiplier", value); }
            public ParticleSystemSimulationSpace space { get => Get("space", ParticleSystemSimulationSpace.Local); set => Set("space", value); }
        }
        public class RotationOverLifetimeModule : Module { internal RotationOverLifetimeModule(ParticleSystem s, string k) : base(s, k) { } public MinMaxCurve z { get => Get("z", new MinMaxCurve(0f)); set => Set("z", value); } }
        public class NoiseModule : Module { internal NoiseModule(ParticleSystem s, string k) : base(s, k) { } public MinMaxCurve strength { get => Get("strength", new MinMaxCurve(1f)); set => Set("strength", value); } public float frequency { get => Get("frequency", 0.5f); set => Set("frequency", value); } public float strengthMultiplier { get => strength.constant; set => strength = value; } }
        public class CollisionModule : Module
        {
            internal CollisionModule(ParticleSystem s, string k) : base(s, k) { }
            public ParticleSystemCollisionType type { get => Get("type", ParticleSystemCollisionType.Planes); set => Set("type", value); }
            public ParticleSystemCollisionMode mode { get => Get("mode", ParticleSystemCollisionMode.Collision3D); set => Set("mode", value); }
            public bool sendCollisionMessages { get => Get("sendCollisionMessages", false); set => Set("sendCollisionMessages", value); }
            public LayerMask collidesWith { get => Get("collidesWith", (LayerMask)(-1)); set => Set("collidesWith", value); }
            public float lifetimeLoss { get => Get("lifetimeLoss", 0f); set => Set("lifetimeLoss", value); }
        }
        public class TrailModule : Module { internal TrailModule(ParticleSystem s, string k) : base(s, k) { } public float ratio { get => Get("ratio", 1f); set => Set("ratio", value); } public MinMaxCurve lifetime { get => Get("lifetime", new MinMaxCurve(1f)); set => Set("lifetime", value); } }
        public class LightsModule : Module { internal LightsModule(ParticleSystem s, string k) : base(s, k) { } public Light light { get => Get<Light>("light", null); set => Set("light", value); } public float intensityMultiplier { get => Get("intensityMultiplier", 1f); set => Set("intensityMultiplier", value); } public float rangeMultiplier { get => Get("rangeMultiplier", 1f); set => Set("rangeMultiplier", value); } }
        public class SubEmittersModule : Module { internal SubEmittersModule(ParticleSystem s, string k) : base(s, k) { } public int subEmittersCount => 0; public ParticleSystem GetSubEmitterSystem(int index) => null; }
        public class ForceOverLifetimeModule : Module { internal ForceOverLifetimeModule(ParticleSystem s, string k) : base(s, k) { } public MinMaxCurve x { get => Get("x", new MinMaxCurve(0f)); set => Set("x", value); } public MinMaxCurve y { get => Get("y", new MinMaxCurve(0f)); set => Set("y", value); } public MinMaxCurve z { get => Get("z", new MinMaxCurve(0f)); set => Set("z", value); } }
        public class LimitVelocityOverLifetimeModule : Module { internal LimitVelocityOverLifetimeModule(ParticleSystem s, string k) : base(s, k) { } public float dampen { get => Get("dampen", 0f); set => Set("dampen", value); } }
        public class InheritVelocityModule : Module { internal InheritVelocityModule(ParticleSystem s, string k) : base(s, k) { } }
        public class TriggerModule : Module { internal TriggerModule(ParticleSystem s, string k) : base(s, k) { } }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public Vector3 pivot { get; set; }
        public float sortingFudge { get; set; }
        public ParticleSystemRenderMode renderMode { get; set; }
        public ParticleSystemRenderSpace alignment { get; set; }
        public ParticleSystemSortMode sortMode { get; set; }
        public float minParticleSize { get; set; }
        public float maxParticleSize { get; set; } = 0.5f;
        public float lengthScale { get; set; } = 2f;
        public float velocityScale { get; set; }
        public float cameraVelocityScale { get; set; }
        public Mesh mesh { get; set; }
        public Material trailMaterial { get; set; }
        public Vector3 flip { get; set; }
    }

    public struct ParticleCollisionEvent
    {
        public Vector3 intersection { get; set; }
        public Vector3 normal { get; set; }
        public Vector3 velocity { get; set; }
        public Component colliderComponent { get; set; }
    }

    public static class ParticlePhysicsExtensions
    {
        // A system with world collision reports its particles' collisions of the last step; a run or a
        // test may report others (AddCollisionEvent). OnParticleCollision reads them back.
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ParticleSystem, Dictionary<GameObject, List<ParticleCollisionEvent>>> s_Collisions
            = new System.Runtime.CompilerServices.ConditionalWeakTable<ParticleSystem, Dictionary<GameObject, List<ParticleCollisionEvent>>>();
        public static void AddCollisionEvent(this ParticleSystem ps, GameObject go, ParticleCollisionEvent e)
        {
            var byObject = s_Collisions.GetOrCreateValue(ps);
            if (!byObject.TryGetValue(go, out var list)) byObject[go] = list = new List<ParticleCollisionEvent>();
            list.Add(e);
        }
        internal static void SetCollisionEvents(ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> events) => s_Collisions.GetOrCreateValue(ps)[go] = events;
        public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            if (ps != null && s_Collisions.TryGetValue(ps, out var byObject) && byObject.TryGetValue(go, out var list)) collisionEvents.AddRange(list);
            return collisionEvents.Count;
        }
        public static int GetSafeCollisionEventSize(this ParticleSystem ps)
        {
            int n = 0;
            if (ps != null && s_Collisions.TryGetValue(ps, out var byObject)) foreach (var l in byObject.Values) n += l.Count;
            return n;
        }
    }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };
        public GradientMode mode { get; set; }
        public void SetKeys(GradientColorKey[] colors, GradientAlphaKey[] alphas) { colorKeys = colors; alphaKeys = alphas; }
        public Color Evaluate(float t)
        {
            // mode is never read, so GradientMode.Fixed still blends between keys; in Unity, Fixed
            // mode steps from one key's color to the next without blending.
            Color c = Lerp(colorKeys, t, k => k.color, k => k.time);
            c.a = LerpF(alphaKeys, t);
            return c;
        }
        static Color Lerp(GradientColorKey[] keys, float t, Func<GradientColorKey, Color> v, Func<GradientColorKey, float> time)
        {
            if (keys.Length == 0) return Color.white;
            if (t <= keys[0].time) return keys[0].color;
            for (int i = 1; i < keys.Length; i++)
                if (t <= keys[i].time) return Color.Lerp(keys[i - 1].color, keys[i].color, Mathf.InverseLerp(keys[i - 1].time, keys[i].time, t));
            return keys[keys.Length - 1].color;
        }
        static float LerpF(GradientAlphaKey[] keys, float t)
        {
            if (keys.Length == 0) return 1f;
            if (t <= keys[0].time) return keys[0].alpha;
            for (int i = 1; i < keys.Length; i++)
                if (t <= keys[i].time) return Mathf.Lerp(keys[i - 1].alpha, keys[i].alpha, Mathf.InverseLerp(keys[i - 1].time, keys[i].time, t));
            return keys[keys.Length - 1].alpha;
        }
    }
    public enum GradientMode { Blend, Fixed }
    [Serializable] public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color col, float time) { color = col; this.time = time; } }
    [Serializable] public struct GradientAlphaKey { public float alpha; public float time; public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; } }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];
        public WrapMode preWrapMode { get; set; }
        public WrapMode postWrapMode { get; set; }
        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        public int length => keys.Length;
        public Keyframe this[int index] => keys[index];
        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));
        public int AddKey(Keyframe key)
        {
            // A key at a time that already has one is still added, so duplicates are allowed;
            // Unity's AddKey refuses it and returns -1.
            var list = keys.ToList(); list.Add(key); keys = list.OrderBy(k => k.time).ToArray();
            return Array.IndexOf(keys, key);
        }
        public void MoveKey(int index, Keyframe key) { keys[index] = key; keys = keys.OrderBy(k => k.time).ToArray(); }
        public void RemoveKey(int index) { var l = keys.ToList(); l.RemoveAt(index); keys = l.ToArray(); }
        public float Evaluate(float t)
        {
            if (keys.Length == 0) return 0;
            // preWrapMode and postWrapMode are ignored, and times outside the keys clamp to the
            // end values; Unity honours Loop and PingPong here.
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                var a = keys[i - 1]; var b = keys[i];
                if (t <= b.time)
                {
                    float dt = b.time - a.time, u = dt > 0 ? (t - a.time) / dt : 0;
                    float u2 = u * u, u3 = u2 * u;
                    return (2 * u3 - 3 * u2 + 1) * a.value + (u3 - 2 * u2 + u) * dt * a.outTangent + (-2 * u3 + 3 * u2) * b.value + (u3 - u2) * dt * b.inTangent;
                }
            }
            return keys[keys.Length - 1].value;
        }
        public static AnimationCurve Linear(float t0, float v0, float t1, float v1)
        {
            float s = (v1 - v0) / (t1 - t0);
            return new AnimationCurve(new Keyframe(t0, v0, 0, s), new Keyframe(t1, v1, s, 0));
        }
        public static AnimationCurve EaseInOut(float t0, float v0, float t1, float v1) => new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
        public static AnimationCurve Constant(float t0, float t1, float v) => new AnimationCurve(new Keyframe(t0, v), new Keyframe(t1, v));
    }
}
