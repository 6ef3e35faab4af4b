/*
 * Generates cellular noise over a unit grid. Each integer cell is hashed together with the seed,
 * and the hash seeds a linear congruential generator. That generator's successive outputs decide
 * how many feature points the cell holds and where they sit inside it. Every function scans only
 * the sample's own cell and its immediate neighbours (9 in 2D, 27 in 3D) and works with squared
 * distances from the sample to those points. The array-based functions keep several of the
 * smallest distances in a caller-supplied sorted buffer and shade them into a grey Vector4, while
 * the Fast functions inline the same generator, keep only the minimum and sometimes also return
 * the winning point. No state is shared between calls, so each result depends only on its
 * arguments.
 */
using System;

using Microsoft.Xna.Framework;

namespace Prilerel.World
{
    public static class CellNoise
    {
        /// <summary>
        /// FNV 32-bit offset basis and prime. The hash functions below fold cell coordinates into
        /// them with the FNV-1a xor-then-multiply pattern, one whole 32-bit word per step.
        /// </summary>
        const uint OFFSET_BASIS = 2166136261;
        const uint FNV_PRIME = 16777619;
        
        /// <summary>
        /// Sums the distanceArray.Length smallest squared distances from input to feature points in
        /// the 3x3 cells around it, clamps the sum to 0..1 and returns it as an opaque grey. The
        /// array is overwritten, and its length picks how many distances count. Every cell holds at
        /// least one point, so at least nine distances are found and a buffer of up to nine is
        /// always filled. probFuntion 0 allows 1 to 9 points per cell, 1 allows 1 to 2, and 2 or
        /// any other value allows 1 to 5.
        /// </summary>
        public static Vector4 CellNoise2DFunc(this Vector2 input, int seed, ref float[] distanceArray, int probFuntion)
        {
            // Every slot is reset to a large sentinel so that real distances replace it in insert.
            // A slot left at 6666 would push the sum past 1, and the clamp would then give white.
            for (int i = 0; i < distanceArray.Length; i++)
            {
                distanceArray[i] = 6666;
            }
            
            // Math.Floor rather than a cast, so negative inputs fall in the cell below: -0.5 maps
            // to cell -1, not 0.
            int currentX = (int)Math.Floor(input.X);
            int currentY = (int)Math.Floor(input.Y);
            
            uint r;
            uint probValue;
            
            //Since the grids we use are just 1 x 1, the only possibilities that we will have to test are this cell, which the vertex is in, and its 8 neighbors
            for (int a = -1; a < 2; a++)
            {
                for (int b = -1; b < 2; b++)
                {
                    int workingX = currentX + a;
                    int workingY = currentY + b;

                    // The cell hash goes through one generator step. That first output decides the
                    // point count, and later outputs, each stepped from the last, give the
                    // coordinates. Negative cell indices wrap to large uint values in the cast.
                    r = lcgRandom(hash((uint)workingX + (uint)seed, (uint)workingY));
                    
                    switch (probFuntion)
                    {
                        case 0:
                            probValue = probLookup9(r);
                            break;
                        case 1:
                            probValue = probLookup2(r);
                            break;
                        case 2:
                            probValue = probLookup(r);
                            break;
                        default:
                            probValue = probLookup(r);
                            break;
                    }
                    

                    // Each point takes two generator steps. Dividing by 2^32 turns each output
                    // into a fraction of the cell, which is added to the cell's integer corner.
                    // The sequence restarts from the hash for every cell, so a cell's points are
                    // the same whichever neighbouring sample looks at them.
                    for (uint i = 0; i < probValue; i++)
                    {
                        r = lcgRandom(r);
                        Vector2 randOffset;
                        randOffset.X = r/(float)Math.Pow(2, 32);

                        r = lcgRandom(r);
                        randOffset.Y = r / (float)Math.Pow(2, 32);

                        Vector2 pointLocation = new Vector2(randOffset.X + workingX, randOffset.Y + workingY);

                        // insert keeps only the smallest distances, in ascending order, so after
                        // all nine cells the array holds the nearest ones.
                        insert(distanceArray, EuclidianDistanceFunc(input, pointLocation)); 
                    }
                }
            }

            // Example with a two-slot array: nearest squared distances 0.1 and 0.3 sum to 0.4, a
            // mid grey; sums of 1 or more clamp to white.
            float color = ColorFunctionNoAverage(distanceArray);

            if (color < 0)
                color = 0;
            if (color > 1)
                color = 1;
            return new Vector4(color, color, color, 1.0f);
        }
        
        /// <summary>
        /// Same sampling as CellNoise2DFunc, but shaded from only the nearest squared distance
        /// (slot 0) scaled by 20. The array therefore needs at least one element, and extra slots
        /// do not change the result. Samples near a feature point are dark, and anything at squared
        /// distance 0.05 or more is white.
        /// </summary>
        public static Vector4 CellNoise2DFuncCrater(this Vector2 input, int seed, ref float[] distanceArray, int probFuntion)
        {
            for (int i = 0; i < distanceArray.Length; i++)
            {
                distanceArray[i] = 6666;
            }
            
            int currentX = (int)Math.Floor(input.X);
            int currentY = (int)Math.Floor(input.Y);
            
            uint r;
            uint probValue;
            
            for (int a = -1; a < 2; a++)
            {
                for (int b = -1; b < 2; b++)
                {
                    int workingX = currentX + a;
                    int workingY = currentY + b;

                    r = lcgRandom(hash((uint)workingX + (uint)seed, (uint)workingY));
                    
                    switch (probFuntion)
                    {
                        case 0:
                            probValue = probLookup9(r);
                            break;
                        case 1:
                            probValue = probLookup2(r);
                            break;
                        case 2:
                            probValue = probLookup(r);
                            break;
                        default:
                            probValue = probLookup(r);
                            break;
                    }
                    

                    for (uint i = 0; i < probValue; i++)
                    {
                        r = lcgRandom(r);
                        Vector2 randOffset;
                        randOffset.X = r/(float)Math.Pow(2, 32);

                        r = lcgRandom(r);
                        randOffset.Y = r / (float)Math.Pow(2, 32);

                        Vector2 pointLocation = new Vector2(randOffset.X + workingX, randOffset.Y + workingY);

                        insert(distanceArray, EuclidianDistanceFunc(input, pointLocation)); 
                    }
                }
            }

            // Example: a feature point 0.1 away gives 0.01 * 20 = 0.2. The lower clamp never
            // applies, since squared distances and the sentinel are not negative.
            float color = ColorFunctionCrater(distanceArray);
            if (color < 0)
                color = 0;
            if (color > 1)
                color = 1;
            return new Vector4(color, color, color, 1.0f);
        }

        /// <summary>
        /// Returns the squared distance with no square root; every threshold and scale factor in
        /// this class works on squared values.
        /// </summary>
        public static float EuclidianDistanceFunc(Vector2 p1, Vector2 p2)
        {
            return (p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y);
        }
        public static float EuclidianDistanceFunc(Vector3 p1, Vector3 p2)
        {
            return (p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y) + (p1.Z - p2.Z) * (p1.Z - p2.Z);
        }

        /// <summary>
        /// Reads only the first slot, which holds the nearest distance once insert has sorted the
        /// buffer; an empty array throws.
        /// </summary>
        public static float ColorFunctionCrater(float[] aFloats)
        {
            return aFloats[0] * 20;
        }

        /// <summary>
        /// Despite its name, sums every slot; a slot still at the 6666 sentinel dominates the
        /// total.
        /// </summary>
        public static float ColorFunctionNoAverage(float[] aFloats)
        {
            float result = 0;
            foreach (float dist in aFloats)
            {
                result += dist;
            }
            return result;
        }

        /// <summary>
        /// Inserts value into an ascending array and drops the largest entry. It walks from the
        /// end, moving each larger entry one slot right, and stops at the first smaller one.
        /// Example: [0.2, 0.5, 6666] with 0.3 becomes [0.2, 0.3, 0.5]. A value larger than the last
        /// slot leaves the array unchanged, and an empty array is left as is.
        /// </summary>
        private static void insert(float[] arr, float value)
        {
            float tempVar;
            for (int i = arr.Length - 1; i >= 0; i-- )
            {
                if (value > arr[i]) return;

                tempVar = arr[i];
                arr[i] = value;

                // This bounds check lets the entry pushed off the end of the array fall away.
                if(i + 1 < arr.Length)
                    arr[i + 1] = tempVar;
            }
        }

        /// <summary>
        /// Inlined form of CellNoise2DFuncCrater with a one-element array and point-count rule 2.
        /// It uses the same hash, generator steps and probLookup thresholds but tracks only the
        /// minimum squared distance, so it returns that Vector4's component value without needing a
        /// buffer.
        /// </summary>
        public static float CellNoise2DFuncCraterFast2(float x, float y, int seed)
        {
            // Any point in the 3x3 block lies within a squared distance of 8, so this start value
            // is always replaced.
            float distMin = 6666.0f;
            
            int currentX = (int)Math.Floor(x);
            int currentY = (int)Math.Floor(y);

            int neighborX, neighborY;
            uint lastRand;
            float pointX, pointY;


            uint r;
            uint probValue;

            for (int a = -1; a < 2; a++)
            {
                for (int b = -1; b < 2; b++)
                {
                    neighborX = currentX + a;
                    neighborY = currentY + b;

                    // When arithmetic wraps, adding the seed before the uint cast gives the same
                    // bits as casting each term first, as the array-based functions do.
                    r = hash((uint)(neighborX + seed), (uint)neighborY);
                    
                    // Inlined lcgRandom: the product is computed in long, which cannot overflow
                    // for a uint input, and % 2^32 keeps the low 32 bits.
                    lastRand = (uint)((1103515245 * r + 12345) % 4294967296);
                    
                    // Same thresholds as probLookup. For example, an output of 2,000,000,000 lies
                    // between 1861739990 and 3372109335, so the cell gets three points.
                    if (lastRand < 393325350)
                    {
                        probValue = 1;
                    }
                    else if (lastRand < 1861739990)
                    {
                        probValue = 2;
                    }
                    else if (lastRand < 3372109335)
                    {
                        probValue = 3;
                    }
                    else if (lastRand < 4075350088)
                    {
                        probValue = 4;
                    }
                    else
                    {
                        probValue = 5;
                    }


                    for (uint i = 0; i < probValue; i++)
                    {
                        lastRand = (uint)((1103515245 * lastRand + 12345) % 4294967296);
                        pointX = lastRand / (float)Math.Pow(2, 32);
                        lastRand = (uint)((1103515245 * lastRand + 12345) % 4294967296);
                        pointY = lastRand / (float)Math.Pow(2, 32);

                        pointX = pointX + neighborX;
                        pointY = pointY + neighborY;

                        float dist = (x - pointX) * (x - pointX) + (y - pointY) * (y - pointY);
                        if(dist < distMin)
                            distMin = dist;
                    }
                }
            }

            // Example: a nearest point at squared distance 0.03 gives 0.6; 0.05 or more saturates
            // to 1.
            float color = distMin * 20;
            if (color > 1)
                color = 1;
            return color;
        }

        /// <summary>
        /// Gives the same value as CellNoise2DFuncCraterFast2 and also writes the nearest feature
        /// point, the one the shading is measured from, to craterCenter. The reset to zero is
        /// always overwritten, because some point is always nearer than the start value.
        /// </summary>
        public static float CellNoise2DFuncCraterFast_Center(float x, float y, int seed, ref Vector2 craterCenter)
        {
            craterCenter = Vector2.Zero;
            
            float distMin = 6666.0f;
            
            int currentX = (int)Math.Floor(x);
            int currentY = (int)Math.Floor(y);

            int neighborX, neighborY;
            uint lastRand;
            float pointX, pointY;


            uint r;
            uint probValue;

            for (int a = -1; a < 2; a++)
            {
                for (int b = -1; b < 2; b++)
                {
                    neighborX = currentX + a;
                    neighborY = currentY + b;

                    r = hash((uint)(neighborX + seed), (uint)neighborY);
                    
                    lastRand = (uint)((1103515245 * r + 12345) % 4294967296);
                    
                    if (lastRand < 393325350)
                    {
                        probValue = 1;
                    }
                    else if (lastRand < 1861739990)
                    {
                        probValue = 2;
                    }
                    else if (lastRand < 3372109335)
                    {
                        probValue = 3;
                    }
                    else if (lastRand < 4075350088)
                    {
                        probValue = 4;
                    }
                    else
                    {
                        probValue = 5;
                    }


                    for (uint i = 0; i < probValue; i++)
                    {
                        lastRand = (uint)((1103515245 * lastRand + 12345) % 4294967296);
                        pointX = lastRand / (float)Math.Pow(2, 32);
                        lastRand = (uint)((1103515245 * lastRand + 12345) % 4294967296);
                        pointY = lastRand / (float)Math.Pow(2, 32);

                        pointX = pointX + neighborX;
                        pointY = pointY + neighborY;

                        float dist = (x - pointX) * (x - pointX) + (y - pointY) * (y - pointY);
                        // Strict less-than: on an exact tie, the point met first in scan order (a,
                        // then b, then point index) keeps the centre.
                        if(dist < distMin)
                        {
                            distMin = dist;
                            craterCenter.X = pointX;
                            craterCenter.Y = pointY;
                        }
                    }
                }
            }

            float color = distMin * 20;
            if (color > 1)
                color = 1;
            return color;
        }

        /// <summary>
        /// Places one feature point per cell from the first two generator outputs, so its layout
        /// differs from the crater functions. The minimum squared distance is scaled by 20 with no
        /// upper clamp, so values run from 0 up to just below 160 (8 * 20).
        /// </summary>
        public static float CellNoise2DFuncCaveFast2(float x, float y, int seed)
        {
            float distMin = 6666.0f;
            
            int currentX = (int)Math.Floor(x);
            int currentY = (int)Math.Floor(y);

            int neighborX, neighborY;
            uint lastRand;
            float pointX, pointY;
            float xDist, yDist;

            uint r;

            for (int a = -1; a < 2; a++)
            {
                for (int b = -1; b < 2; b++)
                {
                    neighborX = currentX + a;
                    neighborY = currentY + b;

                    r = hash((uint)(neighborX + seed), (uint)neighborY);

                    lastRand = (uint)((1103515245 * r + 12345) % 4294967296);
                    pointX = lastRand / (float)Math.Pow(2, 32);

                    lastRand = (uint)((1103515245 * lastRand + 12345) % 4294967296);
                    pointY = lastRand / (float)Math.Pow(2, 32);

                    pointX = pointX + neighborX;
                    pointY = pointY + neighborY;

                    xDist = x - pointX;
                    yDist = y - pointY;
                                    
                    float dist = xDist*xDist + yDist* yDist;
                    if (dist < distMin)
                        distMin = dist;
                }
            }

            float color = distMin * 20;
            return color;
        }

        /// <summary>
        /// Finds the nearest one-point-per-cell site to (x, y), returns its squared distance and
        /// writes the site's position to id. Every input whose nearest site is the same gets the
        /// same id. id is not reset first, but it is always overwritten, since the start value is
        /// always beaten.
        /// </summary>
        public static float CellNoise2DFuncSelectBiome(float x, float y, int seed, ref Vector2 id)
        {
            float distMin = 6666.0f;
            
            int currentX = (int)Math.Floor(x);
            int currentY = (int)Math.Floor(y);

            int neighborX, neighborY;
            uint lastRand;
            float pointX, pointY;
            for (int a = -1; a < 2; a++)
            {
                for (int b = -1; b < 2; b++)
                {
                    neighborX = currentX + a;
                    neighborY = currentY + b;

                    uint r = hash((uint)(neighborX + seed), (uint)neighborY);

                    // Discarding the first output makes the site coincide with the first point the
                    // crater functions place in a cell, which they take from the second and third
                    // outputs.
                    lastRand = (uint)((1103515245 * r + 12345) % 4294967296);

                    lastRand = (uint)((1103515245 * lastRand + 12345) % 4294967296);
                    pointX = lastRand / (float)Math.Pow(2, 32);

                    lastRand = (uint)((1103515245 * lastRand + 12345) % 4294967296);
                    pointY = lastRand / (float)Math.Pow(2, 32);

                    pointX = pointX + neighborX;
                    pointY = pointY + neighborY;

                    float xDist = x - pointX;
                    float yDist = y - pointY;
                                    
                    float dist = xDist*xDist + yDist* yDist;
                    if (dist < distMin)
                    {
                        distMin = dist;
                        id.X = pointX;
                        id.Y = pointY;
                    }
                }
            }

            return distMin;
        }

        /// <summary>
        /// 3D counterpart of CellNoise2DFuncSelectBiome with one point in each of the 27
        /// surrounding cells. It returns the minimum squared distance, which is below 12 for any
        /// input, and writes the nearest point to roidCenter.
        /// </summary>
        public static float CellNoise3DFuncRoidFast_Center(float x, float y, float z, int seed, ref Vector3 roidCenter)
        {
            roidCenter = Vector3.Zero;
            uint lastRand;
            float pointX, pointY, pointZ;

            float distMin = 6666;
            
            int currentX = (int)Math.Floor(x);
            int currentY = (int)Math.Floor(y);
            int currentZ = (int)Math.Floor(z);

            int neighborX, neighborY, neighborZ;

            float xDist, yDist, zDist;
            for (int a = -1; a < 2; a++)
            {
                for (int b = -1; b < 2; b++)
                {
                    for (int c = -1; c < 2; c++)
                    {
                        neighborX = currentX + a;
                        neighborY = currentY + b;
                        neighborZ = currentZ + c;

                        // The cell hash takes X with the seed, Y and Z.
                        uint r = hash((uint)(neighborX + seed), (uint)neighborY, (uint)neighborZ);

                        // The first generator output is skipped; the next three give the point's
                        // X, Y and Z offsets inside the cell.
                        lastRand = (uint)((1103515245 * r + 12345) % 4294967296);

                        lastRand = (uint)((1103515245 * lastRand + 12345) % 4294967296);
                        pointX = lastRand / (float) Math.Pow(2, 32);

                        lastRand = (uint)((1103515245 * lastRand + 12345) % 4294967296);
                        pointY = lastRand / (float) Math.Pow(2, 32);

                        lastRand = (uint)((1103515245 * lastRand + 12345) % 4294967296);
                        pointZ = lastRand / (float)Math.Pow(2, 32);

                        pointX = pointX + neighborX;
                        pointY = pointY + neighborY;
                        pointZ = pointZ + neighborZ;

                        xDist = x - pointX;
                        yDist = y - pointY;
                        zDist = z - pointZ;

                        float dist = xDist*xDist + yDist* yDist + zDist*zDist;
                        if(dist < distMin)
                        {
                            distMin = dist;
                            roidCenter.X = pointX;
                            roidCenter.Y = pointY;
                            roidCenter.Z = pointZ;
                        }
                    }
                }
            }
            return distMin;
        }

        /// <summary>
        /// Same as CellNoise3DFuncRoidFast_Center without reporting the nearest point.
        /// </summary>
        public static float CellNoise3DFuncRoidFast(float x, float y, float z, int seed)
        {
            uint lastRand;
            float pointX, pointY, pointZ;

            float distMin = 6666;
            
            int currentX = (int)Math.Floor(x);
            int currentY = (int)Math.Floor(y);
            int currentZ = (int)Math.Floor(z);

            int neighborX, neighborY, neighborZ;

            float xDist, yDist, zDist;
            for (int a = -1; a < 2; a++)
            {
                for (int b = -1; b < 2; b++)
                {
                    for (int c = -1; c < 2; c++)
                    {
                        neighborX = currentX + a;
                        neighborY = currentY + b;
                        neighborZ = currentZ + c;

                        uint r = hash((uint)(neighborX + seed), (uint)neighborY, (uint)neighborZ);

                        lastRand = (uint)((1103515245 * r + 12345) % 4294967296);

                        lastRand = (uint)((1103515245 * lastRand + 12345) % 4294967296);
                        pointX = lastRand / (float) Math.Pow(2, 32);

                        lastRand = (uint)((1103515245 * lastRand + 12345) % 4294967296);
                        pointY = lastRand / (float) Math.Pow(2, 32);

                        lastRand = (uint)((1103515245 * lastRand + 12345) % 4294967296);
                        pointZ = lastRand / (float)Math.Pow(2, 32);

                        pointX = pointX + neighborX;
                        pointY = pointY + neighborY;
                        pointZ = pointZ + neighborZ;

                        xDist = x - pointX;
                        yDist = y - pointY;
                        zDist = z - pointZ;

                        float dist = xDist*xDist + yDist* yDist + zDist*zDist;
                        if(dist < distMin)
                            distMin = dist;
                    }
                }
            }
            return distMin;
        }

        /// <summary>
        /// Maps a generator output to a point count from 1 to 9 through ascending thresholds. Each
        /// band starts where the previous one ends. Example: 500,000,000 lies between 393325350 and
        /// 1022645910 and gives 2.
        /// </summary>
        public static uint probLookup9(uint value)
        {
            if (value < 393325350)
            {
                return 1;
            }
            if (value >= 393325350 && value < 1022645910)
            {
                return 2;
            }
            if (value >= 1022645910 && value < 1861739990)
            {
                return 3;
            }
            if (value >= 1861739990 && value < 2700834071)
            {
                return 4;
            }
            if (value >= 2700834071 && value < 3372109335)
            {
                return 5;
            }
            if (value >= 3372109335 && value < 3819626178)
            {
                return 6;
            }
            if (value >= 3819626178 && value < 4075350088)
            {
                return 7;
            }
            if (value >= 4075350088 && value < 4203212043)
            {
                return 8;
            }
            if (value >= 4203212043)
            {
                return 9;
            }
            return 1;
        }

        /// <summary>
        /// Returns 1 to 5 using a subset of probLookup9's thresholds, so each band merges
        /// neighbouring bands of probLookup9. For example, its 2 covers probLookup9's 2 and 3, and
        /// its 5 covers 8 and 9.
        /// </summary>
        public static uint probLookup(uint value)
        {
            if (value < 393325350)
            {
                return 1;
            }
            if (value >= 393325350 && value < 1861739990)
            {
                return 2;
            }
            if (value >= 1861739990 && value < 3372109335)
            {
                return 3;
            }
            if (value >= 3372109335 && value < 4075350088)
            {
                return 4;
            }
            if (value >= 4075350088)
            {
                return 5;
            }
            return 1;
        }


        /// <summary>
        /// Gives 2 for outputs at or above 3372109335, the threshold at which probLookup starts
        /// giving four points, and 1 otherwise.
        /// </summary>
        public static uint probLookup2(uint value)
        {
            if (value < 3372109335)
            {
                return 1;
            }
            if (value >= 3372109335)
            {
                return 2;
            }
            return 1;
        }


        /// <summary>
        /// One linear congruential step. The multiply promotes to long, where 1103515245 * (2^32 -
        /// 1) still fits, and % 2^32 brings the result back into uint range. For example, a
        /// lastValue of 0 gives 12345.
        /// </summary>
        public static uint lcgRandom(uint lastValue)
        {
            return (uint)((1103515245 * lastValue + 12345) % 4294967296);
        }

        /// <summary>
        /// FNV-1a pattern over three 32-bit words; unchecked makes the multiplications wrap modulo
        /// 2^32 even in a checked build. The order of the arguments matters, so X (with the seed),
        /// Y and Z must be passed in that order.
        /// </summary>
        private static uint hash(uint i, uint j, uint k)
        {
            return unchecked(((((OFFSET_BASIS ^ i) * FNV_PRIME) ^ j) * FNV_PRIME ^ k) * FNV_PRIME);
        }

        /// <summary>
        /// Two-word form used by the 2D functions, built the same way as the three-word one.
        /// </summary>
        private static uint hash(uint i, uint j)
        {
            return unchecked(((OFFSET_BASIS ^ i) * FNV_PRIME ^ j) * FNV_PRIME);
        }
    }
}
