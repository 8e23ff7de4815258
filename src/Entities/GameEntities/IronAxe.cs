/*
 * Configures the iron axe after base Tool initialization succeeds. It has base Strength 2 and 500
 * uses. Its entry strengths are 6 against trunks, 10 against planks, 8 against zombies, chickens,
 * citizens and skeletons, and 2 against doors, torches and ladders. The IronAxe animation from the
 * shared entities file is shown at 0.8 scale above other nodes.
 */
using Microsoft.Xna.Framework;
using Minecolony.ContentRuntime.Animations;
using Minecolony.Entities.GameEntities.Tools;
using Minecolony.Utils;
using System;

namespace Minecolony.Entities.GameEntities
{
    [Serializable]
    public class IronAxe : Tool
    {
        public IronAxe()
            : base()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                Caption = "Iron axe";
                PlacedBlockType = Blocks.Void;
                IsSolid = true;
                Strength = 2;
                MaxNumberOfUses = 500;
                // Zero is read as unset, so a new axe starts at 500 uses, while any nonzero count
                // already present is left alone. A count of exactly 0 is raised back to 500.
                if (CurrentNumberOfUses == 0)
                    CurrentNumberOfUses = MaxNumberOfUses;
                strengthAgainst.Add(new StrengthAgainst() { ItemType = Blocks.Trunk, Strength = 6 });
                strengthAgainst.Add(new StrengthAgainst() { ItemType = Blocks.Plank, Strength = 10 });

                strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Zombie), Strength = 8 });
                strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Door), Strength = 2 });
                strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Torch), Strength = 2 });
                strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Ladder), Strength = 2 });
                strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Chicken), Strength = 8 });
                strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Citizen), Strength = 8 });
                strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Skeleton), Strength = 8 });
                LoadAnimations("Content/Animations/entitiesanimations.achx");
              
                Animation anim = animations.Find(item => item.Name == "IronAxe");
                // CurrentAnimation becomes null if the file has no IronAxe entry.
                CurrentAnimation = anim;
                Node.ZOrder = 9999999;
                Node.Scale = 0.8f;
                return true;
            }
            return false;
        }
    }
}
