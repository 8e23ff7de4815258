/*
 * Fills a chunk's byte map of block types, indexed y * ChunkWidth + x with row 0 at the bottom. It
 * runs a fixed order of passes, each overwriting what came before: flat dirt and grass, stone
 * mountains from row 34 up, single decorative trees on grass, caves carved below CavesLevel, ores
 * swapped in for stone at low noise, and last a bedrock bottom row. The order matters: ores only
 * replace stone, so they need the mountains first, and bedrock goes last so caves and diamonds
 * cannot remove it. The noise comes from the chunk, seeded through the static SimplexNoise.Seed.
 */
using System;
using CocosSharp;
using Minecolony.Utils;
using Microsoft.Xna.Framework;
using Minecolony;

namespace Minecolony.Entities
{
    public class StandardWorldGenerator
    {
        protected Chunk chunk;
        public StandardWorldGenerator(Chunk chunk, int seed)
        {
            this.chunk = chunk;
            // The seed is static, so it applies to every later SimplexNoise call, not just this
            // generator's.
            SimplexNoise.Seed = seed;
        }

        public void GenerateProceduralWorld()
        {
            GenerateFlatLand();

            GenerateMountains();

            GenerateTrees();

            GenerateCaves();

            GenerateMinerals();

            GenerateBounds();
        }

        private void SetMapBlock(int x, int y, Blocks blockType)
        {
            var index = chunk.GetIndex(x, y);
            if (index >= 0 && index < this.chunk.Map.Length)
            {
                this.chunk.Map[index] = (byte)blockType;
            }
        }


        private void GenerateCaves()
        {
            // Any of the three noise scales can turn a cell into Cave, whatever was there, dirt
            // and grass included. The 0.1 band and low values of the 0.025 noise always carve; the
            // 0.05 band carves only when the random draw is under 90.
            for (int w = 0; w < GConst.ChunkWidth; w++)
            {
                for (int h = 0; h < GConst.CavesLevel; h++)
                {
                    var noise = chunk.GetNoise2D(w, h, 0.05f);
                    if (noise > 170 && noise < 180 && CCRandom.GetRandomInt(0, 100) < 90)
                    {
                        this.chunk.Map[h * GConst.ChunkWidth + w] = (byte)Blocks.Cave;
                    }

                    noise = chunk.GetNoise2D(w, h, 0.1f);
                    if (noise > 160 && noise < 190)
                    {
                        this.chunk.Map[h * GConst.ChunkWidth + w] = (byte)Blocks.Cave;
                    }

                    noise = chunk.GetNoise2D(w, h, 0.025f);
                    if (noise < 50)
                    {
                        this.chunk.Map[h * GConst.ChunkWidth + w] = (byte)Blocks.Cave;
                    }
                }
            }
        }

        private void PaintBlock(Blocks tileType, int x, int y, int width)
        {
            for (int startX = x - width / 2; startX < x + width / 2 + 1; startX++)
            {
                for (int startY = y - width / 2; startY < y + width / 2 + 1; startY++)
                {
                    int index = startY * GConst.ChunkWidth + startX;
                    if (index >= 0 && index < this.chunk.Map.Length)
                    {
                        this.chunk.Map[index] = (byte)tileType;
                    }
                }
            }
        }

        /// <summary>
        /// Runs last, so neither caves nor diamonds leave holes in the bottom row.
        /// </summary>
        private void GenerateBounds()
        {
            // Fills row 0, columns 0–31, with Bedrock.
            var row = 0;
            for(int x = 0; x < GConst.ChunkWidth; x++)
            {
                this.chunk.Map[row * GConst.ChunkWidth + x] = (byte)Blocks.Bedrock;
            }
        }

        private void GenerateFlatLand()
        {
            // Rows 0 to GroundLevel - 1 become Dirt with Grass on the top row; with GroundLevel 30
            // that is Dirt up to row 28 and Grass on row 29.
            for(var x = 0; x < GConst.ChunkWidth; x++)
            {
                for(var y = 0; y < chunk.GroundLevel; y++)
                {
                    var block = Blocks.Dirt;
                    if(y == chunk.GroundLevel - 1)
                    {
                        block = Blocks.Grass;
                    }
                    chunk.Map[y * GConst.ChunkWidth + x] = (byte)block;
                }
            }
        }

        private void GenerateTrees()
        {
            // Only columns 4 to ChunkWidth - 5 where the 1D noise is under 150 are used. Each
            // column is scanned top-down, and every Grass cell that passes CanPlaceTree gets a
            // tree on the cell above it.
            for (int x = 4; x < GConst.ChunkWidth - 4; x++)
            {
                if (chunk.GetNoise1D(x) < 150)
                {
                    for (int y = GConst.ChunkHeight - 1; y >= 0; y--)
                    {
                        if (chunk.Map[y * GConst.ChunkWidth + x] == (byte)Blocks.Grass && CanPlaceTree(chunk, x, y + 1))
                        {
                            GenerateTree(x, y + 1);
                        }
                    }
                }
            }
        }

        private bool CanPlaceTree(Chunk chunk, int x, int y)
        {
            // Rejects the spot if a tree already stands in the 10-wide box of columns x - 5 to x +
            // 4 and rows y - 8 to y + 7, cut off at the top row. This keeps trees spaced from
            // those placed earlier in the scan.
            for(var iy = y - 8; iy < y + 8; iy++)
            {
                if(iy >= GConst.ChunkHeight)
                {
                    break;
                }
                for(var ix = x - 5; ix < x + 5; ix++)
                {
                    if(chunk.Map[iy * GConst.ChunkWidth + ix] == (byte)Blocks.DecorativeTree)
                    {
                        return false;
                    }
                }
            }

            // A solid block beside the spot also rejects it; a neighbour off the map gives null
            // and does not.
            var nextTile = GetTempTile(chunk, x - 1, y);
            if(nextTile != null && nextTile.IsSolid)
            {
                return false;
            }

            nextTile = GetTempTile(chunk, x + 1, y);
            if (nextTile != null && nextTile.IsSolid)
            {
                return false;
            }

            return true;
        }

        Tile GetTempTile(Chunk chunk, int x, int y)
        {
            // Returns the template tile from Tiles.Instance.TempTiles for the block type at that
            // cell, read here only for its properties, or null when the index is off the map.
            var index = chunk.GetIndex(x, y);
            if (index >= 0 && index < chunk.Map.Length)
            {
                Blocks blockType = (Blocks)chunk.Map[index];
                return Tiles.Instance.TempTiles[(int)blockType];
            }
            return null;
        }

        private void GenerateTree(int px, int py)
        {
            // A tree is a single DecorativeTree block placed on the cell above the grass.
            chunk.Map[py * GConst.ChunkWidth + px] = (byte)Blocks.DecorativeTree;
        }
        private void GenerateTreeOld(int px, int py)
        {
            var treeHeight = CCRandom.GetRandomInt(5, 8);
            for (int y = py; y < py + treeHeight; y++)
            {
                byte tile = (byte)Blocks.Wood;

                if (y < GConst.ChunkHeight)
                {
                    if (y == py + treeHeight - 1)
                    {
                        tile = (byte)Blocks.Leaf;
                    }

                    var currentHeight = y - py;
                    if (currentHeight > treeHeight / 3)
                    {
                        GenerateLeaves(px, y, -1, currentHeight, treeHeight);
                        GenerateLeaves(px, y, 1, currentHeight, treeHeight);
                    }

                    chunk.Map[y * GConst.ChunkWidth + px] = tile;
                }
            }
        }

        private void GenerateLeaves(int px, int py, int dirX, int currentHeight, int treeHeight)
        {
            var iy = py;
            var ix = px;

            var noise = SimplexNoise.Calc1D(8, 0.1f);
            var heightAsPercent = (float)currentHeight / (float)treeHeight;
            var moveOutXSpan = Convert.ToInt32((noise[currentHeight] / 255.0f) * 2.0f * ((1f - heightAsPercent) * 1.7f));
            if (moveOutXSpan == 0)
            {
                moveOutXSpan = 1;
            }
            while (Math.Abs(px - ix) < moveOutXSpan)
            {
                ix = ix + dirX;
                if (ix >= 0 && ix < GConst.ChunkWidth)
                {
                    var i = iy * GConst.ChunkWidth + ix;
                    if (chunk.Map[i] != (byte)Blocks.Wood)
                    {
                        chunk.Map[i] = (byte)Blocks.Leaf;
                    }
                }
            }
        }

        /// <summary>
        /// The Stone check runs once, so the three ore tests apply to the same cell and the last
        /// match wins. Example: noise 10 with no bonus passes Coal and then Gold. Diamond needs a
        /// row below 20, where the mountains put no stone, so it is tested on any cell.
        /// </summary>
        private void GenerateMinerals()
        {
            for (var w = 0; w < GConst.ChunkWidth; w++)
            {
                for (var h = 0; h < GConst.ChunkHeight; h++)
                {
                    var noise = chunk.GetNoise2D(w, h);
                    float caveBonus = 0;

                    // Only Stone cells get a cave bonus; elsewhere it stays 0 for the Diamond test
                    // below.
                    if (this.chunk.Map[h * GConst.ChunkWidth + w] == (byte)Blocks.Stone)
                    {
                        caveBonus = GetCaveBonus(w, h);

                        // A nearby cave widens each ore's window by 15, so Coal takes noise under
                        // 79 instead of 64.
                        if (noise < 64 + caveBonus)
                        {
                            this.chunk.Map[h * GConst.ChunkWidth + w] = (byte)Blocks.Coal;
                        }

                        if (noise > 15 && noise < 29 + caveBonus)
                        {
                            this.chunk.Map[h * GConst.ChunkWidth + w] = (byte)Blocks.Silver;
                        }

                        if (noise > 5 && noise < 15 + caveBonus)
                        {
                            this.chunk.Map[h * GConst.ChunkWidth + w] = (byte)Blocks.Gold;
                        }
                    }

                    // Whatever the cell held is lost, cave included; GenerateBounds rewrites the
                    // bedrock row afterwards.
                    if (noise < 13 + caveBonus && h < 20)
                    {
                        this.chunk.Map[h * GConst.ChunkWidth + w] = (byte)Blocks.Diamond;
                    }
                }
            }
        }

        private float GetCaveBonus(int x, int y)
        {
            // The exclusive upper bounds make this a 2 by 2 check of the cell, its left and lower
            // neighbours and the lower-left diagonal; for (5, 10) it reads (4, 9), (4, 10), (5, 9)
            // and (5, 10).
            for (int xx = x - 1; xx < x + 1; xx++)
            {
                for (int yy = y - 1; yy < y + 1; yy++)
                {
                    var index = yy * GConst.ChunkWidth + xx;
                    if (index >= 0 && index < this.chunk.Map.Length)
                    {
                        if (this.chunk.Map[index] == (byte)Blocks.Cave)
                        {
                            return 15;
                        }
                    }
                }
            }
            return 0;
        }
        
        private void GenerateMountains()
        {
            var dir = 1;
            var ix = 0;
            // dir stays 1, so this walks the columns once, from 0 to ChunkWidth - 1.
            for (; ix >= 0 && ix < GConst.ChunkWidth; ix += dir)
            {
                // Maps noise 0 to 255 onto GroundLevel to ChunkHeight, then clamps into
                // GroundLevel to ChunkHeight - 1. With GroundLevel 30, ChunkHeight 100 and noise
                // 127.5 the column height is 65.
                var currentHeight = Convert.ToInt32((chunk.GetNoise1D(ix) / 255.0f) * (GConst.ChunkHeight - chunk.GroundLevel) + chunk.GroundLevel);
                if(currentHeight < chunk.GroundLevel)
                {
                    currentHeight = chunk.GroundLevel;
                }

                if(currentHeight >= GConst.ChunkHeight) {
                    currentHeight = GConst.ChunkHeight - 1;
                }

                var currentTile = (byte)Blocks.Stone;

                // Filling starts at row 34, so rows below keep the flat land, and a column 34 high
                // or less gets nothing here; the top filled row becomes Grass and the rest Stone.
                for (int y = 34; y < currentHeight; y++)
                {
                    if (y == currentHeight - 1)
                    {
                        currentTile = (byte)Blocks.Grass;
                    }
                    this.chunk.Map[y * GConst.ChunkWidth + ix] = currentTile;
                }
            }
        }
    }
}
