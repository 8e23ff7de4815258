/*
 * A stone shovel tool with base strength 2 and 100 uses. Its strength table gives 2 against dirt
 * blocks and 2 each against zombies, chickens, skeletons and citizens. It has no entries for
 * doors, torches or ladders. Initialize then shows the StoneShovel animation at 0.8 scale.
 */
using CocosSharp;
using Minecolony.ContentRuntime.Animations;
using Minecolony.Entities.GameEntities.Tools;
using Minecolony.Utils;
using System;

namespace Minecolony.Entities.GameEntities
{
    [Serializable]
    public class StoneShovel : Tool
    {
        public StoneShovel()
            : base()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                this.Caption = "Stone shovel";

                PlacedBlockType = Blocks.Void;
                
                IsSolid = true;
                Strength = 2;
                this.strengthAgainst.Add(new StrengthAgainst { ItemType = Blocks.Dirt, Strength = 2 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Zombie), Strength = 2 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Chicken), Strength = 2 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Skeleton), Strength = 2 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Citizen), Strength = 2 });
                MaxNumberOfUses = 100;
                // A zero use count is treated as a new shovel and set to 100. A saved nonzero
                // count stays.
                if (this.CurrentNumberOfUses == 0)
                {
                    this.CurrentNumberOfUses = MaxNumberOfUses;
                }
                LoadAnimations("Content/Animations/entitiesanimations.achx");

                Animation anim = animations.Find(item => item.Name == "StoneShovel");
                CurrentAnimation = anim;

                Node.ZOrder = 9999999;
                Node.Scale = 0.8f;

                return true;
            }
            return false;
        }
    }
}
