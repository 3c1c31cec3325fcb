// Stand-in for DPSF (Dynamic Particle System Framework), written from the game's callers:
// particles are emitted over time, moved and lerped by the events the game adds, aged, dropped,
// and drawn as plain textured quads.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace DPSF
{
    public class DefaultTexturedQuadParticle
    {
        public float Lifetime;
        public float ElapsedTime;
        public Vector3 Position;
        public Vector3 Velocity;
        public Vector3 Rotation;
        public Vector3 RotationalVelocity;
        public float Width, StartWidth, EndWidth;
        public float Height, StartHeight, EndHeight;
        public Color Color, StartColor, EndColor;
        public Vector3 Normal = Vector3.Backward;

        /// <summary>
        /// How far through its life the particle is, from 0 to 1.
        /// </summary>
        internal float NormalizedElapsedTime
        {
            get { return Lifetime > 0 ? MathHelper.Clamp(ElapsedTime / Lifetime, 0, 1) : 1; }
        }
    }

    /// <summary>
    /// The ranges each new particle draws its values from.
    /// </summary>
    public class InitialProperties
    {
        public float LifetimeMin, LifetimeMax;
        public Vector3 PositionMin, PositionMax;
        public Vector3 VelocityMin, VelocityMax;
        public Vector3 RotationMin, RotationMax;
        public Vector3 RotationalVelocityMin, RotationalVelocityMax;
        public float StartWidthMin, StartWidthMax, StartHeightMin, StartHeightMax;
        public float EndWidthMin, EndWidthMax, EndHeightMin, EndHeightMax;
        public Color StartColorMin, StartColorMax, EndColorMin, EndColorMax;
    }

    public class LifetimeData
    {
        public enum EndOfLifeOptionType
        {
            ResetParticleSystemOnceLifetimeIsReached
        }

        public float Lifetime;
        public EndOfLifeOptionType EndOfLifeOption;
    }

    /// <summary>
    /// Functions run on every live particle at every update.
    /// </summary>
    public class ParticleEvents
    {
        internal readonly List<Action<DefaultTexturedQuadParticle, float>> EveryTimeEvents = new List<Action<DefaultTexturedQuadParticle, float>>();

        public void AddEveryTimeEvent(Action<DefaultTexturedQuadParticle, float> function)
        {
            EveryTimeEvents.Add(function);
        }

        public void RemoveAllEvents()
        {
            EveryTimeEvents.Clear();
        }
    }

    /// <summary>
    /// Functions run when the system's own clock passes their time.
    /// </summary>
    public class ParticleSystemEvents
    {
        internal readonly List<KeyValuePair<float, Action<float>>> TimedEvents = new List<KeyValuePair<float, Action<float>>>();

        public ParticleSystemEvents()
        {
            LifetimeData = new LifetimeData();
        }

        public LifetimeData LifetimeData { get; private set; }

        public void AddTimedEvent(float time, Action<float> function)
        {
            TimedEvents.Add(new KeyValuePair<float, Action<float>>(time, function));
        }

        public void RemoveAllEvents()
        {
            TimedEvents.Clear();
        }
    }

    public class PositionData
    {
        public Vector3 Position;
    }

    public class OrientationData
    {
        public Quaternion Orientation = Quaternion.Identity;
    }

    public class ParticleEmitter
    {
        public float ParticlesPerSecond;
        public readonly PositionData PositionData = new PositionData();
        public readonly OrientationData OrientationData = new OrientationData();
    }

    public static class DPSFHelper
    {
        private static readonly Random random = new Random();

        /// <summary>
        /// Each component uniformly between the two vectors' components.
        /// </summary>
        public static Vector3 RandomVectorBetweenTwoVectors(Vector3 min, Vector3 max)
        {
            return new Vector3(RandomBetween(min.X, max.X), RandomBetween(min.Y, max.Y), RandomBetween(min.Z, max.Z));
        }

        internal static float RandomBetween(float min, float max)
        {
            return MathHelper.Lerp(min, max, (float)random.NextDouble());
        }
    }

    public class DefaultTexturedQuadParticleSystem
    {
        private readonly List<DefaultTexturedQuadParticle> particles = new List<DefaultTexturedQuadParticle>();
        private readonly List<VertexPositionColorTexture> vertices = new List<VertexPositionColorTexture>();
        private BasicEffect effect;
        private Vector3 cameraPosition;
        private float clock;
        private float particlesToEmit;
        private bool isEmittingAutomatically;

        public DefaultTexturedQuadParticleSystem(Game game)
        {
            World = Matrix.Identity;
            View = Matrix.Identity;
            Projection = Matrix.Identity;
            InitialProperties = new InitialProperties();
            ParticleEvents = new ParticleEvents();
            ParticleSystemEvents = new ParticleSystemEvents();
            Emitter = new ParticleEmitter();
        }

        public Action<DefaultTexturedQuadParticle> ParticleInitializationFunction { get; set; }
        public InitialProperties InitialProperties { get; private set; }
        public ParticleEvents ParticleEvents { get; private set; }
        public ParticleSystemEvents ParticleSystemEvents { get; private set; }
        public ParticleEmitter Emitter { get; private set; }
        public Matrix World { get; set; }
        private Matrix View { get; set; }
        private Matrix Projection { get; set; }

        /// <summary>
        /// Sets up drawing with the default texture, a plain white one.
        /// </summary>
        public virtual void AutoInitialize(GraphicsDevice graphicsDevice, ContentManager contentManager, SpriteBatch spriteBatch)
        {
            Texture2D texture = new Texture2D(graphicsDevice, 1, 1);
            texture.SetData(new[] { Color.White });
            effect = new BasicEffect(graphicsDevice);
            effect.TextureEnabled = true;
            effect.VertexColorEnabled = true;
            effect.Texture = texture;
        }

        public void SetWorldViewProjectionMatrices(Matrix world, Matrix view, Matrix projection)
        {
            World = world;
            View = view;
            Projection = projection;
        }

        /// <summary>
        /// Particles are drawn from the farthest from this position to the nearest.
        /// </summary>
        public void SetCameraPosition(Vector3 position)
        {
            cameraPosition = position;
        }

        /// <summary>
        /// Runs the timed events the clock passes, emits, runs the particle events, ages the
        /// particles and drops those past their lifetime.
        /// </summary>
        public void Update(float elapsedSeconds)
        {
            float previousClock = clock;
            clock += elapsedSeconds;
            RunTimedEvents(previousClock, clock);
            float lifetime = ParticleSystemEvents.LifetimeData.Lifetime;
            if (lifetime > 0 && clock >= lifetime &&
                ParticleSystemEvents.LifetimeData.EndOfLifeOption == LifetimeData.EndOfLifeOptionType.ResetParticleSystemOnceLifetimeIsReached)
            {
                clock -= lifetime;
                RunTimedEvents(0, clock);
            }

            if (isEmittingAutomatically)
            {
                particlesToEmit += Emitter.ParticlesPerSecond * elapsedSeconds;
                for (; particlesToEmit >= 1; particlesToEmit--)
                {
                    // Particles are added here with no upper limit in this stub, whereas DPSF caps
                    // how many particles a system may hold at the maximum given when the system is
                    // initialized.
                    particles.Add(CreateParticle());
                }
            }

            for (int i = particles.Count - 1; i >= 0; i--)
            {
                DefaultTexturedQuadParticle particle = particles[i];
                particle.ElapsedTime += elapsedSeconds;
                foreach (Action<DefaultTexturedQuadParticle, float> function in ParticleEvents.EveryTimeEvents)
                {
                    function(particle, elapsedSeconds);
                }
                if (particle.ElapsedTime >= particle.Lifetime)
                {
                    particles.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Draws each live particle as a quad of its size at its position, facing its normal and
        /// tinted by its colour.
        /// </summary>
        public void Draw()
        {
            if (particles.Count == 0)
            {
                return;
            }

            Vector3 localCamera = Vector3.Transform(cameraPosition, Matrix.Invert(World));
            particles.Sort((a, b) => Vector3.DistanceSquared(b.Position, localCamera).CompareTo(Vector3.DistanceSquared(a.Position, localCamera)));

            vertices.Clear();
            foreach (DefaultTexturedQuadParticle particle in particles)
            {
                Vector3 normal = Vector3.Normalize(particle.Normal);
                Vector3 right = Vector3.Cross(Math.Abs(normal.Y) > 0.99f ? Vector3.Forward : Vector3.Up, normal);
                right.Normalize();
                Vector3 up = Vector3.Cross(normal, right);
                right *= particle.Width / 2;
                up *= particle.Height / 2;

                VertexPositionColorTexture topLeft = new VertexPositionColorTexture(particle.Position - right + up, particle.Color, new Vector2(0, 0));
                VertexPositionColorTexture topRight = new VertexPositionColorTexture(particle.Position + right + up, particle.Color, new Vector2(1, 0));
                VertexPositionColorTexture bottomLeft = new VertexPositionColorTexture(particle.Position - right - up, particle.Color, new Vector2(0, 1));
                VertexPositionColorTexture bottomRight = new VertexPositionColorTexture(particle.Position + right - up, particle.Color, new Vector2(1, 1));
                vertices.Add(topLeft);
                vertices.Add(topRight);
                vertices.Add(bottomLeft);
                vertices.Add(bottomLeft);
                vertices.Add(topRight);
                vertices.Add(bottomRight);
            }

            GraphicsDevice device = effect.GraphicsDevice;
            device.BlendState = BlendState.NonPremultiplied;
            device.DepthStencilState = DepthStencilState.DepthRead;
            device.RasterizerState = RasterizerState.CullNone;

            effect.World = World;
            effect.View = View;
            effect.Projection = Projection;
            effect.CurrentTechnique.Passes[0].Apply();
            device.DrawUserPrimitives(PrimitiveType.TriangleList, vertices.ToArray(), 0, particles.Count * 2);

            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
            device.RasterizerState = RasterizerState.CullCounterClockwise;
        }

        protected void UpdateParticlePositionUsingVelocity(DefaultTexturedQuadParticle particle, float elapsedSeconds)
        {
            particle.Position += particle.Velocity * elapsedSeconds;
        }

        protected void UpdateParticleRotationUsingRotationalVelocity(DefaultTexturedQuadParticle particle, float elapsedSeconds)
        {
            particle.Rotation += particle.RotationalVelocity * elapsedSeconds;
        }

        protected void UpdateParticleWidthAndHeightUsingLerp(DefaultTexturedQuadParticle particle, float elapsedSeconds)
        {
            particle.Width = MathHelper.Lerp(particle.StartWidth, particle.EndWidth, particle.NormalizedElapsedTime);
            particle.Height = MathHelper.Lerp(particle.StartHeight, particle.EndHeight, particle.NormalizedElapsedTime);
        }

        protected void UpdateParticleColorUsingLerp(DefaultTexturedQuadParticle particle, float elapsedSeconds)
        {
            particle.Color = Color.Lerp(particle.StartColor, particle.EndColor, particle.NormalizedElapsedTime);
        }

        protected void UpdateParticleTransparencyToFadeOutUsingLerp(DefaultTexturedQuadParticle particle, float elapsedSeconds)
        {
            particle.Color.A = (byte)MathHelper.Lerp(255, 0, particle.NormalizedElapsedTime);
        }

        protected void UpdateParticleSystemEmitParticlesAutomaticallyOn(float elapsedSeconds)
        {
            isEmittingAutomatically = true;
        }

        protected void UpdateParticleSystemEmitParticlesAutomaticallyOff(float elapsedSeconds)
        {
            isEmittingAutomatically = false;
        }

        /// <summary>
        /// Runs the timed events whose time lies from from up to, but not including, to.
        /// </summary>
        private void RunTimedEvents(float from, float to)
        {
            foreach (KeyValuePair<float, Action<float>> timedEvent in ParticleSystemEvents.TimedEvents)
            {
                if (timedEvent.Key >= from && timedEvent.Key < to)
                {
                    timedEvent.Value(to - timedEvent.Key);
                }
            }
        }

        private DefaultTexturedQuadParticle CreateParticle()
        {
            InitialProperties ranges = InitialProperties;
            DefaultTexturedQuadParticle particle = new DefaultTexturedQuadParticle();
            particle.Lifetime = DPSFHelper.RandomBetween(ranges.LifetimeMin, ranges.LifetimeMax);
            particle.Position = Emitter.PositionData.Position +
                Vector3.Transform(DPSFHelper.RandomVectorBetweenTwoVectors(ranges.PositionMin, ranges.PositionMax), Emitter.OrientationData.Orientation);
            particle.Velocity = Vector3.Transform(DPSFHelper.RandomVectorBetweenTwoVectors(ranges.VelocityMin, ranges.VelocityMax), Emitter.OrientationData.Orientation);
            particle.Rotation = DPSFHelper.RandomVectorBetweenTwoVectors(ranges.RotationMin, ranges.RotationMax);
            particle.RotationalVelocity = DPSFHelper.RandomVectorBetweenTwoVectors(ranges.RotationalVelocityMin, ranges.RotationalVelocityMax);
            particle.Width = particle.StartWidth = DPSFHelper.RandomBetween(ranges.StartWidthMin, ranges.StartWidthMax);
            particle.Height = particle.StartHeight = DPSFHelper.RandomBetween(ranges.StartHeightMin, ranges.StartHeightMax);
            particle.EndWidth = DPSFHelper.RandomBetween(ranges.EndWidthMin, ranges.EndWidthMax);
            particle.EndHeight = DPSFHelper.RandomBetween(ranges.EndHeightMin, ranges.EndHeightMax);
            particle.Color = particle.StartColor = Color.Lerp(ranges.StartColorMin, ranges.StartColorMax, DPSFHelper.RandomBetween(0, 1));
            particle.EndColor = Color.Lerp(ranges.EndColorMin, ranges.EndColorMax, DPSFHelper.RandomBetween(0, 1));

            if (ParticleInitializationFunction != null)
            {
                ParticleInitializationFunction(particle);
            }
            return particle;
        }
    }
}
