/*
 * Keeps one lazily built table holding a Tile for each value 0–255 cast to Blocks, plus a shared
 * cache of sprite frames looked up by texture filename in the game controller's sprite sheet.
 */
using System;
using System.Collections.Generic;
using CocosSharp;
using Microsoft.Xna.Framework;


namespace Minecolony.Entities
{
    [Serializable]
    public class Tiles
    {
        private static Tiles instance;
        public Tile[] TempTiles;
        public static Dictionary<string, CCSpriteFrame> SpriteFrames;
        private Tiles()
        {
            TempTiles = new Tile[256];

            // Any Tile whose construction throws is skipped by the empty catch, leaving that slot
            // null.
            for (int i = 0; i < 256; i++)
            {
                try
                {
                    lock (Utils.MC.LockObj)
                    {
                        TempTiles[i] = new Tile((Blocks)i, null);
                    }
                }
                catch(Exception exc)
                {

                }
            }


            
        }

        public static Tiles Instance
        {
            get
            {
                // The first access builds the table, and every later access returns that same
                // object.
                if (instance == null)
                {
                    instance = new Tiles();
                }

                return instance;
            }
        }

        public static CCSpriteFrame CreateOrGetSpriteFrame(String fileName)
        {
            if (SpriteFrames == null)
            {
                SpriteFrames = new Dictionary<string, CCSpriteFrame>();
            }

            CCSpriteFrame frame = null;
            // A miss searches the sprite sheet once; a null result is also cached, so later calls
            // return null without searching again.
            if (!SpriteFrames.TryGetValue(fileName, out frame))
            {
                frame = GameController.SpriteSheet.Frames.Find(item =>
                    item.TextureFilename == fileName);

                SpriteFrames.Add(fileName, frame);
            }
            return frame;
            
        }
    }
}
