/*
 * Builds a wave-animated textured surface over a rectangle, backs it with a box in the BEPU space,
 * and attaches a lava particle system. The constructor lays out a subdivided grid of
 * triangle-strip vertices and keeps a flat copy in vertexDataTemp. Each Update recomputes the
 * heights in VertexData from that copy, cycles the texture on a timer and advances the particles.
 * Draw renders one strip per grid row, then the particles. Dispose takes the box out of its space
 * and releases the vertex buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using BEPUphysics;
using BEPUphysics.Entities.Prefabs;
using AllaVel.Level.Geometry.Entity;
using AllaVel.Level.Geometry;

namespace AllaVel
{
    public class Fluid : DrawableEntity
    {
        /// <summary>
        /// After subdivision, rows is numCols and cols is numRows, each times 2^divides; the swap
        /// makes grid X span numRows units and grid Y span numCols units, matching the box's width
        /// and length.
        /// </summary>
        private int rows, cols;
        /// <summary>
        /// Milliseconds per texture, compared against ellapsedTime, which Update accumulates from
        /// ElapsedGameTime.TotalMilliseconds.
        /// </summary>
        private double TimePerTexture;
        private double ellapsedTime;
        private int texturesIndex;
        private Vector3 Position;

        private VertexBuffer VertexBuffer;
        private VertexPositionNormalTexture[] VertexData;
        private List<VertexPositionNormalTexture> vertexDataTemp;

        private Texture2D[] Textures;
        private DPSF.DefaultTexturedQuadParticleSystem particleSystem;

        FirstPersonCamera Camera;

        float Scale = 1f;

        public Fluid(int numRows, int numCols, int divides, Vector3 position, GraphicsDevice graphicsDevice, Texture2D[] textures, double timePerTexture, Space space, GameplayScreen gameplayScreen)
        {
            Camera = gameplayScreen.Camera;
            this.Texture = textures[0];
            this.Textures = textures;
            this.TimePerTexture = timePerTexture;
            // The raised Y sets both the vertex heights and the collision box, so the box's bottom
            // face sits at the surface.
            position.Y += 0.25f;
            this.Position = position;

            rows = numCols;
            cols = numRows;
            vertexDataTemp = new List<VertexPositionNormalTexture>();
            // For example, numRows 3, numCols 2 and divides 1 give cols 6, rows 4 and Scale 0.5,
            // so the grid still covers 3 by 2 units in half-unit cells.
            rows = (int)Math.Pow(2,divides) * rows;
            cols = (int)Math.Pow(2, divides) * cols;

            Scale = 1f / (int)Math.Pow(2, divides);

            // Each row is a strip of 2 * (cols + 1) vertices alternating lower and upper edge;
            // texture V runs opposite to grid Y, and U and V advance by one per world unit.
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c <= cols; c++)
                {
                    // Each pair stands at c, from the left edge at c == 0 to the box's far edge,
                    // so the strip advances one cell per pair.
                    vertexDataTemp.Add(new VertexPositionNormalTexture(new Vector3(c * Scale, r * Scale, position.Y), Vector3.Up, new Vector2(c * Scale, (r + 1) * Scale)));
                    vertexDataTemp.Add(new VertexPositionNormalTexture(new Vector3(c * Scale, (r + 1) * Scale, position.Y), Vector3.Up, new Vector2(c * Scale, r * Scale)));
                }
            }

            // With the -Z mapping in Draw, the surface spans X to X + numRows and Z - numCols to
            // Z, and the box is centred on that rectangle.
            this.CollisionBox = new Box(new Vector3(position.X + numRows / 2.0f, position.Y + 0.125f, position.Z - numCols / 2.0f), numRows, 0.25f, numCols);


            this.CollisionBox.CollisionInformation.Tag = new CollisionTag(true, 100, true, false);

            space.Add(this.CollisionBox);

            VertexData = vertexDataTemp.ToArray();
            VertexBuffer = new VertexBuffer(graphicsDevice, typeof(VertexPositionNormalTexture), VertexData.Length, BufferUsage.WriteOnly);

            InitializeParticleSystem(gameplayScreen, graphicsDevice, numRows, numCols);
        }


        protected override void Draw(BasicEffect basicEffect, Matrix viewMatrix, Matrix projectionMatrix)
        {
            VertexBuffer.SetData(VertexData);
            LevelManager.ResetGraphicsFor3D(basicEffect.GraphicsDevice);
            basicEffect.GraphicsDevice.SetVertexBuffer(VertexBuffer);
            // The -90° rotation about X maps grid Y onto world -Z, and grid Z (the wave height)
            // onto world Y. The grid's Z already holds the surface height, so the translation
            // moves the surface across the floor only.
            basicEffect.World = Matrix.CreateRotationX(MathHelper.PiOver2 * -1f) * Matrix.CreateTranslation(Position.X, 0, Position.Z);
            basicEffect.View = viewMatrix;
            basicEffect.Projection = projectionMatrix;
            basicEffect.VertexColorEnabled = false;
            basicEffect.TextureEnabled = true;
            basicEffect.Texture = Texture;
            basicEffect.EnableDefaultLighting();

            basicEffect.CurrentTechnique.Passes[0].Apply();

            for (int r = 0; r < rows; r++)
            {
                // Offsets follow the per-row vertex count: with cols 6, row r starts at r * 14,
                // and a 14-vertex strip yields cols * 2 = 12 triangles.
                basicEffect.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, VertexData, r * (2 * cols + 2),cols * 2);
            }

            basicEffect.TextureEnabled = false;
            basicEffect.LightingEnabled = false;
            DrawParticleSystem(viewMatrix, projectionMatrix);
        }


        public override void Update(GameTime gameTime)
        {
            // Wrapping at 2π keeps the value small without a jump in the wave, since both sines
            // repeat every 2π in time.
            float time = (float)gameTime.TotalGameTime.TotalSeconds % MathHelper.TwoPi;
            UpdateVertexData(time);
            ellapsedTime += gameTime.ElapsedGameTime.TotalMilliseconds;
            // Resetting to zero drops any overshoot: at 100 ms per texture and 16.7 ms frames, the
            // texture changes on the seventh frame (116.9 ms).
            if (ellapsedTime > TimePerTexture)
            {
                texturesIndex++;
                ellapsedTime = 0;
                if (texturesIndex >= Textures.Length)
                {
                    texturesIndex = 0;
                }
                Texture = Textures[texturesIndex];

            }

            UpdateParticleSystem(gameTime);
        }

        private void UpdateVertexData(float time)
        {
            for (int i = 0; i < VertexData.Length ; i++)
            {
                // Starting from the flat copy keeps offsets from accumulating; the height stays
                // within ±0.3 of the surface and the pattern drifts as t grows.
                float z = this.vertexDataTemp[i].Position.Z + (float)(0.3 * Math.Sin(2 * this.vertexDataTemp[i].Position.X + time) * Math.Sin(2 * this.vertexDataTemp[i].Position.Y + time));
                 VertexData[i].Position.Z = z;
            }
        }

        // Fluids need particle systems so we will just put the particle delclaraions and overrides here ^.^
        // update will update particles
        private void InitializeParticleSystem(GameplayScreen gameplayScreen, GraphicsDevice graphicsDevice, int numRows, int numCols)
        {
            particleSystem = new LavaParticleSystem(gameplayScreen.ScreenManager.Game, gameplayScreen.Camera, numRows, numCols);

            particleSystem.AutoInitialize(graphicsDevice, gameplayScreen.Content, null);
            // CollisionBox must already exist here, which is why the constructor calls this last.
            particleSystem.World = Matrix.CreateTranslation(CollisionBox.Position);
            
        }

        private void DrawParticleSystem(Matrix view, Matrix projection)
        {
            particleSystem.SetWorldViewProjectionMatrices(particleSystem.World, view, projection);
            particleSystem.SetCameraPosition(Camera.Position);
            particleSystem.Draw();
        }

        private void UpdateParticleSystem(GameTime gameTime)
        {

            particleSystem.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
        }

        public override void Dispose()
        {
            // The box leaves the physics space and the buffer is released once.
            if (!IsDisposed)
            {
                CollisionBox.Space.Remove(CollisionBox);
                VertexBuffer.Dispose();
            }
            IsDisposed = true;
        }

        public override void Serialize(System.Xml.Linq.XElement entities)
        {
        }
    }
}
