/*
 * Builds the gamer-ready network message: a NetworkMessage carrying the
 * XenoSquadScreen_GAMER_READY code and the local endianness flag, addressed to the network host.
 */
using System;
using Microsoft.Xna.Framework;

using Prilerel;
using Prilerel.GameObjects;
using Prilerel.Network;

namespace XenoSquad.Networking.NetMessages
{
    public class GamerReadyMessage
    {
        public static NetworkMessage PackMessage()
        {
            NetworkMessage message = new NetworkMessage();
            message.Code = (Byte)PrilerelNetMessages.XenoSquadScreen_GAMER_READY;
            message.BigEndian = NetworkMessage.EndianNess;

            message.Gamer_To = PrilerelNetworkHandler.NetworkHandler.Host;

            return message;
        }
    }
}
