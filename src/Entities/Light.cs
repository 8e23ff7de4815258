/*
 * Holds a light as an RGB colour plus a strength, and turns it into CocosSharp tints by setting
 * the HSL luminosity of the colour from the strength times a factor. The tint methods share the
 * MC.Curr.LightColors dictionary as a cache, keyed by the three channels and the strength, with a
 * prefix per method; once it holds over 2000 entries it is emptied before the lookup. Blend folds
 * a neighbouring light into this one, scaled by a factor that depends on the tile. LightColor is
 * not serialized, so the R, G and B fields carry it through the serialization hooks.
 */
using Minecolony.Shared.Entities;
using Minecolony.Utils;
using System;
using System.Linq;
using MC = Minecolony.Utils.MC;
using Particle = Minecolony.Shared.Entities.Particle;
using Drawing = System.Drawing;
using System.Collections.Concurrent;
using Xna = Microsoft.Xna.Framework;
using CocosSharp;

namespace Minecolony.Entities
{
    [Serializable()]
    public class Light : IDisposable
    {
        /// <summary>
        /// The constructors that take a colour keep these ints in step with it; the copy
        /// constructor leaves them at 0.
        /// </summary>
        private int R;
        private int G;
        private int B;

        [NonSerialized]
        public Drawing.Color LightColor;
        /// <summary>
        /// Strength fed into luminosity; only Fix bounds it to 0..255.
        /// </summary>
        public float LightValue;

        //To detect redundant calls
        private bool disposedValue = false;

        public Light()
        {
            LightValue = 0f;
            LightColor = Drawing.Color.FromArgb(0, 0, 0);
            if (R != 0 || G != 0 || B != 0)
            {
                LightColor = Drawing.Color.FromArgb(R, G, B);
            }
        }

        /// <summary>The channels carry the colour as it is now, blended or copied alike.</summary>
        [System.Runtime.Serialization.OnSerializing]
        void OnSerializing(System.Runtime.Serialization.StreamingContext context)
        {
            R = LightColor.R;
            G = LightColor.G;
            B = LightColor.B;
        }

        /// <summary>A read light gets its colour back from the channels.</summary>
        [System.Runtime.Serialization.OnDeserialized]
        void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            LightColor = Drawing.Color.FromArgb(R, G, B);
        }

        public Light(CCColor3B c , int value)
        {
            R = c.R;
            G = c.G;
            B = c.B;
            LightColor = Drawing.Color.FromArgb(c.R, c.G, c.B);
            LightValue = value;
        }

        public void SetLight(CCColor3B c , int value)
        {
            R = c.R;
            G = c.G;
            B = c.B;
            LightColor = Drawing.Color.FromArgb(c.R, c.G, c.B);
            LightValue = value;
        }

        public Light(Drawing.Color c, int value)
        {
            R = c.R;
            G = c.G;
            B = c.B;
            LightColor = Drawing.Color.FromArgb(c.R, c.G, c.B);
            LightValue = value;
        }

        public Light(Light otherLight)
        {
            LightValue = otherLight.LightValue;
            LightColor = otherLight.LightColor;
        }

        public void Fix()
        {
            // For example 300 becomes 255 and -4 becomes 0; values already in range are left as
            // they are.
            if (LightValue > 255)
            {
                LightValue = 255;
                return;
            }
            else if (LightValue < 0)
            {
                LightValue = 0;
                return;
            }
        }

        internal CCColor3B GetColor() {
            // For colour (255, 200, 50) at strength 128 the key is "255_200_50_128"; a fractional
            // strength such as 127.5 makes its own key, so each distinct float value gets its own
            // cache entry.
            string colorKey = LightColor.R.ToString() + "_" + LightColor.G.ToString() + "_" + LightColor.B.ToString() + "_" + (LightValue).ToString();
            CCColor3B color = CCColor3B.Black;

            // The whole cache is dropped at once rather than trimmed, so the next lookups all
            // recompute.
            if (MC.Curr.LightColors.Count > 2000)
            {
                MC.Curr.LightColors.Clear();
            }

            if (!MC.Curr.LightColors.TryGetValue(colorKey, out color))
            {
                var col = (Drawing.Color)new HSLColor(this.LightColor) { Luminosity = this.LightValue * 1.0f };
                color = new CCColor3B(col.R, col.G, col.B);
                MC.Curr.LightColors.Add(colorKey, color);
            }
            return color;
        }

        internal CCColor3B GetColorForBackground()
        {
            // The prefix keeps these entries apart from GetColor's in the shared dictionary, since
            // here luminosity is 0.3 of GetColor's and the same light gives a darker tint.
            string colorKey = "Background_" + LightColor.R.ToString() + "_" + LightColor.G.ToString() + "_" + LightColor.B.ToString() + "_" + (LightValue).ToString();
            CCColor3B color = CCColor3B.Black;
            if (MC.Curr.LightColors.Count > 2000)
            {
                MC.Curr.LightColors.Clear();
            }

            if (!MC.Curr.LightColors.TryGetValue(colorKey, out color))
            {
                var col = (Drawing.Color)new HSLColor(this.LightColor) { Luminosity = this.LightValue * 0.3f };
                color = new CCColor3B(col.R, col.G, col.B);
                MC.Curr.LightColors.Add(colorKey, color);
            }
            return color;
        }

        internal CCColor3B GetColorForEntity()
        {
            // Same factor as GetColor, but cached under its own prefix.
            string colorKey = "Entity_" + LightColor.R.ToString() + "_" + LightColor.G.ToString() + "_" + LightColor.B.ToString() + "_" + (LightValue).ToString();
            CCColor3B color = CCColor3B.Black;
            if (MC.Curr.LightColors.Count > 2000)
            {
                MC.Curr.LightColors.Clear();
            }

            if (!MC.Curr.LightColors.TryGetValue(colorKey, out color))
            {
                var col = (Drawing.Color)new HSLColor(this.LightColor) { Luminosity = this.LightValue * 1f };
                color = new CCColor3B(col.R, col.G, col.B);
                MC.Curr.LightColors.Add(colorKey, color);
            }
            return color;
        }

        internal CCColor3B GetColorForParticle(Particle particle)
        {
            Xna.Color start = new Xna.Color((int)particle.StartColor.R, (int)particle.StartColor.G, (int)particle.StartColor.B);
            Xna.Color finish = new Xna.Color((int)particle.EndColor.R, (int)particle.EndColor.G, (int)particle.EndColor.B);

            // The colour follows the particle's life: with CurrentLife 2 of InitialLife 4 the lerp
            // is 0.5, so a red-to-blue particle comes out about halfway. The result is written
            // back to particle.Color and is not cached.
            var lerp = particle.CurrentLife / particle.InitialLife;
            // Capping at 1 holds the colour at EndColor once CurrentLife exceeds InitialLife.
            if (lerp > 1) { lerp = 1; }

            Xna.Color pColor = Xna.Color.Lerp(start, finish, lerp);
            particle.Color = new CCColor3B(pColor.R, pColor.G, pColor.B);

            // Lit particles take their luminosity from this light's strength times the particle's
            // Strength; unlit ones return the interpolated colour and ignore this light.
            if(particle.ApplyLight)
            {
                var col = (Drawing.Color)new HSLColor(Drawing.Color.FromArgb(particle.Color.R, particle.Color.G, particle.Color.B)) { Luminosity = this.LightValue * particle.Strength };
                return new CCColor3B(col.R, col.G, col.B);
            }
            else
            {
                return new CCColor3B(pColor.R, pColor.G, pColor.B);
            }
        }

        internal void Blend(Light otherLight, Tile tile)
        {
            var lValue = GetLightPreserving(Math.Max(otherLight.LightValue, this.LightValue), tile);
            // Example: this light at 100 and the other at 60 on an open tile give |60 + 100| * 0.5
            // = 80, or 72 on a solid tile. The (int) cast drops this light's fraction first, so
            // 100.7 counts as 100.
            this.LightValue = Math.Abs(otherLight.LightValue + (int)this.LightValue) * lValue;

            Xna.Color start = new Xna.Color((int)this.LightColor.R, (int)this.LightColor.G, (int)this.LightColor.B);
            Xna.Color finish = new Xna.Color((int)otherLight.LightColor.R, (int)otherLight.LightColor.G, (int)otherLight.LightColor.B);
            // A black light has no colour to mix, so it takes the other's colour outright instead
            // of lerping from black.
            if (this.LightColor.R != 0 || this.LightColor.G != 0 || this.LightColor.B != 0)
            {
                var sum = this.LightValue + otherLight.LightValue;
                // The other light's share of the sum (with this light's already blended value)
                // moves the colour toward the other's, so the stronger light keeps its colour.
                var proportion = sum > 0 ? otherLight.LightValue / sum : 0;

                // Continuing the example, values 80 and 60 give a proportion of 60 / 140, about
                // 0.43 of the way toward the other colour.
                Xna.Color pColor = Xna.Color.Lerp(start, finish, proportion);
                LightColor = Drawing.Color.FromArgb(pColor.R, pColor.G, pColor.B);
            }
            else
            {
                this.LightColor = otherLight.LightColor;
            }
        }

        private float GetLightPreserving(float lightValue, Tile tile)
        {
            // With no tile the factor is 0.5, the same as an open tile.
            if(tile == null)
            {
                return 0.5f;
            }

            float fillterValue = 0.5f;
            // Besides choosing the factor, this puts a background tile's node at ZOrder 0, so
            // Blend changes draw order as a side effect.
            if (!tile.IsSolid || tile.IsBackground )
            {
                if(tile.IsBackground && tile.Node != null)
                {
                    tile.Node.ZOrder = 0;
                }

                fillterValue = 0.5f;
            }
            // Solidity is tested before water and wins, so a solid tile gets 0.45 whatever its
            // type.
            if(tile.IsSolid)
            {
                fillterValue = 0.45f;
            }
            else if(tile.TileType == Blocks.Water)
            {
                fillterValue = 0.45f;
            }
            
            return fillterValue;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
