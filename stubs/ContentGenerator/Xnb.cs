// Content generator: writes MonoGame .xnb files (the compiled content container that
// ContentManager.Load reads): header, type reader list, shared resource count, the primary
// object and the shared resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ContentGenerator
{
    static class Xnb
    {
        public const string Graphics = ", Microsoft.Xna.Framework.Graphics, Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553";
        public const string Framework = ", Microsoft.Xna.Framework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553";

        /// <summary>
        /// Writes an xnb for DesktopGL: readers are the type reader names (index 0 is written as
        /// 1 in the stream), body writes the primary object including its reader index, shared
        /// writes each shared resource including its reader index.
        /// </summary>
        public static void Write(string path, IList<string> readers, Action<BinaryWriter> body, IList<Action<BinaryWriter>> shared)
        {
            var content = new MemoryStream();
            var w = new BinaryWriter(content, Encoding.UTF8);
            Write7Bit(w, readers.Count);
            foreach (var r in readers)
            {
                w.Write(r);
                w.Write(0);
            }
            // the body may add shared resources, so it is written first and placed after the count
            var primary = new MemoryStream();
            var pw = new BinaryWriter(primary, Encoding.UTF8);
            body(pw);
            pw.Flush();
            Write7Bit(w, shared == null ? 0 : shared.Count);
            w.Write(primary.ToArray());
            if (shared != null)
                foreach (var s in shared)
                    s(w);
            w.Flush();

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var f = new BinaryWriter(File.Create(path)))
            {
                f.Write(new[] { (byte)'X', (byte)'N', (byte)'B', (byte)'d' });
                f.Write((byte)5);     // xnb format version
                f.Write((byte)0);     // flags: not compressed
                f.Write((int)(10 + content.Length));
                f.Write(content.ToArray());
            }
        }

        public static void Write7Bit(BinaryWriter w, int value)
        {
            uint v = (uint)value;
            while (v >= 0x80)
            {
                w.Write((byte)(v | 0x80));
                v >>= 7;
            }
            w.Write((byte)v);
        }

        public static void Write(BinaryWriter w, float[] values)
        {
            foreach (var v in values)
                w.Write(v);
        }
    }
}
