/*
 * Sets up a solid gold-ingot entity whose placed block type is Void, drawn with the GoldIngot
 * animation at 0.8 scale.
 */
using System;
using Minecolony.ContentRuntime.Animations;

namespace Minecolony.Entities.GameEntities
{
    [Serializable]
    public class GoldIngot : LivingEntity
    {
        #region Constructors

        public GoldIngot() {}

        #endregion

        #region Initialize

        /// <summary>
        /// When base initialization fails, it returns false and leaves the caption, solidity,
        /// animation and node settings unset.
        /// </summary>
        public override bool Initialize()
        {
            if (base.Initialize())
            {
                this.Caption = "Gold ingot";
                this.PlacedBlockType = Blocks.Void;
                this.IsSolid = true;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                // Looked up by name in the shared entities sheet; a missing name leaves
                // CurrentAnimation null.
                Animation ingotAnimation = animations.Find(item => item.Name == "GoldIngot");
                CurrentAnimation = ingotAnimation;
                this.Node.ZOrder = 100;
                this.Node.Scale = 0.8f;
                return true;
            }
            return false;
        }

        #endregion
    }
}
