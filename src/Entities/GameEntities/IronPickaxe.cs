/*
 * Sets the iron pickaxe's caption, strength lists and wear count after base Tool initialization
 * succeeds. It then shows the IronPickaxe animation from the shared entities file at 0.8 scale,
 * with a very high ZOrder so it draws above other nodes. When base returns false, nothing is
 * configured and false is returned.
 */
using Microsoft.Xna.Framework;
using Minecolony.ContentRuntime.Animations;
using Minecolony.Entities.GameEntities.Tools;
using Minecolony.Utils;
using System;

namespace Minecolony.Entities.GameEntities
{
    /// <summary>
    /// Iron pickaxe: base strength 2, 500 uses, strength 12 against stone and the ore blocks and
    /// 6 against creatures.
    /// </summary>
    [Serializable]
    public class IronPickaxe : Tool
    {
        public IronPickaxe()
            : base()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                Caption = "Iron pickaxe";
                PlacedBlockType = Blocks.Void;
                IsSolid = true;
                Strength = 2;
                MaxNumberOfUses = 500;
                // A count of 0 is taken as unset and raised to 500. A nonzero count, such as a
                // partly worn one already set, is kept.
                if (CurrentNumberOfUses == 0)
                    CurrentNumberOfUses = MaxNumberOfUses;
                strengthAgainst.Add(new StrengthAgainst() { ItemType = Blocks.Stone, Strength = 12 });
                strengthAgainst.Add(new StrengthAgainst() { ItemType = Blocks.Coal, Strength = 12 });
                strengthAgainst.Add(new StrengthAgainst() { ItemType = Blocks.Gold, Strength = 12 });
                strengthAgainst.Add(new StrengthAgainst() { ItemType = Blocks.Iron, Strength = 12 });

                // Besides the four creature types at 6, doors, torches and ladders get entries of
                // 2, equal to the base Strength.
                strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Zombie), Strength = 6 });
                strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Door), Strength = 2 });
                strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Torch), Strength = 2 });
                strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Ladder), Strength = 2 });
                strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Chicken), Strength = 6 });
                strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Skeleton), Strength = 6 });
                strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Citizen), Strength = 6 });
                LoadAnimations("Content/Animations/entitiesanimations.achx");

                Animation anim = animations.Find(item => item.Name == "IronPickaxe");
                CurrentAnimation = anim;
                Node.ZOrder = 9999999;
                Node.Scale = 0.8f;
                return true;
            }
            return false;
        }
    }
}
