using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace Prilerel.Network.XNA
{
    public class NetworkGamer_XNA : PrilerelNetworkGamer
    {
        public Gamer XNAGamer { get; protected set; }

        public override string Gamertag { get { return XNAGamer.Gamertag; } }
        
        public override string DisplayName { get { return XNAGamer.DisplayName; } }

        public override object Tag
        {
            get
            {
                return XNAGamer.Tag;
            }
            set
            {
                XNAGamer.Tag = value;
            }
        }

        /// <summary>
        /// Gamers that are not network gamers, such as a local signed-in gamer, report 0.
        /// </summary>
        public override float RoundTripTime
        {
            get
            {
                var g = XNAGamer as NetworkGamer;

                return ( g == null ) ? 0 : (float)g.RoundtripTime.TotalMilliseconds;
            }
        }

        /// <summary>
        /// A local signed-in gamer is always marked host, and NetworkID is left unset. Without a
        /// uniqueID the gamer is a host, whose id is always 0 (HostIO.GetUniqueId).
        /// </summary>
        public NetworkGamer_XNA( SignedInGamer gamer, int uniqueID = 0 )
            : this( (Gamer)gamer, uniqueID )
        {
            IsHost = true;
        }

        /// <summary>
        /// Host flag and NetworkID are taken from the session gamer. Without a uniqueId the gamer
        /// is the session's host, whose id is always 0.
        /// </summary>
        public NetworkGamer_XNA( NetworkGamer gamer, int uniqueId = 0 )
            : this( (Gamer)gamer, uniqueId )
        {
            IsHost = gamer.IsHost;
            NetworkID = gamer.Id;
        }

        public NetworkGamer_XNA( Gamer gamer, int uniqueID )
        {
            XNAGamer = gamer;
            UniqueID = uniqueID;
        }
    }
}
