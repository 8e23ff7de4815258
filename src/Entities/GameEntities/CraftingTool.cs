/*
 * Sets up the crafting tool once base Initialize succeeds. It shows the Crafting animation from
 * the shared entities file at 0.7 scale, with a very high ZOrder so it draws above other nodes,
 * and gives it Strength 1. If base fails, it returns false and nothing is set.
 */
using Microsoft.Xna.Framework;
using Minecolony.ContentRuntime.Animations;
using Minecolony.Entities.GameEntities.Tools;
using Minecolony.Utils;
using System;

namespace Minecolony.Entities.GameEntities
{
    [Serializable]
    public class CraftingTool : Tool
    {
        public CraftingTool()
            : base()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                Caption = "Crafting";
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                
                Animation anim = animations.Find(item => item.Name == "Crafting");
                CurrentAnimation = anim;
                Node.ZOrder = 9999999;
                Node.Scale = 0.7f;
                Strength = 1;
                return true;
            }
            return false;
        }
    }
}
