/*
 * Draws the player's health as a row of heart sprites in a child node placed at (138, -280) inside
 * the UI node. UpdatePlayerHP rebuilds the row from player.HP each time it is called.
 */
using CocosSharp;
using Minecolony.Utils;
using System;

namespace Minecolony.Entities.UI
{
    public class PlayerUI
    {
        [NonSerialized]
        private CCNode node;
        Player player;
        CCNode heartsNode;

        /// <summary>
        /// Creates the node on first use if it is null.
        /// </summary>
        public CCNode Node
        {
            get {
                if (node == null)
                    node = new CCNode();
                return node;
            }
        }

        public PlayerUI(Player player)
        {
            node = new CCNode();
            this.player = player;

            // Holds only heart sprites, so clearing it leaves the rest of the UI alone.
            heartsNode = new CCNode();
            heartsNode.PositionY = -280;
            heartsNode.PositionX = 138;
            node.AddChild(heartsNode);

            UpdatePlayerHP();
        }

        public void UpdatePlayerHP()
        {
            if (heartsNode == null)
                return;

            // Old hearts are removed first, so repeated calls do not stack extra sprites.
            heartsNode.RemoveAllChildren(true);

            var heartSheetFrame = GameController.SpriteSheet.Frames.Find((item) => item.TextureFilename == "heart.png");

            // Hearts are spaced 32 units apart. For example, HP 3 gives hearts at x 16, 48 and 80,
            // all at y -16 inside heartsNode. HP 0 or less draws none.
            float xpos = 16;
            float ypos = -16;
            for (int i = 0; i < player.HP; i++)
            {
                CCSprite heartSprite = new CCSprite(heartSheetFrame);
                heartSprite.BlendFunc = CCBlendFunc.NonPremultiplied;
                heartSprite.PositionX = xpos;
                heartSprite.PositionY = ypos;
                heartsNode.AddChild(heartSprite, 9999);
                xpos += 32;
                heartSprite.Scale = 0.75f;
            }
        }
    }
}
