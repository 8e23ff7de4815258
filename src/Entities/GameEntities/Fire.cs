/*
 * A fire entity burns the tile it is attached to, spreads to flammable neighbouring tiles and to
 * entities nearby, and dies when its tile is gone or it is in water. Initialize marks it burning,
 * gives it default energy, a fire idle sound and an orange light, and hides its sprite. Each
 * PerformActivity call adds the elapsed seconds to a timer. Once that timer passes four seconds,
 * one burn step runs. Each fire it spawns is attached to a neighbouring tile that holds no Fire
 * yet, so spreading continues from there.
 */
using CocosSharp;
using Minecolony.ContentRuntime.Animations;
using Minecolony.Utils;
using System;
using System.Linq;

namespace Minecolony.Entities.GameEntities
{
    [Serializable]
    public class Fire : GameEntity
    {
        /// <summary>
        /// This holds the seconds accumulated since the last burn step, and is reset to zero when a
        /// step runs.
        /// </summary>
        private float updateFireTimer = 0;

        public Fire()
            : base()
        {
            this.InitialHP = 100;
            this.HP = InitialHP;
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                this.IsOnFire = true;
                // Energy defaults to 5 only when either value is zero, so a fire that already has
                // energy keeps it.
                if (this.Energy == 0 || this.InitialEnergy == 0)
                {
                    this.InitialEnergy = 5;
                    this.Energy = InitialEnergy;
                }
                IdleSoundProbability = 100;
                IdleSoundFrequency = 5;
                IdleSoundTimer = IdleSoundFrequency;
                IdleSound.Add("fire");
                this.IsAttachable = true;
                this.Caption = "Fire";
                // The fire is seen only through its light; the sprite stays hidden.
                this.Sprite.Visible = false;
                Node.ZOrder = 999999998;


                this.LightEmitting = new Light(new CocosSharp.CCColor3B(255, 190, 0), 255);
                this.Node.Scale = 1f;
                return true;
            }
            return false;
        }

        public override void PerformActivity(float seconds)
        {
            base.PerformActivity(seconds);
            // The timer is checked before the seconds are added. With 1-second calls, it reads 0,
            // 1, 2, 3, 4, 5, so the first step runs on the sixth call.
            if (updateFireTimer > 4)
            {
                updateFireTimer = 0;
                if(this.AttachedToTile!=null)
                {
                    SetOnFireAdjacentTiles();
                    AttachedToTile.IsOnFire = true;
                    // Each step takes 2 HP from the tile, so a tile with 10 HP gives out after
                    // five steps.
                    AttachedToTile.HP -= 2;
                    if(AttachedToTile.TileType == Blocks.Leafes)
                    {
                        // This passes for 25 of the 101 values from 0 to 100, so about a quarter
                        // of steps on a leaf tile replace it with a burning Leaf entity at the
                        // fire's location.
                        if(CCRandom.GetRandomInt(0, 100) < 25)
                        {
                            MC.Curr.World.RemoveTile(this.AttachedToTile.CurrentChunk, this.AttachedToTile);
                            Leaf leaf = new Leaf();
                            leaf.IsOnFire = true;
                            MC.Curr.World.AddEntity(leaf, this.LocationX, this.LocationY);

                        }
                        
                    }
                    // When the tile's HP is exhausted the fire detaches. Trunk tiles are removed
                    // through CutTree, other tiles through RemoveTile, and then the fire's own HP
                    // drops to zero.
                    if(AttachedToTile.HP<=0)
                    {
                        this.Detatch(AttachedToTile);
                        if (AttachedToTile.TileType == Blocks.Trunk)
                        {
                            MC.Curr.World.CutTree(AttachedToTile.CurrentChunk, AttachedToTile);
                        }
                        else
                        {
                            MC.Curr.World.RemoveTile(AttachedToTile.CurrentChunk, AttachedToTile);
                        }
                        this.HP = 0;
                        UpdateHP(false);
                        StopAllFire();
                    }
                    
                }
                // Water is only checked during burn steps, so a fire can last up to one step
                // interval in water.
                if (this.IsInWater)
                {
                    this.Detatch(this.AttachedToTile);
                    this.HP = 0;
                    UpdateHP(false);
                }
            }
            // This check runs on every call, not just on burn steps. A fire with no tile, or on a
            // Void tile, dies at once.
            if (this.AttachedToTile == null || AttachedToTile.TileType == Blocks.Void)
            {
                this.HP = 0;
                UpdateHP(false);
                StopAllFire();
            }
            updateFireTimer += seconds;
        }

        private void SetOnFireAdjacentTiles()
        {
            // The radius of 1 covers the tiles around the fire's location. Tiles that already
            // carry a Fire are skipped, so no tile receives a second fire from here.
            var tiles = MC.Curr.World.GetSurroundingTiles(this.LocationX, this.LocationY, 1);
            foreach (Tile tile in tiles)
            {
                if (tile.IsFlammable)
                {
                    if (!tile.Entities.Any(e => e is Fire))
                    {
                        tile.IsOnFire = true;
                        Fire fire = new Fire();
                        fire.Attach(tile, false);
                    }
                }
            }
            foreach (var entity in MC.Curr.World.CurrentEntities)
            {
                float distX = Math.Abs(entity.Node.PositionX - this.Node.PositionX);
                float distY = Math.Abs(entity.Node.PositionY - this.Node.PositionY);
                // Both axis distances must be under 64, so the area is a square 128 units wide
                // centred on this fire, not a circle.
                if (distX < 64 && distY < 64)
                {
                    entity.IsOnFire = true;
                }
            }
        }

    }
}
