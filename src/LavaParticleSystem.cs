using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using DPSF;
using System;
using System.Collections.Generic;

namespace AllaVel
{
    /// <summary>
    /// Particle system that emits lava particles from random positions across an area.
    /// </summary>
    public class LavaParticleSystem : DefaultTexturedQuadParticleSystem
    {
        /// <summary>
        /// Its World.Forward is read every frame, for every particle, to turn the particle toward
        /// the viewer.
        /// </summary>
        private FirstPersonCamera Camera; //used for updating particles to face the camera.

        //Emitter Settings
        private const int ParticlesPerSecond = 50;

        //ParticleInitializationFunction Settings
        private Vector3 EmitterStartPosition = Vector3.Zero;
        /// <summary>
        /// Reduced by one in LoadParticleSystem and then used as the exclusive bound of
        /// Random.Next. It must be at least 1, because a negative bound throws.
        /// </summary>
        private int Width;
        private int Length;
        /// <summary>
        /// Fixed emitter spots, picked once and reused for the life of the system.
        /// </summary>
        private List<Vector3> ParticlePositions;
        /// <summary>
        /// Counts every initialized particle; its remainder picks the next spot in
        /// ParticlePositions.
        /// </summary>
        private int particleCount = 0;

        /// <summary>
        /// Shared by all instances so that systems created in quick succession do not draw the same
        /// time-seeded sequence.
        /// </summary>
        static Random rand = new Random();

        /// <summary>
        /// This constructor creates a particle system and gives it default settings (NOT particle defaults).
        /// </summary>
        /// <param name="cGame"></param>
        public LavaParticleSystem(Game cGame, FirstPersonCamera camera, int width, int length)
            : base(cGame)
        {
            Camera = camera;
            this.Width = width;
            this.Length = length;
        }

        /// <summary>
        /// Sets up the base system with its default texture, then this system's properties and
        /// events.
        /// </summary>
        public override void AutoInitialize(GraphicsDevice graphicsDevice, ContentManager contentManager, SpriteBatch spriteBatch)
        {
            base.AutoInitialize(graphicsDevice, contentManager, spriteBatch);
            LoadParticleSystem();
        }

        /// <summary>
        /// This method creates the particle system's initial properties and
        /// sets the function called when initializing particles.
        /// </summary>
        public void LoadParticleSystem()
        {
            //Set the particle initialization function that gets called whenever the particle system needs to initialize a particle
            this.ParticleInitializationFunction = InitializeParticleProperties;

            //set up particle emitter positions
            ParticlePositions = new List<Vector3>();
            // Calling LoadParticleSystem again decrements these again and shrinks the spawn area,
            // so call it once per instance.
            Width--;
            Length--;
            // One spot per emitted particle per second, so ParticlesPerSecond also sets how many
            // distinct spots exist.
            for (int i = 0; i < ParticlesPerSecond; i++)
            {
                // X uses float division and Z uses integer division. With width = length = 10 (9
                // after the decrement), X spans 4.5 down to -3.5 and Z spans 4 down to -4.
                ParticlePositions.Add(EmitterStartPosition + new Vector3(Width / 2f - rand.Next(Width), 0, Length / 2 - rand.Next(Length)));
            }

            #region [Setup the Particle System Initial Properties]

            //This sets the Lifetime range (in seconds) that each particle determines itself upon being initialized
            this.InitialProperties.LifetimeMin = 0.2f;    this.InitialProperties.LifetimeMax = 0.2f;

            //This sets the Position range that each particle determines itself upon being initialized
            this.InitialProperties.PositionMin = Vector3.Zero;
            // InitializeParticleProperties assigns lifetime, position, velocity, size and colour
            // directly, so these ranges do not decide those values for particles it sets up.
            this.InitialProperties.PositionMax = Vector3.Zero;

            //This sets the Velocity range that each particle determines itself upon being initialized
            this.InitialProperties.VelocityMin = new Vector3(-5, 5, -5);
            this.InitialProperties.VelocityMax = new Vector3(5, 10, 5);


            //This sets the Rotation range that each particle determines itself upon being initialized
            this.InitialProperties.RotationMin = new Vector3(0, 0, 0);
            this.InitialProperties.RotationMax = new Vector3(0, 0, 1 * (float)Math.PI);

            //This sets the RotationalVelocity range that each particle determines itself upon being initialized
            //In this case, each particle will spin at up to PI radians per second
            this.InitialProperties.RotationalVelocityMin = new Vector3(0, 0, -1 * (float)Math.PI);
            this.InitialProperties.RotationalVelocityMax = new Vector3(0, 0, 1 * (float)Math.PI);
            
            //Sets the StartWidth and the StartHeight ranges that each particle determines itself upon being
            //initialized. These start sizes are the sizes that the particle will start out at upon initialization.
            this.InitialProperties.StartWidthMin = 0.1f;   this.InitialProperties.StartWidthMax = 0.4f;
            this.InitialProperties.StartHeightMin = 0.1f;  this.InitialProperties.StartHeightMax = 0.4f;


            //Sets the EndWidth and the EndHeight ranges that each particle determines itself upon being initialized.
            //These end sizes are the sizes that the particle will have by the time it is at the end of its life.
            //In this case, each particle will have a size of 0.3 at the end of its life.
            this.InitialProperties.EndWidthMin = 0.3f;     this.InitialProperties.EndWidthMax = 0.3f;
            this.InitialProperties.EndHeightMin = 0.3f;    this.InitialProperties.EndHeightMax = 0.3f;

            //Set the color for the particles
            InitialProperties.StartColorMin = Color.WhiteSmoke;
            InitialProperties.StartColorMax = Color.WhiteSmoke;
            InitialProperties.EndColorMin = Color.WhiteSmoke;
            InitialProperties.EndColorMax = Color.WhiteSmoke;

            #endregion

            //Remove any preexisting events that may have been set up previously
            this.ParticleEvents.RemoveAllEvents();
            // Clearing first keeps a repeated load from stacking duplicate every-frame and timed
            // events.
            this.ParticleSystemEvents.RemoveAllEvents();

            //Add Particle Events
            //The events below will make each particle (each frame):
            #region [Setup the Particle Events]
            //Update the position using the velocity
            this.ParticleEvents.AddEveryTimeEvent(UpdateParticlePositionUsingVelocity);

            //Update the rotation using the rotational velocity
            this.ParticleEvents.AddEveryTimeEvent(UpdateParticleRotationUsingRotationalVelocity);

            //Update the width and height using a linear interpolation function (this one does time lerping)
            this.ParticleEvents.AddEveryTimeEvent(UpdateParticleWidthAndHeightUsingLerp);

            //Update the color using a linear interpolation function (this one does time lerping)
            this.ParticleEvents.AddEveryTimeEvent(UpdateParticleColorUsingLerp);

            //Update the transparency so it fades out using a linear interpolation function (this one 
            //does time lerping).  Since we're using the default texture and it has no transparent parts of
            //it (instead it's white edges allow the texture to fade) we don't have to worry about making the
            //texture not show up.  Otherwise, when the alpha is low, the area where the texture exists will
            //not be drawn (total transparency) and hence the texture will disappear.
            this.ParticleEvents.AddEveryTimeEvent(UpdateParticleTransparencyToFadeOutUsingLerp);

            //Update the particle to face the camera
            ParticleEvents.AddEveryTimeEvent(UpdateParticleToFaceTheCamera);

            #endregion

            #region [Setup the Particle System Events]
            //Add Particle System Events
            //The events below will:

            //Set the Common Particle System Lifetime Events
            //Set the particle system to reset itself once it's lifetime has ended
            this.ParticleSystemEvents.LifetimeData.EndOfLifeOption = LifetimeData.EndOfLifeOptionType.ResetParticleSystemOnceLifetimeIsReached;

            //Set the particle system to have a lifetime of 1.0 seconds long
            this.ParticleSystemEvents.LifetimeData.Lifetime = 1.0f;

            //Add a timed event that runs at 0 seconds into the particle system's lifetime TO turn automatic emittion ON.
            //The second parameter sets the delegate that refers to the function that is called when the time is reached.
            this.ParticleSystemEvents.AddTimedEvent(0.0f, this.UpdateParticleSystemEmitParticlesAutomaticallyOn);


            //Add a timed event that runs halfway into the particle systems life to turn automatic emittion OFF.
            //The second parameter sets the delegate that refers to the function that is called when the time is reached.
            this.ParticleSystemEvents.AddTimedEvent(this.ParticleSystemEvents.LifetimeData.Lifetime / 2f, this.UpdateParticleSystemEmitParticlesAutomaticallyOff);
            #endregion

            //Setup emitter with default settings
            this.Emitter.ParticlesPerSecond = ParticlesPerSecond;

            //Set the emitter position
            this.Emitter.PositionData.Position = EmitterStartPosition;
        }

        /// <summary>
        /// Set as ParticleInitializationFunction in LoadParticleSystem, which must run first;
        /// otherwise ParticlePositions is still null here. Each particle lives 2 s, twice the 1 s
        /// system lifetime, so particles from consecutive cycles overlap.
        /// </summary>
        public void InitializeParticleProperties(DefaultTexturedQuadParticle cParticle)
        {
            //Set the particle's lifetime
            cParticle.Lifetime = 2f;
            // Emission is on for the first 0.5 s of each 1 s cycle, so at 50 per second about 25
            // particles start per cycle and the 50 spots are all used every two cycles.
            cParticle.Position = ParticlePositions[particleCount % ParticlePositions.Count];
            particleCount++;
            //Random velocity only slightly upt to one side
            Vector3 vmin = new Vector3(-1, 1, -1);
            Vector3 vmax = new Vector3(1, 2, 1);
            // With no emitter rotation, a particle rises 1 to 2 units per second and drifts up to
            // 1 unit per second sideways.
            cParticle.Velocity = DPSFHelper.RandomVectorBetweenTwoVectors(vmin, vmax);
            // Rotating by the emitter orientation makes the spread follow the emitter if it is
            // turned.
            cParticle.Velocity = Vector3.Transform(cParticle.Velocity, Emitter.OrientationData.Orientation);

            // Start and end sizes are equal, so the width and height lerp event keeps every
            // particle at 0.55 for its whole life.
            cParticle.Width = cParticle.StartWidth = cParticle.EndWidth = cParticle.Height = cParticle.StartHeight = cParticle.EndHeight = 0.55f;

            //Set the particles color
            //It should go from black, to darkredish
            cParticle.Color = Color.Black;
            cParticle.StartColor = Color.Black;
            // The colour lerp event takes each particle from black to dark red over its 2 s
            // lifetime.
            cParticle.EndColor = Color.DarkRed;
        }

        /// <summary>
        /// This causes each particle's normal to be the direction of the camera
        /// (which therefore causes them to always face the camera and never off)
        /// </summary>
        /// <param name="cparticle">The particle that is to be effected</param>
        /// <param name="felapsedtimeinseconds">The elapse time since the last frame (in seconds)</param>
        private void UpdateParticleToFaceTheCamera(DefaultTexturedQuadParticle cparticle, float felapsedtimeinseconds)
        {
            //Set the particle normal to always be the negative of the cameras direction (based on where the camera is pointing)
            cparticle.Normal = Vector3.Negate(Camera.World.Forward);
        }
    }
}
