// Content generator: writes the placeholder content the game loads but that cannot be built on
// this machine, and the content builder's list Content/Content.mgcb.
//   dotnet run --project stubs/ContentGenerator -- Content
// writes, under the given content folder: blank PNG textures (Textures.cs), effects (Effects.cs)
// and models (Models.cs) as .xnb, silent XACT audio (Xact.cs), an empty change log beside each
// map's MapSetup.xml, and Content.mgcb, which builds the fonts, PNGs and XML data and copies the
// rest. The hand-written data (XML, .spritefont) is not touched.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ContentGenerator
{
    static class Program
    {
        static int Main(string[] args)
        {
            string content = Path.GetFullPath(args.Length > 0 ? args[0] : "Content");
            if (!Directory.Exists(content))
            {
                Console.Error.WriteLine("no content folder: " + content);
                return 1;
            }
            Textures.WriteAll(content);
            Effects.WriteAll(content);
            Models.WriteAll(content);
            Xact.WriteAll(content);
            WriteChangeLogs(content);
            WriteMgcb(content);
            Console.WriteLine("content written to " + content);
            return 0;
        }

        /// <summary>
        /// XenoSquadMaps.LoadMap reads Maps/NAME/VLockChangeLog.log for every map: an empty log
        /// is the magic number (not checked) and a vlock count of 0.
        /// </summary>
        static void WriteChangeLogs(string content)
        {
            string maps = Path.Combine(content, "Maps");
            if (!Directory.Exists(maps)) return;
            foreach (var dir in Directory.GetDirectories(maps))
                if (File.Exists(Path.Combine(dir, "MapSetup.xml")))
                    using (var w = new BinaryWriter(File.Create(Path.Combine(dir, "VLockChangeLog.log"))))
                    {
                        w.Write(2077032451);
                        w.Write(0);
                    }
        }

        /// <summary>XML content built with the Prilerel.Content library's types (IntermediateXml).</summary>
        static readonly string[] XmlContent =
        {
            "VoxelTypes.xml", "Items.xml", "ComingSoon-xbox.xml", "WhatsNew-xbox.xml", "BugFixes-xbox.xml", "CREDITS.xml",
        };

        static readonly string[] Fonts = { "gamefont-tn", "gamefont-sm", "gamefont-md", "gamefont-lg" };

        static void WriteMgcb(string content)
        {
            var sb = new StringBuilder();
            sb.Append("# Written by stubs/ContentGenerator (see its Program.cs); the 002 library (Prilerel.Content.dll)\n");
            sb.Append("# comes in as /reference from XenoSquad.csproj.\n\n");
            sb.Append("#----------------------------- Global Properties ----------------------------#\n\n");
            sb.Append("/outputDir:bin/$(Platform)\n/intermediateDir:obj/$(Platform)\n/platform:DesktopGL\n/config:\n/profile:HiDef\n/compress:False\n\n");
            sb.Append("#---------------------------------- Content ---------------------------------#\n\n");
            foreach (var f in Fonts)
                sb.Append($"#begin Fonts/{f}.spritefont\n/importer:FontDescriptionImporter\n/processor:FontDescriptionProcessor\n/processorParam:TextureFormat=Color\n/build:Fonts/{f}.spritefont\n\n");
            foreach (var x in XmlContent)
                sb.Append($"#begin {x}\n/importer:XmlImporter\n/processor:PassThroughProcessor\n/build:{x}\n\n");
            foreach (var t in Textures.All())
                sb.Append($"#begin {t.Name}.png\n/importer:TextureImporter\n/processor:TextureProcessor\n/processorParam:TextureFormat=Color\n/build:{t.Name}.png\n\n");

            // copied as they are: data read through TitleContainer, generated .xnb and audio
            var copies = new List<string> { "XSItems.xml", "XSJoin.xml", "WorldTextures/TS_ColNormSpec_Un_62.xml", "Maps/ActiveMaps.xml" };
            string maps = Path.Combine(content, "Maps");
            if (Directory.Exists(maps))
                foreach (var dir in Directory.GetDirectories(maps).OrderBy(d => d, StringComparer.Ordinal))
                    foreach (var f in new[] { "MapSetup.xml", "VLockChangeLog.log" })
                        if (File.Exists(Path.Combine(dir, f)))
                            copies.Add("Maps/" + Path.GetFileName(dir) + "/" + f);
            copies.AddRange(Effects.All().Select(e => e.Path + ".xnb"));
            copies.AddRange(Models.All().Select(m => m.Path + ".xnb"));
            copies.AddRange(new[] { "Audio/XenoSquad.xgs", "Audio/Wave Bank.xwb", "Audio/Music Bank.xwb", "Audio/Sound Bank.xsb" });
            foreach (var c in copies)
                sb.Append($"#begin {c}\n/copy:{c}\n\n");
            File.WriteAllText(Path.Combine(content, "Content.mgcb"), sb.ToString());
        }
    }
}
