// Content generator: silent placeholder XACT audio, in the binary formats MonoGame's
// AudioEngine, WaveBank and SoundBank read: the global settings (XenoSquad.xgs: categories and
// the cue variables Cue.Apply3D sets), a wave bank with one short silent 16-bit PCM wave
// ("Wave Bank"), a music bank of the same shape ("Music Bank", which the code opens as a
// streaming bank) and a sound bank with one simple cue, playing the silent wave, for every cue
// name the code plays. Every cue plays from "Wave Bank": MonoGame's DesktopGL cannot play
// streamed XACT waves.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ContentGenerator
{
    static class Xact
    {
        /// <summary>Every cue name the code plays (PlaySound, PlayMusic, GetCue, the sound names
        /// in Prilerel.Audio.SoundType and MusicType, and the sound names in XSItems.xml).</summary>
        public static readonly string[] Cues =
        {
            // music (category Music)
            "TitleMusic", "MusicPlayList",
            // Prilerel.Audio.SoundType
            "GetVoxel", "PlaceVoxel", "PowerOut", "Button_Beep", "Menu_Swoosh", "RegoStep", "BasaltStep",
            "IceStep", "MetalStep", "CrystalStep", "Static", "DeRez_Long", "SwitchPowerUp", "HardFall",
            "SoftFall", "Pickup", "ItemFall", "NoPlace", "BatteryRecharge", "NanoTech", "GravPadHum", "jetpack",
            "Reload", "RocketHit", "Skillful", "Uncanny", "Deadly", "Relentless", "Slayer", "Merciless",
            "Predator", "MyVengeanceUponThee", "Headshot", "Humiliating", "SweepTheLeg", "FleshHit",
            "DamageGrunt", "ArmorHit", "MatchEnd", "MatchWon", "MatchLost", "MissionSuccess", "MissionFailure",
            "MostKills", "HighScore", "FlameThrower", "Explosion", "ChemCloud", "Incineration", "ExplosionDeath",
            "HeadshotKill", "Maimed", "NewArmorUnlocked", "NewClassUnlocked", "NewWeaponUnlocked",
            // weapon fire, fail and explode sounds named in XSItems.xml
            "PistolFire", "RifleFire", "MachineGunFire", "ShotgunFire", "SniperFire", "GrenadeLauncherFire",
            "RocketLauncherFire", "FlameThrowerFire", "EnergyWeaponFire", "GrenadeThrow", "EmptyClip",
        };

        static readonly string[] Categories = { "Global", "Default", "Music" };
        const int MusicCues = 2;

        public static void WriteAll(string contentDir)
        {
            string dir = Path.Combine(contentDir, "Audio");
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, "XenoSquad.xgs"), Settings());
            File.WriteAllBytes(Path.Combine(dir, "Wave Bank.xwb"), WaveBank("Wave Bank"));
            File.WriteAllBytes(Path.Combine(dir, "Music Bank.xwb"), WaveBank("Music Bank"));
            File.WriteAllBytes(Path.Combine(dir, "Sound Bank.xsb"), SoundBank());
        }

        static byte[] Settings()
        {
            // variables: (name, flags, init, min, max); flags 1 public, 4 cue instance (else global)
            var vars = new (string Name, byte Flags, float Init, float Min, float Max)[]
            {
                ("SpeedOfSound", 1, 343.5f, 0f, 1000000f),
                ("Distance", 5, 0f, 0f, 1000000f),
                ("DopplerPitchScalar", 5, 1f, 0f, 4f),
                ("OrientationAngle", 5, 0f, -180f, 180f),
            };
            const int header = 77;
            int catsOffset = header;
            int varsOffset = catsOffset + 10 * Categories.Length;
            int catNamesOffset = varsOffset + 13 * vars.Length;
            int varNamesOffset = catNamesOffset + Categories.Sum(c => c.Length + 1);

            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("XGSF"));
            w.Write((ushort)46);          // tool version
            w.Write((ushort)42);          // format version
            w.Write((ushort)0);           // crc
            w.Write(0u); w.Write(0u);     // last modified
            w.Write((byte)1);             // platform
            w.Write((ushort)Categories.Length);
            w.Write((ushort)vars.Length);
            w.Write((ushort)0); w.Write((ushort)0);
            w.Write((ushort)0);           // rpc curves
            w.Write((ushort)0);           // dsp presets
            w.Write((ushort)0);           // dsp parameters
            w.Write(catsOffset);
            w.Write(varsOffset);
            w.Write(0); w.Write(0); w.Write(0); w.Write(0);
            w.Write(catNamesOffset);
            w.Write(varNamesOffset);
            w.Write(0);                   // rpc curves offset
            w.Write(0);                   // dsp presets offset
            w.Write(0);                   // dsp parameters offset
            for (int i = 0; i < Categories.Length; i++)
            {
                w.Write((byte)255);       // no instance limit
                w.Write((ushort)0);       // fade in
                w.Write((ushort)0);       // fade out
                w.Write((byte)0);         // crossfade, max instance behaviour
                w.Write((ushort)(i == 0 ? 0xFFFF : 0));   // parent category
                w.Write((byte)180);       // 0 dB
                w.Write((byte)(Categories[i] == "Music" ? 3 : 2));   // public; Music is background music
            }
            foreach (var v in vars)
            {
                w.Write(v.Flags); w.Write(v.Init); w.Write(v.Min); w.Write(v.Max);
            }
            foreach (var c in Categories) { w.Write(Encoding.ASCII.GetBytes(c)); w.Write((byte)0); }
            foreach (var v in vars) { w.Write(Encoding.ASCII.GetBytes(v.Name)); w.Write((byte)0); }
            w.Flush();
            return ms.ToArray();
        }

        const int Rate = 22050;

        static byte[] WaveBank(string name)
        {
            byte[] silence = new byte[Rate / 10 * 2];   // 0.1 s of 16-bit mono silence
            const int header = 52, bankData = 96, entry = 24;
            int metaOffset = header + bankData;
            int dataOffset = metaOffset + entry;
            // PCM: codec 0, 1 channel, rate, block align 2, 16 bits
            int format = 0 | (1 << 2) | (Rate << 5) | (2 << 23) | unchecked((int)0x80000000);

            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("WBND"));
            w.Write(46);                  // version
            w.Write(44);                  // header version
            w.Write(header); w.Write(bankData);          // bank data
            w.Write(metaOffset); w.Write(entry);         // entry metadata
            w.Write(0); w.Write(0);                      // seek tables
            w.Write(0); w.Write(0);                      // entry names
            w.Write(dataOffset); w.Write(silence.Length);// wave data
            w.Write(0);                   // flags: in-memory bank, full entry metadata
            w.Write(1);                   // entries
            var bankName = new byte[64];
            Encoding.ASCII.GetBytes(name).CopyTo(bankName, 0);
            w.Write(bankName);
            w.Write(entry);               // entry metadata element size
            w.Write(64);                  // entry name element size
            w.Write(4);                   // alignment
            w.Write(0);                   // compact format
            w.Write(0L);                  // build time
            w.Write((silence.Length / 2) << 4);   // flags and duration (samples)
            w.Write(format);
            w.Write(0);                   // play offset
            w.Write(silence.Length);      // play length
            w.Write(0); w.Write(0);       // loop start, loop length
            w.Write(silence);
            w.Flush();
            return ms.ToArray();
        }

        static byte[] SoundBank()
        {
            const int header = 74;
            int waveBankNamesOffset = header;
            int cueNamesOffset = waveBankNamesOffset + 64;
            byte[] names = Encoding.ASCII.GetBytes(string.Join("\0", Cues) + "\0");
            int simpleCuesOffset = cueNamesOffset + names.Length;
            int soundsOffset = simpleCuesOffset + 5 * Cues.Length;
            const int soundSize = 12;

            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("SDBK"));
            w.Write((ushort)46);          // tool version
            w.Write((ushort)43);          // format version
            w.Write((ushort)0);           // crc
            w.Write(0u); w.Write(0u);     // last modified
            w.Write((byte)1);             // platform
            w.Write((ushort)Cues.Length); // simple cues
            w.Write((ushort)0);           // complex cues
            w.Write((ushort)0);
            w.Write((ushort)Cues.Length); // total cues
            w.Write((byte)1);             // wave banks
            w.Write((ushort)2);           // sounds (one per category used)
            w.Write((ushort)names.Length);
            w.Write((ushort)0);
            w.Write(simpleCuesOffset);
            w.Write(0);                   // complex cues offset
            w.Write(cueNamesOffset);
            w.Write(0);
            w.Write(0);                   // variation tables
            w.Write(0);
            w.Write(waveBankNamesOffset);
            w.Write(0);                   // cue name hash table
            w.Write(0);                   // cue name hash values
            w.Write(soundsOffset);
            var bankName = new byte[64];
            Encoding.ASCII.GetBytes("Wave Bank").CopyTo(bankName, 0);
            w.Write(bankName);
            w.Write(names);
            for (int i = 0; i < Cues.Length; i++)
            {
                w.Write((byte)0);         // simple cue flags
                w.Write(soundsOffset + (i < MusicCues ? soundSize : 0));
            }
            foreach (var category in new[] { 1, 2 })   // Default, Music
            {
                w.Write((byte)0);         // simple sound: one wave, no rpc, no reverb
                w.Write((ushort)category);
                w.Write((byte)180);       // volume 0 dB
                w.Write((short)0);        // pitch
                w.Write((byte)0);         // priority
                w.Write((ushort)soundSize);
                w.Write((ushort)0);       // track 0
                w.Write((byte)0);         // wave bank 0
            }
            w.Flush();
            return ms.ToArray();
        }
    }
}
