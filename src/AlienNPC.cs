/*
 * Drives an alien enemy as a physics-backed billboard. Each Update moves its box along a path,
 * finds nearby allies, acts on a shared cooldown, runs the hide and flee steps, keeps any held box
 * in front of it and removes the alien once it strays far from where it began. CalculateMoveValue
 * and IsSafe score and filter candidate positions for the current state, using one reusable
 * broad-phase query box. Collision events cost health, change state and let the alien grab
 * selectable boxes. A static list holds every alien from Initialize until Dispose so allies can be
 * found, and Serialize pairs with the XML constructor to save and restore its state.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using BEPUphysics;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.Events;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Constraints;
using BEPUphysics.Constraints.SingleEntity;
using BEPUphysics.Constraints.TwoEntity.Motors;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.MathExtensions;
using BEPUphysics.NarrowPhaseSystems.Pairs;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AllaVel
{
	// Artificial Intelligence NPC
	public class AlienNPC : Billboard, INPC
	{
		/// <summary>
		/// Behaviour mode. It is changed by collisions, ally detection, health pickups, the hide
		/// switch and SetState, and it picks which rules the move scoring applies.
		/// </summary>
		public NPCState State { get; private set; }
		public int Health { get; private set; }
	    /// <summary>
	    /// Registry of live aliens. Each one adds itself in Initialize and removes itself in
	    /// Dispose, and FindCoopNPCs scans it for allies.
	    /// </summary>
	    public static readonly List<AlienNPC> Aliens = new List<AlienNPC>();

		/// <summary>
		/// Allies found nearby. Disposed ones are pruned each Update, and a new search runs only
		/// when the list is empty.
		/// </summary>
		private readonly List<AlienNPC> CoopNPCs = new List<AlienNPC>();
		/// <summary>
		/// Scratch list for broad-phase queries. Every query clears it first, so its contents hold
		/// only until the next query.
		/// </summary>
		private List<BroadPhaseEntry> broadPhaseEntries;
		/// <summary>
		/// Health pickup this alien dropped as a defender. While it is alive it blocks a second
		/// drop and draws the scoring in the cooperative states.
		/// </summary>
		private HealthPickUpItem LastGeneratedHealth;
		/// <summary>
		/// Centre of the wall raised in the hide state. The AttackAndHide scoring falls back to
		/// walking toward it.
		/// </summary>
		private Vector3 protectionWallLocation = Vector3.Zero;

		/// <summary>
		/// Milliseconds since the last action. The action cooldown and the flee wall share it, and
		/// it is set to half the cooldown when a selectable box hits the alien.
		/// </summary>
		private double ellapsedShootTime;
		private double ellapsedPainTime;
		private bool isReacting;
		/// <summary>
		/// Set only by the XML constructor. It makes the first Update try to re-grab a box in
		/// front, since the held entity itself is not saved.
		/// </summary>
		private bool WasHoldingEntity;

		/// <summary>
		/// Tint shown while reacting: red when hurt, blue when healed.
		/// </summary>
		private Vector3 reactionColor = Color.Red.ToVector3();
		private AIHelper aiHelper;
		private Space space;
		/// <summary>
		/// Reused query volume, rebuilt by InitializeBoundingBox before each broad-phase query.
		/// </summary>
		private BoundingBox NPCBoundingBox;
		/// <summary>
		/// Lets paths cross gaps. Once true, IsSafe stops requiring ground, and moving toward a
		/// point with no ground places a box there. It is set by the Flee scoring or from saved
		/// state, and nothing in this class clears it.
		/// </summary>
		private bool canCreateCubesToWalkOn;

		private readonly static Random random = new Random();
		/// <summary>
		/// In world units. Shooting uses it directly, seeing and waking use twice it (68), and
		/// FindCoopNPCs compares a squared distance against 68.
		/// </summary>
		private readonly static int SHOOT_DISTANCE = 34;
		/// <summary>
		/// Update disposes the alien once its squared distance from the start exceeds 23*23+1 =
		/// 530, about 23.02 units.
		/// </summary>
		private readonly static float MAX_FLEE_DISTANCE = 23;
		/// <summary>
		/// Distance along World.Forward at which a held entity is kept.
		/// </summary>
		private readonly static float holdEntityDistRatio = 1.3f;
		private readonly static double COOL_DOWN_TIME = 5000;
		private readonly static double IN_PAIN_TIME = 1000;
		/// <summary>
		/// Speed given to a box thrown at the player.
		/// </summary>
		private readonly static float THROW_SPEED = 30;

		private Vector3 startingPosition = Vector3.Zero;

		/// <summary>
		/// Factors per millisecond of frame time, used by CalculateMovementVelocity; the hide state
		/// switches to the faster one.
		/// </summary>
		private const float NORMAL_SPEED = 0.14f;
		private const float FAST_SPEED = 0.21f;
		private float currentSpeed = NORMAL_SPEED;

		/// <summary>
		/// Servo motor that carries a grabbed entity. It is added to the space once and toggled on
		/// and off rather than recreated.
		/// </summary>
		SingleEntityLinearMotor HoldLinearMotor;

		public AlienNPC(FirstPersonCamera camera, Texture2D animationTexture, 
			Vector3 centeredPos, Vector2 size, Space space)
			: base(camera, animationTexture, centeredPos, size, space, 
			3f, 400f, false, true)
		{
			Initialize(space, 100);
		}

		/// <summary>
		/// Shared by both constructors: sets up the collision tag and handler, the holding motor,
		/// sizes, mass and registration.
		/// </summary>
		private void Initialize(Space space, int health)
		{
			CollisionTag tag = new CollisionTag(true, 50, false, false);
			tag.ActivatesLinearMovementCube = false;
			tag.IsNPC = true;
			tag.velocityChangeMultipliyer = tag.velocityChangeMultipliyer * 2;
			CollisionBox.CollisionInformation.Tag = tag;

			// Hits from projectiles, selectable boxes, movement cubes and harmful objects are
			// handled in Handle_Collision_Start.
			CollisionBox.CollisionInformation.Events.InitialCollisionDetected +=
				Handle_Collision_Start;

			HoldLinearMotor = new SingleEntityLinearMotor();
			space.Add(HoldLinearMotor);

			// Size is captured before the width is narrowed below, so AIHelper and generated walls
			// use the full box while the collider is 10% thinner.
			Size = new Vector3(CollisionBox.Width, CollisionBox.Height, 
				CollisionBox.Length);
			aiHelper = new AIHelper(this, Size);

			CollisionBox.Width = CollisionBox.Width * 0.9f;

			// Anchor for the flee-distance check in Update and for the floor level that IsSafe
			// requires.
			startingPosition = CollisionBox.Position;
			CollisionBox.Mass = 1000f;

			broadPhaseEntries = new List<BroadPhaseEntry>();
			NPCBoundingBox = new BoundingBox();
			this.space = space;

			Health = health;

			AlienNPC.Aliens.Add(this);
			// The XML constructor overwrites this after the call.
			State = NPCState.Neutral;
		}

		/// <summary>
		/// Fills the shared query box around a candidate position, using the box's half width on
		/// both X and Z and its half height on Y, with the floor edge raised by 0.05. While
		/// something is held, the X and Z extent grows to 3.01 on each side.
		/// </summary>
		private void InitializeBoundingBox(Vector3 position)
		{
			NPCBoundingBox.Min.X = position.X - CollisionBox.HalfWidth;
			NPCBoundingBox.Min.Y = position.Y - CollisionBox.HalfHeight;
			NPCBoundingBox.Min.Z = position.Z - CollisionBox.HalfWidth;
			//Needs to detect objects just slightly below the cube to work properly
			NPCBoundingBox.Min.Y += 0.05f;

			NPCBoundingBox.Max.X = position.X + CollisionBox.HalfWidth;
			NPCBoundingBox.Max.Y = position.Y + CollisionBox.HalfHeight;
			NPCBoundingBox.Max.Z = position.Z + CollisionBox.HalfWidth;

			if (HoldLinearMotor.IsActive)
			{
				//To detect if an item the Linear Motor is holding overlaps
				NPCBoundingBox.Min.X = position.X - (3f + 0.01f);
				NPCBoundingBox.Min.Y = position.Y - CollisionBox.HalfHeight;
				NPCBoundingBox.Min.Z = position.Z - (3f + 0.01f);
				//Needs to detect objects just slightly below the cube to work properly
				NPCBoundingBox.Min.Y += 0.05f;

				NPCBoundingBox.Max.X = position.X + (3f + 0.01f);
				NPCBoundingBox.Max.Y = position.Y + CollisionBox.HalfHeight;
				NPCBoundingBox.Max.Z = position.Z + (3f + 0.01f);
			}
		}

		/// <summary>
		/// The path velocity is set before the action and the hide and flee steps, the motor goal
		/// is refreshed before the drift check compares it with the held entity, and base.Update
		/// runs last. A disposed alien runs only the base update.
		/// </summary>
		public override void Update( GameTime gameTime)
		{
			if (IsDisposed)
            {
				base.Update(gameTime);
				return;
			}

			// Runs once after loading, because PickUpPreviousBox clears the flag whatever it
			// finds.
			if (WasHoldingEntity)
				PickUpPreviousBox();

			// The tint is reapplied each frame until more than 1000 ms have accumulated, and then
			// the default is restored.
			if (isReacting)
			{
				ellapsedPainTime += gameTime.ElapsedGameTime.TotalMilliseconds;

				if (ellapsedPainTime > IN_PAIN_TIME)
				{
					ellapsedPainTime = 0;
					isReacting = false;
					EmissiveColor = Billboard.DEFAULT_EMISSIVE_COLOR;
				}
				else
				{
					EmissiveColor = reactionColor;
				}
			}

			// Makes alien face the direction it is going
			CalculateMovementVelocity(gameTime);

			//Detects other aliens nearby
			if (CoopNPCs.Count == 0)
			{
				// The search runs only while the list is empty, so allies that arrive later are
				// not added until all current ones are gone.
				FindCoopNPCs();
			}

			//Remove coop "NPCs" that are no longer alive
			CoopNPCs.RemoveAll(coopNPC => coopNPC.IsDisposed);

			ellapsedShootTime += gameTime.ElapsedGameTime.TotalMilliseconds;

			// After 5000 ms the alien tries to act. Success restarts the timer at a random 0 to
			// 999 ms, so the next action comes roughly 4 to 5 seconds later; a failed attempt
			// leaves the timer running, so it retries every frame.
			if (ellapsedShootTime > COOL_DOWN_TIME)
				if (this.PerformAction())
					ellapsedShootTime = random.Next(0, 1000);

			HandleHideAndShootState();
			HandleFleeState();

			// The goal must be current before the drift check below measures the held entity
			// against it.
			UpdateLinearMotor();

			// Drop the held entity if it has drifted too far from where it should be held
			if (HoldLinearMotor.IsActive && Vector3.DistanceSquared(
				HoldLinearMotor.Settings.Servo.Goal, HoldLinearMotor.Entity.Position) > 9)
			{
				// A squared gap above 9 means more than 3 units. The entity is released with a
				// downward push of 10.
				DropEntity(Vector3.Down * 10f);
			}

			//Handles removing the alien after it is safely away from players
			if (Vector3.DistanceSquared(CollisionBox.Position, startingPosition) > 
				MAX_FLEE_DISTANCE * MAX_FLEE_DISTANCE + 1)
			{
				Dispose();
			}

			base.Update(gameTime);
		}

		private void HandleFleeState()
		{
			// Flee only raises a wall while the shared timer is past its cooldown; raising one
			// resets the timer to 0 and ends the loop, so at most one wall per 5 seconds.
			if (State == NPCState.Flee && ellapsedShootTime > COOL_DOWN_TIME)
			{
				RayCastResult result;
				// A projectile counts as a threat only if its ray, cast 40 units from one step
				// ahead of it, first hits this alien.
				for (int i = 0; i < Projectile.Projectiles.Count; i++)
				{
					Projectile p = Projectile.Projectiles[i];
					Ray ray = new Ray(p.CollisionBox.Position + p.direction, p.direction);

					if (CollisionBox.Space.RayCast(ray, 40, out result))
					{
						EntityCollidable obj = result.HitObject as EntityCollidable;

						if (obj != null && obj.Entity == CollisionBox)
						{
							BoundingBox boundingBox = new BoundingBox();
							// The test volume is a 1.01 by 0.9 by 1.01 box, and the wall is built
							// only if nothing overlaps it.
							Vector3 componentSize = new Vector3(1.01f, 0.9f, 1.01f);

							// Each corner is half of componentSize from the point 1.5 units in
							// front of the alien, where the wall is built.
							Vector3 min = CollisionBox.Position + 1.5f * World.Forward - (componentSize * 0.5f);
							Vector3 max = CollisionBox.Position + 1.5f * World.Forward + (componentSize * 0.5f);

							boundingBox.Min = min;
							boundingBox.Max = max;

							bool isPositionOccupied = aiHelper.IsPositionOccupied(space, boundingBox);

							if (!isPositionOccupied)
							{
								//Add a box in front of the alien
								ThesisProject.ScreenManager.LevelManager.GenerateStaticWall(CollisionBox.Position +
									World.Forward * 1.5f,
									Size, World.Forward,
									LevelManager.PillarPositions);

								ellapsedShootTime = 0;
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds at most one protection wall, only in AttackAndHide with no allies. Each frame the
		/// condition holds, it also sets the fast speed and refills health to 100, so a lone hider
		/// stays at full health until its wall exists.
		/// </summary>
		private void HandleHideAndShootState()
		{
			if (State == NPCState.AttackAndHide && CoopNPCs.Count == 0 &&
				shootAndHideBoxCreationCount < 1)
			{
				currentSpeed = FAST_SPEED;
				Health = 100;

				if (aiHelper.CanSeePlayer(Camera, 50, CollisionBox.Position, 0.25f, 
					Camera.CameraCapsule.Position))
				{
					// Three test boxes, each 1 wide and 2 tall, sit 1.5 units ahead: one centred
					// and one shifted a unit to each side. The wall goes up only if all three are
					// clear.
					Vector3 position = CollisionBox.Position + World.Forward * 1.5f;
					BoundingBox forwardBB = new BoundingBox(position - Vector3.One * 0.5f,
						position + new Vector3(0.5f, 1.5f, 0.5f));

					position = CollisionBox.Position + (World.Forward * 1.5f + World.Left);
					BoundingBox sideBB = new BoundingBox(position - Vector3.One * 0.5f,
						position + new Vector3(0.5f, 1.5f, 0.5f));

					position = CollisionBox.Position + (World.Forward * 1.5f + World.Right);
					BoundingBox sideBB2 = new BoundingBox(position - Vector3.One * 0.5f,
						position + new Vector3(0.5f, 1.5f, 0.5f));

					if (!aiHelper.IsPositionOccupied(space, forwardBB) &&
						!aiHelper.IsPositionOccupied(space, sideBB2) &&
						!aiHelper.IsPositionOccupied(space, sideBB))
					{
						//Represent the side walls of tunnel path
						shootAndHideBoxCreationCount++;
						position = CollisionBox.Position + World.Forward * 1.5f;
						// Remembered for the AttackAndHide scoring, which steers back toward the
						// wall.
						protectionWallLocation = position;
						ThesisProject.ScreenManager.LevelManager.GenerateStaticWall(position,
							Size, World.Forward, LevelManager.ThreePillarPositions);
					}
				}
			}
		}

		/// <summary>
		/// A squared distance is compared with 68, so allies within about 8.25 units join. A
		/// partner in CoopAttack makes this alien CoopDefend, and any other partner state makes it
		/// CoopAttack; with several partners the last one scanned decides. This overrides the
		/// current state, Flee included.
		/// </summary>
		private void FindCoopNPCs()
		{
			for (int i = 0; i < Aliens.Count; i++)
			{
				AlienNPC alienNPC = Aliens[i];
				if (alienNPC != this)
				{
					float distSquared = Vector3.DistanceSquared(alienNPC.CollisionBox.Position,
						CollisionBox.Position);

					if (distSquared < SHOOT_DISTANCE * 2)
					{
						CoopNPCs.Add(alienNPC);

						if (alienNPC.GetState() == NPCState.CoopAttack)
						{
							this.State = NPCState.CoopDefend;
						}
						else if (alienNPC.GetState() == NPCState.CoopDefend)
						{
							this.State = NPCState.CoopAttack;
						}
						else
						{
							this.State = NPCState.CoopAttack;
						}
					}
				}
			}
		}

		/// <summary>
		/// Casts 3 units straight ahead from one unit in front of the box and grabs the first
		/// entity hit if its tag allows selection.
		/// </summary>
		private void PickUpPreviousBox()
		{
			// Representing field of view (consequence of RayCast)
			RayCastResult result;
			if (CollisionBox.Space.RayCast(new Ray(CollisionBox.Position + World.Forward, World.Forward),
				3, out result))
			{
				EntityCollidable entityCollidable = result.HitObject as EntityCollidable;
				if (entityCollidable != null)
				{
					CollisionTag tag = entityCollidable.Entity.CollisionInformation.Tag as CollisionTag;

					if (tag != null && tag.CanSelect)
					{
						this.GrabEntity(entityCollidable.Entity);
					}
				}
			}

			WasHoldingEntity = false;
		}

		/// <summary>
		/// Lets the Neutral scoring send the alien to a box only once.
		/// </summary>
		int numTimesPickedUpBox = 0;
		/// <summary>
		/// Counts hide walls built; the hide step stops after one. Both counters are saved and
		/// restored with the alien.
		/// </summary>
		int shootAndHideBoxCreationCount = 0;

		/// <summary>
		/// Scores a candidate position for the current state, where higher is better. Unsafe
		/// positions get int.MinValue, and int.MaxValue or values just below it mark a point to
		/// head for. Scoring has side effects: the Flee branch turns on cube building, the Neutral
		/// branch uses up the one box pickup, and the cooperative branches may switch the state to
		/// AttackAndHide.
		/// </summary>
		public int CalculateMoveValue(Vector3 newPosition)
		{
			int moveValue = 1;

			if (!this.IsSafe(newPosition))
			{
				return int.MinValue;
			}

			Vector3 playerPosition = Camera.CameraCapsule.Position;

			if (State == NPCState.Neutral)
			{
				float distance = Vector3.Distance(newPosition, playerPosition);

				if (aiHelper.CanSeePlayer(Camera, SHOOT_DISTANCE * 2, newPosition, 2f, 
					playerPosition))
				{
					// Sees player
					moveValue += 100;
				}

				// For example, a step from which the player is visible at 10.7 units, while
				// nothing is held, scores 1 + 100 + (34 - 10) = 125.
				if (!HoldLinearMotor.IsActive)
				{
					if (distance <= SHOOT_DISTANCE)
					{
						// Shorter distance to player = better
						moveValue += (SHOOT_DISTANCE - (int)distance);
					}

					Entity cube=null;

					// FoundDynamicCube throws while holding, so it is reached only when the motor
					// is idle.
					if (FoundDynamicCube(newPosition, out cube))
					{
						if (!ThesisProject.ScreenManager.LevelManager.Camera.IsHoldingEntity(cube) 
							&& numTimesPickedUpBox == 0)
						{
							// Generates a path to any nearby boxes
							numTimesPickedUpBox++;
							return int.MaxValue;
						}
						else
						{
							// Don't pick up a box if the player is already carrying it
							return int.MinValue;
						}
					}
				}


				if (FoundAttractiveItem(newPosition, true))
				{
					// Attracted items later in path
					return int.MinValue;
				}
			}
			else if (State == NPCState.Flee)
			{
				this.canCreateCubesToWalkOn = true;

				// The score grows with the squared distance from the player and shrinks by the
				// distance to the nearest health pickup. shortestDist starts at the squared player
				// distance, so with no pickup nearer the two terms nearly cancel: a squared
				// distance of 100 gives 1 + 100 - 100 = 1, while a pickup 4.5 away gives 1 + 100 -
				// 4 = 97.
				float distSquared = Vector3.DistanceSquared(newPosition, playerPosition);
				moveValue += (int)System.Math.Round(distSquared);
				int shortestDist = (int)distSquared;

				for (int i = 0; i < HealthPickUpItem.GetHealthPickUpItems().Count; i++)
				{
					float distance = Vector3.Distance(newPosition,
						HealthPickUpItem.GetHealthPickUpItems()[i].CenteredPosition);

					if (distance < shortestDist)
					{
						shortestDist = (int)distance;
					}
				}

				moveValue -= shortestDist;

				// Subtracting the squared step length ranks nearer attractors above farther ones.
				if (FoundAttractiveItem(newPosition, true))
				{
					// Attracted items later in path
					return int.MaxValue - 
						(int)Vector3.DistanceSquared(newPosition, CollisionBox.Position);
				}
			}
			else if (State == NPCState.CoopDefend)
			{
				// May switch the alien to AttackAndHide and dispose its pickup if no allies
				// remain; the rest of this call still applies the defender rules.
				AttemptToHideAndAttack();
				// Starts high and loses the squared distance to each ally, so steps near allies
				// score best. Each ally that is no nearer the player than the step halves the
				// score. For example, one ally at squared distance 20 with the step nearer the
				// player gives (100000 - 20) / 2 = 49990.
				moveValue = 100000;

				for (int i = 0; i < CoopNPCs.Count; i++)
				{
					moveValue -= (int)Vector3.DistanceSquared(newPosition, CoopNPCs[i].CollisionBox.Position);

					if ((int)Vector3.DistanceSquared(newPosition, playerPosition) <=
						(int)Vector3.DistanceSquared(CoopNPCs[i].CollisionBox.Position, playerPosition))
					{
						moveValue /= 2;
					}
				}

				if (LastGeneratedHealth != null && LastGeneratedHealth.IsDisposed == false)
				{
					// Measured from the alien's current position, not the candidate, so within 5
					// units of its own pickup every candidate is rejected.
					float distance = Vector3.Distance(CollisionBox.Position, LastGeneratedHealth.CenteredPosition);

					if (distance < 5)
					{
						//Only one alien needs to reach the health
						return int.MinValue;
					}
				}
			}
			else if (State == NPCState.CoopAttack)
			{
				AttemptToHideAndAttack();

				bool canSeePlayer = aiHelper.CanSeePlayer(Camera, SHOOT_DISTANCE * 2, newPosition, 2f, playerPosition);
				float distance = Vector3.Distance(newPosition, playerPosition);

				if (canSeePlayer)
				{
					// Attacker prefers to see player
					moveValue += 100;
				}

				if (distance <= SHOOT_DISTANCE)
				{
					// Attacker prefers to see player
					moveValue += (SHOOT_DISTANCE - (int)distance);
				}

				if (LastGeneratedHealth != null && LastGeneratedHealth.IsDisposed == false)
				{
					// Rewards a step by the squared distance it cuts to the pickup; going from 50
					// to 30 adds 20.
					float newPosDistance = Vector3.DistanceSquared(LastGeneratedHealth.CenteredPosition, newPosition);
					float originalDistance = Vector3.DistanceSquared(LastGeneratedHealth.CenteredPosition, CollisionBox.Position);

					if (newPosDistance < originalDistance)
					{
						moveValue += (int)(originalDistance - newPosDistance);
					}
				}

				if (FoundAttractiveItem(newPosition, true))
				{
					// Attracted items later in path
					return int.MaxValue - (
						(int)Vector3.DistanceSquared(newPosition, CollisionBox.Position));
				}
			}
			else if (State == NPCState.AttackAndHide)
			{
				// Starts at 0 so that a position nothing rewards falls through to the wall check
				// below.
				moveValue = 0;

				// While reloading (timer under the cooldown), hidden positions score 1001 plus the
				// truncated distance from the player, so 12.8 units away gives 1013. Once ready,
				// visible positions score 1000 minus the step length.
				if (ellapsedShootTime < COOL_DOWN_TIME)
				{
					bool canSeePlayer = aiHelper.CanSeePlayerAtAll(Camera, SHOOT_DISTANCE * 2, 
						newPosition, 2f, playerPosition);

					if (!canSeePlayer)
					{
						//Go away from player to reload
						moveValue += 1000;
						// The farther the step is from the player, the more it adds.
						moveValue += (1 + (int)Vector3.Distance(newPosition, playerPosition));
					}
				}
				else
				{
					bool canSeePlayer = aiHelper.CanSeePlayer(Camera, SHOOT_DISTANCE * 2, 
						newPosition, 2f, playerPosition);

					if (canSeePlayer)
					{
						// Attacker prefers to see player
						moveValue += 1000;
						moveValue -= (int)Vector3.Distance(newPosition, CollisionBox.Position);
					}
				}

				// Rewards steps that bring the alien closer to its protection wall, counted in
				// whole units.
				if (moveValue == 0)
				{
					int originalDistance = (int)Vector3.Distance(CollisionBox.Position, protectionWallLocation);
					int newPositionDistance = (int)Vector3.Distance(newPosition, protectionWallLocation);

					if (newPositionDistance < originalDistance)
					{
						moveValue += (originalDistance - newPositionDistance);
					}
				}
			}

			return moveValue;
		}

		/// <summary>
		/// Called from both cooperative scoring branches. Once all allies are gone, the alien
		/// switches to AttackAndHide and removes its own pickup.
		/// </summary>
		private void AttemptToHideAndAttack()
		{
			if (CoopNPCs.Count == 0)
			{
				State = NPCState.AttackAndHide;

				if (LastGeneratedHealth != null && LastGeneratedHealth.IsDisposed == false)
				{
					LastGeneratedHealth.Dispose();
				}
			}
		}

		/// <summary>
		/// Reports whether the query box around newPosition holds an entity tagged AttractsNPC.
		/// With mustBeExact, the entity's X and Z must also equal newPosition's once both are
		/// truncated to int.
		/// </summary>
		private bool FoundAttractiveItem(Vector3 newPosition, bool mustBeExact)
		{
			broadPhaseEntries.Clear();
			InitializeBoundingBox(newPosition);

			space.BroadPhase.QueryAccelerator.GetEntries(NPCBoundingBox, broadPhaseEntries);

			for (int i = 0; i < broadPhaseEntries.Count; i++)
			{
				if (broadPhaseEntries[i] is EntityCollidable)
				{
					CollisionTag tag = (broadPhaseEntries[i] as EntityCollidable)
						.Entity.CollisionInformation.Tag as CollisionTag;

					if (tag != null && tag.AttractsNPC == true)
					{
						Vector3 entityPosition = (broadPhaseEntries[i] as EntityCollidable).Entity.Position;

						if (mustBeExact == false)
						{
							return true;
						}

						//Needs to be a exact position
						if ((int)entityPosition.X == (int)newPosition.X &&
							(int)entityPosition.Z == (int)newPosition.Z)
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Yields the first entity in the query box tagged as a dynamic cube; otherwise it returns
		/// false with e left null.
		/// </summary>
		private bool FoundDynamicCube(Vector3 newPosition, out Entity e)
		{
			e = null;

			if (HoldLinearMotor.IsActive)
			{
				// Current limitation: Cannot hold more than one box 
				throw new Exception("Already holding a cube!");
			}

			broadPhaseEntries.Clear();
			InitializeBoundingBox(newPosition);

			space.BroadPhase.QueryAccelerator.GetEntries(NPCBoundingBox, broadPhaseEntries);

			for (int i = 0; i < broadPhaseEntries.Count; i++)
			{
				if (broadPhaseEntries[i] is EntityCollidable)
				{
					CollisionTag tag = (broadPhaseEntries[i] as EntityCollidable)
						.Entity.CollisionInformation.Tag as CollisionTag;

					if (tag != null && tag.IsDynamicCube)
					{
						e = (broadPhaseEntries[i] as EntityCollidable).Entity;
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// A position is safe only if it has no lava, has ground (unless cube building is on), lies
		/// on the same floored Y level as the start, and overlaps nothing other than the alien, the
		/// player, the held entity and tagged objects that can be ignored. Neutral and CoopDefend
		/// aliens also avoid any attractor in the box.
		/// </summary>
		public bool IsSafe(Vector3 newPosition)
		{
			if (aiHelper.IsLavaAtPosition(newPosition, CollisionBox))
			{
				// Lava is not safe
				return false;
			}

			if (!aiHelper.IsGroundAtPosition(newPosition, CollisionBox) && !canCreateCubesToWalkOn)
			{
				return false;
			}

			/*
			 * Code to handle paths the alien is not allowed to walk on but that are
			 * directly above a path that it can walk on.
			 */
			//Get floored version of the current and starting position
			AIHelper.Point3D currentPos = AIHelper.Point3D.ToPoint3D(newPosition);
			AIHelper.Point3D startPos = AIHelper.Point3D.ToPoint3D(startingPosition);

			if (currentPos.Y != startPos.Y)
			{
				//If slightly above or below Y value, return false because alien is not allowed to walk there
				return false;
			}

			broadPhaseEntries.Clear();
			InitializeBoundingBox(newPosition);

			space.BroadPhase.QueryAccelerator.GetEntries(NPCBoundingBox, broadPhaseEntries);

			for (int i = 0; i < broadPhaseEntries.Count; i++)
			{
				if (broadPhaseEntries[i] is EntityCollidable)
				{
					EntityCollidable col = broadPhaseEntries[i] as EntityCollidable;

					// The alien itself, the player and the held entity never block.
					if (col.Entity == CollisionBox || col.Entity == Camera.CameraCapsule || isBeingHeld(col.Entity))
						continue;

					CollisionTag tag = col.Entity.CollisionInformation.Tag as CollisionTag;

					// Projectiles, attractors, pickups and explosions never block, and loose
					// dynamic cubes don't block a Neutral alien unless the player holds them.
					if ((tag != null && (tag.IsProjectile || tag.AttractsNPC || tag.IsPickUpItem || tag.IsExplosion))
						|| ((tag != null && State == NPCState.Neutral && tag.IsDynamicCube
						&& !Camera.IsHoldingEntity(col.Entity))))
					{
						continue;
					}
				}

				// Any other entry blocks, including broad-phase entries that are not entity
				// collidables.
				return false;
			}

			// Attractors were passed over above; here Neutral and CoopDefend aliens reject any
			// attractor in the box at all.
			if (State == NPCState.Neutral && FoundAttractiveItem(newPosition, false))
			{
				return false;
			}

			if (State == NPCState.CoopDefend && FoundAttractiveItem(newPosition, false))
			{
				return false;
			}


			// Nothing important in that position
			return true;
		}

		/// <summary>
		/// True when a ray toward the player, from one unit above the centre and starting a further
		/// unit along the way, first hits the player capsule within 68 units.
		/// </summary>
		public bool ShouldWake()
		{
			RayCastResult hit;

			Vector3 rayCastOrigin = CenteredPosition + Vector3.Up;
			Vector3 direction = Camera.CameraCapsule.Position - rayCastOrigin;
			direction.Normalize();

			if (CollisionBox.Space.RayCast(new Ray(rayCastOrigin + direction, direction), SHOOT_DISTANCE * 2, out hit))
			{
				EntityCollidable obj = hit.HitObject as EntityCollidable;

				//Starts following player
				if (obj != null && obj.Entity == Camera.CameraCapsule)
				{
					return true;
				}
			}

			//Otherwise stays put
			return false;
		}

		private void Handle_Collision_Start(EntityCollidable sender, Collidable other, CollidablePairHandler pair)
		{
			if (other as EntityCollidable != null)
			{
				EntityCollidable obj = other as EntityCollidable;
				CollisionTag tag = obj.Entity.CollisionInformation.Tag as CollisionTag;

				if (tag != null && tag.IsProjectile)
				{
					// Five hits kill from 100. The flee switch tests for exactly 40, so a Neutral
					// alien at full health turns to Flee on its third hit (100, 80, 60, 40).
					Health -= 20;

					if (Health == 40 && State == NPCState.Neutral)
					{
						State = NPCState.Flee;
					}

					if (Health <= 0)
					{
						this.Dispose();
					}
					else
					{
						ThesisProject.ScreenManager.SoundManager.PlayAIHurtSound();
						reactionColor = Color.Red.ToVector3();
						isReacting = true;
					}
				}
				else if (tag != null && tag.CanSelect)
				{
					// With half the cooldown already counted, PerformAction throws the grabbed box
					// about 2.5 seconds later.
					ellapsedShootTime = COOL_DOWN_TIME * 0.5;
					this.GrabEntity(obj.Entity);
				}
				else if (tag != null && tag.IsLinearMovementCube)
				{
					aiHelper.ResetPath(realign: false);
				}
				else if (tag != null && tag.HurtsNPC)
				{
					Dispose();
				}
			}
		}

		/// <summary>
		/// Refills health, turns a fleeing alien to Attack and tints it blue for 1000 ms.
		/// </summary>
		public void HandleHealthPickUp()
		{
			ThesisProject.ScreenManager.SoundManager.PlayPickUpSound();
			Health = 100;

			if (State == NPCState.Flee)
			{
				State = NPCState.Attack;
			}

			reactionColor = Color.Blue.ToVector3();
			isReacting = true;
		}

		/// <summary>
		/// Holds entity in front of NPC
		/// </summary>
		/// <param name="entity">
		/// Entity to hold
		/// </param>
		private void GrabEntity(Entity entity)
		{
			// Grabbing what is already held does nothing. Otherwise the current entity is dropped
			// first, because the motor carries one at a time.
			if (isBeingHeld(entity)) return;
			DropEntity(Vector3.Down * 10);

			HoldLinearMotor.Entity = entity;
			HoldLinearMotor.Settings.Mode = MotorMode.Servomechanism;
			HoldLinearMotor.IsActive = true;

			UpdateLinearMotor();
			// Gains scale with mass: a box of mass 2 gets stiffness 12,000,000, damping 2 and a
			// maximum force of 2000.
			HoldLinearMotor.Settings.Servo.SpringSettings.StiffnessConstant = 6000000f * entity.Mass;
			HoldLinearMotor.Settings.Servo.SpringSettings.DampingConstant = 1f * entity.Mass;
			HoldLinearMotor.Settings.MaximumForce = 1000f * entity.Mass;
		}

		/// <summary>
		/// Drops entity held and gives it some velocity
		/// </summary>
		/// <param name="velocity">
		/// Velocity of the held entity
		/// </param>
		private void DropEntity(Vector3 velocity)
		{
			if (HoldLinearMotor.IsActive)
			{
				Entity entity = HoldLinearMotor.Entity;
				HoldLinearMotor.IsActive = false;
				// The motor keeps its Entity reference after release, but isBeingHeld also checks
				// IsActive, so a dropped entity no longer counts as held.
				entity.LinearVelocity += velocity;
			}
		}

		/// <summary>
		/// Returns if an entity is being held by the NPC
		/// </summary>
		/// <param name="e">
		/// Entity to test
		/// </param>
		private bool isBeingHeld(Entity e)
		{
			return HoldLinearMotor.IsActive && HoldLinearMotor.Entity == e;
		}

		/// <summary>
		/// Updates the linear motor target to stay in front of character
		/// </summary>
		private void UpdateLinearMotor()
		{
			if (HoldLinearMotor.IsActive)
				HoldLinearMotor.Settings.Servo.Goal =
					CollisionBox.Position + World.Forward * holdEntityDistRatio;
		}

		/// <summary>
		/// Moves the box toward the next point of its path at the current speed (per millisecond),
		/// keeping the vertical velocity gravity gives it. Once the alien may build cubes to walk
		/// on, a step with no ground gets a cube under it.
		/// </summary>
		private void CalculateMovementVelocity(GameTime gameTime)
		{
			Vector3 target = aiHelper.GetNextPathPosition();
			// Y is zeroed so the path sets only horizontal velocity; the vertical velocity is
			// carried over below.
			Vector3 direction = new Vector3(target.X - CollisionBox.Position.X, 0, target.Z - CollisionBox.Position.Z);
			Vector3 velocity = Vector3.Zero;

			// Once the target is reached in X and Z, the horizontal velocity drops to zero.
			if (direction != Vector3.Zero)
			{
				if (canCreateCubesToWalkOn && !aiHelper.IsGroundAtPosition(target, CollisionBox))
				{
					// Half the size puts the cube's top at the feet of a two-unit-tall alien.
					ThesisProject.ScreenManager.LevelManager.GenerateStaticBox(target, Size * 0.5f, World.Forward);
				}

				// Speed scales with frame time: 0.14 over a 16 ms frame gives 2.24, and the fast
				// 0.21 gives 3.36.
				velocity = Vector3.Normalize(direction) * currentSpeed * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
			}

			CollisionBox.LinearVelocity = new Vector3(velocity.X, CollisionBox.LinearVelocity.Y, velocity.Z);
		}

		/// <summary>
		/// A held box is thrown at the player in any state. Otherwise an attacking alien that sees
		/// the player shoots at it, and a defender with no live health pickup of its own drops
		/// one. Returns whether the alien acted.
		/// </summary>
		private bool PerformAction()
		{
			Vector3 playerPosition = Camera.CameraCapsule.Position;

			if (HoldLinearMotor.IsActive)
			{
				// The box is thrown at 30 units toward the player's position.
				DropEntity(Vector3.Normalize(playerPosition - HoldLinearMotor.Entity.Position) * THROW_SPEED);
				return true;
			}

			// Shooting needs the player visible within 34 units, half the range the scoring uses.
			if ((State == NPCState.Attack || State == NPCState.CoopAttack || State == NPCState.AttackAndHide) &&
				aiHelper.CanSeePlayer(Camera, SHOOT_DISTANCE, CollisionBox.Position, Size.X, playerPosition))
			{
				Vector3 direction = Vector3.Normalize(playerPosition - CenteredPosition);
				// The projectile starts one unit out from the centre, toward the player.
				ThesisProject.ScreenManager.LevelManager.GenerateProjectile(direction, CenteredPosition + direction, 17, false);
				return true;
			}

			if (State == NPCState.CoopDefend && (LastGeneratedHealth == null || LastGeneratedHealth.IsDisposed))
			{
				// Dropped behind the defender, away from the player.
				LastGeneratedHealth = ThesisProject.ScreenManager.LevelManager.GenerateHealth(CenteredPosition + World.Backward * 1.5f);
				return true;
			}

			return false;
		}

		public Box GetCollisionBox()
		{
			return CollisionBox;
		}

		public NPCState GetState()
		{
			return State;
		}

		public void SetState(NPCState state)
		{
			this.State = state;
		}

		public Matrix GetWorldMatrix()
		{
			return World;
		}

		public override void Dispose()
		{
			// The removal steps run once; later calls only set IsDisposed again.
			if (IsDisposed == false)
			{
				this.space.Remove(this.CollisionBox);
				ThesisProject.ScreenManager.SoundManager.PlayRobotDeathSound();
				ThesisProject.ScreenManager.LevelManager.GenerateExplosion(CenteredPosition, Vector2.One * 1.5f, false);
				AlienNPC.Aliens.Remove(this);

				space.Remove(HoldLinearMotor);
			}

			base.IsDisposed = true;
		}

        /// <summary>
        /// Writes the attributes the XML constructor reads back. The held entity is saved only as a
        /// flag, and the alien re-grabs a box on its first Update.
        /// </summary>
        public override void Serialize(XElement entities)
        {
            entities.Add(new XAttribute("texture", this.Texture.Name));
            ThesisProject.ScreenManager.Vector3ToXElement(entities, this.CenteredPosition, "position");
            ThesisProject.ScreenManager.Vector3ToXElement(entities, this.Size, "size");
            entities.Add(new XAttribute("health", this.Health));
            entities.Add(new XAttribute("aistate", this.State));
            entities.Add(new XAttribute("isHoldingEntity", this.HoldLinearMotor.IsActive));
            entities.Add(new XAttribute("shootAndHideBoxCreationCount", this.shootAndHideBoxCreationCount));
            ThesisProject.ScreenManager.Vector3ToXElement(entities, this.protectionWallLocation, "protectionWallLocation");
            entities.Add(new XAttribute("canCreateCubesToWalkOn", this.canCreateCubesToWalkOn));
            ThesisProject.ScreenManager.Vector3ToXElement(entities, this.startingPosition, "startingPosition");
            entities.Add(new XAttribute("numTimesPickedUpBox", this.numTimesPickedUpBox));
        }

        /// <summary>
        /// Rebuilds an alien from Serialize's attributes. The nine-argument Initialize gets the
        /// same values the other constructor passes to its base. Initialize(space, health) then
        /// registers the alien, sets State to Neutral and takes startingPosition from the new box,
        /// so both are overwritten afterwards. A missing attribute or unknown texture name throws.
        /// </summary>
        public AlienNPC(Space space, Dictionary<string, Texture2D> Textures, FirstPersonCamera camera, XElement entityState)
        {
            var position = ThesisProject.ScreenManager.XElementToVector3(entityState, "position");
            string textureName = entityState.Attribute("texture").Value;
            var size = ThesisProject.ScreenManager.XElementToVector3(entityState, "size");
            var health = int.Parse(entityState.Attribute("health").Value);
            NPCState state = (NPCState)Enum.Parse(typeof(NPCState), entityState.Attribute("aistate").Value, true);
            this.WasHoldingEntity = bool.Parse(entityState.Attribute("isHoldingEntity").Value);

            Texture2D texture = Textures[textureName];

            this.Initialize(camera, texture, position, new Vector2(size.X, size.Y),
                            space, 3, 400, false, true);

            this.Initialize(space, health);

            this.State = state;

            this.protectionWallLocation = ThesisProject.ScreenManager.XElementToVector3(entityState, "protectionWallLocation");
            this.canCreateCubesToWalkOn = bool.Parse(entityState.Attribute("canCreateCubesToWalkOn").Value);
            this.startingPosition = ThesisProject.ScreenManager.XElementToVector3(entityState, "startingPosition");
            this.numTimesPickedUpBox = int.Parse(entityState.Attribute("numTimesPickedUpBox").Value);
            this.shootAndHideBoxCreationCount = int.Parse(entityState.Attribute("shootAndHideBoxCreationCount").Value);
        }
	}
}
