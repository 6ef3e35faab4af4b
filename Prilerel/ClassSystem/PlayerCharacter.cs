using System;
using System.IO;

using Prilerel.IO;
using Prilerel.ClassSystem.SkillSystem;

namespace Prilerel.ClassSystem
{
    /// <summary>
    /// Represents a player's character on XBox360 or a player's profile on WP7.
    /// A character has skills it their class has them and it has upgrades
    /// that are built into the class.
    /// </summary>
    public abstract class PlayerCharacter
    {
        public const int CHARACTER_VERSION = 1;

        /// <summary>
        /// Checks whether this player character is valid for loading in and
        /// opening up the garage.
        /// </summary>
        public abstract bool IsValid { get; }

        public int Version { get; private set; }
        public string Name { get; protected set; }
        public byte Class { get; protected set; }
        public int Level { get; protected set; }
        public long Experience { get; protected set; }

        /// <summary>
        /// Subclasses must set this before Initialize or Save, since it sizes the skill array and
        /// sets how many skills get written.
        /// </summary>
        protected int SkillCount { get; set; }

        /// <summary>
        /// Contains all the skills for this character.
        /// </summary>
        public Skill[] CharacterSkills { get; set; }

        public string _filename;

        #region Constructor

        protected PlayerCharacter() { }

        #endregion

        #region Virtual/Abstract Methods

        /// <summary>
        /// Skills are always created fresh at rank and XP defaults, whatever the setup holds.
        /// </summary>
        public virtual void Initialize(CharacterSetup setup)
        {
            Name = setup.Name;
            Class = setup.Class;
            Level = setup.Level;
            Experience = setup.Experience;
            CharacterSkills = new Skill[SkillCount];

            for (int i = 0; i < SkillCount; i++)
                CharacterSkills[i] = new Skill(i);
        }

        public virtual void AdjustExperience(int amount)
        {
            Experience += amount;
            // Level is always worked out again from the total experience and never kept
            // separately.
            Level = Helpers.ExperienceHelper.GetPlayerLevel(Experience);
        }

        #endregion

        #region Loading

        public void Load(string filename)
        {
            // Remembered even when the file is missing, so a later Save creates it under this
            // name.
            _filename = filename;

            try
            {
                if (FileExists(filename))
                {
                    using (Stream stream = StorageContainerIO.SCIO.SC.OpenFile(filename, FileMode.Open))
                    using (BinaryReader reader = new BinaryReader(stream))
                    {
                        // We first write out which version of data layout / file format this is for future versions to be compatible
                        Version = reader.ReadInt32();

                        // The fields are read in exactly the order Save writes them. Level is
                        // stored as a 16-bit value.
                        Class = reader.ReadByte();
                        Level = reader.ReadInt16();
                        Experience = reader.ReadInt64();

                        // The subclass data sits between the fixed header and the skills, so
                        // subclass Load and Save must match each other.
                        Load(reader);
                        LoadSkills(reader);

                        // The name comes last, with a one-byte character count in front of it.
                        byte length = reader.ReadByte();
                        char[] name = new char[length];
                        reader.Read(name, 0, length);
                        Name = new string(name);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
        }

        protected virtual void Load(BinaryReader reader) { }

        private void LoadSkills(BinaryReader reader)
        {
            // The count comes from the file, not from SkillCount, so an older save can bring back
            // a different number of skills.
            int length = reader.ReadInt32();
            CharacterSkills = new Skill[Math.Max(length, SkillCount)];
            for (int i = 0; i < length; i++)
            {
                CharacterSkills[i] = new Skill(i, reader.ReadInt32(), reader.ReadInt32());
            }
            for (int i = length; i < SkillCount; i++)
                CharacterSkills[i] = new Skill(i);
        }

        #endregion

        #region Saving
        public void Save()
        {
            string filename = _filename;
            // Nothing is written for an invalid character or one that was never given a filename
            // through Load.
            if (IsValid == false || filename == null)
                return;

            try
            {
                using (Stream stream = StorageContainerIO.SCIO.CreateFile(filename))
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    // We first write out which version of data layout / file format this is for future versions to be compatible
                    writer.Write(CHARACTER_VERSION);

                    writer.Write(Class);
                    writer.Write((short)Level);
                    writer.Write(Experience);

                    Save(writer);
                    SaveSkills(writer);

                    // The length fits in one byte, so names must stay under 256 characters to read
                    // back whole.
                    writer.Write((byte)Name.Length);
                    writer.Write(Name.ToCharArray());
                }
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
        }

        public virtual void Delete()
        {
            if (FileExists(_filename))
                StorageContainerIO.SCIO.DeleteFile(_filename);
        }

        protected virtual void Save(BinaryWriter writer) { }

        private void SaveSkills(BinaryWriter writer)
        {
            // CharacterSkills must hold at least SkillCount entries, or the loop goes out of
            // range.
            writer.Write(SkillCount);
            for (int i = 0; i < SkillCount; i++)
            {
                writer.Write(CharacterSkills[i].Rank);
                writer.Write(CharacterSkills[i].XP);
            }
        }

        #endregion

        #region Helpers
        /// <summary>
        /// Checks to see if the file exists in the accessible storage container
        /// </summary>
        /// <param name="filename">The name and possible path pointing to a data file</param>
        /// <returns>True if the file exists, false otherwise</returns>
        private bool FileExists(string filename)
        {
            return StorageContainerIO.SCIO.CheckFileExists(filename);
        }
        #endregion
    }
}
