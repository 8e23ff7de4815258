/*
 * Builds and animates the backdrop behind the world: a gradient layer, the sun and moon, a star
 * field drawn into a 600 by 360 render texture, clouds and a mountain sprite, stacked by the z
 * order each is added with. Update moves the clouds every seventeenth call. At most about once per
 * second of passed time it also refreshes the active chunks' lightmaps, works out sky and sun
 * colours for the hour and sets World.SunLightValue from the sun's brightness. In the same pass it
 * shows or hides sun and moon, tints clouds and mountains to the sky colour, and redraws the
 * stars, which grow more opaque as sunlight falls.
 */
using CocosSharp;
using Microsoft.Xna.Framework;
using Minecolony.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using Drawing = System.Drawing;
using Xna = Microsoft.Xna.Framework;

namespace Minecolony.Entities
{
    public class Sky
    {
        [NonSerialized]
        private CCNode node;
        public CCNode Node
        {
            get
            {
                if (node == null)
                {
                    this.node = new CCNode();
                }
                return this.node;
            }
        }

        [NonSerialized]
        private List<Star> stars;

        [NonSerialized]
        private float[,] starsNoise;

        public CCColor3B SkyColor;

        [NonSerialized]
        public Sun Sun;

        [NonSerialized]
        public Moon Moon;

        [NonSerialized]
        public CCNode Mountains;
        [NonSerialized]
        public CCSprite MountainsSprite;

        [NonSerialized]
        private CCDrawNode drawNode;

        [NonSerialized]
        private CCRenderTexture rtm;

        [NonSerialized]
        private CCNode starsNode;

        [NonSerialized]
        private List<Cloud> clouds;

        private DateTime lastTimeUpdated = DateTime.Now;
        private float updateSkyTimer = 0;
        private int cloudUpdateFrameskip;

        public Sky()
        {
            // An exception at any step is logged and the rest of the setup is skipped, leaving the
            // later fields null.
            try
            {
                // This node is never added to the scene; stars are drawn into it and rendered once
                // per pass into rtm, whose sprite is what the scene shows.
                this.drawNode = new CCDrawNode();
                this.drawNode.BlendFunc = CCBlendFunc.NonPremultiplied;
                this.rtm = new CCRenderTexture(new CCSize(600, 360), new CCSize(600, 360), CCSurfaceFormat.Color, CCDepthFormat.None);

                this.Sun = new Sun();
                this.Node.AddChild(this.Sun.Node, 999);
                this.Moon = new Moon();
                this.Moon.Node.Scale = 2.0f;
                this.Node.AddChild(this.Moon.Node, 999);

                SkyColor = new CCColor3B(255, 255, 255);

                // Stars
                var starsWidth = 18;
                var starsHeight = 11;
                var scale = 0.1f;
                // Stars come from an 18 by 11 noise grid at one cell per 32 pixels, so the field
                // spans about 576 by 352 before jitter.
                this.starsNoise = SimplexNoise.Calc2D(starsWidth, starsHeight, scale);

                this.stars = new List<Star>();
                for (int x = 0; x < starsWidth; x++)
                {
                    for (int y = 0; y < starsHeight; y++)
                    {
                        var noiseValue = starsNoise[x, y];
                        // Cells with noise under 120 get a star, jittered up to 16 pixels on each
                        // axis; under 40 it gets radius 2 instead of 1.
                        if (noiseValue < 120)
                        {
                            var star = new Star();
                            star.X = x * 32 + CCRandom.GetRandomFloat(-16, 16);
                            star.Y = y * 32 + CCRandom.GetRandomFloat(-16, 16);
                            star.Radius = 1;
                            if (noiseValue < 40)
                            {
                                star.Radius = 2;
                            }
                            stars.Add(star);
                        }
                    }
                }

                // Sky Gradient
                SetSkyGradient(new Microsoft.Xna.Framework.Color(204, 248, 255), new Microsoft.Xna.Framework.Color(175, 204, 255));

                // SetSkyGradient above is what creates gradient, so it must run before this
                // AddChild, or a null layer would be added.
                this.Node.AddChild(this.gradient, 0);

                starsNode = new CCNode();
                // Placing the node at the texture's centre lines the 600 by 360 texture up with
                // the sky, given the sprite's centred anchor.
                starsNode.Position = new CCPoint(600/2, 360/2 );
                starsNode.AddChild(rtm.Sprite, 0);
                this.Node.AddChild(starsNode, 9999);

                // Clouds
                this.clouds = new List<Cloud>();
                for(var i = 0; i < GConst.MaxCloudsNumber; i++)
                {
                    var cloud = new Cloud();
                    // The first clouds are scattered over the visible width; after a reset each
                    // one re-enters from x -100.
                    cloud.Node.PositionX = CCRandom.GetRandomFloat(0, 600);
                    cloud.Node.PositionY = CCRandom.GetRandomFloat(180,360);
                    clouds.Add(cloud);
                    this.Node.AddChild(cloud.Node, 99999);
                }

                // Mountains
                this.Mountains = new CCNode();
                var mapSpriteFrame = GameController.SpriteSheet.Frames.Find(item => item.TextureFilename == "mountains.png");
                this.MountainsSprite = new CCSprite(mapSpriteFrame);
                this.MountainsSprite.AnchorPoint = new CCPoint(0, 0); this.MountainsSprite.BlendFunc = CCBlendFunc.AlphaBlend;
                this.Mountains.Scale = 2.0f;
                this.Mountains.PositionY = -100;
                this.Mountains.AnchorPoint = new CCPoint(0, 0);
                this.Mountains.AddChild(this.MountainsSprite, 999999);
                // The mountains share z 99999 with the clouds but are added later, so they draw in
                // front of them.
                this.Node.AddChild(this.Mountains, 99999);
            }
            catch(Exception ex) {
                MC.Curr.LogException(ex);
            }
        }

        private byte GetColorBrightness(Xna.Color c)
        {
            // Green is weighted most, as in the standard luma formula. White gives 255, and (255,
            // 200, 50) gives 200 because the byte cast truncates 200.86.
            return (byte)((c.R * 0.2126) + (c.G * 0.7152) + (c.B * 0.0722));
        }

        [NonSerialized]
        CCLayerGradient gradient;

        internal void Update(float TimeHour, float seconds)
        {
            try
            {
                // Clouds - frame skip
                if (cloudUpdateFrameskip > 16)
                {
                    cloudUpdateFrameskip = 0;
                    foreach (var cloud in clouds)
                    {
                        cloud.Update();
                    }
                }
                cloudUpdateFrameskip++;

                // The timer starts at 0, so the first call does a full pass. After that about a
                // second of summed seconds must pass, for example 60 frames at 0.0167 s. Any
                // overshoot below 0 is lost when the timer is reset to 1.
                if (this.updateSkyTimer > 0)
                {
                    this.updateSkyTimer -= seconds;
                }
                else
                {
                    // Lightmaps are refreshed before SunLightValue is recomputed below, so they
                    // use the value from the previous pass.
                    foreach (var chunk in MC.Curr.World.ActiveChunks)
                    {
                        chunk.UpdateLightmap();
                    }

                    GetSunAndSkyColor(TimeHour);
                    this.updateSkyTimer = 1;

                    CCColor4B col = new CCColor4B(this.SkyColor.R, this.SkyColor.G, this.SkyColor.B, 255);
                    this.MountainsSprite.Color = SkyColor;
                    Xna.Color a = new Xna.Color((int)this.Sun.SunColor.R, (int)this.Sun.SunColor.G, (int)this.Sun.SunColor.B);
                    var brightnessA = GetColorBrightness(a);
                    // The floor keeps SunLightValue at or above GConst.MinSunLightValue at night,
                    // when the sun colour goes to black.
                    if (brightnessA < GConst.MinSunLightValue) {
                        brightnessA = GConst.MinSunLightValue;
                    }
                    MC.Curr.World.SunLightValue = brightnessA;

                    // The moon shows after 20 until 5 and the sun after 5 until 21, so between 20
                    // and 21 both are visible; at exactly hour 20 the moon is hidden.
                    if ((TimeHour > 20 && TimeHour < 24) || (TimeHour >= 0 && TimeHour < 5))
                    {
                        this.Moon.Update();
                        this.Moon.Node.Visible = true;
                    }
                    else
                    {
                        this.Moon.Node.Visible = false;
                    }

                    if (TimeHour > 5 && TimeHour < 21)
                    {
                        this.Sun.Update();
                        this.Sun.Node.Visible = true;
                    }
                    else
                    {
                        this.Sun.Node.Visible = false;
                    }
                    foreach (var cloud in this.clouds)
                    {
                        cloud.Sprite.Color = SkyColor;
                    }

                    rtm.BeginWithClear(CCColor4B.Transparent);
                    this.drawNode.Clear();
                    foreach (var star in stars)
                    {
                        star.Update(MC.Curr.World.SunLightValue, this.drawNode);
                    }
                    // Stars fade in as sunlight drops: SunLightValue 200 gives opacity 55 and
                    // shows them, while 220 gives 35 and hides them.
                    this.drawNode.Opacity = (byte)(255 - MC.Curr.World.SunLightValue);
                    this.drawNode.Visible = this.drawNode.Opacity > 50;
                    this.drawNode.ZOrder = 999999;
                    // Visiting between BeginWithClear and End renders the stars into the texture,
                    // replacing the previous pass's picture.
                    this.drawNode.Visit();
                    rtm.End();
                    rtm.Texture.IsAntialiased = true;
                }
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        /// <summary>
        /// Picks the band that holds the hour and lerps the sky and sun colours by how far into the
        /// band it is. At 17.5 the sunset band gives lerp 0.5, a sky of about (138, 181, 255) and a
        /// sun of about (244, 216, 141). An hour outside 0 to 24 matches no band and leaves both
        /// colours black.
        /// </summary>
        private void GetSunAndSkyColor(float TimeHour)
        {
            Xna.Color skyDimColor = new Xna.Color(0, 0, 0);
            Xna.Color sunDimColor = new Xna.Color(0, 0, 0);
            // Sky day
            if (TimeHour >= 12 && TimeHour < 16)
            {
                float lerp = (TimeHour - 12) / (4);
                skyDimColor = Xna.Color.Lerp(new Xna.Color(204, 248, 255), new Xna.Color(175, 204, 255), lerp);
                sunDimColor = Xna.Color.Lerp(new Xna.Color(255, 255, 255), new Xna.Color(233, 233, 233), lerp);
                SetSkyGradient(skyDimColor, new Xna.Color(175, 204, 255));
            }
            // Sky sunset
            else if (TimeHour >= 16 && TimeHour < 19)
            {
                float lerp = (TimeHour - 16 - 0) / (3);
                skyDimColor = Xna.Color.Lerp(new Xna.Color(175, 204, 255), new Xna.Color(102, 158, 255), lerp);
                sunDimColor = Xna.Color.Lerp(new Xna.Color(233, 233, 233), new Xna.Color(255, 200, 50), lerp);
                SetSkyGradient(skyDimColor, new Xna.Color(255, 200, 50));
            }
            else if (TimeHour >= 19 && TimeHour < 20)
            {
                float lerp = (TimeHour - 19 - 0) / (1);
                skyDimColor = Xna.Color.Lerp(new Xna.Color(102, 158, 255), new Xna.Color(102, 158, 255), lerp);
                sunDimColor = Xna.Color.Lerp(new Xna.Color(255, 200, 50), new Xna.Color(255, 137, 92), lerp);
                SetSkyGradient(skyDimColor, new Xna.Color(255, 131, 76));
            }
            // Sky night
            else if (TimeHour >= 20 && TimeHour < 22)
            {
                float lerp = (TimeHour - 20 - 0) / (2);
                skyDimColor = Xna.Color.Lerp(new Xna.Color(102, 158, 255), new Xna.Color(21, 33, 53), lerp);
                sunDimColor = Xna.Color.Lerp(new Xna.Color(255, 137, 92), new Xna.Color(20, 20, 20), lerp);
                SetSkyGradient(skyDimColor, new Xna.Color(58, 97, 168));
            }
            else if (TimeHour >= 22 && TimeHour < 24)
            {
                float lerp = (TimeHour - 22 - 0) / (2);
                skyDimColor = Xna.Color.Lerp(new Xna.Color(21, 33, 53), new Xna.Color(21, 33, 53), lerp);
                sunDimColor = Xna.Color.Lerp(new Xna.Color(20, 20, 20), new Xna.Color(0, 0, 0), lerp);
                SetSkyGradient(skyDimColor, new Xna.Color(21, 33, 53));
            }
            else if (TimeHour >= 0 && TimeHour < 5)
            {
                float lerp = (TimeHour - 0) / (5);
                skyDimColor = Xna.Color.Lerp(new Xna.Color(21, 33, 53), new Xna.Color(21, 33, 53), lerp);
                sunDimColor = Xna.Color.Lerp(new Xna.Color(0, 0, 0), new Xna.Color(11, 11, 11), lerp);
                SetSkyGradient(new Xna.Color(21, 33, 53), skyDimColor);
            }
            // Sky sunrise
            else if (TimeHour >= 5 && TimeHour < 6)
            {
                float lerp = (TimeHour - 5 - 0) / (1);
                skyDimColor = Xna.Color.Lerp(new Xna.Color(21, 33, 53), new Xna.Color(175, 204, 255), lerp);
                sunDimColor = Xna.Color.Lerp(new Xna.Color(180, 180, 180), new Xna.Color(255, 200, 50), lerp);
                SetSkyGradient(new Xna.Color(21, 33, 53), skyDimColor);
            }
            else if (TimeHour >= 6 && TimeHour < 7)
            {
                float lerp = (TimeHour - 6 - 0) / (1);
                skyDimColor = Xna.Color.Lerp(new Xna.Color(175, 204, 255), new Xna.Color(255, 200, 50), lerp);
                sunDimColor = Xna.Color.Lerp(new Xna.Color(255, 200, 50), new Xna.Color(233, 233, 233), lerp);
                SetSkyGradient(new Xna.Color(175, 204, 255), skyDimColor);
            }
            else if (TimeHour >= 6 && TimeHour < 12)
            {
                // Hours 6 to 7 are taken by the band above, so this band starts at 7, where lerp
                // is already 1/6.
                float lerp = (TimeHour - 6 - 0) / (6);
                skyDimColor = Xna.Color.Lerp(new Xna.Color(255, 200, 50), new Xna.Color(204, 248, 255), lerp);
                sunDimColor = Xna.Color.Lerp(new Xna.Color(233, 233, 233), new Xna.Color(255, 255, 255), lerp);
                SetSkyGradient(new Xna.Color(204, 248, 255), skyDimColor);
            }

            // SkyColor tints the clouds and mountains, and the sun colour feeds SunLightValue
            // through GetColorBrightness.
            SkyColor = new CCColor3B(skyDimColor.R, skyDimColor.G, skyDimColor.B);
            Sun.SunColor = new CCColor3B(sunDimColor.R, sunDimColor.G, sunDimColor.B);
        }

        public CCColor3B DestSkyColor;
        private void SetSkyGradient(Xna.Color c1, Xna.Color c2)
        {
            // DestSkyColor follows every call, while the gradient's own colours change at most
            // once per wall-clock second.
            DestSkyColor = new CCColor3B(c2.R, c2.G, c2.B);

            if (this.gradient == null)
            {
                this.gradient = new CCLayerGradient();
                // Backdating the timestamp lets the first call set the colours at once instead of
                // waiting a second.
                this.lastTimeUpdated = DateTime.Now.AddSeconds(-100);
            }

            var now = DateTime.Now;
            if ((now - lastTimeUpdated).TotalSeconds > 1)
            {
                lastTimeUpdated = now;
                gradient.StartColor = new CCColor3B(c1.R, c1.G, c1.B);
                gradient.EndColor = DestSkyColor;
            }
        }
    }
}
