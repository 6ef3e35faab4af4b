/*
 * Keeps the catalogue of playable maps, split into multiplayer and single-player lists, and
 * handles loading and saving their files. LoadMapDefinitions reads the active map list and then
 * each listed MapSetup, from the content folder or, in creative mode, from the editing folder.
 * GetNextMap, GetMap and GetSinglePlayerMaps serve from those lists afterwards, so they rely on it
 * having run. LoadMap computes arena origin offsets and reads the map's VLockChangeLog, and Save
 * writes a new numbered version of a map in creative mode. All state is static and shared across
 * callers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;
using Prilerel;
using Prilerel.Primitive;
using Prilerel.World;
using Prilerel.Network;
using Prilerel.IO;
using Prilerel.Maps;
using XenoSquad.GameObjects.Mobs;

namespace XenoSquad
{
    public class XenoSquadMaps
    {
        public const string _contentPath = @".\Content\Maps";
        public const string _editPath = @"c:\ObveMex\Maps";

        #region Properties

        /// <summary>
        /// Filled by LoadMapDefinitions from ActiveMaps.xml. In creative mode it still lists every
        /// entry, though only the one named by EditMapName is loaded.
        /// </summary>
        public static List<ActiveMap> ActiveMapSettings;

        /// <summary>
        /// EditMapName and EditMapVersion select which map and version folder creative-mode loading
        /// reads, so they need values before LoadMapDefinitions or LoadMap runs.
        /// </summary>
        public static string EditMapName { get; set; }

        public static int EditMapVersion { get; set; }

        #endregion

        public class ActiveMap
        {
            public string Name { get; set; }

            public int ID { get; set; }

            public int Version { get; set; }
        }

        private static bool _initialized = false;

        /// <summary>
        /// Extra types passed to the XML serializer so MapSetup files containing
        /// MarineMobDefinitionTemplate entries can be read and written.
        /// </summary>
        protected static Type[] XenoSquadTypes = new Type[] { typeof(MarineMobDefinitionTemplate) };

        private static readonly List<MapSetup> _maps = new List<MapSetup>(10);
        private static readonly List<MapSetup> _spMaps = new List<MapSetup>(5);

        private static int _currentMapIndex = 0;
        private static int _currentSPMapIndex = 0;


        public static void Initialize()
        {
            if (_initialized)
                return;

            // Load the Map Xml to determine WHAT maps are active on a server
            LoadMapDefinitions();
        }


        public static void LoadMapDefinitions()
        {
            Stream stream = null;
            string path = string.Empty;
            if (GlobalHelpers.IsCreativeMode)
            {
                // creative mode loads the map list from the edit folder
                path = string.Format(@"{0}\ActiveMaps.xml", _editPath);
                stream = File.Open(path, FileMode.Open);
            }
            else
            {
                // Normal game mode, load maps from ActiveMaps.xml file
                path = string.Format(@"{0}\ActiveMaps.xml", _contentPath);
                stream = TitleContainer.OpenStream(path);
            }

            ActiveMapSettings = Serialize.DeserializeXMLStream(stream, typeof(List<ActiveMap>)) as List<ActiveMap>;
            stream = null;

            _maps.Clear();
            _spMaps.Clear();

            // In creative mode every entry except the one named EditMapName is skipped. The kept
            // entry is read from the EditMapName/EditMapVersion folder rather than from its own
            // name.
            foreach (ActiveMap map in ActiveMapSettings)
            {
                if (GlobalHelpers.IsCreativeMode && map.Name != EditMapName)
                    continue;

                string mapPath = string.Empty;
                // Any failure opening or parsing one map is swallowed, so that map is left out and
                // the rest still load. The finally block closes the per-map stream either way.
                try
                {
                    if (GlobalHelpers.IsCreativeMode)
                    {
                        mapPath = string.Format(@"{0}\{1}\{2}\MapSetup.xml", _editPath, EditMapName, EditMapVersion);
                        stream = File.Open(mapPath, FileMode.Open);
                    }
                    else
                    {
                        mapPath = string.Format(@"{0}\{1}\MapSetup.xml", _contentPath, map.Name);
                        stream = TitleContainer.OpenStream(mapPath);
                    }
                    MapSetup currentMap = Serialize.DeserializeXMLStream(stream, typeof(MapSetup), XenoSquadTypes) as MapSetup;
                    AddMap(currentMap);
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Close();
                        stream.Dispose();
                    }
                }
            }

            _initialized = true;

            // Random.Next(count) picks a start in [0, count) and returns 0 for an empty list.
            // GetNextMap advances before reading, so the first map it serves is the one after this
            // start.
            _currentMapIndex = GlobalHelpers.GlobalRandom.Next(_maps.Count);
            _currentSPMapIndex = GlobalHelpers.GlobalRandom.Next(_spMaps.Count);
        }


        private static void AddMap(MapSetup map)
        {
            // Each map goes into exactly one list according to its SinglePlayer flag, and only the
            // multiplayer list feeds GetNextMap.
            if (map.SinglePlayer)
            {
                _spMaps.Add(map);
            }
            else
            {
                _maps.Add(map);
            }
        }


        public static MapSetup[] GetSinglePlayerMaps()
        {
            // Returns a copy of the list, so callers can't reorder or change the shared list,
            // though the MapSetup objects in it are shared.
            return _spMaps.ToArray();
        }


        public static MapInfo GetNextMap()
        {
            // Cycles through multiplayer maps in list order: with three maps and index 2, the next
            // index is 0.
            _currentMapIndex = (_currentMapIndex + 1) % _maps.Count;
            MapSetup mapSetup = _maps[_currentMapIndex];
            // The victory condition is chosen uniformly from the map's list, and the resulting
            // MapInfo carries only the id, the name and that index.
            int vcIndex = GlobalHelpers.GlobalRandom.Next(mapSetup.VictoryConditions.Count);
            MapInfo mapInfo = new MapInfo()
            {
                MapId = mapSetup.Id,
                Name = mapSetup.Name,
                VictoryConditionsIndex = vcIndex
            };
            return mapInfo;
        }


        public static MapSetup GetMap(int mapID, int victoryConditionsIndex)
        {
            // Multiplayer maps are searched before single-player ones, so an id present in both
            // returns the multiplayer setup. Returns null when neither list has the id.
            foreach (var map in _maps)
            {
                if (map.Id == mapID)
                {
                    // The index is stored on the shared MapSetup instance, so every later holder
                    // of that object sees it.
                    map.ActiveVictoryIndex = victoryConditionsIndex;
                    return map;
                }
            }
            foreach (var map in _spMaps)
            {
                if (map.Id == mapID)
                {
                    map.ActiveVictoryIndex = victoryConditionsIndex;
                    return map;
                }
            }
            return null;
        }

        public static bool LoadMap(MapSetup mapSetup)
        {
            if (mapSetup.ComputeOffsets)
            {
                int xRo = 0, yRo = 0, zRo = 0;
                // Only the three arena biomes get offsets; any other biome leaves the origin
                // offsets as they were.
                switch (mapSetup.BiomeType)
                {
                    case (int)Terrain.XM_TerrainSystem.TerrainBiomes.Arena_Crater:
                        {
                            Terrain.XM_TerrainSystem.Arena_01.Arena_Crater.CenterSeed(mapSetup.Seed, out xRo, out zRo, mapSetup.CraterFrequency);
                            // CenterSeed gives x and z from the seed. 256 is subtracted from each
                            // and y is forced to 0, so a result of (300, 200) becomes offsets (44,
                            // 0, -56).
                            xRo -= 256; zRo -= 256; yRo = 0;
                            mapSetup.OriginXOffset = xRo;
                            mapSetup.OriginYOffset = yRo;
                            mapSetup.OriginZOffset = zRo;
                        }
                        break;
                    case (int)Terrain.XM_TerrainSystem.TerrainBiomes.Arena_Pillars:
                        {
                            Terrain.XM_TerrainSystem.Arena_01.Arena_Pillars.CenterSeed(mapSetup.Seed, out xRo, out zRo);
                            xRo -= 256; zRo -= 256; yRo = 0;
                            mapSetup.OriginXOffset = xRo;
                            mapSetup.OriginYOffset = yRo;
                            mapSetup.OriginZOffset = zRo;
                        }
                        break;
                    case (int)Terrain.XM_TerrainSystem.TerrainBiomes.Arena_Tunnels:
                        {
                            Terrain.XM_TerrainSystem.Arena_01.Arena_Tunnels.CenterSeed(mapSetup.Seed, out xRo, out zRo);
                            xRo -= 256; zRo -= 256; yRo = 0;
                            mapSetup.OriginXOffset = xRo;
                            mapSetup.OriginYOffset = yRo;
                            mapSetup.OriginZOffset = zRo;
                        }
                        break;
                    default:
                        break;
                }
            }

            // Load Vlock Changes
            Stream stream = null;
            try
            {
                string path = string.Empty;
                // In creative mode a missing or unopenable log is not an error: stream stays null,
                // nothing is deserialized and the load still reports success.
                if (GlobalHelpers.IsCreativeMode)
                {
                    path = string.Format(@"{0}\{1}\{2}\VLockChangeLog.log", _editPath, mapSetup.Name, EditMapVersion);
                    try
                    {
                        stream = File.Open(path, FileMode.Open);
                    }
                    catch(Exception)
                    {
                        stream = null;
                    }
                }
                else
                {
                    path = string.Format(@"{0}\{1}\VLockChangeLog.log", _contentPath, mapSetup.Name);
                    // In normal mode a failure to open the log reaches the outer catch, which logs
                    // it and returns false.
                    stream = TitleContainer.OpenStream(path);
                }

                if (stream != null)
                {
                    // The log is read with the network byte order as reference, swapping bytes
                    // when the local machine's order differs.
                    bool swapBytes = NetworkMessage.EndianNess != GlobalHelpers.LittleEndian;
                    // The whole file is read into one buffer sized to the stream length before the
                    // log is deserialized.
                    DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer(new byte[stream.Length]);
                    buffer.ReadFromStream(stream, (int)stream.Length);
                    VLockChangeLog.DeserializeLog(buffer, swapBytes);
                    stream = null;
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.Log(e);
                return false;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                }
            }
        }


        public static bool Save(MapSetup mapSetup)
        {
            // Outside creative mode, saving is refused with false before anything is touched.
            if (!GlobalHelpers.IsCreativeMode)
                return false;

            // A single-player map with no mob definitions gets one default stationary, non-passive
            // marine at (256, 120, 256), so it is written with at least one mob definition.
            if (GlobalHelpers.IsSinglePlayerMode && mapSetup.MobDefinitions == null)
            {
                mapSetup.MobDefinitions = new MobMapDefinition();
                mapSetup.MobDefinitions.MobList = new List<MobDefinitionTemplate>();

                MarineMobDefinitionTemplate marineMobDefinitionTemplate = new MarineMobDefinitionTemplate()
                {
                    ActivationDist_Y_Down = -5f,
                    ActivationDist_Y_Up = 5f,
                    ActivationRadius_XZ = 50f,
                    AttackRange = 50f,
                    AttackSpeed = 0.5f,
                    BulletId = 0,
                    IsMobile = false,
                    IsPassive = false,
                    RunSpeed = 3f,
                    StationPoint = new Vector3i(256, 120, 256),
                    TeamId = 0,
                    WalkSpeed = 1f,
                    WeaponId = 0
                };
                mapSetup.MobDefinitions.MobList.Add(marineMobDefinitionTemplate);
            }

            FileStream metaFileStream = null;
            FileStream vlockFileStream = null;
            try
            {
                // Create Data Directory
                string dir = string.Format(@"{0}\{1}", _editPath, mapSetup.Name);
                // Versions are subfolders named by number. The new version is the highest existing
                // one plus one, or 1 when none exist, so folders 1 and 3 give version 4. A
                // subfolder whose last path segment isn't an integer makes Convert.ToInt32 throw,
                // which is caught and logged, and Save returns false.
                string[] dirs = Directory.Exists(dir) ? Directory.GetDirectories(dir) : new string[0];
                int version = 0;
                if (dirs.Length == 0)
                {
                    // create map directory only if it doesn't exist
                    if (!Directory.Exists(dir))
                        Directory.CreateDirectory(dir);
                }
                else
                {
                    // only check for version if it already exists
                    foreach (string s in dirs)
                    {
                        string[] splits = s.Split('\\');
                        version = Math.Max(version, Convert.ToInt32(splits[splits.Length - 1]));
                    }
                }
                version += 1;

                // The new version number is written into the MapSetup before it is serialized, so
                // the saved XML records its own version.
                mapSetup.Version = version;

                // create version directory
                string versionDir = string.Format(@"{0}\{1}\{2}", _editPath, mapSetup.Name, version);
                Directory.CreateDirectory(versionDir);

                // Create MapSetup.xml
                string metaSavePath = string.Format(@"{0}\{1}\{2}\MapSetup.xml", _editPath, mapSetup.Name, version);
                metaFileStream = File.Create(metaSavePath);
                Serialize.SerializeXMLStream(metaFileStream, mapSetup, XenoSquadTypes);
                metaFileStream = null;

                // Create VLockChangeLog.log
                string vlockSavePath = string.Format(@"{0}\{1}\{2}\VLockChangeLog.log", _editPath, mapSetup.Name, version);
                // The change log snapshot is written to the same version folder as MapSetup.xml,
                // so each version pairs a setup with its log.
                DynamicCustomBinaryBuffer buffer = VLockChangeLog.SerializeLog();
                vlockFileStream = File.Create(vlockSavePath);
                buffer.WriteToStream(vlockFileStream, 0);

                return true;
            }
            catch (Exception e)
            {
                Logger.Log(e);
                return false;
            }
            finally
            {
                    if (metaFileStream != null)
                    {
                        metaFileStream.Flush();
                        metaFileStream.Close();
                        metaFileStream.Dispose();
                    }
                    if (vlockFileStream != null)
                    {
                        vlockFileStream.Flush();
                        vlockFileStream.Close();
                        vlockFileStream.Dispose();
                    }
            }
        }
    }
}
