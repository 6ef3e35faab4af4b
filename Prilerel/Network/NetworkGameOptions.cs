/*
 * Carries the settings for hosting a networked game: the host avatar, world name, privacy and
 * difficulty codes, and the join and migration switches.
 */
namespace Prilerel.Network {
    public class NetworkGameOptions {
        public GameObjects.WorldAvatar Host { get; set; }
        
        public string WorldName { get; set; }
        public int PrivacySettings { get; set; }
        public int Difficulty { get; set; }
        public bool AllowHostMigrations { get; set; }
        public bool AllowJoinsInProgress { get; set; }
    
    
    }
}
