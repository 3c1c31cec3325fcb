/*
 * Draws a box of six textured squares around the camera as a background. The constructor loads six
 * textures from the asset dictionary, which must hold the keys front, back, left, right, sky and
 * ground, and builds one shared quad. Draw reuses that quad six times: each time it rotates and
 * translates the quad onto a face, then shifts it with the camera's horizontal position so the box
 * stays centred under the player.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace AllaVel
{
    public class SkyBox
    {
        private Texture2D frontTexture;
        private Texture2D backTexture;
        private Texture2D groundTexture;
        private Texture2D leftTexture;
        private Texture2D rightTexture;
        private Texture2D skyTexture;
        /// <summary>
        /// Four corners of one square in the XY plane, shared by every face and drawn as a
        /// two-triangle strip.
        /// </summary>
        private VertexPositionColorTexture[] skyVertices = new VertexPositionColorTexture[4];
        private GraphicsDevice device;
        private BasicEffect effect;
        /// <summary>
        /// Half the side of each face, and the distance of each side face from the centre. It is
        /// twice the constructor's size, so a size of 150 gives 300.
        /// </summary>
        private float EDGE;
        /// <summary>
        /// Vertical offset added to the four side faces and the top. The ground face ignores it.
        /// </summary>
        public float DROP = 410;

        /// <summary>
        /// Constructor for the SkyBox..
        /// </summary>
        public SkyBox(float size, Dictionary<string, string> assets, ContentManager Content, GraphicsDevice device)
        {
            EDGE = 2 * size;
            this.device = device;

            frontTexture = Content.Load<Texture2D>(assets["front"]);
            backTexture = Content.Load<Texture2D>(assets["back"]);
            leftTexture = Content.Load<Texture2D>(assets["left"]);
            rightTexture = Content.Load<Texture2D>(assets["right"]);
            skyTexture = Content.Load<Texture2D>(assets["sky"]);
            groundTexture = Content.Load<Texture2D>(assets["ground"]);

            InitializeSkybox();
        }

        private void InitializeSkybox()
        {
            Vector3 v = Vector3.Zero;
            Vector2 u = Vector2.Zero;
            Color c = Color.White;
            effect = new BasicEffect(device);
            effect.TextureEnabled = true;

            v.X = EDGE;
            v.Y = -EDGE;
            // Texture coordinates run from 0.003 to 0.997 rather than 0 to 1, so samples are taken
            // slightly inside each image's border. U runs from +X to -X, so the image reads left
            // to right when the quad is seen from the centre looking along +Z.
            u.X = 0.003f;
            u.Y = 0.997f;
            skyVertices[0] = new VertexPositionColorTexture(v, c, u);

            v.X = EDGE;
            v.Y = EDGE;
            u.X = 0.003f;
            u.Y = 0.003f;
            skyVertices[1] = new VertexPositionColorTexture(v, c, u);

            v.X = -EDGE;
            v.Y = -EDGE;
            u.X = 0.997f;
            u.Y = 0.997f;
            skyVertices[2] = new VertexPositionColorTexture(v, c, u);

            v.X = -EDGE;
            v.Y = EDGE;
            u.X = 0.997f;
            u.Y = 0.003f;
            skyVertices[3] = new VertexPositionColorTexture(v, c, u);
        }

        public void Draw(FirstPersonCamera camera)
        {
            Matrix transforms;
            Matrix rT = Matrix.CreateRotationY(0);
            Matrix rP = Matrix.CreateRotationX(0);
            // Each face sets tT, but rT and rP carry over from the previous face unless reset. The
            // back face relies on their identity start values, and the bottom face resets rT
            // itself.
            Matrix tT = Matrix.CreateTranslation(0, 0, 0);
            // Follows only the camera's horizontal position, X and Z.
            Matrix tP = Matrix.CreateTranslation(camera.Position.X, 0, camera.Position.Z);

            for (int i = 0; i < 6; i++)
            {
                switch (i)
                {
                    // back
                    case 0:
                        tT = Matrix.CreateTranslation(0, DROP, EDGE);
                        effect.Texture = backTexture;
                        break;

                    //left
                    case 1:
                        tT = Matrix.CreateTranslation(-EDGE, DROP, 0);
                        rT = Matrix.CreateRotationY(-MathHelper.PiOver2);
                        // The face at -X gets rightTexture and the face at +X gets leftTexture.
                        effect.Texture = rightTexture;
                        break;

                    //front
                    case 2:
                        tT = Matrix.CreateTranslation(0, DROP, -EDGE);
                        rT = Matrix.CreateRotationY(MathHelper.Pi);
                        effect.Texture = frontTexture;
                        break;

                    //right
                    case 3:
                        tT = Matrix.CreateTranslation(EDGE, DROP, 0);
                        rT = Matrix.CreateRotationY(MathHelper.PiOver2);
                        effect.Texture = leftTexture;
                        break;

                    //top
                    case 4:
                        // The side faces span DROP-EDGE to DROP+EDGE vertically, so placing the
                        // top at EDGE+DROP caps them whatever DROP is.
                        tT = Matrix.CreateTranslation(0, EDGE + DROP, 0);
                        rP = Matrix.CreateRotationX(-MathHelper.PiOver2);
                        rT = Matrix.CreateRotationY(MathHelper.Pi);
                        effect.Texture = skyTexture;
                        break;

                    //bottom
                    case 5:
                        // The ground sits a quarter of EDGE below the origin, for example -75 when
                        // EDGE is 300, and does not move with DROP.
                        tT = Matrix.CreateTranslation(0, -EDGE / 4, 0);
                        rP = Matrix.CreateRotationX(MathHelper.PiOver2);
                        rT = Matrix.CreateRotationY(0);
                        effect.Texture = groundTexture;
                        break;
                }

                // XNA multiplies row vectors, so the quad is first tilted (rP), then turned (rT),
                // then moved onto its face (tT), and finally shifted with the camera (tP).
                transforms = rP * rT * tT * tP;

                effect.World = transforms;
                effect.View = camera.View;
                effect.Projection = camera.Projection;

                effect.CurrentTechnique.Passes[0].Apply();

                // A triangle strip turns the four vertices into two triangles, from vertices 0,1,2
                // and 1,2,3, which together cover the square.
                device.DrawUserPrimitives(PrimitiveType.TriangleStrip, skyVertices, 0, 2);
            }
        }
    }
}
