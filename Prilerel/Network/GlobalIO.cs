/*
 * Provides an existence check for stored settings files and the observer-mode settings built on
 * it. ObserverModeIO keeps one shared instance that its static constructor creates and loads. The
 * static helpers then read and edit its list of gamer tags that opted out of observing.
 */
using System;
using Prilerel.IO;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Prilerel.Network
{
    /// <summary>
    /// Adds a storage-existence check to BaseIO for settings that are shared rather than kept per
    /// player.
    /// </summary>
    public abstract class GlobalIO : BaseIO
    {
        public bool Exists()
        {
            var exists = false;
            try
            {
                // The file name is derived with an empty string argument, so the check targets the
                // single shared file.
                var fileName = GetFilename(string.Empty);
                exists = StorageContainerIO.SCIO.CheckFileExists(fileName);
            }
            catch(Exception ex)
            {
                // Any failure while resolving or checking the file is logged and reported as "does
                // not exist".
                Logger.Log(ex);
            }
            return exists;
        }
    }

    [XmlRoot("observers")]
    public class ObserverModeIO : GlobalIO
    {
        /// <summary>
        /// Shared instance used by the static helpers; it is filled when the class is first
        /// touched.
        /// </summary>
        public static readonly ObserverModeIO ObserverIO;
        protected override String Filename 
        {
            get { return "ObserverInfo"; }
        }
        [XmlArray("observer"), XmlArrayItem("gamer")]
        public List<string> NonObservers { get; set; }

        /// <summary>
        /// Runs once before the first use of ObserverIO, so GetObserverMode and Update always see
        /// loaded data.
        /// </summary>
        static ObserverModeIO()
        {
            ObserverIO = new ObserverModeIO();
            ObserverIO.Load();
        }

        public ObserverModeIO()
        {
            NonObservers = new List<string>();
            // The observer file is stored without compression.
            IgnoreCompression = true;
        }

        /// <summary>
        /// Copies only the list from the freshly deserialized instance into this one, so the shared
        /// instance keeps its identity.
        /// </summary>
        protected override void Deserialize(object deserialized)
        {
            var loaded = deserialized as ObserverModeIO;
            NonObservers = loaded.NonObservers;
        }

        /// <summary>
        /// A tag found in the list yields PermanentOff; any other tag, including one never seen,
        /// yields On.
        /// </summary>
        public static ObserverMode GetObserverMode(String gamerTag)
        {
            if(!ObserverIO.NonObservers.Contains(gamerTag))
                return ObserverMode.On;
            return ObserverMode.PermanentOff;
        }

        /// <summary>
        /// Updates the value if it changed.
        /// </summary>
        /// <param name="gamerTag">The gamer whose setting is updated.</param>
        /// <param name="mode">The new observer mode.</param>
        /// <returns>True if the stored value changed.</returns>
        public static bool Update(string gamerTag, ObserverMode mode)
        {
            var list = ObserverIO.NonObservers;
            var changed = false;
            // PermanentOff adds the tag once; a duplicate add reports no change.
            if(mode == ObserverMode.PermanentOff)
            {
                if(!list.Contains(gamerTag))
                {
                    list.Add(gamerTag);
                    changed = true;
                }
            }
            else
            {
                // Every other mode removes the tag; List.Remove returns false when the tag was
                // absent, so unchanged entries report false. Only the in-memory list changes here,
                // and nothing in this method writes it to storage.
                changed = list.Remove(gamerTag);
            }
            return changed;
        }
    }
}
