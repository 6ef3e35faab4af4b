/*
 * Holds the client's connection list for XML storage under a "connections" root, with one local
 * "connection" element and a "remote" array of "connection" elements. It overrides two GlobalIO
 * members: Filename names the store, and Deserialize copies a loaded instance's entries onto this
 * one.
 */
namespace Prilerel.Network
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlRoot("connections")]
    public class ClientConnectionsIO : GlobalIO
    {
        public ClientConnectionsIO()
        {
            IgnoreCompression = true;
            RemoteConnections = new List<ConnectionDescription>();
        }

        protected override string Filename
        {
            get
            {
                return "ClientConnections";
            }
        }

        [XmlElement("connection")]
        public ConnectionDescription LocalConnection { get; set; }

        [XmlArrayItem("connection")]
        [XmlArray("remote")]
        public List<ConnectionDescription> RemoteConnections { get; set; }

        protected override void Deserialize(object deserialized)
        {
            // The as-cast gives null for any other type, so the argument must be a
            // ClientConnectionsIO.
            var result = deserialized as ClientConnectionsIO;
            LocalConnection = result.LocalConnection;
            RemoteConnections = result.RemoteConnections;
        }
    }
}
