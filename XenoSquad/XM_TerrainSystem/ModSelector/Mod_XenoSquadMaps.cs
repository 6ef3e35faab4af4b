/*
 * Loads, creates and saves editable map setups as XML under _editPath, in folders laid out as map
 * name then version number. New templates are also registered in the active map list, which is
 * rewritten to ActiveMaps.xml at the root of that path. Loading is refused outside creative mode;
 * creating and saving are not gated.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Prilerel;
using Prilerel.Maps;
using Prilerel.MiniMapBase;

namespace XenoSquad.XM_TerrainSystem.ModSelector
{
    /// <summary>
    /// In-Game Editor Capabilities
    /// </summary>
    class Mod_XenoSquadMaps : XenoSquadMaps
    {
        #region Load/Save/Generate
        /// <summary>
        /// Returns null outside creative mode, before any file access.
        /// </summary>
        public static MapSetup LoadMapForEdits( string name, int version )
        {
            if (!GlobalHelpers.IsCreativeMode)
            {
                return null;
            }

            var loadFile = string.Format( "{0}\\{1}\\{2}\\MapSetup.xml", _editPath, name, version );
            // The stream is opened here and is closed before this method returns; a missing file throws
            // instead of returning null.
            MapSetup result;
            using (var xmlData = File.Open( loadFile, FileMode.Open ))
            {
                result = Prilerel.IO.Serialize.DeserializeXMLStream( xmlData, typeof( MapSetup ), XenoSquadTypes ) as MapSetup;
            }

            return result;
        }

        /// <summary>
        /// Any exception returns false, but folders, files or the list entry written before the
        /// failure are left in place.
        /// </summary>
        public static bool GenerateNewTemplate( string name, int Id )
        {
            try
            {
                // Two spawn lists of one identical point each; PointsPerKill likewise has two
                // entries.
                var sampleSpawnPoints = new System.Collections.Generic.List<Vector3[]>();
                sampleSpawnPoints.Add( new Vector3[1] { new Vector3( 256, 120, 256 ) } );
                sampleSpawnPoints.Add( new Vector3[1] { new Vector3( 256, 120, 256 ) } );

                var defaultVictory = new VictoryCondition()
                {
                    MatchMaxTime = 600,
                    MatchPointVictoryThreshold = 1000,
                    PointsPerKill = new int[] { 10, 10 },
                    ControlPoints = new System.Collections.Generic.List<ControlPointSetup>(),
                    VoxelVictoryPoints = new System.Collections.Generic.List<VoxelPoints>()
                };

                var newMap = new MapSetup()
                {
                    Name = name,
                    Id = Id,
                    ArenaWorld = true,
                    VictoryConditions = new System.Collections.Generic.List<VictoryCondition>() { defaultVictory },
                    SpawnPoints = sampleSpawnPoints,
                    Size = MapSetup.MapSize.M,
                    Version = 1,
                    Seed = 12345,
                    ParticleEmitters = new System.Collections.Generic.List<ParticleEmitter>()
                };

                var dirPath = string.Format( "{0}\\{1}", _editPath, name );
                Directory.CreateDirectory( dirPath );

                // The template is always version 1, matching Version = 1 above and the ActiveMap
                // entry, so LoadMapForEdits finds it with version 1.
                var verPath = string.Format( "{0}\\1", dirPath );
                Directory.CreateDirectory( verPath );

                string savePath = string.Format( "{0}\\MapSetup.xml", verPath );
                Prilerel.IO.Serialize.SerializeXMLFile( savePath, newMap, XenoSquadTypes );

                // Registered before ActiveMaps.xml is rewritten, so the saved list includes the
                // new map.
                ActiveMapSettings.Add( new ActiveMap() { ID = Id, Name = name, Version = 1 } );

                var active = string.Format( "{0}\\ActiveMaps.xml", _editPath );
                Prilerel.IO.Serialize.SerializeXMLFile( active, ActiveMapSettings );

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The target folder comes from mapSetup.Name and Version, so changing either on the object
        /// saves to a different map or version folder.
        /// </summary>
        public static void SaveChanges( MapSetup mapSetup )
        {
            string savePath = string.Format( "{0}\\{1}\\{2}\\MapSetup.xml", _editPath, mapSetup.Name, mapSetup.Version );
            Prilerel.IO.Serialize.SerializeXMLFile( savePath, mapSetup, XenoSquadTypes );
        }
        #endregion Load/Save/Generate
    }
}
