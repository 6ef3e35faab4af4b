/*
 * Generates a sand-surfaced plateau biome one 16×16 voxel block at a time. For each column,
 * several noise fields are combined into a ground height, a plateau height and an overhang mask,
 * and the height is pulled toward the ground by the interpolated corner blend weights. The column
 * is then filled, given an optional rock overhang through FillAnvilColumn and a striped rock cap,
 * and ore is placed. Caves are carved over the whole block only after every column is filled.
 */
using System;
using Prilerel;
using Prilerel.Primitive;
using Prilerel.World;

using PrilerelContentProcesser;

using XenoSquad.GameObjects.Items;

namespace Terrain.XM_TerrainSystem.Biome_01
{
  internal class Biome_Plateau : Biome
  {
    public override VoxelType SurfaceType { get { return VoxelType.Sand;} }

    /// <summary>
    /// Maps a height to the top of an overhang. Heights below 100 map to themselves, and heights
    /// 100 to 127 are bent into stepped terraces; an index past 127 throws.
    /// </summary>
    private int[] height_kernel_plateau = new int[128];

    public Biome_Plateau(OreMap oreMap, RockMap rockMap)
      : base("Plateau", "1.0", oreMap, rockMap, 64, 100) 
    {
      Cave_light1 = VoxelType.PinkLight;
      Cave_light2 = VoxelType.RedLight;

      CaveDeep_light1 = VoxelType.Chemical3;
      CaveDeep_light2 = VoxelType.BlueLight;

      // Above 100, each group of eight keeps its multiple-of-eight offset and takes its low three
      // bits from this step profile. Example: i = 110 gives steps[2] + 8 + 100 = 108, and i = 105
      // gives steps[5] + 0 + 100 = 104.
      int[] steps = new int[] { 0, 0, 0, 1, 2, 4, 6, 7 };
      for (int i = 0; i < 128; i++)
      {
        if (i < 100)
          height_kernel_plateau[i] = i;
        else
          height_kernel_plateau[i] = steps[(i - 100) & 7] + ((i - 100) & ~7) + 100;
      }
    }

    public override void GenerateBiomeTerrain(VLockData vlock, float ul, float ur, float ll, float lr, byte blendSurfaceType)
    {
      byte[] voxelData = vlock.VoxelData;

      float nx = (vlock.VLockX % 16000) * 16;
      float nz = (vlock.VLockZ % 16000) * 16;

      byte svt = (byte)SurfaceType;

      int maxHeight = (int)_maxHeight;
      float deltaMaxHeight = _maxHeight - _baseHeight;

      // Column index z * 16 + x. It grows in x order inside the z loop, so it matches the y * 256
      // + z * 16 + x layout of voxelData.
      int cIndex = 0;
      for (float vz = 0; vz < 16; vz++)
      {
        // Bilinear interpolation of the four corner blend weights; 0.0625 is 1/16 of the block
        // width.
        float colLeft = ul + (ll - ul) * vz * 0.0625f;
        float colRight = ur + (lr - ur) * vz * 0.0625f;

        for (float vx = 0; vx < 16; vx++)
        {
          float rowMix = colLeft + (colRight - colLeft) * vx * 0.0625f;

          float nColumnControl = PerlinSimplexNoise.noise((nx + vx) * 0.1f, (nz + vz) * 0.1f);
          float nCaveControl = PerlinSimplexNoise.noise((nx + vx) * 0.02f, (nz + vz) * 0.02f);
          float nCaveOut1 = PerlinSimplexNoise.noise((nx + vx) * 0.015f, (nz + vz) * 0.015f);
          float nCaveOut2 = PerlinSimplexNoise.noise((nx + vx) * 0.03f, (nz + vz) * 0.03f);

          // Ground height is a weighted noise sum, squared, times 80, plus 64. Example: nCaveOut1
          // = 0.5 and nCaveOut2 = 0.2 give 0.132, squared 0.0174, times 80 ≈ 1.39, so ground sits
          // at 65.
          float oHeight = nCaveOut1 * 0.22f + nCaveOut2 * 0.11f;
          oHeight = oHeight * oHeight * 2 * 40;

          float globalHeight = 64 + oHeight;
          int gh = (int)globalHeight;

          float falloff = 9999f;
          float cornerFalloff = 9999f;

          svt = (byte)SurfaceType;

          float height;

          float nx2 = nCaveControl * 50f;
          float nz2 = nCaveOut1 * 50f;

          // Cell noise on coordinates warped by the other noises, scaled by 0.05 * 15 = 0.75. A
          // result above 1 leaves open ground; lower values raise the plateau.
          falloff = CellNoise.CellNoise2DFuncCaveFast2((nx + vx + nx2) * 0.0045f, (nz + vz + nz2) * 0.0045f, 123) * 0.05f;
          falloff *= 15f;

          // The overhang mask uses the warp offsets swapped and negated, then is biased upward by
          // five times the blend weight, so blending toward a neighbour biome pushes it past 1 and
          // removes the overhang.
          cornerFalloff = CellNoise.CellNoise2DFuncCaveFast2((nx + vx - nz2) * 0.0045f, (nz + vz - nx2) * 0.0045f, 123) * 0.05f;
          cornerFalloff *= 15f;

          cornerFalloff += nColumnControl * 0.25f;
          cornerFalloff += nCaveControl * 0.15f;
          cornerFalloff += rowMix * 5;

          if (falloff > 1)
          {
            falloff = 0;
            height = gh;
          }
          else
          {
            
            // The falloff is perturbed by noise, raised to the fourth power and inverted, so small
            // values give nearly full height. It is then mixed 15% toward nCaveControl and scaled
            // to the height range.
            falloff += (1 - falloff) * nColumnControl * falloff;
            falloff *= falloff;
            falloff *= falloff;

            falloff = 1 - falloff;

            falloff = falloff * (1 - nCaveControl * 0.15f) + nCaveControl * 0.15f;

            falloff = falloff * deltaMaxHeight;
            height = _baseHeight + falloff;
          }

          // Where another biome blends in, the surface switches to blendSurfaceType above 0.95, or
          // above 0.75 where the noise threshold allows. Height is lerped toward the ground:
          // height 90, ground 70 and rowMix 0.5 give 80.
          if (rowMix != 0)
          {
            svt = (byte)SurfaceType;

            if (rowMix > 0.95)
              svt = blendSurfaceType;
            else if (rowMix > 0.75 && (nColumnControl * 0.2f) < rowMix - 0.75f)
              svt = blendSurfaceType;

            height += (64 + oHeight - height) * rowMix;
          }

          int h = (int)height;

          int ihh = h; // last integer height
          // A column above ground is filled to h with no surface type. Otherwise the fill stops
          // five below h, and h with the surface type is passed on.
          if (gh < h)
          {
            FillColumn(vlock, (int)vx, (int)vz, h, nColumnControl, nCaveControl, nCaveOut1);
          }
          else
          {
            FillColumn(vlock, (int)vx, (int)vz, h - 5, nColumnControl, nCaveControl, nCaveOut1, h, svt);
          }

          // When fewer than five voxels separate the ground from _maxHeight, the thickness is
          // fixed at 5 and the mask is left as it is. Otherwise the thickness is the gap scaled by
          // c³ + c/4, where c = 1 − mask.
          if (cornerFalloff < 1)
          {
            float cornerHeight3 = 1 - cornerFalloff;
            float cornerHeight4 = _maxHeight - globalHeight;

            if (cornerHeight4 < 5)
            {
              cornerHeight4 = 5;
            }
            else
            {
              cornerFalloff = cornerHeight3 * cornerHeight3 * cornerHeight3 + cornerHeight3 * 0.25f;
              cornerHeight4 = (_maxHeight - globalHeight) * cornerFalloff;
            }

            int x2 = 0;
            // Strong overhangs get a noise offset x2 into the terrace table and full noise on
            // their thickness; weak ones get that noise scaled by cornerHeight3.
            if (cornerFalloff > 0.05f)
            {
              x2 = (int)((nCaveControl * nColumnControl * PerlinSimplexNoise.noise((nx + vx) * 0.05f, (nz + vz) * 0.05f)) * 9);
              cornerHeight4 += (0.5f - nCaveControl) * 10 +
                             (nColumnControl) * 5;
            }
            else
            {
              cornerHeight4 += ((0.5f - nCaveControl) * 10 +
                              (nColumnControl) * 5) * cornerHeight3;
            }

            // The overhang never starts below the column top h. maxHeight + x2 must stay within
            // the table's 128 entries.
            int mixStart = Math.Max(h, maxHeight - (int)cornerHeight4);
            int mixHeight = height_kernel_plateau[maxHeight + x2];

            FillAnvilColumn(vlock, (int)vx, (int)vz, mixStart, maxHeight, mixHeight, nColumnControl, nCaveControl, nCaveOut1);
          }

          // The exposed part of a raised column is capped from ground level to its top, inclusive.
          // Each voxel picks one of three rock types from 3D noise, and cx moves up one 256-voxel
          // layer per step.
          if (gh < ihh)
          {
            int cx = cIndex + gh * 256;

            for (; gh <= ihh; gh++)
            {
              float capColor = PerlinSimplexNoise.noise((nx + vx) * 0.05f, (nz + vz) * 0.05f,
                                                        gh * 0.05f);
              if (capColor > 0.5)
                voxelData[cx] = (byte)VoxelType.Rock;
              else if (capColor < 0.2)
                voxelData[cx] = (byte)VoxelType.RockCap2;
              else
                voxelData[cx] = (byte)VoxelType.RockCap;

              cx += 256;
            }
          }

          cIndex++;

          DistributeOre(vlock, h - 5, (int)(vx + nx), (int)(vz + nz));
        }
      }

      // Caves are carved only after all columns are filled, so they cut through finished terrain.
      CarveCave(vlock, Cave_baseHeight, Cave_maxHeight, Cave_Seed, Cave_Freq, Cave_radius, Cave_height, Cave_light1,
                Cave_light2, Cave_pinch);

      CarveCave(vlock, CaveDeep_baseHeight, CaveDeep_maxHeight, CaveDeep_Seed, CaveDeep_Freq, CaveDeep_radius,
                CaveDeep_height, CaveDeep_light1, CaveDeep_light2, CaveDeep_pinch);

      CarveCave_Blended(vlock, 20, 55, 432, 0.003f, 24, 10, VoxelType.Chemical7, VoxelType.YellowLight, ul, ur,
                        ll, lr);
    }

    /// <summary>
    /// Writes one overhang column bottom-up, with all bounds inclusive: RockCap up to a
    /// noise-lowered break height, RockCap2 up to hFlat, then RockCap up to hTop. When hTop equals
    /// _maxHeight, the last voxel written becomes Grass1.
    /// </summary>
    protected virtual void FillAnvilColumn(VLockData vlock, int x, int z, int hBottom, int hFlat, int hTop,
                                            float n_1, float n_02, float n_015)
    {
      int vlockIndex = z * 16 + x;
      int breakHeight = (int)(hFlat - n_015 * 20.0 - n_1 * 4);

      byte[] voxelData = vlock.VoxelData;

      vlockIndex += hBottom * 256;

      int height = 0;
      for (height = hBottom; height <= breakHeight; height++)
      {
        voxelData[vlockIndex] = (byte)VoxelType.RockCap;
        vlockIndex += 256;
      }

      for (; height <= hFlat; height++)
      {
        voxelData[vlockIndex] = (byte)VoxelType.RockCap2;

        vlockIndex += 256;
      }

      for (; height <= hTop; height++)
      {
        voxelData[vlockIndex] = (byte)VoxelType.RockCap;
        vlockIndex += 256;
      }

      if (hTop == _maxHeight)
        voxelData[vlockIndex - 256] = (byte)VoxelType.Grass1;
    }
  }
}
