/*
 * Base for billboard items the player collects. Both constructors end in Initialize, which routes
 * the box's first-contact event to the subclass handler and tags the box as a pick-up. Update bobs
 * the item around its starting height. Serialize writes the texture, position and size attributes
 * that the XML constructor reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AllaVel.Level.Geometry;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities.Prefabs;
using System.Xml.Linq;

namespace AllaVel
{
    public abstract class PickUpItem : Billboard
    {
        //healthpacks and flags are pickupitems

        private const bool isSpherical = false;
        private float yPosition; //y position of health pack so it can bounce
        private float yOrig; //original y position from which the healthpack can move +/- 0.2f
        private bool goingUp; //whether it is going "up" or "down"
        private float ellapsedHealthTime;//ellapsed time

        protected CollisionTag myCollisionTag { get; set; }



        public PickUpItem(Texture2D texture, Vector3 position, Space space, FirstPersonCamera camera, Vector2 size)
            : base(camera, texture, position, size, space, 1f, int.MaxValue, isSpherical, false)
        {
            Initialize();
        }

        private void Initialize()
        {
            // Fires on first contact with any collidable, so each subclass handler must filter for
            // the player itself.
            CollisionBox.CollisionInformation.Events.InitialCollisionDetected += Handle_Collision_Start;
            myCollisionTag = new CollisionTag(false, 0, false, false);
            myCollisionTag.IsPickUpItem = true;
            CollisionBox.CollisionInformation.Tag = myCollisionTag;
            
            yPosition = CenteredPosition.Y;
            yOrig = CenteredPosition.Y;
            goingUp = true;
            
        }

        //subclasses must implement

        protected abstract void Handle_Collision_Start(BEPUphysics.Collidables.MobileCollidables.EntityCollidable sender, BEPUphysics.Collidables.Collidable other, BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair);


        public override void Serialize(XElement entities)
        {
            entities.Add(new XAttribute("texture", Texture.Name));
            ThesisProject.ScreenManager.Vector3ToXElement(entities, CenteredPosition, "position");
            ThesisProject.ScreenManager.Vector3ToXElement(entities, Size, "size");
        }

        public override void Update(GameTime gameTime)
        {
            //HealthPack Move

            if (goingUp)
            {
                ellapsedHealthTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            }
            else
            {
                ellapsedHealthTime -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            }

            // The timer ramps from 0 to 3000 ms and back, flipping only after a step crosses a
            // bound; Lerp does not clamp, so 2990 + 16 = 3006 ms gives yOrig + 0.2008 for that
            // frame.
            if (ellapsedHealthTime > 3000 || ellapsedHealthTime < 0)
            {
                goingUp = !goingUp;
            }
            
            // At 1500 ms the item sits at yOrig, and at 0 ms it sits 0.2 below.
            yPosition = MathHelper.Lerp(yOrig - 0.2f, yOrig + 0.2f, ellapsedHealthTime / 3000f);
            CenteredPosition = new Vector3(CenteredPosition.X, yPosition, CenteredPosition.Z);
            base.Update(gameTime);
        }


        public PickUpItem(Space space, FirstPersonCamera camera, Dictionary<string, Texture2D> textures, XElement entityState)
        {
            Vector3 position = ThesisProject.ScreenManager.XElementToVector3(entityState, "position");
            string textureName = entityState.Attribute("texture").Value;
            Vector3 size = ThesisProject.ScreenManager.XElementToVector3(entityState, "size");

            // The dictionary indexer throws KeyNotFoundException if the saved texture name was not
            // loaded.
            Texture2D texture = textures[textureName];
            Initialize(camera, texture, position, new Vector2(size.X, size.Y), space, 1 , int.MaxValue, isSpherical, false);
            // Runs after the base Initialize, because it uses the CollisionBox and
            // CenteredPosition that call sets up.
            Initialize();
        }
    }
}
