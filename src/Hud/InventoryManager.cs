/*
 * Keeps the HUD's list of inventory items, lays their icons out in a column near the top-right
 * corner and tracks which item is selected. The constructor registers the instance with
 * ScreenManager and reads the screen size and HUD manager from it, so those must already be set.
 * Each frame, Draw renders every item and flags the selected one, while Update advances only the
 * selected item. A tap on the selected item's crosshair runs its action, and a tap on another icon
 * changes the selection. Serialize and Deserialize round-trip the list through XML, and the HUD
 * manager rebuilds the items.
 */
using System;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using AllaVel.HudManagers;
using ThesisProject;

namespace AllaVel.Hud
{
    public class InventoryManager
    {
        //Required objects so the inventories 
        public SpriteBatch SpriteBatch { get; private set; }
        public Vector2 ScreenSize { get; private set; }
        public FirstPersonCamera Camera { get; private set; }

        private List<Inventory> inventory;
        private Vector2 iconSize;
        private Vector2 iconStartPos;
        private Inventory selectedItem;
        private HUDManager hudManager;

        public InventoryManager(FirstPersonCamera camera, SpriteBatch spriteBatch)
        {
            ScreenManager.InventoryManager = this;
            inventory = new List<Inventory>();

            Camera = camera;
            ScreenSize = ScreenManager.ScreenSize;
            hudManager = ScreenManager.HUDManager;

            // Both axes come from the width: Y * (X / Y) equals X, so icons are square with a side
            // of 6.5% of the screen width. On an 800x480 screen that is 52x52 pixels.
            iconSize = new Vector2(ScreenSize.X, ScreenSize.Y * (ScreenSize.X / ScreenSize.Y)) * 0.065f;
            // The icon column starts 90% across and 5% down the screen, which is (720, 24) on an
            // 800x480 screen.
            iconStartPos = new Vector2(ScreenSize.X * 0.9f, ScreenSize.Y * 0.05f);

            SpriteBatch = spriteBatch;
        }

        public void Draw(GameTime gameTime)
        {
            foreach (Inventory i in inventory)
            {
                i.Draw(gameTime, (selectedItem == i));
            }
        }

        public void Update(GameTime gameTime)
        {
            // Only the selected item advances. This needs at least one added item, because Add
            // selects the first one.
            selectedItem.Update(gameTime);
        }

        public bool HandleTap(Vector2 tapPos)
        {
            // The selected crosshair is tested before any icon, so a tap where the two overlap
            // runs the action and does not switch the selection.
            Rectangle rect = selectedItem.CrosshairRectangle;

            if (rect.Contains((int)tapPos.X, (int)tapPos.Y))
            {
                selectedItem.DoAction();
                return true;
            }
            else
            {
                foreach (Inventory i in inventory)
                {
                    if (i.IconRectangle.Contains((int)tapPos.X, (int)tapPos.Y))
                    {
                        // A tap on the icon that is already selected is still consumed, but no
                        // sound plays.
                        if (i != selectedItem)
                        {
                            ScreenManager.SoundManager.PlayCrosshairSound();
                            selectedItem = i;
                        }

                        return true;
                    }
                }
                // Returning false lets the caller use the tap for something else; HUDManager makes
                // the player jump with it on the right half.
                return false;
            }
        }

        public void Add(Inventory item)
        {
            // The first item added becomes the selection, so Update and HandleTap have a target
            // once the list is non-empty.
            if (inventory.Count == 0)
            {
                SetActiveInventory(item);
            }

            int xPos = (int)iconStartPos.X;
            // Count is read before the append, so it is the new item's index. Each icon sits 1.5
            // icon heights below the one before: with 52-pixel icons and a start Y of 24, index 2
            // is placed at 24 + 2*52*1.5 = 180.
            int yPos = (int)(inventory.Count * iconSize.Y * 1.5 + iconStartPos.Y);
            inventory.Add(item);
            item.IconRectangle = new Rectangle(xPos, yPos, (int)iconSize.X, (int)iconSize.Y);
        }

        public void Remove(Inventory item)
        {
            inventory.Remove(item);
            // A removed selection passes to the first item left, which is drawn and takes taps.
            if (item == selectedItem && inventory.Count > 0)
            {
                selectedItem = inventory[0];
            }
        }

        public void SetActiveInventory(Inventory item)
        {
            // Sets the selection directly, without the sound that HandleTap plays.
            selectedItem = item;
        }

        /// <summary>
        /// Stores each inventory item as an &lt;Inventory&gt; element under the provided root element. Two attributes
        /// are saved: the &lt;Type&gt; of the inventory, and whether or not the inventory <see cref="isSelected"/>.
        /// </summary>
        /// <param name="root"></param>
        public void Serialize(XElement root)
        {
            foreach (Inventory i in inventory)
            {
                XElement element = new XElement("Inventory",
                                        new XAttribute("Type", i.GetType().Name),
                                        new XAttribute("isSelected", i == selectedItem));
                root.Add(element);
            }
        }

        public void Deserialize(XDocument doc)
        {
            // After Clear, icon slots restart from the top. The first rebuilt item becomes
            // selected in Add, and an entry marked isSelected overrides that choice.
            inventory.Clear();
            foreach (XElement elem in doc.Root.Elements("Inventory"))
            {
                string type = elem.Attribute("Type").Value;
                // Convert.ToBoolean reads the True/False text that Serialize writes. A missing
                // attribute makes Attribute return null, and then .Value throws.
                bool isSelected = Convert.ToBoolean(elem.Attribute("isSelected").Value);
                // HUDManager.AddInventory adds nothing for type names it does not know, so those
                // entries drop out.
                hudManager.AddInventory(type, isSelected);
            }
        }
    }
}
