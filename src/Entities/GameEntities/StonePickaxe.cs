/*
 * A stone pickaxe tool with base strength 1 and 100 uses. Its strength table gives 6 against
 * stone, coal, gold and iron blocks. It gives 3 against zombies, chickens, skeletons and citizens,
 * and 1 against doors, torches and ladders. Initialize then shows the StonePickaxe animation at
 * 0.8 scale.
 */
using CocosSharp;
using Minecolony.ContentRuntime.Animations;
using Minecolony.Entities.GameEntities.Tools;
using Minecolony.Utils;
using System;

namespace Minecolony.Entities.GameEntities
{
    [Serializable]
    public class StonePickaxe : Tool
    {
        public StonePickaxe()
            : base()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                this.Caption = "Stone pickaxe";
                PlacedBlockType = Blocks.Void;

                IsSolid = true;
                Strength = 1;
                MaxNumberOfUses = 100;
                // Zero uses left marks a fresh pickaxe, which is given the full 100. A saved
                // nonzero count is left untouched.
                if (this.CurrentNumberOfUses == 0)
                {
                    this.CurrentNumberOfUses = MaxNumberOfUses;
                }
                // The four ore and stone block types all share the same strength of 6.
                this.strengthAgainst.Add(new StrengthAgainst { ItemType = Blocks.Stone, Strength = 6 });
                this.strengthAgainst.Add(new StrengthAgainst { ItemType = Blocks.Coal, Strength = 6 });
                this.strengthAgainst.Add(new StrengthAgainst { ItemType = Blocks.Gold, Strength = 6 });
                this.strengthAgainst.Add(new StrengthAgainst { ItemType = Blocks.Iron, Strength = 6 });
                // Creatures get 3 here, one less than the stone axe gives them and three less than
                // the stone sword.
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Zombie), Strength = 3 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Door), Strength = 1 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Torch), Strength = 1 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Ladder), Strength = 1 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Chicken), Strength = 3 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Skeleton), Strength = 3 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Citizen), Strength = 3 });

                LoadAnimations("Content/Animations/entitiesanimations.achx");

                Animation anim = animations.Find(item => item.Name == "StonePickaxe");
                CurrentAnimation = anim;

                Node.ZOrder = 9999999;
                Node.Scale = 0.8f;

                return true;
            }
            return false;
        }
    }
}
