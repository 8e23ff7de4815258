/*
 * Serves as the base for world objects. Each object pairs a pooled CCNode with a child sprite,
 * plays animations from a per-file cache shared by all instances, and tracks HP, fire, attachment
 * to tiles, idle sounds and light tinting. Construction runs Init, which sets defaults and then
 * calls the virtual Initialize; that adds the sprite to the node and, for some types, schedules
 * PerformActivity. Each PerformActivity tick advances the animation, the idle sound, the drop
 * timer and the fire timer. Damage flows from Hit into UpdateHP, which detaches an attached entity
 * first and later removes and disposes a dead non-player entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CocosSharp;
using Minecolony.ContentLoading;
using Minecolony.ContentLoading.Animations;
using Minecolony.ContentRuntime.Animations;
using Minecolony.Entities.GameEntities;
using Minecolony.Shared.Entities;
using Minecolony.Utils;

namespace Minecolony.Entities
{
    [Serializable]
    public class GameEntity : IDisposable
    {
        /// <summary>
        /// Not serialized, so a deserialized entity reads false here and Initialize will run its
        /// setup again.
        /// </summary>
        [NonSerializedAttribute()]
        public bool IsInitialized;
        protected List<string> IdleSound;
        public Single Energy;
        public GameEntity JobItem;
        public Chunk CurrentChunk;
        public Int32 HP;
        public Int32 InitialHP;
        public Boolean CanUse;
        public int UsageRestoresHP;
        public Boolean IsInventoryItem;
        public Boolean ToRemove;
        public String Caption;
        public Int32 Count;
        public Minecolony.Entities.Direction Direction;
        public bool IsAttachable;
        public bool IsPlaceable;
        [NonSerializedAttribute()]
        public CCLayer GameplayLayer;
        [NonSerializedAttribute()]
        private CCNode node;
        public Tile AttachedToTile;
        /// <summary>
        /// Static and shared by every entity. Entities that load the same file hold the same List
        /// instance.
        /// </summary>
        private static Dictionary<string, List<Animation>> animationCache = new Dictionary<string, List<Animation>>();
        protected string hitSound;
        public string AttachingSound;
        public float SpritePositionX;
        public float SpritePositionY;
        [NonSerializedAttribute()]
        private CCSprite sprite;
        /// <summary>
        /// Time into the current animation. The CurrentAnimation setter resets it, and
        /// PerformSpriteAnimation wraps it to the animation's duration.
        /// </summary>
        private TimeSpan timeIntoAnimation;
        protected List<Animation> animations;
        /// <summary>
        /// Holds the light from before the fire while burning. PerformActivity restores it, then
        /// clears it, once IsOnFire is false.
        /// </summary>
        private Light originalLightEmitting;
        public Light LightEmitting;
        private Animation currentAnimation;
        public int locationX;
        public int locationY;
        public string TransformedEntityType;
        public bool IsOccupied = false;
        public Citizen OccupiedBy = null;
        public bool IsJobItem = false;
        public string Texture;
        /// <summary>
        /// Seconds since the last detach in UpdateHP, advanced by PerformActivity. Death needs it
        /// above 1.
        /// </summary>
        private float detatchTimer = 0;
        /// <summary>
        /// Seconds since Drop. Past 5, the item is takeable again.
        /// </summary>
        private float dropTimer;
        /// <summary>
        /// Accumulates burn time, so PerformOnFire runs once per second or so while IsOnFire.
        /// </summary>
        private float onFireDamageTimer;
        [NonSerializedAttribute()]
        private CCParticleFire fireEmiter;
        [NonSerializedAttribute()]public float IdleSoundTimer;
        [NonSerializedAttribute()]
        protected Boolean singleAnimationPerformed;
        [NonSerializedAttribute()]
        public Light CurrentLight;
        protected string deathSound;
        [NonSerializedAttribute()]
        private CCColor3B SpriteColor;
        [NonSerializedAttribute()]
        private Boolean colorSet;
        [NonSerializedAttribute()]
        private Boolean lightAppliedAtLeastOnce = false;
        
        #region Properties

        public CCPoint Center
        {
            // Offsets the node position by half a tile across and a whole tile up to reach the
            // sprite's middle, for example (100, 50) gives (116, 82).
            get { return this.Node.Position + new CCPoint(16, 2*16); }
        }


        /// <summary>
        /// The node is fetched lazily from the world's node pool on first access. Dispose hands it
        /// back with PutCCNode but leaves this field set.
        /// </summary>
        public CCNode Node
        {
            get
            {
                if (this.node == null)
                {
                    this.node = MC.Curr.World.GetCCNode(null, 0);
                }
                return node;
            }
        }

        public Boolean ApplyPhysics
        {
            get;
            set;
        }

        public Single FallingAcceleration
        {
            get;
            set;
        }

        public Blocks PlacedBlockType
        {
            get;
            set;
        }

        public Boolean IsAttached
        {
            get;
            set;
        }

        public Boolean IsSolid
        {
            get;
            set;
        }

        public Boolean IsInWater
        {
            get;
            set;
        }

        public Boolean IsInLava
        {
            get;
            set;
        }

        public Boolean IsOnFire
        {
            get;
            set;
        }

        public Boolean IsFullyInWater
        {
            get;
            set;
        }


        public Boolean IsFullyInLava
        {
            get;
            set;
        }


        public Boolean IsFloating
        {
            get;
            set;
        }

        /// <summary>
        /// Created lazily from the shared game texture. Because a new sprite is made on first read,
        /// this getter never returns null.
        /// </summary>
        public CCSprite Sprite
        {
            get
            {
                if (this.sprite == null)
                {
                    this.sprite = new CCSprite(GameController.Sprite.Texture);
                }
                return this.sprite;
            }
            
        }

        public Boolean IsLoopingAnimation
        {
            get;
            set;
        }

        /// <summary>
        /// Only a different animation resets the timing and the one-shot flag, then draws frame 0
        /// at once. Reassigning the current animation keeps it playing where it was.
        /// </summary>
        public Animation CurrentAnimation
        {
            get
            {
                return this.currentAnimation;
            }
            set
            {
                if (this.currentAnimation != value)
                {
                    this.currentAnimation = value;
                    this.timeIntoAnimation = TimeSpan.Zero;
                    this.singleAnimationPerformed = false;
                    this.PerformSpriteAnimation(0);
                }
            }
        }

        /// <summary>
        /// Every read recomputes the column from the node's X and caches it. A value written
        /// through the setter therefore lasts only until the next read.
        /// </summary>
        public int LocationX
        {
            get
            {
                if (this.Node != null)
                {
                    this.locationX = Location.GetLocX(this.Node.PositionX);
                }
                return this.locationX;
            }
            set
            {
                this.locationX = value;
            }
        }

        /// <summary>
        /// A node sitting exactly at Y 0 is treated as not yet placed. It is moved by SetLoc to the
        /// cached tile coordinates instead, for example locationY 5 puts the node at 5 * TileHeight
        /// and returns 5.
        /// </summary>
        public int LocationY
        {
            get
            {
                if (this.Node != null && this.Node.PositionY != 0)
                {
                    this.locationY = Location.GetLocY(this.Node.PositionY);
                }
                else
                {
                    this.SetLoc(this.locationX, this.locationY);
                }
                return this.locationY;
            }
            set
            {
                this.locationY = value;
            }
        }



        /// <summary>
        /// The box is centred near the node position, with pixel sizes doubled and chosen by
        /// runtime type in the order shown. For example, a Player at (100, 200) gets x 86, y 170,
        /// width 28 and height 48.
        /// </summary>
        public virtual CCRect BoundingBoxWorld
        {
            get
            {
                if (this.Node != null)
                {
                    if (this is Player)
                    {
                        return new CCRect(this.Node.PositionX - 7 * 2, this.Node.PositionY - 15 * 2, 14 * 2, 24 * 2);
                    }
                    else if (this is Citizen || this is Skeleton)
                    {
                        return new CCRect(this.Node.PositionX - 7 * 2, this.Node.PositionY - 15 * 2, 14 * 2, 24 * 2);
                    }
                    else if (this is Enemy)
                    {
                        return new CCRect(this.Node.PositionX - 6 * 2, this.Node.PositionY - 11 * 2, 12 * 2, 24 * 2);
                    }
                    else if (this is Chicken)
                    {
                        return new CCRect(this.Node.PositionX - 6 * 2, this.Node.PositionY - 11 * 2, 12 * 2, 11 * 2);
                    }
                    else if (this is Particle)
                    {
                        return new CCRect(this.Node.PositionX - 1 * 2, this.Node.PositionY - 1 * 2, 2 * 2, 2 * 2);
                    }
                    else
                    {
                        return new CCRect(this.Node.PositionX - 5.5f * 2, this.Node.PositionY - 5.5f * 2, 11 * 2, 11 * 2);
                    }
                }
                else
                {
                    return new CCRect(0, 0, 0, 0);
                }
            }

        }


        public Boolean IsTakeable
        {
            get;
            set;
        }

        public Boolean IsDropped
        {
            get;
            internal set;
        }

        public float TransformEnergyLevel
        {
            get;
            internal set;
        }

        public float InitialEnergy
        {
            get;
            internal set;
        }

        public float IdleSoundFrequency
        {
            get;
            set;
        }

        public int IdleSoundProbability
        {
            get;
            set;
        }

        public virtual float Width
        {
            get
            {
                if (this.Sprite != null)
                {
                    // Width is the width of the current frame's texture rectangle in pixels, so it
                    // changes as animation frames change.
                    return this.Sprite.SpriteFrame.TextureRectInPixels.Size.Width;
                }
                return 28.8f;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Marks this item as taken by the citizen. Nothing here releases it.
        /// </summary>
        internal void Occupy(Citizen citizen)
        {
            this.IsOccupied = true;
            this.OccupiedBy = citizen;
        }
        
        #endregion

        protected Direction directionFacing = Direction.Left;
        
        protected object lockObj = new object();
        /// <summary>
        /// Both constructors route through Init, so derived Initialize overrides run before derived
        /// constructor bodies.
        /// </summary>
        public GameEntity()
        {
            Init("");
        }

        public GameEntity(string texture)
        {
            Init(texture);
        }

        /// <summary>
        /// Defaults are set before Initialize is called at the end, so overrides see HP 5, an empty
        /// idle sound list and a fresh Light. Caption becomes the runtime type name.
        /// </summary>
        public void Init(string texture)
        {
            this.Texture = texture;
            this.IdleSound = new List<string>();
            this.IsDropped = false;
            this.hitSound = "134934__ztrees1__punch";
            this.InitialHP = 5;
            this.HP = this.InitialHP;
            this.Caption = this.GetType().ToString();
            this.IsAttached = false;
            this.ApplyPhysics = false;
            this.FallingAcceleration = 0;
            this.IsTakeable = true;
            this.PlacedBlockType = Blocks.Void;
            this.IsLoopingAnimation = true;
            this.LightEmitting = new Light();
            this.Initialize();


        }

        /// <summary>
        /// Damage is 1 unless the weapon is a Tool, which supplies its own strength against this
        /// entity. For example, a bare hit on 5 HP leaves 4. UpdateHP then decides on detaching or
        /// death.
        /// </summary>
        internal virtual void Hit(LivingEntity enemy, GameEntity weapon, bool playHitSound = true)
        {
            if (playHitSound && !string.IsNullOrEmpty(hitSound))
            {
                MC.Curr.PlaySound(hitSound, MC.Curr.GetVolumeRelatedToPlayer(this.Node.Position));
            }
            int hit = 1;
            if (weapon != null && weapon is GameEntities.Tools.Tool)
            {
                hit = ((GameEntities.Tools.Tool)weapon).GetStengthAgainst(this);
            }

            this.HP -= hit;
            
            this.UpdateHP();
        }

        /// <summary>
        /// Death takes two stages for attached entities. At HP 1 or less an attached entity
        /// detaches and its timer resets, and removal needs HP of 0 or less plus more than 1 second
        /// since that detach. For example, an attached block at HP 2 is hit to 1 and detaches; a
        /// hit to 0 right away does nothing; a hit after over a second removes it.
        /// </summary>
        public virtual void UpdateHP(bool explodeOnDeath = true)
        {
            if (this.HP <= 1 && this.IsAttached)
            {
                this.Detatch(this.AttachedToTile);
                this.detatchTimer = 0;
            }


            if (this.HP <= 0 && this.detatchTimer > 1)
            {
                if (!this.IsAttached)
                {
                    this.StopAllFire();
                    if (explodeOnDeath)
                    {
                        // A short burst of 10 tiny particles is added to the world node and
                        // removes itself when finished.
                        var particleSystem = new CCParticleExplosion(this.Node.Position, CCEmitterMode.Gravity);
                        particleSystem.Duration = 0.5f;
                        particleSystem.StartSize = 1;
                        particleSystem.EndSize = 1;
                        particleSystem.Speed = 40;
                        particleSystem.StartRadius = 1;
                        particleSystem.EndRadius = 16;
                        particleSystem.Life = 0.1f;
                        particleSystem.TotalParticles = 10;
                        particleSystem.AutoRemoveOnFinish = true;
                        MC.Curr.World.Node.AddChild(particleSystem, 0);

                    }

                    if (!string.IsNullOrEmpty(deathSound))
                    {
                        MC.Curr.PlaySound(deathSound, MC.Curr.GetVolumeRelatedToPlayer(this.Center));
                    }
                    this.IsOnFire = false;
                    // The player is never removed or disposed here; other entities leave the world
                    // and are disposed.
                    if (!(this is Player) && MC.Curr.World != null)
                    {
                        MC.Curr.World.RemoveEntity(this);
                        this.Dispose();
                    }
                }
                else
                {
                    this.Detatch(this.AttachedToTile);
                }
            }
        }

        /// <summary>
        /// The setup runs while IsInitialized is false. Only Particle, Player and Enemy schedule
        /// PerformActivity here; others need RunActivity. An exception is logged and true is still
        /// returned, with IsInitialized left false.
        /// </summary>
        public virtual bool Initialize()
        {
            if (!this.IsInitialized)
            {
                try
                {
                    if (this.IdleSound == null)
                    {
                        this.IdleSound = new List<string>();
                    }
                    if (this.Sprite != null)
                    {
                        this.AttachingSound = "attaching";


                        this.Node.AddChild(this.Sprite,0);

                        if (this is Particle || this is Player || this is Enemy)
                        {
                            this.Node.Schedule(this.PerformActivity);
                        }
                        


                        if (!this.IsInventoryItem)
                        {
                            this.UpdatePosition();
                        }

                        this.IsInitialized = true;
                    }
                }
                catch (Exception ex)
                {
                    MC.Curr.LogException(ex);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each tick, while playing and visible, this advances the animation and idle sound, lets
        /// dropped items become takeable, burns every second on fire and restores the pre-fire
        /// light once the fire ends. Exceptions are shown and the tick simply ends.
        /// </summary>
        public virtual void PerformActivity(Single seconds)
        {
            try
            {
                if (!GameController.Scene.GamePlaying || !this.Node.Visible)
                {
                    return;
                }

                if (this.Node.Visible)
                {
                    if (this.Sprite != null)
                    {
                        this.PerformSpriteAnimation(seconds);
                    }
                }
                this.PlayIdleSound(seconds);

                // The timer keeps growing after 5 seconds, so the flags are reapplied every later
                // tick until the next Drop.
                this.dropTimer += seconds;
                if (this.dropTimer > 5)
                {
                    this.IsDropped = false;
                    this.IsTakeable = true;
                }

                if (this.IsOnFire)
                {
                    this.onFireDamageTimer += seconds;
                    if (this.onFireDamageTimer > 1f)
                    {
                        this.PerformOnFire();
                        this.onFireDamageTimer = 0;
                    }
                }
                else
                {
                    // The saved light is non-null only after a burn tick, so this restore and
                    // flame removal happen once per fire.
                    if (this.originalLightEmitting != null)
                    {
                        this.LightEmitting = this.originalLightEmitting;
                        this.originalLightEmitting = null;
                        if (this.fireEmiter != null)
                        {
                            this.StopAllFire();
                        }
                    }

                }
                detatchTimer += seconds;

                // The timer wraps past 100 seconds. For about a second after each wrap, UpdateHP's
                // death check sees it at 1 or less.
                if (detatchTimer > 100)
                {
                    detatchTimer = 0;
                  
                }

            }
            catch (Exception ex)
            {
               MC.Curr.ShowException(ex);
               

            }

        }
      
        /// <summary>
        /// Also clears IsOnFire. Children are scanned from the end so each RemoveAt leaves earlier
        /// indexes valid, and both fire and smoke emitters are removed.
        /// </summary>
        protected void StopAllFire()
        {

            this.IsOnFire = false;
            if (this.Node != null && this.Node.Children != null)
            {
                for (int i = this.Node.Children.Count - 1; i >= 0; i--)
                {
                    if (this.Node.Children[i] is CCParticleFire || this.Node.Children[i] is CCParticleSmoke)
                    {
                        this.Node.Children.RemoveAt(i);
                    }
                }
            }

        }

        protected virtual void PerformOnFire()
        {
            // Living entities lose 2 HP per second of burning with one hit sound; other objects
            // lose 2 HP silently; Fire entities take no damage.
            // An entity that the first hit kills is disposed: its node is back in the pool, so
            // neither the second hit nor the flames may touch it.
            if (this is LivingEntity)
            {
                this.Hit(null, null, true);
                // The second hit is silent, so one sound plays per burn tick.
                if (!this.disposedValue) this.Hit(null, null, false);
            }
            else if (!(this is Fire))
            {
                this.Hit(null, null, false);
                if (!this.disposedValue) this.Hit(null, null, false);
            }
            if (this.disposedValue)
            {
                return;
            }

            // Each burn tick adds another emitter, and this field keeps only the newest one.
            // StopAllFire finds all of them by type among the node's children.
            this.fireEmiter = new CCParticleFire(new CCPoint(0,0), CCEmitterMode.Gravity);
            this.fireEmiter.TotalParticles = 7;
            // The scale undoes the node's scale and halves it. For example, a node at 3.7 gives (1
            // / 3.7) * 0.5, about 0.135.
            this.fireEmiter.Scale = (1 / this.Node.ScaleX) * 0.5f;
            this.fireEmiter.AngleVar = 10f;
            this.fireEmiter.LifeVar = 3;
            this.fireEmiter.SpeedVar = 5;
            this.fireEmiter.AutoRemoveOnFinish = true;
            // Z 256 draws the flames above the sprite, which was added at z 0.
            this.Node.AddChild(this.fireEmiter, 256);
            // The light from before the fire is saved at the first burn tick only; later ticks
            // would save the fire light.
            if (this.originalLightEmitting == null)
            {
                this.originalLightEmitting = this.LightEmitting;
            }
            // While burning, the entity emits a full-strength orange light in place of its own.
            this.LightEmitting = new Light(new CCColor3B(255, 190, 0), 255);


        }

        public string GetIdleSound()
        {
            // Returns an empty string when there are no idle sounds; PlayIdleSound treats that as
            // silence.
            if (this.IdleSound != null && this.IdleSound.Count > 0)
            {
                int i = CCRandom.GetRandomInt(0, this.IdleSound.Count - 1);
                return this.IdleSound[i];
            }
            return "";
        }

        /// <summary>
        /// The timer runs only for entities with idle sounds. When it passes IdleSoundFrequency it
        /// resets, even if the player is too far, so the next try waits a full period. Within 512
        /// pixels, a roll from 0 to 100 is tested against IdleSoundProbability.
        /// </summary>
        private void PlayIdleSound(Single seconds)
        {
            string sound = this.GetIdleSound();

            if (!string.IsNullOrEmpty(sound))
            {
                this.IdleSoundTimer += seconds;
            }

            if (!string.IsNullOrEmpty(sound) && this.IdleSoundTimer > this.IdleSoundFrequency)
            {
                this.IdleSoundTimer = 0;
                if (CCPoint.Distance(MC.Curr.World.Player.Node.Position, this.Node.Position) < 256 * 2)
                {
                    if (!string.IsNullOrEmpty(sound))
                    {
                        if (CCRandom.GetRandomInt(0, 100) < this.IdleSoundProbability)
                        {
                            float distance = CCPoint.Distance(this.Node.Position, MC.Curr.World.Player.Center);
                            // Volume falls linearly to 0 at 400 pixels from the player's centre.
                            // For example, 100 pixels gives 0.75 and 450 is clamped to 0.
                            float volume = 1.0f - (distance / (200*2));
                            if (volume < 0) { volume = 0; }
                            MC.Curr.PlaySound(sound, volume);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Blocks pickup for the next 5 seconds of PerformActivity time.
        /// </summary>
        public void Drop()
        {
            this.dropTimer = 0;
            this.IsDropped = true;
            this.IsTakeable = false;
        }


        /// <summary>
        /// The first load of a file deserializes its animation chains and caches the list. Later
        /// loads reuse that same list. When any animations exist, the first one becomes current.
        /// </summary>
        protected void LoadAnimations(string fileName)
        {
            if (animationCache.ContainsKey(fileName))
            {
                this.animations = animationCache[fileName];
            }
            else
            {
                this.animations = new List<Animation>();
                AnimationChainListSave list = XmlDeserializer.Self.XmlDeserialize<AnimationChainListSave>(fileName);

                foreach (AnimationChainSave sa in list.AnimationChains)
                {
                    this.animations.Add(Animation.FromAnimationSave(sa));
                }
                if (!animationCache.ContainsKey(fileName))
                {
                    animationCache.Add(fileName, this.animations);
                }
            }
            if (this.animations != null && this.animations.Count > 0)
            {
                this.CurrentAnimation = this.animations[0];
            }
        }


        /// <summary>
        /// This occurrs when a living entity uses this item
        /// </summary>
        /// <param name="entity"></param>
        internal void Use(LivingEntity entity)
        {
            // Only items with a positive restore value do anything. A player also gets its HP
            // refreshed and a crunch sound.
            if (this.UsageRestoresHP > 0)
            {
                entity.RestoreHP(this.UsageRestoresHP);
                if (entity is Player)
                {
                    MC.Curr.World.Player.UpdateHP();
                    MC.Curr.PlaySound("crunch");

                }
            }
        }

        /// <summary>
        /// Time is advanced and wrapped by the animation's duration, then the frame rectangle and
        /// flip are copied to the sprite. For example, with a 1.0 s animation at 0.9 s and a 0.2 s
        /// step, 1.1 wraps to 0.1. When not looping it becomes 1.0 minus half the last frame's
        /// duration, so the sprite stays in the last frame.
        /// </summary>
        private void PerformSpriteAnimation(Single time)
        {
            try
            {

                if (this.Node != null && !this.Node.Visible)
                {
                    return;
                }
                if (this.CurrentAnimation == null)
                {
                    return;
                }

                // Multi-frame animations always clear the flag, so only single-frame animations
                // are drawn once and then skipped.
                if (this.CurrentAnimation.Frames.Count() > 1)
                {
                    this.singleAnimationPerformed = false;
                }

                if (this.CurrentAnimation != null && !singleAnimationPerformed && this.Sprite != null)
                {
                    double timeAtEndOfLastFrame = this.timeIntoAnimation.TotalSeconds + time;
                    double wrappedTime = timeAtEndOfLastFrame % this.CurrentAnimation.Duration.TotalSeconds;

                    // if the sim time past modulo is less than the time at end of last frame then that means
                    // that the animation will have looped
                    if (wrappedTime < timeAtEndOfLastFrame && !this.IsLoopingAnimation)
                    {
                        // Don't want to loop, so just show the last frame of animation.
                        // We'll give a little buffer here by just showing the *second* to last
                        // frame.
                        wrappedTime = this.CurrentAnimation.Duration.TotalSeconds - this.CurrentAnimation.Frames.Last().Duration.TotalSeconds * .5;
                    }

                    this.timeIntoAnimation = TimeSpan.FromSeconds(wrappedTime);

                    AnimationFrame frame = this.CurrentAnimation.GetAnimationFrameAtTime(this.timeIntoAnimation);
                    CCRect rectangleToUse = this.CurrentAnimation.GetRectangleAtTime(frame);
                    bool flippedHorz = this.CurrentAnimation.GetIfFlippedHorizontallyAtTime(frame);

                    this.Sprite.FlipX = flippedHorz;
                    this.Sprite.TextureRectInPixels = rectangleToUse;
                    // ContentSize follows the frame rectangle, and Width reads that rectangle, so
                    // both change frame by frame.
                    this.Sprite.ContentSize = rectangleToUse.Size;


                   

                    if (!singleAnimationPerformed && this.CurrentAnimation.Frames.Count() == 1)
                    {
                        singleAnimationPerformed = true;
                    }
                    
                }
            }
            catch (Exception e)
            {
                MC.Curr.LogException(e);
            }

        }

        public void SetLoc(int x, int y)
        {
            // Inventory items are never given a world position.
            if (!this.IsInventoryItem)
            {
                // Tile coordinates become pixels, for example tile (3, 4) is at (96, 128).
                this.Node.PositionX = x * GConst.TileWidth;
                this.Node.PositionY = y * GConst.TileHeight;
            }
        }

        /// <summary>
        /// The sprite is offset toward the given side, 19 pixels left or right, or vertically for
        /// Top and Bottom. The entity is registered with the tile and the world and placed on the
        /// tile. Errors are shown, and true is returned either way.
        /// </summary>
        internal virtual bool Attach(Tile tile, Direction direction, bool playSound = true)
        {
            try
            {
                this.CurrentChunk = tile.CurrentChunk;
                this.AttachedToTile = tile;
                this.SpritePositionY = 0;

                this.Node.ZOrder = 9999999;
                this.Direction = direction;

                if (direction == Direction.Left)
                {
                    this.SpritePositionX = -19f;
                }
                else if (direction == Direction.Right)
                {
                    this.SpritePositionX = 19f;

                }
                else if (direction == Direction.Center)
                {
                    this.SpritePositionX = 0;
                }
                else if (direction == Direction.Top)
                {
                    this.SpritePositionX = 0;
                    // The offset shrinks with node scale. For example, scale 2 gives 32 - 12 = 20
                    // pixels up.
                    this.SpritePositionY = (16 * 2) - 6f * this.Node.ScaleX;
                }
                else if (direction == Direction.Bottom)
                {
                    this.SpritePositionX = 0;
                    this.SpritePositionY = (-16 * 2) + 6f * this.Node.ScaleX;
                }

                this.Sprite.PositionX = this.SpritePositionX;
                this.Sprite.PositionY = this.SpritePositionY;
                
                

                this.IsAttached = true;
                this.IsTakeable = false;
                tile.Entities.Add(this);

                MC.Curr.World.AddEntity(this, tile.worldX, tile.worldY, false, true);
                if (playSound)
                {
                    MC.Curr.PlaySound(this.AttachingSound, 1);

                    // The chunk's lightmap is refreshed only on the playSound path, and only for
                    // entities that emit light.
                    if (this.LightEmitting != null && this.LightEmitting.LightValue > 0 && this.CurrentChunk != null)
                    {
                        this.CurrentChunk.UpdateLightmap(true);
                    }
                }

                this.UpdatePosition();
               
            }
            catch (Exception e)
            {
                MC.Curr.ShowException(e);
            }
            return true;
        }

        /// <summary>
        /// Reports where this entity lies relative to the tile: Right when its column is larger,
        /// Top when its row is larger, Center on equality. For example, an entity at (5, 3) against
        /// (2, 3) yields (Right, Center).
        /// </summary>
        public Tuple<Direction, Direction> GetDirectionRelativeTo(int worldX, int worldY)
        {
            Direction HorzDir = Direction.Left;
            if (this.LocationX > worldX)
            {
                HorzDir = Direction.Right;

            }
            else if (this.LocationX < worldX)
            {
                HorzDir = Direction.Left;

            }
            else
            {
                HorzDir = Direction.Center;
            }

            Direction VertDir = Direction.Left;
            if (this.LocationY > worldY)
            {
                VertDir = Direction.Top;

            }
            else if (this.LocationY < worldY)
            {
                VertDir = Direction.Bottom;

            }
            else
            {
                VertDir = Direction.Center;
            }

            return new Tuple<Direction, Direction>(HorzDir,VertDir);
        }

        /// <summary>
        /// Unlike the directional overload, this one keeps the existing sprite offsets, Direction
        /// and CurrentChunk. The lightmap refresh therefore depends on a chunk set earlier.
        /// </summary>
        internal virtual bool Attach(Tile tile, bool playSound = true)
        {
           
            this.AttachedToTile = tile;
            
            this.IsAttached = true;
            this.IsTakeable = false;
            
            this.Node.ZOrder = 9999999;

            tile.Entities.Add(this);

            MC.Curr.World.AddEntity(this, tile.worldX, tile.worldY, false, true);
            if (playSound)
            {
                MC.Curr.PlaySound(this.AttachingSound, 1);

                if (this.LightEmitting != null && this.LightEmitting.LightValue > 0 && this.CurrentChunk != null)
                {
                    this.CurrentChunk.UpdateLightmap(true);
                }
            }
            this.UpdatePosition();
            return true;
        }

        public virtual void UpdatePosition()
        {
            if (this.Sprite != null && this.Node != null && !this.IsInventoryItem)
            {
                // Attached entities snap the node to the tile's pixel position, and the sprite
                // then gets its side offset within the node.
                if (this.AttachedToTile != null)
                {
                    this.LocationX = this.AttachedToTile.worldX;
                    this.LocationY = this.AttachedToTile.worldY;
                    this.Node.PositionX = this.AttachedToTile.PositionX;
                    this.Node.PositionY = this.AttachedToTile.PositionY;
                }
                this.Sprite.PositionX = this.SpritePositionX;
                this.Sprite.PositionY = this.SpritePositionY;
            }
        }

        /// <summary>
        /// The entity is removed from both the stored tile and the given one. AttachedToTile itself
        /// stays set, so UpdatePosition still snaps to it.
        /// </summary>
        public virtual void Detatch(Tile tileToDetatch)
        {
            this.IsAttached = false;
            this.IsTakeable = true;
            if (this.AttachedToTile != null)
            {
                this.AttachedToTile.Entities.Remove(this);
            }

            if (tileToDetatch != null)
            {
                tileToDetatch.Entities.Remove(this);
            }

        }

        /// <summary>
        /// Any differing channel counts as a change, which keeps the sprite's color from being
        /// rewritten each time light is applied.
        /// </summary>
        private bool ColorChanged(CCColor3B newSpriteColor)
        {
            return Math.Abs(this.SpriteColor.R - newSpriteColor.R) > 0 || Math.Abs(this.SpriteColor.G - newSpriteColor.G) > 0 || Math.Abs(this.SpriteColor.B - newSpriteColor.B) > 0;

        }



        /// <summary>
        /// Nothing happens when the game is paused, when the entity is hidden or when light is
        /// null, and particles are tinted only once. Entities in water or lava are raised to z 201
        /// with their previous z saved, and it is restored when they leave. The player's node is
        /// adjusted alongside.
        /// </summary>
        public void ApplyLight(Light light)
        {
            try
            {
                if (!GameController.Scene.GamePlaying)
                {
                    return;
                }
                if (this is Particle && lightAppliedAtLeastOnce)
                {
                    return;
                }

                if (this.Node.Visible && light != null)
                {
                    this.CurrentLight = light;
                    CCColor3B color = CCColor3B.Black;



                    if (this.Sprite != null && light != null)
                    {
                        if (this is Particle)
                        {
                            color = light.GetColorForParticle((Particle)this);
                        }
                        else
                        {
                            color = light.GetColorForEntity();
                        }
                    }

                    if (IsInWater || IsInLava)
                    {
                        // A saved value of 0 means no z order is stored, so only the first frame
                        // in water records one.
                        if (zOrderBeforeInWater == 0)
                        {
                            zOrderBeforeInWater = Node.ZOrder;
                        }
                        Node.ZOrder = 201;

                        if (this is Player)
                        {
                            MC.Curr.World.PlayerNode.ZOrder = 202;
                        }
                    }
                    else
                    {
                        if (zOrderBeforeInWater != 0)
                        {
                            this.Node.ZOrder = zOrderBeforeInWater;
                            zOrderBeforeInWater = 0;
                            if (this is Player)
                            {
                                MC.Curr.World.PlayerNode.ZOrder = 999999;
                            }
                        }
                    }
                   
                    if (ColorChanged(color))
                    {
                        this.SpriteColor = color;
                        this.Sprite.Color = this.SpriteColor;
                        colorSet = true;
                    }

                    if (!colorSet)
                    {
                        colorSet = true;
                        this.SpriteColor = new CCColor3B(0, 0, 0);
                        this.Sprite.Color = this.SpriteColor;

                    }

                    lightAppliedAtLeastOnce = true;

                }
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }


        }

        /// <summary>
        /// Compares the two sprites' world-transformed boxes rather than BoundingBoxWorld.
        /// </summary>
        public bool Intersects(LivingEntity other)
        {
            if (this.Sprite != null)
            {
                return this.Sprite.BoundingBoxTransformedToWorld.IntersectsRect(other.Sprite.BoundingBoxTransformedToWorld);

            }
            return false;
        
        }

        /// <summary>
        /// Horizontal culling uses half the frame width on each side, and vertical culling uses
        /// only the node's Y, with strict bounds. For example, a node at X 100 with width 32 is
        /// visible when 116 &gt; minX and 84 &lt; maxX.
        /// </summary>
        internal void UpdateVisibility(float minX, float maxX, float minY, float maxY)
        {
            if (this.Node.PositionX + (this.Width * 0.5f) > minX && this.Node.PositionX - (this.Width * 0.5f) < maxX
                && this.Node.PositionY > minY && this.Node.PositionY < maxY)
            {
                this.Node.Visible = true;

            }
            else
            {
                this.Node.Visible = false;
            }

        }

        internal bool IsTool()
        {
            return this is GameEntities.Tools.Tool;
        }

        /// <summary>
        /// Only a visible entity gets its per-frame activity scheduled.
        /// </summary>
        internal void RunActivity()
        {
            if (this.Node != null && this.Node.Visible)
            {
                this.Node.Schedule(this.PerformActivity);

            }
        }

        public void StopActivity()
        {
            if (this.Node != null)
            {
                // StopAllActions clears actions; the PerformActivity schedule is stopped apart.
                this.Node.StopAllActions();
                this.Node.Unschedule(this.PerformActivity);
            }

        }







        #region IDisposable Support


        /// <summary>
        /// Runs once. It hides the node and returns it to the world pool, disposes the sprite, the
        /// lights and the job item, and drops the chunk and tile references. PerformOnFire checks
        /// disposedValue to stop touching the entity afterwards.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (this.Node != null)
                    {
                        this.node.Visible = false;
                        MC.Curr.World.PutCCNode(this.Node);
                    }

                    if (this.Sprite != null)
                    {
                        this.sprite.Visible = false;
                        this.Sprite.Dispose();
                    }
                    if (this.LightEmitting != null)
                    {
                        this.LightEmitting.Dispose();
                        this.LightEmitting = null;
                    }

                    if (this.CurrentLight != null)
                    {
                        this.CurrentLight.Dispose();
                        this.CurrentLight = null;
                    }
                    if (this.CurrentChunk != null)
                    {
                        this.CurrentChunk = null;
                    }
                    if (this.JobItem != null)
                    {
                        this.JobItem.Dispose();
                        this.JobItem = null;
                    }

                    if (this.AttachedToTile != null)
                    {
                        this.AttachedToTile = null;
                    }
                    if (this.originalLightEmitting != null)
                    {
                        this.originalLightEmitting.Dispose();
                        this.originalLightEmitting = null;
                    }


                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
         public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls
        /// <summary>
        /// Zero means no pre-water z order is stored; ApplyLight sets and clears it.
        /// </summary>
        private int zOrderBeforeInWater;

        #endregion
    }
}
