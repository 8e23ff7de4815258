/*
 * A stone axe tool with base strength 2 and 100 uses. Its strength table gives 3 against trunk
 * blocks and 5 against planks. It gives 4 against zombies, chickens, citizens and skeletons, and 1
 * against doors, torches and ladders. Initialize then shows the StoneAxe animation at 0.8 scale.
 */
using CocosSharp;
using Minecolony.ContentRuntime.Animations;
using Minecolony.Entities.GameEntities.Tools;
using Minecolony.Utils;
using System;

namespace Minecolony.Entities.GameEntities
{
    [Serializable]
    public class StoneAxe : Tool
    {
        public StoneAxe()
            : base()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                this.Caption = "Stone axe";
                PlacedBlockType = Blocks.Void;
                
                IsSolid = true;
                Strength = 2;
                MaxNumberOfUses = 100;
                // A use count of zero means a fresh axe and is set to 100. A stored nonzero count,
                // such as 37 uses left, is kept.
                if (this.CurrentNumberOfUses == 0)
                {
                    this.CurrentNumberOfUses = MaxNumberOfUses;
                }
                // Trunks (3) and planks (5) are the only block types this axe lists. Creatures get
                // 4, while placed doors, torches and ladders get 1.
                this.strengthAgainst.Add(new StrengthAgainst { ItemType = Blocks.Trunk, Strength = 3 });
                this.strengthAgainst.Add(new StrengthAgainst { ItemType = Blocks.Plank, Strength = 5 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Zombie), Strength = 4 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Door), Strength = 1 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Torch), Strength = 1 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Ladder), Strength = 1 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Chicken), Strength = 4 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Citizen), Strength = 4 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Skeleton), Strength = 4 });

                LoadAnimations("Content/Animations/entitiesanimations.achx");

                Animation anim = animations.Find(item => item.Name == "StoneAxe");
                CurrentAnimation = anim;

                Node.ZOrder = 9999999;
                Node.Scale = 0.8f;

                return true;
            }
            return false;
        }
    }
}
