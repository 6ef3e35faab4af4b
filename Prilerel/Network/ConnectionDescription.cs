/*
 * One connection entry stored entirely as XML attributes of its element; addresses stay plain
 * strings and are not parsed or checked here.
 */
namespace Prilerel.Network
{
    using System.Xml.Serialization;

    public class ConnectionDescription
    {
        [XmlAttribute("gamertag")]
        public string GamerTag { get; set; }

        [XmlAttribute("ip")]
        public string IP { get; set; }

        [XmlAttribute("port")]
        public int Port { get; set; }

        [XmlAttribute("isLocal")]
        public bool IsLocal { get; set; }

        [XmlAttribute("publicIp")]
        public string PublicIP { get; set; }
    }
}
