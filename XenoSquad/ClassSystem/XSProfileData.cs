/*
 * Holds a player's account-level data. This covers a main profile file with the selected slot,
 * total play hours and invite count, plus five character slots stored in files named after the
 * gamer tag and slot index. Load reads the main file first and then each slot, summing experience
 * and counting valid characters, while Save writes the main file and then every slot. AddGameTime
 * and AddInvite persist the main file at once. Delete keeps the slot list at its fixed size by
 * putting a blank character in the removed slot.
 */
using System;
using System.IO;
using System.Linq;
using Prilerel.ClassSystem;
using Prilerel.IO;

namespace XenoSquad.ClassSystem
{
    public class XSProfileData : ProfileData<XSPlayerCharacter>
    {

        public int ValidProfiles { get; private set; }
        public double TotalGameHours { get; private set; }
        public int TotalInvites { get; private set; }

        
        
        public override void Load(string gamerTag)
        {
            GamerName = gamerTag;
            
            int validCount = 0;
            long totalXp = 0;

            // The main file is read through the LoadMainProfile callback, whose field order has to
            // match SaveMainProfile(BinaryWriter).
            StorageContainerIO.LoadFile(LoadMainProfile, gamerTag);
            // Loads five slots, "<gamerTag>_0" to "<gamerTag>_4". Invalid characters are still
            // added, so list positions match slot numbers.
            for (int i = 0; i < 5; i++)
            {
                var profile = new XSPlayerCharacter();
                profile.Load(String.Format("{0}_{1}", GamerName, i));
                totalXp += profile.Experience;
                Profiles.Add(profile);

                if (profile.IsValid)
                {
                    validCount++;
                }
            }
            ValidProfiles = validCount;
            TotalExperience = totalXp;
        }

        public void UpdateValidCount()
        {
            // Recomputes ValidProfiles from the current slots instead of adjusting the stored
            // count.
            int validCount = 0;

            foreach (XSPlayerCharacter xsPlayerCharacter in this.Profiles)
            {
                if (xsPlayerCharacter.IsValid)
                {
                    validCount++;
                }
            }
            ValidProfiles = validCount;
        }

        /// <summary>
        /// Makes a call to save all player profiles
        /// </summary>
        public override void Save()
        {
            SaveMainProfile();

            foreach (XSPlayerCharacter player in Profiles)
            {
                player.Save();
            }
        }

        public bool IsValid
        {
            get 
            {
                // True when at least one slot holds a valid character, and false for an empty
                // list.
                return Profiles.Any(x => x.IsValid);
            }
        }


        
        public void Delete(XSPlayerCharacter profile)
        {
            // Matches the slot with ==, deletes that character's data and puts a blank character
            // with the same slot file name back in place, so later saves of that slot use the same
            // file.
            for (int i = 0; i < Profiles.Count; i++)
            {
                XSPlayerCharacter player = Profiles[i];
                if (player == profile)
                {
                    player.Delete();
                    Profiles[i] = new XSPlayerCharacter();
                    Profiles[i]._filename = String.Format("{0}_{1}", GamerName, i);
                    // The count is decremented with a floor of 0 rather than recounted.
                    // ValidateIndex then moves the selection off the deleted slot if needed.
                    ValidProfiles = Math.Max(0, ValidProfiles - 1);
                    ValidateIndex();
                    break;
                }
            }
        }
        
        /// <summary>
        /// Makes sure that the selected profile is valid.
        /// </summary>
        public void ValidateIndex()
        {
            // If the selected slot is invalid, the first valid slot is selected. With no valid
            // slots, SelectedProfile stays as it was, and it has to be a valid index into
            // Profiles.
            if (!Profiles[SelectedProfile].IsValid)
            {
                for (int i = 0; i < Profiles.Count; i++)
                {
                    if (Profiles[i].IsValid)
                    {
                        SelectedProfile = i;
                        break;
                    }
                }
            }
        }

        public void AddGameTime(double timeSeconds)
        {
            // Converts seconds to hours, so 5400 s adds 1.5.
            TotalGameHours += timeSeconds / (60 * 60);
            SaveMainProfile();
        }
        public void AddInvite(int invites)
        {
            TotalInvites += invites;
            SaveMainProfile();
        }


        /// <summary>
        /// Reads in the order SaveMainProfile(BinaryWriter) writes: version, selected slot, hours,
        /// then invites.
        /// </summary>
        private void LoadMainProfile(BinaryReader reader)
        {
            Version = reader.ReadInt32();
            SelectedProfile = reader.ReadInt32();

            TotalGameHours = reader.ReadDouble();
            TotalInvites = reader.ReadInt32();
        }

        private void SaveMainProfile()
        {
            StorageContainerIO.SaveFile(SaveMainProfile, base.GamerName);
        }

        private void SaveMainProfile(BinaryWriter writer)
        {
            // The version is written as a constant 1, whatever value Version was loaded with.
            writer.Write(1);
            writer.Write(SelectedProfile);

            writer.Write(TotalGameHours);
            writer.Write(TotalInvites);
        }






    }
}
