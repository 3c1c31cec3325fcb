/*
 * Builds a textured unit cube that is drawn from its own vertex and index buffers and moved by a
 * BEPU box of the same size. Initialize writes 24 vertices and 36 indices in world coordinates
 * starting at the given corner, computes face normals, centers the box on the mesh, tags it, adds
 * it to the physics space and allocates the GPU buffers. Draw uploads the arrays each frame and
 * places the mesh with the box's current transform. A collision with a harmful entity disposes a
 * cube that can get hurt. Serialize writes position, texture, mass, hurt flag and world matrix,
 * and the second constructor reads them back in that shape.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.Entities.Prefabs;
using System.Xml.Linq;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.BroadPhaseEntries;

namespace AllaVel
{
    public class DynamicCube : DrawableEntity
    {
        /// <summary>
        /// Kept so Dispose can remove the box from the same space it was added to.
        /// </summary>
        protected Space space;
        /// <summary>
        /// CPU copies of the mesh, uploaded again to the GPU buffers on every Draw.
        /// </summary>
        private VertexPositionNormalTexture[] vertexData;
        private short[] indexData;
        private VertexBuffer vertexBuffer;
        private IndexBuffer indexBuffer;
        /// <summary>
        /// Translation by minus the box's starting center; it moves the world-space vertices to
        /// coordinates around that center so the box's world transform can place and rotate them.
        /// </summary>
        private Matrix localOffsetTransform;
        /// <summary>
        /// Shared with the box as its collision Tag, so flags set here and by subclasses are what
        /// other entities' handlers read.
        /// </summary>
        protected CollisionTag collisionTag;
        private bool GetsHurt { get; set; }
        private float ellapsedHurtPlayerTime;
        /// <summary>
        /// The given position is the corner with the smallest x and y and the largest z: the cube
        /// spans x to x+1, y to y+1 and z-1 to z.
        /// </summary>
        public DynamicCube(GraphicsDevice graphicsDevice, Vector3 position, Texture2D texture, Space space, int mass, bool getsHurt)
        {
            Initialize(graphicsDevice, position, texture, space, mass, getsHurt);
        }

        /// <summary>
        /// This method initializes the dynamic cube with a few arguments so we can easily serialize and deserialize the object later.
        /// </summary>
        private void Initialize(GraphicsDevice graphicsDevice, Vector3 position, Texture2D texture, Space space, int mass, bool getsHurt)
        {
            this.space = space;

            Size = Vector3.One;

            // Each of the six faces has its own four vertices so it can carry its own normal and
            // texture coordinates, which makes 24 vertices rather than 8; two triangles per face
            // need 36 indices.
            vertexData = new VertexPositionNormalTexture[24];
            indexData = new short[36];

            Texture = texture;

            // index counts vertices written and indexDataIndex counts indices. For a face starting
            // at vertex i, the first three vertices form triangle (i, i+1, i+2), and the fourth
            // adds (i+2, i+1, i+3), so the two triangles share the i+1 to i+2 diagonal.
            short index = 0;
            int indexDataIndex = 0;
            float x = position.X, y = position.Y, z = position.Z;
            //define the corners of the first a side
            vertexData[index] = new VertexPositionNormalTexture();
            vertexData[index].Position = new Vector3(x, y, z);
            vertexData[index].TextureCoordinate = new Vector2(0, 0);
            indexData[indexDataIndex++] = index++; //set the index to the vertex

            vertexData[index] = new VertexPositionNormalTexture();
            vertexData[index].Position = new Vector3(x, y + 1, z);
            vertexData[index].TextureCoordinate = new Vector2(0, 1);
            indexData[indexDataIndex++] = index++;

            vertexData[index] = new VertexPositionNormalTexture();
            vertexData[index].Position = new Vector3(x + 1, y, z);
            vertexData[index].TextureCoordinate = new Vector2(1, 0);
            indexData[indexDataIndex++] = index++;

            vertexData[index] = new VertexPositionNormalTexture();
            vertexData[index].Position = new Vector3(x + 1, y + 1, z);
            vertexData[index].TextureCoordinate = new Vector2(1, 1);
            indexData[indexDataIndex++] = (short)(index - 1);
            indexData[indexDataIndex++] = (short)(index - 2);
            // The GenerateNormals call after each face gets its four vertices as (i, i+2, i+1,
            // i+3) = bottom-left, bottom-right, top-left, top-right. For this face that is
            // cross((1,0,0),(0,1,0)) = (0,0,1), which points away from the cube because the cube
            // extends toward z-1.
            indexData[indexDataIndex++] = index++;

            //Generate the normals on each face
            GenerateNormals((short)(index - 4), (short)(index - 2), (short)(index - 3), (short)(index - 1));

            //define the corners of the second a side
            vertexData[index] = new VertexPositionNormalTexture();
            // Going by positions, vertices 4-7 form the z-1 face, 8-11 the x face, 12-15 the x+1
            // face, 16-19 the y+1 top and 20-23 the y bottom. Each GenerateNormals call covers the
            // four vertices just written, and each gives the outward axis normal, for example
            // (0,0,-1) here and (-1,0,0) for the x face.
            vertexData[index].Position = new Vector3(x + 1, y, z - 1);
            vertexData[index].TextureCoordinate = new Vector2(1, 0);
            indexData[indexDataIndex++] = index++;

            vertexData[index] = new VertexPositionNormalTexture();
            vertexData[index].Position = new Vector3(x + 1, y + 1, z - 1);
            vertexData[index].TextureCoordinate = new Vector2(1, 1);
            indexData[indexDataIndex++] = index++;

            //define the corners of the first c side
            vertexData[index] = new VertexPositionNormalTexture();
            vertexData[index].Position = new Vector3(x, y, z - 1);
            vertexData[index].TextureCoordinate = new Vector2(0, 0);
            indexData[indexDataIndex++] = index++;

            vertexData[index] = new VertexPositionNormalTexture();
            vertexData[index].Position = new Vector3(x, y + 1, z - 1);
            vertexData[index].TextureCoordinate = new Vector2(0, 1);
            indexData[indexDataIndex++] = (short)(index - 1);
            indexData[indexDataIndex++] = (short)(index - 2);
            indexData[indexDataIndex++] = index++;

            //Generate the normals on each face
            GenerateNormals((short)(index - 4), (short)(index - 2), (short)(index - 3), (short)(index - 1));

            //define the corners of the second c side
            vertexData[index] = new VertexPositionNormalTexture();
            vertexData[index].Position = new Vector3(x, y, z - 1);
            vertexData[index].TextureCoordinate = new Vector2(0, 1);
            indexData[indexDataIndex++] = index++;

            vertexData[index] = new VertexPositionNormalTexture();
            vertexData[index].Position = new Vector3(x, y + 1, z - 1);
            vertexData[index].TextureCoordinate = new Vector2(0, 0);
            indexData[indexDataIndex++] = index++;

            //define the corners of the first b side
            vertexData[index] = new VertexPositionNormalTexture();
            vertexData[index].Position = new Vector3(x, y, z);
            vertexData[index].TextureCoordinate = new Vector2(1, 1);
            indexData[indexDataIndex++] = index++;

            vertexData[index] = new VertexPositionNormalTexture();
            vertexData[index].Position = new Vector3(x, y + 1, z);
            vertexData[index].TextureCoordinate = new Vector2(1, 0);
            indexData[indexDataIndex++] = (short)(index - 1);
            indexData[indexDataIndex++] = (short)(index - 2);
            indexData[indexDataIndex++] = index++;

            //Generate the normals on each face
            GenerateNormals((short)(index - 4), (short)(index - 2), (short)(index - 3), (short)(index - 1));

            //define the corners of the second b side
            vertexData[index] = new VertexPositionNormalTexture();
            vertexData[index].Position = new Vector3(x + 1, y, z);
            vertexData[index].TextureCoordinate = new Vector2(0, 1);
            indexData[indexDataIndex++] = index++;

            vertexData[index] = new VertexPositionNormalTexture();
            vertexData[index].Position = new Vector3(x + 1, y + 1, z);
            vertexData[index].TextureCoordinate = new Vector2(0, 0);
            indexData[indexDataIndex++] = index++;

            vertexData[index] = new VertexPositionNormalTexture();
            vertexData[index].Position = new Vector3(x + 1, y, z - 1);
            vertexData[index].TextureCoordinate = new Vector2(1, 1);
            indexData[indexDataIndex++] = index++;

            vertexData[index] = new VertexPositionNormalTexture();
            vertexData[index].Position = new Vector3(x + 1, y + 1, z - 1);
            vertexData[index].TextureCoordinate = new Vector2(1, 0);
            indexData[indexDataIndex++] = (short)(index - 1);
            indexData[indexDataIndex++] = (short)(index - 2);
            indexData[indexDataIndex++] = index++;

            //Generate the normals on each face
            GenerateNormals((short)(index - 4), (short)(index - 2), (short)(index - 3), (short)(index - 1));

            //define the corners of the first d side
            vertexData[index] = new VertexPositionNormalTexture();
            vertexData[index].Position = new Vector3(x, y + 1, z);
            vertexData[index].TextureCoordinate = new Vector2(0, 1);
            indexData[indexDataIndex++] = index++;

            vertexData[index] = new VertexPositionNormalTexture();
            vertexData[index].Position = new Vector3(x, y + 1, z - 1);
            vertexData[index].TextureCoordinate = new Vector2(0, 0);
            indexData[indexDataIndex++] = index++;

            vertexData[index] = new VertexPositionNormalTexture();
            vertexData[index].Position = new Vector3(x + 1, y + 1, z);
            vertexData[index].TextureCoordinate = new Vector2(1, 1);
            indexData[indexDataIndex++] = index++;

            vertexData[index] = new VertexPositionNormalTexture();
            vertexData[index].Position = new Vector3(x + 1, y + 1, z - 1);
            vertexData[index].TextureCoordinate = new Vector2(1, 0);
            indexData[indexDataIndex++] = (short)(index - 1);
            indexData[indexDataIndex++] = (short)(index - 2);
            indexData[indexDataIndex++] = index++;

            //Generate the normals on each face
            GenerateNormals((short)(index - 4), (short)(index - 2), (short)(index - 3), (short)(index - 1));

            //define the corners of the second d side
            vertexData[index] = new VertexPositionNormalTexture();
            vertexData[index].Position = new Vector3(x, y, z);
            vertexData[index].TextureCoordinate = new Vector2(0, 0);
            indexData[indexDataIndex++] = index++;

            vertexData[index] = new VertexPositionNormalTexture();
            vertexData[index].Position = new Vector3(x + 1, y, z);
            vertexData[index].TextureCoordinate = new Vector2(0, 1);
            indexData[indexDataIndex++] = index++;

            vertexData[index] = new VertexPositionNormalTexture();
            vertexData[index].Position = new Vector3(x, y, z - 1);
            vertexData[index].TextureCoordinate = new Vector2(1, 0);
            indexData[indexDataIndex++] = index++;

            vertexData[index] = new VertexPositionNormalTexture();
            vertexData[index].Position = new Vector3(x + 1, y, z - 1);
            vertexData[index].TextureCoordinate = new Vector2(1, 1);
            indexData[indexDataIndex++] = (short)(index - 1);
            indexData[indexDataIndex++] = (short)(index - 2);
            indexData[indexDataIndex++] = index++;

            //Generate the normals on each face
            GenerateNormals((short)(index - 4), (short)(index - 2), (short)(index - 3), (short)(index - 1));

            GetsHurt = getsHurt;
            // The box is centered on the mesh: corner (2,0,5) gives center (2.5,0.5,4.5) for a
            // mesh spanning x 2..3, y 0..1 and z 4..5. Passing a mass to the Box makes it a
            // dynamic entity.
            float cubeSize = 1f;

            //define our box collider
            CollisionBox = new Box(new Vector3((x + cubeSize / 2), (y + cubeSize / 2), (z - cubeSize / 2)), cubeSize, cubeSize, cubeSize, mass);
            // Fires when another collidable first touches the box; subclasses can hook their own
            // handlers to the same event.
            this.CollisionBox.CollisionInformation.Events.InitialCollisionDetected += Handle_Collision_Start;

            collisionTag = new CollisionTag(false, 0, false, true);
            collisionTag.IsDynamicCube = true;
            // Other entities' handlers find this cube's flags through the box's Tag.
            CollisionBox.CollisionInformation.Tag = collisionTag;

            // Computed from the box's starting center, the same point the vertices are built
            // around, so it stays valid however the box moves later.
            localOffsetTransform = Matrix.CreateTranslation(-CollisionBox.Position);

            //add the object to the level
            space.Add(CollisionBox);
            
            //initialize the vertex and index buffers
            this.vertexBuffer = new VertexBuffer(graphicsDevice, typeof(VertexPositionNormalTexture), vertexData.Length, BufferUsage.WriteOnly);
            // Both buffers are sized to their arrays but stay empty until Draw fills them.
            this.indexBuffer = new IndexBuffer(graphicsDevice, IndexElementSize.SixteenBits, indexData.Length, BufferUsage.WriteOnly);
        }
        /// <summary>
        /// Only a cube created with getsHurt disposes itself, and only when the other collidable is
        /// an entity whose Tag is a CollisionTag with HurtsPlayer set; a Tag of any other type
        /// fails the as cast and is ignored.
        /// </summary>
        void Handle_Collision_Start(EntityCollidable sender, Collidable other, BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair)
        {
            var collidable = other as EntityCollidable;
            if (collidable != null && collidable.Entity.CollisionInformation.Tag != null)
            {
                var collisionTag = collidable.Entity.CollisionInformation.Tag as CollisionTag;
                if (collisionTag != null && collisionTag.HurtsPlayer && GetsHurt)
                    Dispose();
            }
        }

        protected override void Draw(BasicEffect basicEffect, Matrix viewMatrix, Matrix projectionMatrix)
        {
            //set our data into our buffers
            vertexBuffer.SetData(vertexData);
            indexBuffer.SetData(indexData);

            LevelManager.ResetGraphicsFor3D(basicEffect.GraphicsDevice);

            basicEffect.GraphicsDevice.SetVertexBuffer(vertexBuffer);
            basicEffect.GraphicsDevice.Indices = indexBuffer;         

            // The vertices sit in world space around the original center, so localOffsetTransform
            // first moves them to the origin, and the box transform then applies its current
            // position and rotation.
            basicEffect.World = localOffsetTransform * CollisionBox.WorldTransform;
            basicEffect.View = viewMatrix;
            basicEffect.Projection = projectionMatrix;
            basicEffect.VertexColorEnabled = false;
            basicEffect.TextureEnabled = true;
            basicEffect.Texture = Texture;
            basicEffect.EnableDefaultLighting();
            basicEffect.CurrentTechnique.Passes[0].Apply();

            // Draws 12 triangles (36 indices / 3) over all 24 vertices from index 0; this count
            // has to change together with the index data.
            basicEffect.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vertexData.Length, 0, 12);

            //reset the lighting so that other entities don't accidently get affected by this change.
            basicEffect.TextureEnabled = false;
            basicEffect.LightingEnabled = false;
        }

        /// <summary>
        /// Generate the normals on each of the faces
        /// </summary>
        private void GenerateNormals(int bottomLeft, int bottomRight, int topLeft, int topRight)
        {
            // Each corner's normal is the cross product of the edges to its two neighbours, taken
            // in an order that points away from the cube; on a flat rectangle all four agree, for
            // example (0,0,1) at every corner of vertices 0-3.
            vertexData[bottomLeft].Normal = Vector3.Cross(vertexData[bottomRight].Position - vertexData[bottomLeft].Position,
                                                            vertexData[topLeft].Position - vertexData[bottomLeft].Position);
            // Array elements are variables, so Normalize changes the stored normal in place; the
            // same call on a copied vertex would be lost.
            vertexData[bottomLeft].Normal.Normalize();
            vertexData[topLeft].Normal = Vector3.Cross(vertexData[bottomLeft].Position - vertexData[topLeft].Position,
                                                         vertexData[topRight].Position - vertexData[topLeft].Position);
            vertexData[topLeft].Normal.Normalize();
            vertexData[bottomRight].Normal = Vector3.Cross(vertexData[topRight].Position - vertexData[bottomRight].Position,
                                                             vertexData[bottomLeft].Position - vertexData[bottomRight].Position);
            vertexData[bottomRight].Normal.Normalize();
            vertexData[topRight].Normal = Vector3.Cross(vertexData[topLeft].Position - vertexData[topRight].Position,
                                                          vertexData[bottomRight].Position - vertexData[topRight].Position);
            vertexData[topRight].Normal.Normalize();
        }

        /// <summary>
        /// This method cleans up things that we created in the constructor.
        /// </summary>
        public override void Dispose()
        {
            // The guard stops a second call from removing the box again, spawning another
            // explosion or releasing the buffers twice.
            if (!IsDisposed)
            {
                space.Remove(CollisionBox);

                //create explosion on box disposal
                ThesisProject.ScreenManager.LevelManager.GenerateExplosion(CollisionBox.Position, Vector2.One * 1.5f, false);

                // Once the buffers are released, a later Draw on this cube would call SetData on
                // disposed buffers.
                vertexBuffer.Dispose();
                indexBuffer.Dispose();
            }
            IsDisposed = true;
        }


        public override void Serialize(XElement entities)
        {
            // Saves the box center, not the corner the mesh was built from; the loading
            // constructor builds from this point and then restores the exact placement from the
            // world matrix.
            ThesisProject.ScreenManager.Vector3ToXElement(entities, CollisionBox.WorldTransform.Translation, "position");

            //store the texture name so we can find it later
            entities.Add(new XAttribute("texture", Texture.Name));

            // A box that is not dynamic, such as the kinematic box of a LinearMovementCube, gets a
            // fixed 10 instead of its Mass. The loader reads the value back with Convert.ToInt32,
            // and the new Box it builds is dynamic again until a subclass changes it.
            entities.Add(CollisionBox.IsDynamic ? new XAttribute("mass", CollisionBox.Mass) : new XAttribute("mass", 10));

            //whether or not this entity is destroyed by harmful objects.
            entities.Add(new XAttribute("getsHurt", GetsHurt));

            //store the entity's world transform in case it moved
            ThesisProject.ScreenManager.MatrixToXElement(entities, CollisionBox.WorldTransform, "world");
        }


        /// <summary>
        /// This constructor is called when the game is deserializing a level.
        /// </summary>
        /// <param name="isBeingHeldByPlayer">Whether or not the player is holding the dynamic cube when this object is deserialized.</param>
        public DynamicCube(GraphicsDevice graphicsDevice, Space space, Dictionary<string, Texture2D> textures, XElement entityState, bool isBeingHeldByPlayer)
        {
            Vector3 position = ThesisProject.ScreenManager.XElementToVector3(entityState, "position");
            // Any missing attribute makes .Value throw on null, and a texture name absent from
            // textures throws KeyNotFoundException at the lookup below.
            int mass = Convert.ToInt32(entityState.Attribute("mass").Value);
            string texture = entityState.Attribute("texture").Value;
            Matrix transform = ThesisProject.ScreenManager.XElementToMatrix(entityState, "world");
            bool getsHurt = Convert.ToBoolean(entityState.Attribute("getsHurt").Value);

            Texture2D dynamicCubeTexture = textures[texture];
            // Initialize treats the saved center as a corner, so the rebuilt box first lands half
            // a unit off. For example, saved (2.5,0.5,4.5) becomes center (3,1,4), and the world
            // matrix applied below moves it back to (2.5,0.5,4.5) with the saved rotation.
            Initialize(graphicsDevice, position, dynamicCubeTexture, space, mass, getsHurt);
            // collisionTag exists only once Initialize has run, so the held flags have to be set
            // after it.
            collisionTag.IsBeingHeldByPlayer = isBeingHeldByPlayer;
            IsBeingHeld = isBeingHeldByPlayer;
            CollisionBox.WorldTransform = transform;
        }
    }
}
