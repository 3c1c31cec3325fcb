// Stand-in for BEPUphysics (v1), written from the game's callers: the motor that carries boxes.
// It changes the Jitter2 body's velocity before each step.
using System;
using BEPUphysics.Constraints.TwoEntity.Motors;
using BEPUphysics.Entities;
using Microsoft.Xna.Framework;

namespace BEPUphysics.Constraints.SingleEntity
{
    /// <summary>
    /// While active and in a space, pulls its entity toward Settings.Servo.Goal as a damped spring
    /// whose force is capped at Settings.MaximumForce.
    /// </summary>
    public class SingleEntityLinearMotor
    {
        public SingleEntityLinearMotor()
        {
            Settings = new LinearMotorSettings();
        }

        public Entity Entity { get; set; }

        public bool IsActive { get; set; }

        public LinearMotorSettings Settings { get; private set; }

        /// <summary>
        /// Solves the spring implicitly over one step, so even a very stiff spring stays stable.
        /// </summary>
        internal void Solve()
        {
            if (!IsActive || Entity == null || Entity.Space == null || !Entity.IsDynamic)
            {
                return;
            }

            float step = Space.TimeStep;
            float stiffness = Settings.Servo.SpringSettings.StiffnessConstant;
            float damping = Settings.Servo.SpringSettings.DampingConstant;
            float errorReduction = step * stiffness / (damping + step * stiffness);
            float softness = 1 / (step * (damping + step * stiffness));
            float effectiveMass = 1 / (1 / Entity.Mass + softness);

            Vector3 error = Settings.Servo.Goal - Entity.Position;
            Vector3 impulse = effectiveMass * (error * (errorReduction / step) - Entity.LinearVelocity);
            float maximumImpulse = Settings.MaximumForce * step;
            if (impulse.Length() > maximumImpulse)
            {
                impulse *= maximumImpulse / impulse.Length();
            }
            Entity.LinearVelocity += impulse / Entity.Mass;
        }
    }

    public class LinearMotorSettings
    {
        public LinearMotorSettings()
        {
            Servo = new ServoSettings();
            MaximumForce = float.MaxValue;
        }

        public MotorMode Mode { get; set; }

        public ServoSettings Servo { get; private set; }

        public float MaximumForce { get; set; }
    }

    public class ServoSettings
    {
        public ServoSettings()
        {
            SpringSettings = new SpringSettings();
        }

        public Vector3 Goal { get; set; }

        public SpringSettings SpringSettings { get; private set; }
    }

    public class SpringSettings
    {
        public float StiffnessConstant { get; set; }

        public float DampingConstant { get; set; }
    }
}

namespace BEPUphysics.Constraints.TwoEntity.Motors
{
    public enum MotorMode
    {
        Servomechanism
    }
}
