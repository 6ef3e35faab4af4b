/*
 * Builds and reads the world-item sync message. PackMessage writes the count of world items
 * followed by each item's own packed form, then does the same for dropped items, all into one
 * buffer, and addresses the message to the host under the SYNCWORLDITEMS code. UnPackMessage
 * returns a message object holding two new lists.
 */
using Prilerel.IO;
using Prilerel.Items;
using Prilerel.Network;
using static Prilerel.Network.PrilerelNetworkHandler;
using System.Collections.Generic;


namespace Prilerel.Networking.NetMessages
{
    /// <summary>
    /// Carries the world items and dropped items, addressed to the host
    /// </summary>
    public class SyncWorldItemsMessage
    {
        public List<BaseItem> WorldItemsList;
        public List<BaseItem> DroppedItemsList;


        public static NetworkMessage PackMessage(List<BaseItem> worldItems,List<BaseItem> droppedItems)
        {
            DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer(128);
            

            // Each list is prefixed by its count so a reader can tell where the world items end
            // and the dropped items begin. Any reader must take the two sections in this same
            // order.
            buffer.Write(worldItems.Count);
            foreach(BaseItem item in worldItems)
                item.Pack(buffer);

            buffer.Write(droppedItems.Count);
            foreach (BaseItem item in droppedItems)
                item.Pack(buffer);
            
            return new NetworkMessage
            {
                    Buffer = buffer,
                    BigEndian = NetworkMessage.EndianNess,
                    Code = NetCode.SYNCWORLDITEMS,
                    Gamer_To=NetworkHandler.Host
                };
        }




        public static SyncWorldItemsMessage UnPackMessage(NetworkMessage msg)
        {
            DynamicCustomBinaryBuffer buffer = msg.Buffer;

            List<BaseItem> worldItems = new List<BaseItem>();
            List<BaseItem> droppedItems = new List<BaseItem>();
            

            return new SyncWorldItemsMessage
            {
                WorldItemsList=worldItems,
                DroppedItemsList=droppedItems
            };
        }
    }
}
