/*
 * An iron sword tool. After the base Tool setup, Initialize gives it a swing sound, a caption,
 * base strength 1 and a durability of 500 uses. Its strength table gives 15 against leaf blocks
 * and 12 each against zombies, chickens, citizens and skeletons. It then shows the IronSword
 * animation at 0.8 scale above most other nodes.
 */
using CocosSharp;
using Minecolony.ContentRuntime.Animations;
using Minecolony.Entities.GameEntities.Tools;
using Minecolony.Utils;
using System;

namespace Minecolony.Entities.GameEntities
{
    [Serializable]
    public class IronSword : Tool
    {
        public IronSword()
            : base()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                this.useSound = "59992__soundartist__swosh-sword-swing";
                this.Caption = "Iron sword";
                PlacedBlockType = Blocks.Void;

                IsSolid = true;
                Strength = 1;
                this.strengthAgainst.Add(new StrengthAgainst { ItemType = Blocks.Leafes, Strength = 15 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Zombie), Strength = 12 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Chicken), Strength = 12 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Citizen), Strength = 12 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Skeleton), Strength = 12 });
                MaxNumberOfUses = 500;
                // A use count of zero is treated as a fresh sword and filled to 500. Any other
                // stored value, such as 120 uses left, is kept.
                if(this.CurrentNumberOfUses==0)
                {
                    this.CurrentNumberOfUses = MaxNumberOfUses;
                }

                LoadAnimations("Content/Animations/entitiesanimations.achx");

                Animation anim = animations.Find(item => item.Name == "IronSword");
                CurrentAnimation = anim;

                Node.ZOrder = 9999999;
                Node.Scale = 0.8f;

                return true;
            }
            return false;
        }
    }
}
