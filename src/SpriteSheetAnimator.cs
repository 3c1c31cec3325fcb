/*
 * Steps through the frames of a horizontal sprite sheet on a fixed timer, either by rewriting the
 * u coordinates of a quad's four vertices or by moving a source rectangle across the texture.
 * Frames are counted from 1 and wrap back to 1 after the last.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AllaVel
{ 
   public class SpriteSheetAnimator
    {
        private double ellapsedAnimationTime = 0;
        private float frameWidth;
        private float frameHeight;
        private VertexPositionNormalTexture[] vertexData;

        public float TIME_PER_FRAME { get; set; }
        public float FRAMES_PER_TEXTURE { get; private set; }

        public int CURRENT_FRAME { get; private set; }
        public Rectangle SourceRectangle { get; private set; }

        public SpriteSheetAnimator(float framesPerTexture, float timePerFrame, VertexPositionNormalTexture[] vertexData)
        {
            FRAMES_PER_TEXTURE = framesPerTexture;
            TIME_PER_FRAME = timePerFrame;
            this.vertexData = vertexData;
            CURRENT_FRAME = 1;
            SourceRectangle = Rectangle.Empty;
            UpdateTextureCoords();
        }

        public SpriteSheetAnimator(float framesPerTexture, float timePerFrame, Vector2 textureSize)
        {
            FRAMES_PER_TEXTURE = framesPerTexture;
            TIME_PER_FRAME = timePerFrame;
            frameWidth = textureSize.X / framesPerTexture;
            frameHeight = textureSize.Y;
            CURRENT_FRAME = 1;
            SourceRectangle = new Rectangle((int)((CURRENT_FRAME - 1) * frameWidth), 0, (int)frameWidth, (int)frameHeight);
        }

        public void Update(GameTime gameTime)
        { 
            ellapsedAnimationTime += gameTime.ElapsedGameTime.TotalMilliseconds; 

            // The timer resets to 0 rather than subtracting TIME_PER_FRAME, so at most one frame
            // advances per Update call.
            if (ellapsedAnimationTime > TIME_PER_FRAME)
            {
                ellapsedAnimationTime = 0; 

                CURRENT_FRAME++; 

                if (CURRENT_FRAME > FRAMES_PER_TEXTURE)
                    CURRENT_FRAME = 1; 

                UpdateTextureCoords(); 
                UpdateSourceRectangle();
            }
        }

        private void UpdateTextureCoords()
        { // Which frame are we displaying? 
            if (vertexData != null)
            {
                // Vertices 0 and 1 take the frame's left edge and 2 and 3 its right edge; with 16
                // frames, frame 3 spans u 0.125 to 0.1875. The array is written in place, so
                // whoever holds it sees the change.
                vertexData[0].TextureCoordinate = new Vector2((CURRENT_FRAME - 1) / FRAMES_PER_TEXTURE, 1); 
                vertexData[1].TextureCoordinate = new Vector2((CURRENT_FRAME - 1) / FRAMES_PER_TEXTURE, 0); 
                vertexData[2].TextureCoordinate = new Vector2(CURRENT_FRAME / FRAMES_PER_TEXTURE, 1); 
                vertexData[3].TextureCoordinate = new Vector2(CURRENT_FRAME / FRAMES_PER_TEXTURE, 0);
            }
        }

        private void UpdateSourceRectangle()
        { // Source Rectangle 
            // With a 512-pixel-wide sheet of 16 frames, frameWidth is 32 and frame 3 starts at x =
            // 64. frameWidth and frameHeight are set only by the textureSize constructor.
            SourceRectangle = new Rectangle((int)((CURRENT_FRAME - 1) * frameWidth), 0, (int)frameWidth, (int)frameHeight);
        }
    }
}
