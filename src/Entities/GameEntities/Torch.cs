/*
 * A torch lights its surroundings while attached to a tile and goes out when it is detached or
 * water reaches it. Initialize gives it default energy, a fire sound, an orange light and the
 * burning animation. Attach relights it and decides whether the tile can hold it. It accepts a
 * background tile, where the torch faces Center, or a non-background attachable block with at
 * least one open horizontal side. Detatch switches to the unlit animation, a zero-intensity light
 * and silence, then rebuilds the chunk's light map. PerformActivity checks for water about once a
 * second.
 */
using CocosSharp;
using Minecolony.ContentRuntime.Animations;
using Minecolony.Utils;
using System;
using System.Linq;

namespace Minecolony.Entities.GameEntities
{
    [Serializable]
    public class Torch : PhysicsEntity
    {
        private Animation torchBurning;
        private Animation torchNotLit;
        /// <summary>
        /// This holds the seconds since the last water check, and is reset when a check runs.
        /// </summary>
        private float checkUnderWaterTimer = 0;

        public Torch()
            : base()
        {
            this.InitialHP = 1;
            this.HP = InitialHP;
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                // Energy defaults to 5 only when either value is zero, so a stored energy value is
                // kept.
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
                this.Caption = "Torch";
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                this.torchBurning = animations.Find(item => item.Name == "Torch");
                this.torchNotLit = animations.Find(item => item.Name == "TorchNotLit");
                CurrentAnimation = torchBurning;

                Node.ZOrder = 999999998;
                
                this.LightEmitting = new Light(new CocosSharp.CCColor3B(255, 190, 0), 255);

                this.Node.Scale = 0.7f;
                return true;
            }
            return false;
        }

        internal override bool Attach(Tile tile, Direction direction, bool playSound = true)
        {
            // The torch is relit before any checks run, so even a refused attach leaves it showing
            // lit.
            CurrentAnimation = torchBurning;
            LightEmitting = new Light(new CocosSharp.CCColor3B(255, 190, 0), 255);
            // At most one torch is allowed per tile: any entity of exactly this type already on
            // the tile blocks attaching.
            bool torchAlreadyAttached = tile != null && tile.Entities.Any(e => e.GetType() == this.GetType());
            if (tile != null && !torchAlreadyAttached)
            {
                bool shouldAttach = false;
                int xLoc = tile.worldX;
                int yLoc = tile.worldY;
                if (!tile.IsBackground && tile.IsAttachable)
                {
                    Tile tileLeft = MC.Curr.World.GetTileAt(xLoc - 1, yLoc);
                    Tile tileRight = MC.Curr.World.GetTileAt(xLoc + 1, yLoc);
                    // A wall mount is refused only when both left and right neighbours exist and
                    // are solid. A block with one open or missing side accepts the torch.
                    if ((tileLeft == null || tileRight == null || !tileLeft.IsSolid || !tileRight.IsSolid))
                    {
                        shouldAttach = true;
                    }
                }
                else if (tile.IsBackground)
                {
                    shouldAttach = true;
                    direction = Direction.Center;
                }
                if (shouldAttach)
                {
                    // The torch is added to the tile's entity list here, and that entry is what
                    // the duplicate check above finds on later attaches.
                    tile.Entities.Add(this);
                    // A wall mount passes on the caller's direction, which CheckIfIsUnderWater
                    // later uses to pick the side to check.
                    return base.Attach(tile, direction, playSound);
                }
            }
            return false;
        }


        public override void Detatch(Tile tileToDetatch)
        {
            base.Detatch(tileToDetatch);
            this.CurrentAnimation = torchNotLit;
            // The colour is kept but the intensity is 0, so the torch still has a light object
            // while giving no light.
            LightEmitting = new Light(new CocosSharp.CCColor3B(255, 190, 0), 0);
            IdleSound.Clear();
            // The chunk is looked up by the torch's current X, so the light map rebuilt is the one
            // around where the torch now stands.
            var chunk = MC.Curr.World.GetChunkAt(this.LocationX);
            if (chunk != null)
            {
                chunk.UpdateLightmap(true);
            }
        }

        public override void PerformActivity(float seconds)
        {
            base.PerformActivity(seconds);
            // The timer is checked before seconds are added. With 0.5 s calls it reads 0, 0.5, 1,
            // 1.5, so the check runs on the fourth call.
            if (checkUnderWaterTimer > 1)
            {
                checkUnderWaterTimer = 0;
                CheckIfIsUnderWater();
            }
            this.checkUnderWaterTimer += seconds;
        }

        /// <summary>
        /// A centred torch goes out when it is itself in water. A wall torch instead looks at the
        /// tile on its Direction side.
        /// </summary>
        private void CheckIfIsUnderWater()
        {
            CheckIsInWater();
            if (this.Direction == Direction.Center)
            {
                if (IsInWater)
                {
                    this.Detatch(this.AttachedToTile);
                }
            }
            else if (this.Direction == Direction.Left)
            {
                Tile tile = MC.Curr.World.GetTileAt(LocationX - 1, LocationY);
                if (tile != null)
                {
                    if (tile.TileType == Blocks.Water)
                    {
                        // The torch moves into the water tile before detaching, so Detatch looks
                        // up the chunk at the new X.
                        LocationX -= 1;
                        SetLoc(LocationX, LocationY);
                        this.Detatch(this.AttachedToTile);
                    }
                }
            }
            else if (this.Direction == Direction.Right)
            {
                Tile tile = MC.Curr.World.GetTileAt(LocationX + 1, LocationY);
                if (tile != null)
                {
                    if (tile.TileType == Blocks.Water)
                    {
                        LocationX += 1;
                        SetLoc(LocationX, LocationY);
                        this.Detatch(this.AttachedToTile);
                    }
                }
            }
        }
    }
}
