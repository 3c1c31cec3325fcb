/*
 * Builds one textured, lit triangle mesh out of any number of axis-aligned boxes and cycles its
 * texture on a timer. Each AddCube call appends 24 vertices and 36 indices to growing lists and
 * gives each face its own normals. It then snapshots the lists into arrays and recreates the GPU
 * buffers. Draw uploads those arrays on every call and draws 12 triangles per cube, so AddCube
 * must run before Draw. A static list records the cubes added with serialization on; Serialize
 * writes it as numbered XML attributes, and the static UnSerialize reads them back into a second
 * static list.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using ThesisProject;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Linq;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Collidables;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics;
#endregion

namespace AllaVel
{
    public class StaticCube : DrawableEntity
    {
        #region Private members

        /// <summary>
        /// Reassigned to identity on every Draw, since the mesh positions are already absolute.
        /// </summary>
        Matrix World;

        /// <summary>
        /// vertexData and indexData are snapshots of the temp lists taken at the end of each
        /// AddCube; Draw uploads these arrays, not the lists.
        /// </summary>
        VertexPositionNormalTexture[] vertexData;

        /// <summary>
        /// These lists grow across AddCube calls and keep every cube added so far;
        /// ComputeVertexNormals edits the vertex list in place before the snapshot.
        /// </summary>
        List<VertexPositionNormalTexture> vertexDataTemp;
        List<short> indexDataTemp;

        short[] indexData;

        VertexBuffer vertexBuffer;
        IndexBuffer indexBuffer;

        /// <summary>
        /// These are the frames that Update cycles through; the constructor makes the first one
        /// current, so the array must not be empty.
        /// </summary>
        Texture2D[] textures;

        /// <summary>
        /// vOffset is the index the next vertex will receive and grows by 24 per cube; numCubes
        /// sets the triangle count passed to DrawIndexedPrimitives.
        /// </summary>
        short vOffset;
        int numCubes;

        #endregion

        #region Public members

        public StaticCube(Texture2D[] textures, double timePerTexture)
        {
            this.textures = textures;
            this.Texture = textures[0];
            this.timePerTexture = timePerTexture;

            // SerializedCubeStates is static, so constructing any StaticCube drops the records of
            // cubes added to every earlier instance.
            SerializedCubeStates.Clear();

            // Initialize our vertex and index data. The index data hasn't changed structure since the simple shape, but the UVs have.
            // Our vertex data is now a list since it is dynamically allocated.
            vertexDataTemp = new List<VertexPositionNormalTexture>();
            indexDataTemp = new List<short>();
        }

        // Add a new 3D cube to the box
        public void AddCube(GraphicsDevice graphicsDevice, Vector3 position, Vector3 size, bool causesDamage, bool doSerialize)
        {
            // Records the texture that is current at call time; a later swap by Update does not
            // change what was recorded.
            if (doSerialize)
            {
                SerializedCubeStates.Add(new CubeState(Texture.Name, position, size, causesDamage));
            }

            // Counted whether or not doSerialize is set, so every added cube is drawn.
            numCubes++;

            // Position is one corner. With position (0,0,0) and size (2,1,3), the box spans x 0 to
            // 2, y 0 to 1 and z 0 to -3, so depth runs toward negative Z.
            float xpos = position.X;
            float ypos = position.Y;
            float zpos = position.Z;

            float w = size.X;
            float h = size.Y;
            float d = size.Z;

            // The sizes double as texture coordinates, so UVs run from 0 to the face's extent
            // rather than from 0 to 1; a 2 by 1 face maps U 0..2 and V 0..1.
            float boxWidth = w;
            float boxHeight = h;
            float boxDepth = d;

            // Tri 1
            VertexPositionNormalTexture tempVert = new VertexPositionNormalTexture();
            tempVert.Position = new Vector3(xpos, ypos, zpos); // Left bottom back
            tempVert.TextureCoordinate = new Vector2(0.0f, 0.0f);
            vertexDataTemp.Add(tempVert);
            // Each face adds four new vertices and never reuses another face's corners, so every
            // face can carry its own normal and UVs.
            indexDataTemp.Add(vOffset++);

            tempVert = new VertexPositionNormalTexture();
            tempVert.Position = new Vector3(xpos, ypos + h, zpos); // Left top back
            tempVert.TextureCoordinate = new Vector2(0.0f, boxHeight);
            vertexDataTemp.Add(tempVert);
            indexDataTemp.Add(vOffset++);

            tempVert = new VertexPositionNormalTexture();
            tempVert.Position = new Vector3(xpos + w, ypos, zpos); // Right bottom back
            tempVert.TextureCoordinate = new Vector2(boxWidth, 0.0f);
            vertexDataTemp.Add(tempVert);
            indexDataTemp.Add(vOffset++);

            // Tri 2
            tempVert = new VertexPositionNormalTexture();
            tempVert.Position = new Vector3(xpos + w, ypos + h, zpos); // Right top back
            tempVert.TextureCoordinate = new Vector2(boxWidth, boxHeight);
            vertexDataTemp.Add(tempVert);
            // With a face's first three vertices at o, o+1 and o+2, these two indices plus the new
            // vertex o+3 form the second triangle (o+2, o+1, o+3). It shares the edge from o+1 to
            // o+2 with the first triangle (o, o+1, o+2).
            indexDataTemp.Add((short)(vOffset - 1));
            indexDataTemp.Add((short)(vOffset - 2));
            indexDataTemp.Add(vOffset++);
            // vOffset is now o+4, so this passes o as bottom left, o+2 as bottom right, o+1 as top
            // left and o+3 as top right, matching the order the corners were added.
            ComputeVertexNormals(vOffset - 4, vOffset - 2, vOffset - 3, vOffset - 1);

            // Tri 3
            tempVert = new VertexPositionNormalTexture();
            // The front face runs from right to left, so its cross product points toward negative
            // Z, out of the box.
            tempVert.Position = new Vector3(xpos + w, ypos, zpos - d); // Right bottom front
            tempVert.TextureCoordinate = new Vector2(boxWidth, 0.0f);
            vertexDataTemp.Add(tempVert);
            indexDataTemp.Add(vOffset++);

            tempVert = new VertexPositionNormalTexture();
            tempVert.Position = new Vector3(xpos + w, ypos + h, zpos - d); // Right top front
            tempVert.TextureCoordinate = new Vector2(boxWidth, boxHeight);
            vertexDataTemp.Add(tempVert);
            indexDataTemp.Add(vOffset++);

            tempVert = new VertexPositionNormalTexture();
            tempVert.Position = new Vector3(xpos, ypos, zpos - d); // Left bottom front
            tempVert.TextureCoordinate = new Vector2(0.0f, 0.0f);
            vertexDataTemp.Add(tempVert);
            indexDataTemp.Add(vOffset++);

            // Tri 4
            tempVert = new VertexPositionNormalTexture();
            tempVert.Position = new Vector3(xpos, ypos + h, zpos - d); // Left top front
            tempVert.TextureCoordinate = new Vector2(0.0f, boxHeight);
            vertexDataTemp.Add(tempVert);
            indexDataTemp.Add((short)(vOffset - 1));
            indexDataTemp.Add((short)(vOffset - 2));
            indexDataTemp.Add(vOffset++);
            ComputeVertexNormals(vOffset - 4, vOffset - 2, vOffset - 3, vOffset - 1);

            // Tri 5
            tempVert = new VertexPositionNormalTexture();
            // The left face spans depth and height, so its U runs over boxDepth and its normal
            // comes out toward negative X.
            tempVert.Position = new Vector3(xpos, ypos, zpos - d); // Left bottom front
            tempVert.TextureCoordinate = new Vector2(0.0f, boxHeight);
            vertexDataTemp.Add(tempVert);
            indexDataTemp.Add(vOffset++);

            tempVert = new VertexPositionNormalTexture();
            tempVert.Position = new Vector3(xpos, ypos + h, zpos - d); // Left top front
            tempVert.TextureCoordinate = new Vector2(0.0f, 0.0f);
            vertexDataTemp.Add(tempVert);
            indexDataTemp.Add(vOffset++);

            tempVert = new VertexPositionNormalTexture();
            tempVert.Position = new Vector3(xpos, ypos, zpos); // Left bottom back
            tempVert.TextureCoordinate = new Vector2(boxDepth, boxHeight);
            vertexDataTemp.Add(tempVert);
            indexDataTemp.Add(vOffset++);

            // Tri 6
            tempVert = new VertexPositionNormalTexture();
            tempVert.Position = new Vector3(xpos, ypos + h, zpos); // Left top back
            tempVert.TextureCoordinate = new Vector2(boxDepth, 0.0f);
            vertexDataTemp.Add(tempVert);
            indexDataTemp.Add((short)(vOffset - 1));
            indexDataTemp.Add((short)(vOffset - 2));
            indexDataTemp.Add(vOffset++);
            ComputeVertexNormals(vOffset - 4, vOffset - 2, vOffset - 3, vOffset - 1);

            // Tri 7
            tempVert = new VertexPositionNormalTexture();
            tempVert.Position = new Vector3(xpos + w, ypos, zpos); // Right bottom back
            tempVert.TextureCoordinate = new Vector2(0.0f, boxHeight);
            vertexDataTemp.Add(tempVert);
            indexDataTemp.Add(vOffset++);

            tempVert = new VertexPositionNormalTexture();
            tempVert.Position = new Vector3(xpos + w, ypos + h, zpos); // Right top back
            tempVert.TextureCoordinate = new Vector2(0.0f, 0.0f);
            vertexDataTemp.Add(tempVert);
            indexDataTemp.Add(vOffset++);

            tempVert = new VertexPositionNormalTexture();
            tempVert.Position = new Vector3(xpos + w, ypos, zpos - d); // Right bottom front
            tempVert.TextureCoordinate = new Vector2(boxDepth, boxHeight);
            vertexDataTemp.Add(tempVert);
            indexDataTemp.Add(vOffset++);

            // Tri 8
            tempVert = new VertexPositionNormalTexture();
            tempVert.Position = new Vector3(xpos + w, ypos + h, zpos - d); // Right top front
            tempVert.TextureCoordinate = new Vector2(boxDepth, 0.0f);
            vertexDataTemp.Add(tempVert);
            indexDataTemp.Add((short)(vOffset - 1));
            indexDataTemp.Add((short)(vOffset - 2));
            indexDataTemp.Add(vOffset++);
            ComputeVertexNormals(vOffset - 4, vOffset - 2, vOffset - 3, vOffset - 1);

            // Tri 9
            tempVert = new VertexPositionNormalTexture();
            // On the top face, bottom right minus bottom left is (w,0,0) and top left minus bottom
            // left is (0,0,-d), so the normal comes out along positive Y.
            tempVert.Position = new Vector3(xpos, ypos + h, zpos); // Left top back
            tempVert.TextureCoordinate = new Vector2(0.0f, boxDepth);
            vertexDataTemp.Add(tempVert);
            indexDataTemp.Add(vOffset++);

            tempVert = new VertexPositionNormalTexture();
            tempVert.Position = new Vector3(xpos, ypos + h, zpos - d); // Left top front
            tempVert.TextureCoordinate = new Vector2(0.0f, 0.0f);
            vertexDataTemp.Add(tempVert);
            indexDataTemp.Add(vOffset++);

            tempVert = new VertexPositionNormalTexture();
            tempVert.Position = new Vector3(xpos + w, ypos + h, zpos); // Right top back
            tempVert.TextureCoordinate = new Vector2(boxWidth, boxDepth);
            vertexDataTemp.Add(tempVert);
            indexDataTemp.Add(vOffset++);

            // Tri 10
            tempVert = new VertexPositionNormalTexture();
            tempVert.Position = new Vector3(xpos + w, ypos + h, zpos - d); // Right top front
            tempVert.TextureCoordinate = new Vector2(boxWidth, 0.0f);
            vertexDataTemp.Add(tempVert);
            indexDataTemp.Add((short)(vOffset - 1));
            indexDataTemp.Add((short)(vOffset - 2));
            indexDataTemp.Add(vOffset++);
            ComputeVertexNormals(vOffset - 4, vOffset - 2, vOffset - 3, vOffset - 1);

            // Tri 11
            tempVert = new VertexPositionNormalTexture();
            // On the bottom face, U runs over depth and V over width, and the normal comes out
            // toward negative Y.
            tempVert.Position = new Vector3(xpos, ypos, zpos); // Left bottom back
            tempVert.TextureCoordinate = new Vector2(0.0f, 0.0f);
            vertexDataTemp.Add(tempVert);
            indexDataTemp.Add(vOffset++);

            tempVert = new VertexPositionNormalTexture();
            tempVert.Position = new Vector3(xpos + w, ypos, zpos); // Right bottom back
            tempVert.TextureCoordinate = new Vector2(0.0f, boxWidth);
            vertexDataTemp.Add(tempVert);
            indexDataTemp.Add(vOffset++);

            tempVert = new VertexPositionNormalTexture();
            tempVert.Position = new Vector3(xpos, ypos, zpos - d); // Left bottom front
            tempVert.TextureCoordinate = new Vector2(boxDepth, 0.0f);
            vertexDataTemp.Add(tempVert);
            indexDataTemp.Add(vOffset++);

            // Tri 12
            tempVert = new VertexPositionNormalTexture();
            tempVert.Position = new Vector3(xpos + w, ypos, zpos - d); // Right bottom front
            tempVert.TextureCoordinate = new Vector2(boxDepth, boxWidth);
            vertexDataTemp.Add(tempVert);
            indexDataTemp.Add((short)(vOffset - 1));
            indexDataTemp.Add((short)(vOffset - 2));
            indexDataTemp.Add(vOffset++);
            ComputeVertexNormals(vOffset - 4, vOffset - 2, vOffset - 3, vOffset - 1);

            // Convert our vertex list to an array - unfortunately we had to
            // wait until we were done adding to it so we know what the offset is
            vertexData = vertexDataTemp.ToArray();
            // Both arrays hold every cube added so far, not just this one, because the temp lists
            // are never cleared.
            indexData = indexDataTemp.ToArray();

            // Create the vertex and index buffers sized for the data, releasing the ones an
            // earlier call made
            if (vertexBuffer != null)
            {
                vertexBuffer.Dispose();
                indexBuffer.Dispose();
            }
            // The buffers are only allocated here; their contents are filled in Draw.
            vertexBuffer = new VertexBuffer(graphicsDevice, typeof(VertexPositionNormalTexture), vertexData.Length, BufferUsage.WriteOnly);
            indexBuffer = new IndexBuffer(graphicsDevice, IndexElementSize.SixteenBits, indexData.Length, BufferUsage.WriteOnly);
        }

        /// <summary>
        /// timePerTexture is in milliseconds, matching what Update adds from ElapsedGameTime;
        /// ellapsedTime and texturesIndex carry the animation state between frames.
        /// </summary>
        double timePerTexture;
        double ellapsedTime;
        int texturesIndex;

        /// <summary>
        /// Needs AddCube to have run first, because the buffers are created there and are null
        /// until then. Uploads the full vertex and index arrays on each call, then binds the
        /// buffers, configures the effect and draws.
        /// </summary>
        protected override void Draw(BasicEffect basicEffect, Matrix viewMatrix, Matrix projectionMatrix)
        {
            // Copy the vertex and index data into their buffers before drawing.
            vertexBuffer.SetData<VertexPositionNormalTexture>(vertexData);
            indexBuffer.SetData<short>(indexData);


            LevelManager.ResetGraphicsFor3D(basicEffect.GraphicsDevice);

            basicEffect.GraphicsDevice.SetVertexBuffer(vertexBuffer);
            basicEffect.GraphicsDevice.Indices = indexBuffer;

            // Identity because AddCube already placed every vertex at its world position.
            World = Matrix.Identity;

            basicEffect.World = World;
            basicEffect.View = viewMatrix;
            basicEffect.Projection = projectionMatrix;

            basicEffect.VertexColorEnabled = false;
            basicEffect.TextureEnabled = true;
            // Texture is whichever frame Update last selected.
            basicEffect.Texture = Texture;
            basicEffect.EnableDefaultLighting();

            // We now use this call to make sure we are using the texture (since texture is now stored on the box)
            // You should call this for every texture you apply.
            basicEffect.CurrentTechnique.Passes[0].Apply();

            // Draw the indexed triangle list, 12 triangles per cube.
            basicEffect.GraphicsDevice.DrawIndexedPrimitives(
                PrimitiveType.TriangleList, 0, 0, vertexData.Length, 0, 12 * numCubes);

            // Don't let any other texture mapped object use the same texture since they might
            // use a different texture coordinate layout.
            basicEffect.TextureEnabled = false;
            // Lighting is turned off as well, so the next object does not inherit the default
            // lighting enabled above.
            basicEffect.LightingEnabled = false;
        }

        /// <summary>
        /// Accumulates frame time and steps to the next texture once more than timePerTexture has
        /// passed. With 500 ms and 16.7 ms frames, 29 frames reach 483.4 and the 30th reaches
        /// 500.1, so the swap happens on the 30th. Resetting to zero drops the 0.1 ms overshoot.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            ellapsedTime += gameTime.ElapsedGameTime.TotalMilliseconds;

            if (ellapsedTime > timePerTexture)
            {
                texturesIndex++;
                ellapsedTime = 0;

                // Wraps back to the first texture; with a single texture, the index returns to 0
                // every time.
                if (texturesIndex >= textures.Length)
                {
                    texturesIndex = 0;
                }

                Texture = textures[texturesIndex];
            }
        }

        /// <summary>
        /// Throws on every call, so code that disposes entities in general must leave StaticCube
        /// out.
        /// </summary>
        public override void Dispose()
        {
            throw new NotImplementedException("Can't dispose a static cube!");
        }

        #region Serialization

        #region Saving

        /// <summary>
        /// Static and shared by all instances: AddCube appends to it and the constructor clears it.
        /// </summary>
        private static List<CubeState> SerializedCubeStates = new List<CubeState>();

        /// <summary>
        /// Writes all recorded cubes as flat attributes on the given element: numStaticCubes, then
        /// for each index i from 0, texture{i} and causesDamage{i}, plus position{i} and size{i}
        /// through ScreenManager.Vector3ToXElement. This is the layout UnSerialize reads back.
        /// </summary>
        public override void Serialize(XElement entities)
        {
            entities.Add(new XAttribute("numStaticCubes", SerializedCubeStates.Count));

            for (int i = 0; i < SerializedCubeStates.Count; i++)
            {
                CubeState cubeState = SerializedCubeStates[i];

                entities.Add(new XAttribute("texture" + i, cubeState.Texture));

                entities.Add(new XAttribute("causesDamage" + i, cubeState.CausesDamage));

                ScreenManager.Vector3ToXElement(entities, cubeState.Position, "position" + i);
                ScreenManager.Vector3ToXElement(entities, cubeState.Size, "size" + i);
            }

            // Clears the loaded list, not the recorded one, so SerializedCubeStates stays intact
            // for the next save.
            UnSerializedCubeStates.Clear();
        }

        #endregion Saving

        #region Loading

        /// <summary>
        /// An immutable record of one cube's construction arguments, used both when saving and for
        /// the results of loading.
        /// </summary>
        public class CubeState
        {
            #region Properties

            public Vector3 Position { get; private set; }
            
            public Vector3 Size { get; private set; }

            public bool CausesDamage { get; private set; }

            public string Texture { get; private set; }

            #endregion Properties

            #region Public Members

            public CubeState(string texture, Vector3 position, Vector3 size, bool causesDamage)
            {
                this.Texture = texture;
                this.Position = position;
                this.Size = size;
                this.CausesDamage = causesDamage;
            }

            #endregion Public Members
        }

        /// <summary>
        /// Public and static; UnSerialize fills it and Serialize empties it at its end.
        /// </summary>
        public static List<CubeState> UnSerializedCubeStates = new List<CubeState>();

        /// <summary>
        /// Replaces the list's contents with the cubes described on entities. A missing attribute
        /// makes .Value throw, and a non-numeric count or a non-boolean flag makes Convert throw,
        /// leaving the list holding only the cubes read before the failure.
        /// </summary>
        public static void UnSerialize(XElement entities)
        {
            UnSerializedCubeStates.Clear();

            int numberOfCubes = Convert.ToInt32(entities.Attribute("numStaticCubes").Value);

            for (int i = 0; i < numberOfCubes; i++)
            {
                string texture = entities.Attribute("texture" + i).Value;

                // Convert.ToBoolean accepts the true or false text that XAttribute writes for a
                // bool, in any letter case.
                bool causesDamage = Convert.ToBoolean(entities.Attribute("causesDamage" + i).Value);

                Vector3 position = ScreenManager.XElementToVector3(entities, "position" + i);
                Vector3 size = ScreenManager.XElementToVector3(entities, "size" + i);

                UnSerializedCubeStates.Add(new CubeState(texture, position, size, causesDamage));
            }
        }

        #endregion Loading

        #endregion Serialization

        #endregion Public members

        #region Private members

        /// <summary>
        /// Gives each of a quad's four vertices a unit normal from the cross product of its edges
        /// to the two neighbouring corners. For a flat rectangle all four results match. For a back
        /// face of width 2 and height 1, bottom right minus bottom left is (2,0,0) and top left
        /// minus bottom left is (0,1,0); their cross product (0,0,2) normalizes to (0,0,1).
        /// </summary>
        private void ComputeVertexNormals(int bottomLeft, int bottomRight, int topLeft, int topRight)
        {
            // Point A is bottom left, we'll call it x for now
            VertexPositionNormalTexture x = vertexDataTemp[bottomLeft];

            // Work out the normal, we'll leave x in its current location in our list
            x.Normal = Vector3.Cross(vertexDataTemp[bottomRight].Position - vertexDataTemp[bottomLeft].Position,
                vertexDataTemp[topLeft].Position - vertexDataTemp[bottomLeft].Position);
            // x is a copy of the struct from the list, so the normal only takes effect once x is
            // stored back below.
            x.Normal.Normalize();

            // Update the normal
            vertexDataTemp[bottomLeft] = x;

            // Point C is top left, so we'll call it x again
            x = vertexDataTemp[topLeft];

            // Work out the normal, leave x where it is
            x.Normal = Vector3.Cross(vertexDataTemp[bottomLeft].Position - vertexDataTemp[topLeft].Position,
                vertexDataTemp[topRight].Position - vertexDataTemp[topLeft].Position);
            x.Normal.Normalize();

            // Update the normal
            vertexDataTemp[topLeft] = x;

            // Point B is bottom right
            x = vertexDataTemp[bottomRight];

            // The edge order turns the same way around every corner, so each cross product points
            // in the same direction.
            x.Normal = Vector3.Cross(vertexDataTemp[topRight].Position - vertexDataTemp[bottomRight].Position,
                 vertexDataTemp[bottomLeft].Position - vertexDataTemp[bottomRight].Position);
            x.Normal.Normalize();

            vertexDataTemp[bottomRight] = x;

            // Point D is top right
            x = vertexDataTemp[topRight];

            x.Normal = Vector3.Cross(vertexDataTemp[topLeft].Position - vertexDataTemp[topRight].Position,
                vertexDataTemp[bottomRight].Position - vertexDataTemp[topRight].Position);
            x.Normal.Normalize();

            vertexDataTemp[topRight] = x;
        }

        #endregion Private members
    }
}
