using System;
using System.Collections.Generic;
namespace Prilerel.ClassSystem
{
  /// <summary>
  /// A contract for profile data.
  /// </summary>
  public abstract class ProfileData<T> where T : PlayerCharacter
  {
    /// <summary>
    /// The list of available player profiles.
    /// </summary>
    public readonly List<T> Profiles = new List<T>(10);

    // The current version number of the profile data.
    public const int PROFILE_VERSION = 1;

    /// <summary>
    /// The data version of the profile.
    /// </summary>
    public int Version { get; protected set; }

    /// <summary>
    /// The gamer name of the profile.
    /// </summary>
    public string GamerName { get; protected set; }

    /// <summary>
    /// The profile's total experience.
    /// </summary>
    public long TotalExperience { get; protected set; }

    /// <summary>
    /// The index of the currently selected profile.
    /// </summary>
    public int SelectedProfile { get; set; }

    /// <summary>
    /// Makes the specified player profile the currently selected profile.
    /// </summary>
    /// <param name="profile">The profile to be selected.</param>
    public void Select(T profile)
    {
      // Matches by reference, not Equals, so an equal but distinct object is not selected; if the
      // profile is absent, SelectedProfile stays unchanged.
      for (int i = 0; i < Profiles.Count; i++)
      {
        if ((object)Profiles[i] == (object)profile)
        {
          SelectedProfile = i;
          break;
        }
      }
    }

    /// <summary>
    /// Loads the profile data from persistent storage.
    /// </summary>
    /// <param name="gamerTag">The gamer tag of the user.</param>
    public abstract void Load(string gamerTag);

    /// <summary>
    /// Saves the profile data to persistent storage.
    /// </summary>
    public abstract void Save();

    /// <summary>
    /// Gets the currently selected profile.
    /// </summary>
    /// <returns></returns>
    public T CurrentProfile()
    {
      return CurrentProfile(false);
    }

    /// <summary>
    /// Gets the currently selected profile.  Optionally, if the current profile is not valid, then this method will
    /// select the first valid profile.  If there are no valid profiles, then it will return null.
    /// </summary>
    /// <param name="resetIfInvalid"></param>
    /// <returns></returns>
    public T CurrentProfile(bool resetIfInvalid)
    {
      // GetProfile maps an out-of-range index to 0, so this throws on an empty Profiles list
      // rather than returning null.
      T currentProfile = GetProfile(SelectedProfile);

      // If the currently selected profile is invalid (null) or is not valid, then fix this.
      if (resetIfInvalid)
      {
        // A null entry falls back to the first valid profile; if none is valid, the original
        // (possibly invalid) profile is returned and SelectedProfile is left unchanged.
        if (currentProfile == null || !currentProfile.IsValid)
        {
          for (int i = 0; i < Profiles.Count; i++)
          {
            T temp = Profiles[i];
            // A null entry in Profiles would throw here.
            if (temp.IsValid)
            {
              SelectedProfile = i;
              currentProfile = Profiles[i];
              break;
            }
          }
        }
      }

      // Return the result (possibly null).
      return currentProfile;
    }

    /// <summary>
    /// Gets a profile by index.  Does not filter by valid profiles.
    /// </summary>
    /// <param name="index">The index of the profile to retrieve.</param>
    /// <returns></returns>
    public T GetProfile(int index)
    {
      // Out-of-range indices fall back to the first profile instead of throwing, e.g. index 5 with
      // 3 profiles returns Profiles[0]; an empty list still throws.
      if (index < 0 || index >= Profiles.Count)
        index = 0;

      return Profiles[index];
    }
  }
}
