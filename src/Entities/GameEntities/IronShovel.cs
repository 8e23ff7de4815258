/*
 * Configures the iron shovel after base Tool initialization succeeds. It has base Strength 2,
 * strength 4 against dirt only, and 3 against zombies, chickens, skeletons and citizens. It shows
 * the IronShovel animation at 0.8 scale above other nodes.
 */
using Microsoft.Xna.Framework;
using Minecolony.ContentRuntime.Animations;
using Minecolony.Entities.GameEntities.Tools;
using Minecolony.Utils;
using System;

namespace Minecolony.Entities.GameEntities
{
    [Serializable]
    public class IronShovel : Tool
    {
        public IronShovel()
            : base()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                Caption = "Iron shovel";
                PlacedBlockType = Blocks.Void;
                IsSolid = true;
                Strength = 2;
                strengthAgainst.Add(new StrengthAgainst() { ItemType = Blocks.Dirt, Strength = 4 });

                // Unlike the axe and pickaxe, no door, torch or ladder entries are added here.
                strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Zombie), Strength = 3 });
                strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Chicken), Strength = 3 });
                strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Skeleton), Strength = 3 });
                strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Citizen), Strength = 3 });
                MaxNumberOfUses = 500;
                // Zero is read as unset and raised to 500; any other count is left as it is.
                if (CurrentNumberOfUses == 0)
                    CurrentNumberOfUses = MaxNumberOfUses;
                LoadAnimations("Content/Animations/entitiesanimations.achx");

                Animation anim = animations.Find(item => item.Name == "IronShovel");
                CurrentAnimation = anim;
                Node.ZOrder = 9999999;
                Node.Scale = 0.8f;
                return true;
            }
            return false;
        }
    }
}
