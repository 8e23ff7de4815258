/*
 * A stone sword tool. It shares the iron sword's swing sound and base strength 1, but has 100
 * uses. Its strength table gives 10 against leaf blocks and 6 each against zombies, chickens,
 * citizens and skeletons. Initialize then shows the StoneSword animation at 0.8 scale.
 */
using CocosSharp;
using Minecolony.ContentRuntime.Animations;
using Minecolony.Entities.GameEntities.Tools;
using Minecolony.Utils;
using System;

namespace Minecolony.Entities.GameEntities
{
    [Serializable]
    public class StoneSword : Tool
    {
        public StoneSword()
            : base()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                this.useSound = "59992__soundartist__swosh-sword-swing";
                this.Caption = "Stone sword";
                PlacedBlockType = Blocks.Void;

                IsSolid = true;
                Strength = 1;
                // Against leaves this gives 10 and against creatures 6, where the iron sword gives
                // 15 and 12.
                this.strengthAgainst.Add(new StrengthAgainst { ItemType = Blocks.Leafes, Strength = 10});
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Zombie), Strength = 6 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Chicken), Strength = 6 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Citizen), Strength = 6 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Skeleton), Strength = 6 });
                MaxNumberOfUses = 100;
                // Zero uses left means a fresh sword filled to 100. A stored nonzero count is
                // kept.
                if (this.CurrentNumberOfUses == 0)
                {
                    this.CurrentNumberOfUses = MaxNumberOfUses;
                }


                LoadAnimations("Content/Animations/entitiesanimations.achx");

                Animation anim = animations.Find(item => item.Name == "StoneSword");
                CurrentAnimation = anim;

                Node.ZOrder = 9999999;
                Node.Scale = 0.8f;

                return true;
            }
            return false;
        }
    }
}
