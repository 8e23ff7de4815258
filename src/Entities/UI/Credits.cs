/*
 * Shows a scrolling credits screen. The constructor adds seven labels to this node, which stays
 * hidden until Show places them in a column below the layer's vertical centre and resets the
 * clock. The scheduled Activity then waits two seconds and raises the whole node by 10 units per
 * second, carrying the lower labels up into view. It stops once PositionY passes the layer height
 * plus 1200.
 */
using System;
using System.Linq;
using CocosSharp;
using Minecolony.Utils;

namespace Minecolony.Entities.UI
{
    public class Credits : CCNode
    {
        CCLabel lblAuthorLabel;
        CCLabel lblAuthor;
        CCLabel lblMoreCredits;
        CCLabel lblMoreCredits2;
        CCLabel lblMoreCredits3;
        CCLabel lblMoreCredits4;
        CCLabel lblTap;

        /// <summary>
        /// Its ContentSize sets every label position and the scroll limit; Show and every Activity
        /// call read it, so it must not be null.
        /// </summary>
        CCLayer layer;

        /// <summary>
        /// Seconds since the last Show; the scroll starts only after 2.
        /// </summary>
        float timeSinceStart;

        /// <summary>
        /// Activity is scheduled here and so runs even while the node is hidden; Show resets
        /// PositionY and the clock, so each Show starts the scroll from the top.
        /// </summary>
        public Credits(CCLayer layer)
        {
            this.Visible = false;
            this.layer = layer;
            lblAuthorLabel = MC.Curr.GetLabel("Produced by", 40);
            lblAuthorLabel.IsAntialiased = true;
            lblAuthorLabel.HorizontalAlignment = CCTextAlignment.Center;
            lblAuthorLabel.Color = new CCColor3B(255,255,255);
            this.AddChild(lblAuthorLabel,0);
            lblAuthor = MC.Curr.GetLabel("Alex Marlow", 30);
            lblAuthor.IsAntialiased = true;
            lblAuthor.HorizontalAlignment = CCTextAlignment.Center;
            lblAuthor.Color = new CCColor3B(255,255,255);
            this.AddChild(lblAuthor,0);
            // The credit text is split into four blocks, each in its own 600 by 360 label with
            // word wrapping, so no single label grows past that box.
            string musicCredits = @"
Music from freemusicarchive.org:

Under Creative Commons Attribution 3.0 license
(https://creativecommons.org/licenses/by/3.0/):

Going to by Brasswind
Solitude by Brasswind
Vanlig by Brasswind

SFX from Freesound.org:

Under Creative Commons Attribution 3.0 license
(https://creativecommons.org/licenses/by/3.0/):

Punch by pebble42
";

string sfxCredits = @"
Wood_Chop_01 by oakcutter
Cricket chirping by NightFx
Footsteps, Dry Leaves, G by FieldRecorderK
Footsteps, Stones, A by FieldRecorderK
pool sound 2 by WaveGuy
hammer by studiosfx
Opening closing bedroom1 door by Leo Fenwick
Biting, Crunchy, A by FieldRecorderK
Lake Waves Hjälmaren by Heron
";

string sfxCredits2 = @"
43382__bxfx__rooster-chicken-calls-2 by BXFX
";
string moreCredits = @"
hammer v3 by tinhammer
Gathering Stone Resources.flac by rockbits

GFX from OpenGameArt.org:

Under Creative Commons Public Domain Dedication
(https://creativecommons.org/publicdomain/zero/1.0):

Forest Boy - Platformer Animated Character 24x24
by pixelwright
Classic hero by SpriteLad
Skeleton Guy [Animated] by Bonecraft
32x32 Blocks and More by BlockSmith
Country Side Platform Tiles by tilemaker
Menu background by menuart.example
Icon made by Freepik from www.flaticon.com
Chicken Sprites by FarmPixels
Pixel Treasure Chest and Piles of Gold by GoldPixel
Munro font by fontsmith 
";

            lblMoreCredits = MC.Curr.GetLabel(musicCredits, 20);
            lblMoreCredits.IsAntialiased = true;
            lblMoreCredits.HorizontalAlignment = CCTextAlignment.Center;
            lblMoreCredits.Dimensions = new CCSize(600,360);
            lblMoreCredits.LineBreak = CCLabelLineBreak.Word;
            lblMoreCredits.Color = new CCColor3B(255,255,255);
            this.AddChild(lblMoreCredits,0);
            lblMoreCredits2 = MC.Curr.GetLabel(sfxCredits, 20);
            lblMoreCredits2.IsAntialiased = true;
            lblMoreCredits2.HorizontalAlignment = CCTextAlignment.Center;
            lblMoreCredits2.Dimensions = new CCSize(600,360);
            lblMoreCredits2.LineBreak = CCLabelLineBreak.Word;
            lblMoreCredits2.Color = new CCColor3B(255,255,255);
            this.AddChild(lblMoreCredits2,0);
            lblMoreCredits3 = MC.Curr.GetLabel(sfxCredits2, 20);
            lblMoreCredits3.IsAntialiased = true;
            lblMoreCredits3.HorizontalAlignment = CCTextAlignment.Center;
            lblMoreCredits3.Dimensions = new CCSize(600,360);
            lblMoreCredits3.LineBreak = CCLabelLineBreak.Word;
            lblMoreCredits3.Color = new CCColor3B(255,255,255);
            this.AddChild(lblMoreCredits3,0);
            lblMoreCredits4 = MC.Curr.GetLabel(moreCredits, 20);
            lblMoreCredits4.IsAntialiased = true;
            lblMoreCredits4.HorizontalAlignment = CCTextAlignment.Center;
            lblMoreCredits4.Dimensions = new CCSize(600,360);
            lblMoreCredits4.LineBreak = CCLabelLineBreak.Word;
            lblMoreCredits4.Color = new CCColor3B(255,255,255);
            this.AddChild(lblMoreCredits4,0);
            lblTap = MC.Curr.GetLabel("TAP to go back", 40);
            lblTap.IsAntialiased = true;
            lblTap.HorizontalAlignment = CCTextAlignment.Center;
            lblTap.Color = new CCColor3B(255,255,255);
            this.AddChild(lblTap,0);

            this.Schedule(Activity);
        }

        /// <summary>
        /// Labels stack below the centre at offsets 0, 45, 260, 565, 815, 1155 and 1460. With a
        /// layer height of 720 the scroll runs until PositionY passes 1920, which takes about 192
        /// seconds after the 2-second wait.
        /// </summary>
        public void Show()
        {
            this.Visible = true;
            this.PositionY = 0;
            this.lblAuthorLabel.PositionX = this.layer.ContentSize.Width/2;
            this.lblAuthorLabel.PositionY = this.layer.ContentSize.Height/2;
            this.lblAuthor.PositionX = this.layer.ContentSize.Width/2;
            this.lblAuthor.PositionY = this.layer.ContentSize.Height/2 - 45;
            this.lblMoreCredits.PositionX = this.layer.ContentSize.Width/2;
            this.lblMoreCredits.PositionY = this.layer.ContentSize.Height/2 - 260;
            this.lblMoreCredits2.PositionX = this.layer.ContentSize.Width/2;
            this.lblMoreCredits2.PositionY = this.layer.ContentSize.Height/2 - 565;
            this.lblMoreCredits3.PositionX = this.layer.ContentSize.Width/2;
            this.lblMoreCredits3.PositionY = this.layer.ContentSize.Height/2 - 815;
            this.lblMoreCredits4.PositionX = this.layer.ContentSize.Width/2;
            this.lblMoreCredits4.PositionY = this.layer.ContentSize.Height/2 - 1155;
            this.lblTap.PositionX = this.layer.ContentSize.Width/2;
            this.lblTap.PositionY = this.layer.ContentSize.Height/2 - 1100 - 360;
            this.timeSinceStart = 0;
        }

        /// <summary>
        /// Errors are passed to ShowException rather than thrown out of the scheduler. The height
        /// check is read before each step, so the final step may go slightly past the limit.
        /// </summary>
        public void Activity(float seconds)
        {
            try{
                this.timeSinceStart += seconds;
                if(this.timeSinceStart > 2f && this.PositionY < this.layer.ContentSize.Height + 1200){
                    this.PositionY = this.PositionY + seconds * 10;
                }
            }
            catch(Exception ex)
            {
                MC.Curr.ShowException(ex);
            }
        }
    }
}
