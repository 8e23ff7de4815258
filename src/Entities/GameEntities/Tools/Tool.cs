/*
 * Base for breakable tools. It holds a default Strength, per-block and per-entity strength
 * overrides, and a use counter. Initialize creates the override lists only after base
 * initialization succeeds, so the strength lookups need it to have run. Use plays sounds, counts
 * down CurrentNumberOfUses and reports when the tool is spent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CocosSharp;
using Minecolony.Utils;

namespace Minecolony.Entities.GameEntities.Tools
{
    [Serializable]
    public class Tool : PhysicsEntity
    {
        public int Strength { get; set; }
        public int CurrentNumberOfUses { get; set; }
        public int MaxNumberOfUses { get; set; }

        [Serializable]
        protected class StrengthAgainst
        {
            public Blocks ItemType;
            public int Strength;
        }

        [Serializable]
        protected class StrengthAgainstEntity
        {
            public Type EntityType;
            public int Strength;
        }

        protected String brokeSound;
        protected String useSound;
        protected List<StrengthAgainst> strengthAgainst;
        protected List<StrengthAgainstEntity> strengthAgainstEntity;

        public Tool()
        {
            brokeSound = "";
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                strengthAgainst = new List<StrengthAgainst>();
                strengthAgainstEntity = new List<StrengthAgainstEntity>();

                return true;
            }

            return false;
        }

        internal int GetStengthAgainst(Tile tile)
        {
            // The first matching block entry wins. With no entry, the tool's general Strength
            // applies.
            var obj = strengthAgainst.FirstOrDefault(x => x.ItemType == tile.TileType);

            if (obj != null)
            {
                return obj.Strength;
            }

            return Strength;
        }

        internal int GetStengthAgainst(GameEntity entity)
        {
            // Type names are compared as full names, so only the exact type matches. A subclass of
            // a listed type gets no override.
            var obj = strengthAgainstEntity.FirstOrDefault(e => e.EntityType.ToString() == entity.GetType().ToString());

            if (obj != null)
            {
                return obj.Strength;
            }

            // Without an override, Strength is not used: any Enemy gets 1 and anything else gets
            // 0.
            return entity is Enemy ? 1 : 0;
        }

        internal bool Use()
        {
            if (!String.IsNullOrEmpty(useSound))
            {
                MC.Curr.PlaySound(useSound);
            }

            // Use returns true once the count reaches zero or below. A tool that starts at 1
            // breaks on its first use, and one at 0 breaks at once.
            CurrentNumberOfUses--;

            if (CurrentNumberOfUses <= 0)
            {
                if (!String.IsNullOrEmpty(brokeSound))
                {
                    MC.Curr.PlaySound(brokeSound);
                }

                return true;
            }

            return false;
        }
    }
}
