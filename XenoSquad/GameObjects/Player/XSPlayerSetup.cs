using XenoSquad.ClassSystem;
using Prilerel.ClassSystem;

namespace XenoSquad.GameObjects.Player {
    /// <summary>
    /// Most of the player setting are hardcoded
    /// This can be a temparory solution until we can use this for general production
    /// </summary>
    public class XSPlayerSetup : Prilerel.GameObjects.PlayerSetup {
        public override PlayerCharacter CurrentSettings {
            get {
                // With no profile there are no current settings, so callers must handle null.
                if (Profile == null)
                    return null;

                return Profile.CurrentProfile();
            }
        }

        public XSProfileData Profile { get; set; }

        public float MaxBattery { get; set; }

        public XSPlayerSetup() {
            // Every new setup starts with a battery limit of 200.
            MaxBattery = 200;
        }
    }
}
