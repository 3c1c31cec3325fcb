using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Xml.Linq;
using BEPUphysics;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Materials;
using BEPUphysics.Entities.Prefabs;

namespace AllaVel
{
	/// <summary>
	/// Permits us to draw 2-dimensional animated objects; mostly used for items/monsters
	/// This class permits one to draw an object from a texture with frames, and it is then animated
	/// </summary>
	public class Billboard : DrawableEntity
	{
		/// <summary>
		/// Quick access to the default emissive color, also used to check if the user set the emissive color to something else
		/// </summary>
		public static readonly Vector3 DEFAULT_EMISSIVE_COLOR = Vector3.One;

		/// <summary>
		/// Whether or not to pause the animation
		/// </summary>
		public bool IsAnimationPaused;

		/// <summary>
		/// Instead of positioning the CollisionBox at the bottom, this positions it at the center
		/// </summary>
		public Vector3 CenteredPosition { get; set; }

		/// <summary>
		/// This is the world view, used to update its position and orientation
		/// </summary>
		public Matrix World { get; private set; }

		/// <summary>
		/// Determines the drawn object's color, defaults to no emission
		/// </summary>
		public Vector3 EmissiveColor { get; protected set; }
		
		/// <summary>
		/// Needed to face the camera and to measure the distance to the player
		/// </summary>
		protected FirstPersonCamera Camera;

		/// <summary>
		/// This is the vertices we will use to draw the two planes for the billboarding effect
		/// </summary>
		private VertexPositionNormalTexture[] vertexData;

		/// <summary>
		/// Supports animation over the vertices by cycling through frames horizontally (changing uv coords). Animation speed is
		/// based on game time.
		/// </summary>
		protected SpriteSheetAnimator SpriteSheetAnimator { get; private set; }
		
		/// <summary>
		/// This is the billboard "up" direction in world space. Means that objects are rotated around this so that they are
		/// alway facing the camera instead of looking camera with a different view angle (e.g. monsters when you look up)
		/// Set in UpdateDrawInformation
		/// </summary>
		private Vector3 billboardUP;

		/// <summary>
		/// If this is set to be sphereical, then the object will fully move along with the billboard rotation,
		/// On the other hand, if it is rigid around the y-axis, it will align with the y-axis instead
		/// </summary>
		private bool IsSphereical;

		/// <summary>
		/// Whether the physics engine moves this billboard, or it stays at its centered position
		/// </summary>
		private bool isAffectedByGravity;

		public Billboard(FirstPersonCamera camera, Texture2D animationTexture, Vector3 centeredPosition, Vector2 size, 
		                 Space space, float framesPerTexture, float timePerFrame, bool isSpherical, bool isAffectedByGravity)
		{
			// Subclasses built with the empty constructor must call Initialize themselves. Until
			// they do, Camera, CollisionBox and the animator are null, and Update would throw.
			Initialize (camera, animationTexture, centeredPosition, size, space, framesPerTexture, timePerFrame, isSpherical, isAffectedByGravity);
		}

		public Billboard() {}

		protected void Initialize(FirstPersonCamera camera, Texture2D animationTexture, Vector3 centeredPosition, Vector2 size, 
		                          Space space, float framesPerTexture, float timePerFrame, bool isSpherical, bool isAffectedByGravity)
		{
			//These will always just be zero, so no need to have a variable for 3 floats that are always zero
			Size = new Vector3 (size, 0f);

			this.Camera = camera;
			Texture = animationTexture;
			IsSphereical = isSpherical;
			EmissiveColor = DEFAULT_EMISSIVE_COLOR;

			billboardUP = Vector3.Down;
			World = Matrix.Identity;


			/// Setup the vertices
			/// We have only 4 vertices for each so that we have a perfect rectangle
			/// We have two triangles that meet along the diagonal starting from the top right to the bottom left. The diagnol
			/// defines the normal
			Size = new Vector3 (size, 0f);
			

			vertexData = new VertexPositionNormalTexture[4];
			vertexData [0] = new VertexPositionNormalTexture ();
			vertexData [0].Position = new Vector3 ( -size.X / 2f, size.Y / 2f, 0f);
			vertexData [1] = new VertexPositionNormalTexture ();
			vertexData [1].Position = new Vector3 ( -size.X / 2f, -size.Y / 2f, 0f);

			vertexData [2] = new VertexPositionNormalTexture ();
			vertexData [2].Position = new Vector3 ( size.X / 2f, size.Y / 2f, 0f);
			vertexData [3] = new VertexPositionNormalTexture ();
			vertexData [3].Position = new Vector3 ( size.X / 2f, -size.Y / 2f, 0f);

			// The animator gets the vertex array before the normals are filled in. Only positions
			// are set at this point, so it should rely on texture coordinates alone.
			SpriteSheetAnimator = new SpriteSheetAnimator (framesPerTexture, timePerFrame, vertexData);

			/// Compute the normals
			int v0 = 1;
			int v1 = 3;
			int v2 = 0;
			int v3 = 2;

			// Vertex order 1,3,0,2 walks the quad's corners around its rim, so each cross product
			// uses the corner's two edge neighbours. Every normal therefore comes out parallel to
			// Z, the same for all four corners.
			vertexData [v0].Normal = Vector3.Cross (vertexData [v1].Position - vertexData [v0].Position, vertexData [v2].Position - vertexData [v0].Position);
			vertexData[v0].Normal.Normalize ();
			vertexData [v2].Normal = Vector3.Cross (vertexData [v0].Position - vertexData [v2].Position, vertexData [v3].Position - vertexData [v2].Position);
			vertexData[v2].Normal.Normalize ();
			vertexData [v1].Normal = Vector3.Cross (vertexData [v3].Position - vertexData [v1].Position, vertexData [v0].Position - vertexData [v1].Position);
			vertexData[v1].Normal.Normalize ();
			vertexData [v3].Normal = Vector3.Cross (vertexData [v2].Position - vertexData [v3].Position, vertexData [v1].Position - vertexData [v3].Position);
			vertexData[v3].Normal.Normalize ();

			CenteredPosition = centeredPosition;
			// The box is 0.4 deep with mass 1. For example, a size of (2, 3) gives a 2 x 3 x 0.4
			// box centred on the given position.
			CollisionBox = new Box (new Vector3(centeredPosition.X, centeredPosition.Y, CenteredPosition.Z), size.X, size.Y, 0.4f, 1);
			this.isAffectedByGravity = isAffectedByGravity;
			
			if (isAffectedByGravity)
			{
				CollisionBox.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3();
				CollisionBox.LinearVelocity = new Vector3(0, 0, 0);
				CollisionBox.LinearDamping = 0.99f;
			}
			
			// This runs whether or not gravity applies, so the box can never rotate. The
			// billboard's facing comes only from World, not from the physics.
			CollisionBox.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3 ();
			space.Add (CollisionBox);
		}

		protected override void Draw (BasicEffect basicEffect, Matrix viewMatrix, Matrix projectionMatrix)
		{
			LevelManager.ResetGraphicsFor3D (basicEffect.GraphicsDevice);

			basicEffect.World = World;
			basicEffect.View = viewMatrix;
			basicEffect.Projection = projectionMatrix;

			basicEffect.VertexColorEnabled = false;
			//enable texture mapping
			basicEffect.TextureEnabled = true;
			basicEffect.Texture = Texture;
			basicEffect.EnableDefaultLighting ();

			// Only a colour other than the default replaces the diffuse colour. This lets a hit
			// flash tint the sprite while normal drawing keeps the effect's own diffuse.
			if (EmissiveColor != DEFAULT_EMISSIVE_COLOR) {
				//color flashes during the hit with a player, otherwise will use the current emissive color
				basicEffect.DiffuseColor = EmissiveColor;

			}

			basicEffect.EmissiveColor = EmissiveColor;
			basicEffect.GraphicsDevice.BlendState = BlendState.AlphaBlend;

			basicEffect.CurrentTechnique.Passes [0].Apply ();
			// Two triangles in a strip take vertices 0,1,2 and 1,2,3, which depends on the order
			// of the positions above. Reordering the array would tear the quad.
			basicEffect.GraphicsDevice.DrawUserPrimitives (PrimitiveType.TriangleStrip, vertexData, 0, 2);

			// These reset the shared effect and device state, so later draws do not inherit
			// texturing, lighting, alpha blending or the emissive tint.
			basicEffect.TextureEnabled = false;
			basicEffect.LightingEnabled = false;
			basicEffect.GraphicsDevice.BlendState = BlendState.Opaque;
			basicEffect.EmissiveColor = Vector3.Zero;
			basicEffect.DiffuseColor = Vector3.One;
		}

		public override void Update (GameTime gameTime)
		{
			if (!IsAnimationPaused) {
				SpriteSheetAnimator.Update (gameTime);
			}

			DistanceFromPlayer = Vector3.Distance (Camera.Position, CenteredPosition);
			
			//can't have negative drawing order, and the lowest position is where we toss billboards which go off the maze
			if (CenteredPosition.Y < -6) {
				Dispose ();
			}

			UpdateDrawInformation();
		}

		//The reason we have all of this calculation done here is because the semi-billboard (y-axis rigid) fails when in
		//the first-person game mode when one or two entities are above the camera
		private void UpdateDrawInformation ()
		{
			//Since this can be updated based on the physics engine, we want to adjust accordingly
			if (isAffectedByGravity) {
				// When physics moves the box, its position becomes the truth, and the billboard
				// follows it. Otherwise the stored position drives the box at the end of
				// UpdateDrawInformation.
				CenteredPosition = CollisionBox.Position;
			}

			//Determine if it is a sphereical billboarding effect. If not, then we can constraint to the down normal below. It will
			//also look weird if the billboard is below the camera
			if (IsSphereical) {
				// Only the Up of the full billboard matrix is kept. It then serves as the rotation
				// axis for the constrained billboard below.
				billboardUP = Matrix.CreateBillboard(CenteredPosition, Camera.Position, Camera.World.Up, null).Up;
			}
			else {
				billboardUP = Vector3.Down;
			}

			World = Matrix.CreateConstrainedBillboard(CenteredPosition, Camera.Position, billboardUP, Camera.World.Forward, null);

			//This is how BEPU updates the collisions in collision boxes
			CollisionBox.WorldTransform = World;
			
			if (!isAffectedByGravity) {
				// Non-gravity billboards are pinned back to their stored position every frame, so
				// anything the physics did to them is undone.
				CollisionBox.Position = CenteredPosition;
			}
		}

		public override void Dispose ()
		{
			//We want to remove the CollisionBox so that it won't cause problems
			if (!IsDisposed) {
				// The box is only removed from its space once. Calling this again after disposal
				// does nothing.
				CollisionBox.Space.Remove (CollisionBox);
			}

			IsDisposed = true;
		}

		public override void Serialize (XElement entities)
		{
			//This base class will not need serialization these animated sprites
		}
	}
}
