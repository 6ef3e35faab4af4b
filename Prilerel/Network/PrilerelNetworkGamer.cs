/*
 * Holds the identity and role flags of one session participant. Most members are virtual, so
 * subclasses can supply their own values; the base reports not a bot and a round-trip time of
 * zero.
 */
namespace Prilerel.Network
{
    public class PrilerelNetworkGamer
    {
        public virtual bool IsBot
        {
            get { return false; }
        }

        public virtual bool IsMob { get; protected set; }
        public virtual bool IsHost { get; protected set; }
        public virtual string Gamertag { get; protected set; }
        public virtual string DisplayName { get; protected set; }
        public virtual object Tag { get; set; }
        public virtual int UniqueID { get; protected set; }
        public virtual float RoundTripTime { get { return 0; } }
        /// <summary>
        /// Neither constructor sets NetworkID, so it stays 0 unless a subclass assigns it.
        /// </summary>
        public byte NetworkID { get; protected set; }

        /// <summary>
        /// Starts true, so a gamer built with the parameterless constructor counts as valid until
        /// told otherwise.
        /// </summary>
        private bool _isValid = true;
        public bool IsValid { get { return this._isValid; } set { this._isValid = value; } }

        public PrilerelNetworkGamer() { }

        public PrilerelNetworkGamer(string displayName, string gamerTag, int uniqueID, bool isHost, bool isValid, bool isMob)
        {
            this.DisplayName = displayName;
            this.Gamertag = gamerTag;
            this.UniqueID = uniqueID;
            this.IsHost = isHost;
            this.IsValid = isValid;
            this.IsMob = isMob;
        }
    }
}
