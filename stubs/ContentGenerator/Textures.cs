// Content generator: blank placeholder textures. Writes one PNG, of one flat colour, for every
// texture name the code loads, sized for the source rectangles the code cuts from it. The
// content builder turns them into Texture2D content (Content.mgcb lists them).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace ContentGenerator
{
    static class Textures
    {
        static readonly byte[] Clear = { 255, 255, 255, 0 };
        static readonly byte[] White = { 255, 255, 255, 255 };
        static readonly byte[] Panel = { 40, 44, 52, 160 };
        static readonly byte[] Stone = { 128, 122, 112, 255 };
        static readonly byte[] FlatNormal = { 128, 128, 255, 255 };
        static readonly byte[] DarkSky = { 12, 16, 36, 255 };

        /// <summary>(content name, width, height, rgba)</summary>
        public static List<(string Name, int W, int H, byte[] Rgba)> All()
        {
            var t = new List<(string, int, int, byte[])>();
            void Add(int w, int h, byte[] c, params string[] names) { foreach (var n in names) t.Add((n, w, h, c)); }

            // root
            Add(512, 512, Clear, "ItemSheet");                       // ItemProperty.Bounds cells, default (0,36,54,36)
            Add(1280, 720, DarkSky, "background");
            Add(32, 32, White, "mouseCursor");
            Add(512, 64, Clear, "titleScreenCopyright");

            // menus
            Add(256, 64, Panel, "MenuTextures/Standard", "MenuTextures/Selected", "MenuTextures/Pressed", "MenuTextures/Inactive");
            Add(256, 64, Clear, "MenuTextures/TextShadow");
            Add(32, 32, White, "MenuTextures/Dialog/arrow-up-red", "MenuTextures/Dialog/arrow-down-red");
            Add(64, 32, White, "MenuTextures/Dialog/Checkbox", "MenuTextures/Dialog/radiobutton");
            Add(64, 64, White, "MenuTextures/Dialog/Slider");      // cells up to (38,33,2,6), (0,36,36,4), (20,0,20,34)
            Add(128, 64, Panel, "MenuTextures/Done_button_inactive", "MenuTextures/Done_button_hover");
            Add(512, 512, Clear, "MenuTextures/XboxController");
            Add(256, 512, Panel, "MenuTextures/Default");           // nine-slice inner bounds (40,45,175,385)
            Add(1280, 720, Panel, "MenuTextures/Backgrounds/ProfileBackground", "MenuTextures/Backgrounds/TeamBackground");
            // sized so the 520-high profile lists show every entry (StandardLayout hides what crosses the bottom)
            Add(320, 36, Panel, "MenuTextures/EditProfile/ButtonUp");
            Add(320, 90, Panel, "MenuTextures/EditProfile/ProfileUp",
                "MenuTextures/EditProfile/ProfileDown", "MenuTextures/EditProfile/ProfileSelected",
                "MenuTextures/EditProfile/ProfileLocked");
            Add(320, 60, Panel, "MenuTextures/EditProfile/WeaponUp",
                "MenuTextures/EditProfile/WeaponDown", "MenuTextures/EditProfile/WeaponSelected",
                "MenuTextures/EditProfile/WeaponDisabled");
            Add(128, 128, Clear, "MenuTextures/EditProfile/Marine", "MenuTextures/EditProfile/Engineer",
                "MenuTextures/EditProfile/Scout", "MenuTextures/EditProfile/Medic", "MenuTextures/EditProfile/Commander");
            Add(512, 64, Panel, "MenuTextures/EditProfile/TitleBox");

            // crosshairs, loading rings, controller buttons
            Add(128, 128, Clear, "Crosshairs/round", "Crosshairs/round2", "Crosshairs/triangle", "Crosshairs/square",
                "Crosshairs/diamond", "Crosshairs/Inner_Rings", "Crosshairs/Outter_Rings1", "Crosshairs/Outter_Rings2",
                "Crosshairs/HitX");
            Add(256, 128, Clear, "Crosshairs/Reticle_Text_Boxes");
            Add(256, 256, Clear, "Loading/Inner_Rings", "Loading/Outter_Rings1", "Loading/Outter_Rings2");
            Add(64, 64, Clear, "ButtonTextures/a", "ButtonTextures/b", "ButtonTextures/x", "ButtonTextures/y",
                "ButtonTextures/rb", "ButtonTextures/lb", "ButtonTextures/rt", "ButtonTextures/lt");

            // HUD (the code names both HUD/ and Hud/ folders)
            Add(128, 640, Clear, "HUD/AmmoMeter/WeaponSelectorIcons");   // 2 columns, 10 rows
            Add(256, 256, Clear, "HUD/AmmoMeter/ClipAmmo_USE");
            Add(256, 640, Clear, "HUD/AmmoMeter/GunIcons");              // 10 rows
            Add(1, 1, White, "HUD/AmmoMeter/LinePixel");
            Add(32, 32, Clear, "HUD/GrenadeWidget/grenadeIcon");
            Add(256, 64, Clear, "HUD/Radiation_Wave", "HUD/Sine_Wave_Bkd", "HUD/Radiation_Horizontal_Meter", "HUD/ekg",
                "HUD/Individual_Meter_Frame", "HUD/Individual_Meter_Fill");
            Add(64, 64, Clear, "HUD/vitals-lifeicon", "HUD/vitals-o2icon", "HUD/vitals-batteryicon", "HUD/X_Button");
            Add(256, 256, Clear, "Hud/DamageWidget/DamageWidget", "Hud/DamageWidget/suit-base-pixelperfect-white",
                "Hud/MapDisk", "Hud/miniMapBackplate");
            Add(32, 32, White, "Hud/MapDot");
            Add(256, 32, Clear, "Hud/GlassValueBar/GlassValueBar");
            Add(1280, 720, Clear, "Binoculars/Standard/Binoculars_Frame");

            // world
            Add(512, 512, Stone, "WorldTextures/BlockGrid_Color_62", "WorldTextures/BlockGrid_UnAligned");
            Add(512, 512, FlatNormal, "WorldTextures/BlockGridNormals_UnAligned");
            Add(1440, 1440, Stone, "WorldTextures/BlockGrid");           // 3 x 18 blocks of six 80-pixel faces
            Add(1440, 1440, FlatNormal, "WorldTextures/BlockGridNormals");
            Add(64, 64, White, "WorldTextures/GlowCube");
            Add(64, 256, White, "Objects/MarineWeapons/LayeredPlasmaCore");
            Add(256, 256, Stone, "Objects/Suit/marine", "Objects/Suit/warbot-06b");
            Add(256, 256, FlatNormal, "Objects/Suit/marine_nor");
            Add(512, 512, White, "ParticleSystem/SparkSheet");
            Add(512, 256, DarkSky, "SkySphere/SkySphere5");
            return t;
        }

        public static void WriteAll(string contentDir)
        {
            foreach (var (name, w, h, c) in All())
            {
                string path = Path.Combine(contentDir, name + ".png");
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, Png(w, h, c));
            }
        }

        static byte[] Png(int width, int height, byte[] rgba)
        {
            var raw = new MemoryStream();
            var row = new byte[1 + width * 4];
            for (int x = 0; x < width; x++)
                Array.Copy(rgba, 0, row, 1 + x * 4, 4);
            for (int y = 0; y < height; y++)
                raw.Write(row, 0, row.Length);
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.SmallestSize, true))
                raw.WriteTo(zs);

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var ihdr = new byte[13];
            WriteBE(ihdr, 0, width);
            WriteBE(ihdr, 4, height);
            ihdr[8] = 8;     // bit depth
            ihdr[9] = 6;     // RGBA
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4];
            WriteBE(len, 0, data.Length);
            s.Write(len);
            var td = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type).CopyTo(td, 0);
            data.CopyTo(td, 4);
            s.Write(td);
            var crc = new byte[4];
            WriteBE(crc, 0, (int)Crc(td));
            s.Write(crc);
        }

        static void WriteBE(byte[] b, int o, int v)
        {
            b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v;
        }

        static uint Crc(byte[] data)
        {
            uint c = 0xFFFFFFFF;
            foreach (var b in data)
            {
                c ^= b;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            return c ^ 0xFFFFFFFF;
        }
    }
}
