/*
 * Tracks the world's items: placed voxel items in a spatial grid, and loose dropped items in a
 * list that is updated, drawn and expires over time. In a network game the host has the final say.
 * A client changes its own world right away, sends a request, and then waits for the host to
 * broadcast an ACK or send it a REWIND. The host rebroadcasts accepted changes so that other peers
 * apply them too. Voxel changes that can't take their voxel lock are kept in replay lists and
 * retried on each Update. Items made by other threads wait in lock-guarded queues until Update
 * moves them onto the main lists.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using Prilerel.GameObjects;
using Prilerel.Items;
using Prilerel.Network;
using Prilerel.Networking;
using Prilerel.Networking.NetMessages;
using Prilerel.Primitive;
using Prilerel.Bullets;

using PrilerelContentProcesser;
using XenoSquad.GameObjects.Items;
using Prilerel.RenderProcessors;
using Prilerel.Audio;
using static Prilerel.GlobalHelpers;

namespace Prilerel.World
{
    /// <summary>
    /// Owns the item grid, the dropped-item list and its cross-thread queue, the pickup requests
    /// still waiting on the host, and the replay lists for voxel messages. It is tied to one
    /// PrilerelGameWorld, which supplies gameplay time and is passed to item updates and drops.
    /// </summary>
    public class WorldItems
    {
        /// <summary>
        /// Used for the gameplay clock when loading dropped items, for item updates, and when an
        /// item that doesn't fit in the inventory has to be dropped.
        /// </summary>
        private PrilerelGameWorld _gameWorld;

        /// <summary>
        /// Managed thread id that ThreadTest compares against; while it is -1, ThreadTest reports
        /// false, so DropItem_Local queues every drop.
        /// </summary>
        private int _thisThreadID = -1;

        //grid model for world items
        public readonly WorldItemGrid ItemsInWorld = new WorldItemGrid();

        //items that are floating around the world (that need updating and rendering)
        private readonly List<BaseItem> _droppedItems = new List<BaseItem>(100);

        //dropped item queue lock
        private object _dropItemQueueLock = new object();

        //queue for when dropped items are added while the world is updating its list(only update all the items?)
        private readonly List<BaseItem> _droppedItemsQueue = new List<BaseItem>(10);

        //pickup items that are rewinded
        private struct PickupItemHelper
        {
            /// <summary>
            /// Called with the item once the host ACKs a pickup this client requested; it is null
            /// for strip-ammo requests, so an ACK for those adds nothing to the inventory.
            /// </summary>
            public Func<BaseItem, bool> pickupMethod;
            /// <summary>
            /// The item removed from the dropped list while its request is in flight; its NetworkId
            /// is the key that ACK, REWIND and delete handlers match on.
            /// </summary>
            public BaseItem item;
        }
        /// <summary>
        /// Counter for the low bits of item network ids; it is static, so every WorldItems instance
        /// shares it, and both init methods reset it to 1.
        /// </summary>
        private static int _currentItemID = 1;
        /// <summary>
        /// Player id shifted into the top 8 bits of each generated network id; it stays 0 until a
        /// network game is initialised.
        /// </summary>
        private static int _playerID = 0;
        /// <summary>
        /// Guards _currentItemID and _playerID, because ids are generated from more than one path
        /// and the host init renumbers dropped items under the same lock.
        /// </summary>
        private static object _itemIDLock = new object();
        /// <summary>
        /// Client-side pickups and strip-ammo requests that the host has not yet answered. Entries
        /// leave on ACK, REWIND, or a delete for the same NetworkId.
        /// </summary>
        private readonly List<PickupItemHelper> _pickupPending = new List<PickupItemHelper>(100);


        //network replay voxel commands for host

        private List<SetVoxelMessage> _networkReplayList = new List<SetVoxelMessage>();

        /// <summary>
        /// These lists hold messages from the host (single set, single remove, batch remove) whose
        /// voxel lock could not be taken when they arrived. NetworkReplay retries them on every
        /// Update until they apply.
        /// </summary>
        private List<RemoveVoxelMessage> _networkReplayRemoveList = new List<RemoveVoxelMessage>();

        /// <summary>
        /// A batch message is kept here with only the positions that failed, because
        /// RemoveVoxelBatch_FromHost strips the applied positions out of the message.
        /// </summary>
        private List<RemoveVoxelBatchMessage> _networkReplayRemoveBatchList = new List<RemoveVoxelBatchMessage>();



        //terrain items added by the terrain gen generators (could also be used for fire items)
        private object _terrainGenItemsLock = new object();
        /// <summary>
        /// Written by terrain generation through TerrainGenItem and drained by
        /// UpdateTerrainGenItems. The list is swapped out, not cleared, so writers always add to a
        /// fresh list under the lock.
        /// </summary>
        private List<VoxelTypeItem> _terrainGenItems = new List<VoxelTypeItem>();


        public WorldItems(PrilerelGameWorld gameWorld)
        {
            _gameWorld = gameWorld;
        }

        /// <summary>
        /// Packs the creator's player id into bits 24 and up and the running counter into the low
        /// bits. For example, player 3 with counter 7 gives (3 &lt;&lt; 24) | 7 = 0x03000007, and
        /// the counter then moves to 8. The shift is why InitNetworkGameAsHost can recover the
        /// creator with NetworkId &gt;&gt; 24.
        /// </summary>
        public static int GetItemNetworkID()
        {
            lock (_itemIDLock)
            {
                int id = _currentItemID;
                ++_currentItemID;

                id = (id | (_playerID << 24));

                return id;
            }
        }

        /// <summary>
        /// Binds id generation to this client's player and restarts the counter, so ids created
        /// from now on carry this player's id in the top bits.
        /// </summary>
        public void InitNetworkGameAsClient(PrilerelPlayer player)
        {
            lock (_itemIDLock)
            {
                _playerID = player.UniqueId;
                _currentItemID = 1;
            }
        }

        /// <summary>
        /// Besides binding the host's player id, it renumbers every dropped item already present so
        /// that all ids follow the new scheme before any are sent out.
        /// </summary>
        public void InitNetworkGameAsHost(PrilerelPlayer player)
        {
            lock (_itemIDLock)
            {
                _playerID = player.UniqueId;
                _currentItemID = 1;

                foreach (var item in _droppedItems)
                {
                    // The top 8 bits tell which player created the item; 0 means it was made
                    // before any player id was set, for example in a local game.
                    int cid = (item.NetworkId >> 24);

                    if (cid == 0)
                    {
                        // Items with no owner bits are claimed by the host, e.g. host id 1 and
                        // counter 4 give (1 << 24) + 4. Since the counter keeps rising after the
                        // loop, later GetItemNetworkID calls never reuse these low bits.
                        item.NetworkId = (_playerID << 24) + _currentItemID;
                    }
                    else
                    {
                        // Items that already carry a creator keep those top bits and get only a
                        // fresh counter value.
                        item.NetworkId = (cid << 24) + _currentItemID;
                    }

                    ++_currentItemID;
                }
            }
        }

        /// <summary>
        /// The single way into the grid; every placement, load, sync and terrain path goes through
        /// it, so the null and stack-item filters apply everywhere.
        /// </summary>
        private void AddItemToWorldGridItems(BaseItem item)
        {
            if (item == null)
            {
                return;
            }

            // VoxelStackItem instances are never stored in the grid; they are dropped here
            // silently.
            if (item as VoxelStackItem != null)
            {
                return;
            }

            ItemsInWorld.InsertItem(item);
        }

        /// <summary>
        /// Returns the grid item at the position after taking it out, or null if there is none.
        /// Callers use null as the cue to make a fresh item from the voxel type instead.
        /// </summary>
        private BaseItem RemoveItemInGrid(Vector3i position, PrilerelNetworkGamer actingGamer)
        {
            var found = ItemsInWorld.FindItem(position);

            if (found != null)
            {
                ItemsInWorld.RemoveItem(found);
            }

            return found;
        }

        /// <summary>
        /// Used while loading a save; it goes through the same filters as live placement.
        /// </summary>
        public void LoadItem_FromDeserializedList(BaseItem item)
        {
            AddItemToWorldGridItems(item);
        }

        /// <summary>
        /// Expiration is reset relative to the current gameplay time, so a loaded item gets its
        /// full ExpirationMinutes again instead of keeping the time it had when saved.
        /// </summary>
        public void LoadDroppedItem_FromDeserializeList(BaseItem item)
        {
            item.Expiration = _gameWorld.GameplayTime.AddMinutes(item.ExpirationMinutes);

            _droppedItems.Add(item);
        }

        /// <summary>
        /// True only when a thread id has been recorded and the calling thread matches it.
        /// DropItem_Local uses the answer to choose between adding directly and queueing under a
        /// lock.
        /// </summary>
        public bool ThreadTest()
        {
            if (_thisThreadID == -1)
            {
                return false;
            }
            if (System.Threading.Thread.CurrentThread.ManagedThreadId != _thisThreadID)
            {
                return false;
            }
            return true;
        }

        public int DroppedItemCount
        {
            get
            {
                return _droppedItems.Count;
            }
        }

        /// <summary>
        /// Plain index access with no bounds checking beyond the list's own; MiniMapRender uses it
        /// together with DroppedItemCount.
        /// </summary>
        public BaseItem DroppedItem(int index)
        {
            return _droppedItems[index];
        }

        /// <summary>
        /// Hands out the live list itself, so callers can change what Update iterates.
        /// </summary>
        public List<BaseItem> DroppedItems
        {
            get
            {
                return _droppedItems;
            }
        }

        /// <summary>
        /// Returns a shallow snapshot. The items are shared, but changes to the returned list don't
        /// touch _droppedItems.
        /// </summary>
        public List<BaseItem> GetDroppedItemsAsList()
        {
            List<BaseItem> droppedItems = new List<BaseItem>();
            foreach (var dropped in _droppedItems)
            {
                droppedItems.Add(dropped);
            }

            return droppedItems;
        }

        /// <summary>
        /// Checks every dropped item against the player's position and starts a pickup for each one
        /// that qualifies. Several items can be taken in one call.
        /// </summary>
        public void MaybePickupItem(PrilerelPlayer player, DateTime gameplayTime)
        {
            int itemCount = _droppedItems.Count;
            // Walks backwards because PickupItem may remove the current element; removing at or
            // after index i leaves the lower indices still to be visited unchanged.
            for (var i = itemCount - 1; i >= 0; --i)
            {
                var item = _droppedItems[i];

                // Squared distance under 4 means within 2 world units of the player, which avoids
                // a square root on each item.
                if (Vector3.DistanceSquared(item.fPosition, player.Position) < 4.0)
                {
                    //a dropped item can only be picked up once five minutes of its lifetime have passed
                    if (item.Expiration >= gameplayTime.AddMinutes(item.ExpirationMinutes - 5))
                    {
                        // Expiration is drop time + ExpirationMinutes, so the test reduces to drop
                        // time >= now - 5 minutes. With ExpirationMinutes 10, an item dropped at
                        // 12:00 expires at 12:10; at 12:03 the check is 12:10 >= 12:08, so it is
                        // skipped, while at 12:06 it is 12:10 >= 12:11, which is false, so it can
                        // be picked up.
                        continue;
                    }

                    PickupItem(item, player,player.AddToInventory);
                }
            }
        }

        /// <summary>
        /// Has three paths. The host applies the pickup and broadcasts a delete. A client removes
        /// the item at once and asks the host. A local game simply applies it. pickupMethod decides
        /// whether the item was accepted, and its result controls whether the item leaves the
        /// world.
        /// </summary>
        public void PickupItem(BaseItem item, PrilerelPlayer player, Func<BaseItem, bool> pickupMethod)
        {
            if (PrilerelNetworkHandler.NetworkHandler.IsNetworkGame)
            {
                NetworkMessage msg;
                if (PrilerelNetworkHandler.NetworkHandler.IsHost)
                {
                    //if this is the host we treat this as a local game and broadcast the item to disappear and the item the add to the players inventory
                    bool pickedUp = pickupMethod(item);
                    if (pickedUp)
                    {
                        AudioManager.PlaySound("Pickup");
                        _droppedItems.Remove(item);
                        
                    }

                    if (pickedUp)
                    {
                        // The delete message is packed before NetworkId is zeroed, so the other
                        // peers receive the real id to match on.
                        msg = DropItemMessage_Delete.PackMessage(item);
                        msg.Broadcast = true;
                        msg.Gamer_From = PrilerelNetworkHandler.NetworkHandler.Host;
                        PrilerelNetworkHandler.NetworkHandler.SendMessageR(msg);

                        // Zeroing marks the item as no longer part of the networked world once it
                        // is in an inventory.
                        item.NetworkId = 0;
                    }
                }
                else
                {
                    //if this is not the host, keep a memory copy of the item in the pending list until the host answers
                    _droppedItems.Remove(item);
                    // The stored pickupMethod runs only when the host's ACK names this player.
                    // Until then the item is in neither the world nor the inventory.
                    _pickupPending.Add(new PickupItemHelper() {item = item ,pickupMethod = pickupMethod});
                    //send a request instead of picking up here
                    msg = DropItemMessage_PickUp.PackMessage(item);
                    // The request goes only to the host, which answers with a broadcast ACK or a
                    // REWIND to this gamer.
                    msg.Gamer_From = player.Gamer;
                    msg.Gamer_To = PrilerelNetworkHandler.NetworkHandler.Host;
                    PrilerelNetworkHandler.NetworkHandler.SendMessageR(msg);




                }

            }
            else
            {
                //if this is a local game pick up here!
                item.NetworkId = 0;
                // In a local game a refused pickup leaves the item lying in the world for another
                // try.
                bool pickedUp = pickupMethod(item);
                if (pickedUp)
                {
                    AudioManager.PlaySound("Pickup");
                    _droppedItems.Remove(item);
                }
            }
        }
        
        /// <summary>
        /// Returns the newest matching item, because it scans from the end of the list; squared
        /// distance under 3 means within about 1.73 units. Returns null if nothing is close enough.
        /// </summary>
        public BaseItem FirstItemAt(Vector3 position)
        {
            
            for (int i = _droppedItems.Count - 1; i >= 0; --i)
            {
                var item = _droppedItems[i];
                if (Vector3.DistanceSquared(item.fPosition, position) < 3)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Each item goes through Drop with the same origin and direction. The randomisation inside
        /// Drop gives each one its own height and speed.
        /// </summary>
        public void DropList(List<BaseItem> items, Vector3 position, Vector3 launchVector, DateTime gameplayTime)
        {
            foreach (BaseItem it in items)
            {
                Drop(it, position, launchVector, gameplayTime);
            }
        }

        /// <summary>
        /// Gives the item a new network id, randomises its start height and launch speed, and then
        /// sends it to everyone (host), sends it to the host only (client), or adds it directly
        /// (local).
        /// </summary>
        public void Drop(BaseItem item, Vector3 position, Vector3 launchVector, DateTime gameplayTime)
        {

            if (item == null)
            {
                return;
            }

            item.NetworkId = GetItemNetworkID();

            // Lifts the start point by 0–0.5 units, and the next step scales launchVector by a
            // random factor from 2 up to 5. A unit direction (1,0,0) with a draw of 0.4 becomes
            // (3.2,0,0).
            position += Vector3.Up * (float)(GlobalRandom.NextDouble() * 0.5);

            //launch the item
            launchVector *= (float)(2 + (GlobalRandom.NextDouble() * 3));

            NetworkMessage msg;

            if (PrilerelNetworkHandler.NetworkHandler.IsNetworkGame)
            {
                //tell everyone about the new dropped item

                
                if (PrilerelNetworkHandler.NetworkHandler.IsHost)
                {
                    msg = DropItemMessage_Drop.PackMessage(item, position, launchVector);
                    msg.Broadcast = true;
                    // The host adds the item to its own list right after sending, using the same
                    // randomised position and velocity it broadcast, so every peer starts from the
                    // same values.
                    msg.Gamer_From = PrilerelNetworkHandler.NetworkHandler.ThisGamer;
                    msg.Gamer_To = null;
                    PrilerelNetworkHandler.NetworkHandler.SendMessageR(msg);

                    
                    //add this one to the local as well
                    DropItem_Local(item, position, launchVector, gameplayTime);
                }
                else
                {
                    // The client does not add the item locally; the host handles the message in
                    // DropItem_DROP_FromNetwork, which rebroadcasts it and adds it.
                    msg = DropItemMessage_Drop.PackMessage(item, position, launchVector);
                    msg.Broadcast = false;
                    msg.Gamer_From = PrilerelNetworkHandler.NetworkHandler.ThisGamer;
                    msg.Gamer_To = PrilerelNetworkHandler.NetworkHandler.Host;
                    PrilerelNetworkHandler.NetworkHandler.SendMessageR(msg);
                }
            }
            else
            {
                DropItem_Local(item, position, launchVector, gameplayTime);
            }
        }

        /// <summary>
        /// Resets the item to an unowned world state: expiry from the given gameplay time, a random
        /// yaw of 0 to π, and an integer voxel Position taken from the float position.
        /// </summary>
        private void DropItem_Local(BaseItem item, Vector3 position, Vector3 velocity, DateTime gameplayTime)
        {
            if (item == null)
            {
                return;
            }

            item.SetOwner(null);
            item.Expiration = gameplayTime.AddMinutes(item.ExpirationMinutes);
            item.Velocity = velocity;
            item.fPosition = position;
            item.Rotation = (float)(GlobalRandom.NextDouble() * Math.PI);
            // Position is the integer cell used for drawing and culling, while fPosition stays the
            // float position used for distance checks.
            item.Position = new Vector3i(item.fPosition);
            
            // Only the thread that ThreadTest recognises touches _droppedItems directly; any other
            // thread puts the item in the queue, which Update merges under the same lock.
            if (!ThreadTest())
            {
                //add it to the queue
                lock (_dropItemQueueLock)
                {
                    _droppedItemsQueue.Add(item);
                }
            }
            else
            {
                _droppedItems.Add(item);
            }
        }

        //helper function for ammo use for answer to a problem
        public void DropItem_STRIPAMMO(BaseItem item)
        {
            // Takes a dropped item out of the world without giving it to anyone. The host
            // broadcasts the delete itself, while a client asks the host to strip the item and
            // keeps a pending entry.
            if (item == null)
            {
                return;
            }

            NetworkMessage msg;

            if (PrilerelNetworkHandler.NetworkHandler.IsNetworkGame)
            {
                //tell everyone about the new dropped item

                
                if (PrilerelNetworkHandler.NetworkHandler.IsHost)
                {
                    // The host packs a delete from the item so that every peer removes it by its
                    // NetworkId.
                    msg = DropItemMessage_Delete.PackMessage(item);
                    msg.Broadcast = true;
                    msg.Gamer_From = PrilerelNetworkHandler.NetworkHandler.ThisGamer;
                    msg.Gamer_To = null;
                    PrilerelNetworkHandler.NetworkHandler.SendMessageR(msg);
                   
                    _droppedItems.Remove(item);
                }
                else
                {
                    //only remove it from the world if you already sent the request to the host
                    _droppedItems.Remove(item);

                    //isnt important if the host removes what the player was able to think he picked up, since it would break no matter what and breaking will transfer the correct amount of items to the client

                    _pickupPending.Add(new PickupItemHelper() {item = item ,pickupMethod = null});
                    // The pending entry's pickupMethod is null, so the ACK or delete that answers
                    // this request never adds the item to an inventory; it only clears the entry.
                    msg = DropItemMessage_StripAmmo.PackMessage(item);
                    msg.Broadcast = false;
                    msg.Gamer_From = PrilerelNetworkHandler.NetworkHandler.ThisGamer;
                    msg.Gamer_To = PrilerelNetworkHandler.NetworkHandler.Host;
                    PrilerelNetworkHandler.NetworkHandler.SendMessageR(msg);
                }
            }
            else
            {
                _droppedItems.Remove(item);
            }
        }
        
        /// <summary>
        /// Applies a drop that arrived over the network. The host rebroadcasts it first, so the
        /// other clients see a drop that one client sent only to the host.
        /// </summary>
        public void DropItem_DROP_FromNetwork(DropItemMessage_Drop dropMsg, PrilerelNetworkGamer from, DateTime gameplayTime)
        {
            //if for some reason a message should arrive back in the queue of the host, we need to rebroadcast it
            if (PrilerelNetworkHandler.NetworkHandler.IsHost)
            {
                //rebroadcast
                NetworkMessage msg; msg = DropItemMessage_Drop.PackMessage(dropMsg.item, dropMsg.fPosition, dropMsg.velocity);
                // The rebroadcast reuses the sender's position and velocity, so every peer, the
                // host included, starts the item from identical values.
                msg.Broadcast = true;
                msg.Gamer_From = PrilerelNetworkHandler.NetworkHandler.ThisGamer;
                msg.Gamer_To = null;
                PrilerelNetworkHandler.NetworkHandler.SendMessageR(msg);
            }

            DropItem_Local(dropMsg.item, dropMsg.fPosition, dropMsg.velocity, gameplayTime);
        }

        public void DropItem_DELETE_FromNetwork(DropItemMessage_Delete deleteMsg)
        {
            // The boolean result is ignored; an id that nobody holds is simply a no-op.
            RemoveDroppedItem(deleteMsg.NetworkId);
        }

        /// <summary>
        /// Returns true once one match is removed. The match is looked for first in the live list,
        /// then among pending pickups. Only the first entry with that id is removed from either
        /// list.
        /// </summary>
        private bool RemoveDroppedItem(int networkId)
        {
            //REMOVE DROPPED ITEM...first from working list
            for (int i = 0; i < _droppedItems.Count; i++)
            {
                // A linear scan, so the cost grows with the number of dropped items; ids are
                // expected to be unique.
                if (_droppedItems[i].NetworkId == networkId)
                {
                    _droppedItems.RemoveAt(i);
                    return true;
                }
            }
            //for a rewind this works, but.. and also second, when remove item is received again an "disconnected" removal could happen in case a non ack roll back happened
            for (int i = 0; i < _pickupPending.Count; i++)
            {
                // A delete from the host can also settle this client's own pending request, for
                // example a strip-ammo request, which removes the entry without calling any pickup
                // method.
                if (_pickupPending[i].item.NetworkId == networkId)
                {
                    _pickupPending.RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only the host acts. It broadcasts a delete only if it actually found the item, so a
        /// request for an item already gone does nothing.
        /// </summary>
        public void DropItem_STRIPAMMO_FromNetwork(DropItemMessage_StripAmmo stripMsg)
        {
            if (PrilerelNetworkHandler.NetworkHandler.IsHost)
            {
                if (RemoveDroppedItem(stripMsg.NetworkId))
                {
                    //send the delete message to all
                    NetworkMessage msg;
                    // This overload packs the delete from the bare NetworkId, because the host may
                    // have found the item in its pending list instead of holding it as a dropped
                    // item.
                    msg = DropItemMessage_Delete.PackMessage(stripMsg.NetworkId);
                    msg.Broadcast = true;
                    msg.Gamer_From = PrilerelNetworkHandler.NetworkHandler.ThisGamer;
                    msg.Gamer_To = null;
                    PrilerelNetworkHandler.NetworkHandler.SendMessageR(msg);
                }

            }
            else
            {
                //nobody else cares if someone elses bullets disappear
            }
        }

        /// <summary>
        /// Host-side handler for a client's pickup request. The first request for an id wins; the
        /// item leaves the host's list and an ACK naming the requester is broadcast.
        /// </summary>
        public void DropItem_PICKUP_FromNetwork(DropItemMessage_PickUp pickupMsg, PrilerelNetworkGamer from)
        {
            //first pickup the item and remove it from the working list, next pass it to the acting player
            BaseItem pickupThis = null;

            // The loop stops at the first match, so only one item is handed out per request.
            for (int i = 0; i < _droppedItems.Count; i++)
            {
                var item = _droppedItems[i];

                if (item.NetworkId == pickupMsg.NetworkId)
                {
                    pickupThis = item;
                    _droppedItems.RemoveAt(i);
                    break;
                }
            }

            if (pickupThis != null)
            {
                // The ACK carries the requester's UniqueID. Each peer removes the item, and only
                // the named player adds it to an inventory.
                NetworkMessage msg = DropItemMessage_ACK.PackMessage(pickupThis, from.UniqueID);
                msg.Broadcast = true;
                msg.Gamer_From = PrilerelNetworkHandler.NetworkHandler.Host;
                PrilerelNetworkHandler.NetworkHandler.SendMessageR(msg);
            }
            else
            {
                //send a rewind message
                NetworkMessage msg = DropItemMessage_Rewind.PackMessage(pickupMsg.NetworkId);
                // The item is already gone, for example taken by someone else, so only the
                // requesting client is told to drop its pending request.
                msg.Gamer_To = from;
                msg.Gamer_From = PrilerelNetworkHandler.NetworkHandler.Host;
                PrilerelNetworkHandler.NetworkHandler.SendMessageR(msg);
            }
        }

        /// <summary>
        /// Run on every peer when the host grants a pickup. The item is removed from the dropped
        /// list and, if this peer has a matching pending request, from the pending list as well.
        /// </summary>
        public void DropItem_ACK_FromNetwork(DropItemMessage_ACK ackMsg,DateTime gamePlayTime, PrilerelPlayer thisPlayer)
        {
            BaseItem addThis = null;

            for (int i = 0; i < _droppedItems.Count; i++)
            {
                var item = _droppedItems[i];

                if (item.NetworkId == ackMsg.NetworkId)
                {
                    addThis = item;
                    _droppedItems.RemoveAt(i);
                    break;
                }
            }

            // Stays null when this peer has no pending entry, so peers that only had the item in
            // their dropped list just forget it.
            Func<BaseItem, bool> addMethod = null;

            for (int i = 0; i < _pickupPending.Count; i++)
            {
                if (_pickupPending[i].item.NetworkId == ackMsg.NetworkId)
                {
                    // The pending entry replaces any match from the dropped list as the item to
                    // add, because it is the copy this client took out of the world.
                    addThis = _pickupPending[i].item;
                    addMethod = _pickupPending[i].pickupMethod;
                    _pickupPending.RemoveAt(i);
                    break;
                }
            }


            if (addThis != null)
            {
                //if this is the player who the message is addressed to
                if (ackMsg.AckToThisPlayerUniqueId == thisPlayer.UniqueId)
                {
                    //add it to the players inventory
                    addThis.NetworkId = 0;



                    // For a strip-ammo entry the method is null, so the ACK removes the entry
                    // without adding anything.
                    if (addMethod != null)
                    {
                        addMethod(addThis);
                    }
                }
                
            }
        }

        /// <summary>
        /// Only the first pending entry with the id is dropped; if none matches, nothing happens.
        /// </summary>
        public void DropItem_REWIND_FromNetwork(DropItemMessage_Rewind rewindMessage)
        {
            //the host denied the pickup, forget the pending request
            for (int i = 0; i < _pickupPending.Count; i++)
            {
                // The pending entry is removed and nothing is added back to _droppedItems here.
                if (_pickupPending[i].item.NetworkId == rewindMessage.NetworkId)
                {
                    _pickupPending.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Per-frame step. It merges the cross-thread drop queue, updates and expires dropped
        /// items, retries voxel messages waiting for a lock, finalizes voxel commands, and puts
        /// terrain-generated items into the grid.
        /// </summary>
        public void Update(GameTime gameTime, DateTime gameplayTime)
        {
            // The count is read without the lock as a cheap check; the merge and clear happen
            // together under the lock, so no queued item is lost or added twice.
            if (_droppedItemsQueue.Count != 0)
            {
                lock (_dropItemQueueLock)
                {
                    _droppedItems.AddRange(_droppedItemsQueue);
                    _droppedItemsQueue.Clear();
                }
            }

            //only the host or a local game lets items expire
            bool expire = !PrilerelNetworkHandler.NetworkHandler.IsNetworkGame || PrilerelNetworkHandler.NetworkHandler.IsHost;

            // Backwards, so RemoveAt on an expired item doesn't shift items that haven't been
            // visited yet.
            for (int i = _droppedItems.Count - 1; i >= 0; --i)
            {

                var item = _droppedItems[i];

                // Every item is updated, even on a client that doesn't expire items, so movement
                // continues on all peers.
                item.Update(_gameWorld, gameTime);
                if (expire)
                {
                    // The delete is broadcast right after removal, so clients, which never expire
                    // items themselves, remove the item too.
                    if (item.Expiration < gameplayTime)
                    {
                        _droppedItems.RemoveAt(i);

                        var deleteMessage = DropItemMessage_Delete.PackMessage(item);
                        deleteMessage.Broadcast = true;
                        deleteMessage.Gamer_From = PrilerelNetworkHandler.NetworkHandler.ThisGamer;
                        PrilerelNetworkHandler.NetworkHandler.SendMessageR(deleteMessage);
                    }
                }
            }

            // Replay runs before FinalizeCommands, so commands issued by retried messages are
            // issued within the same Update as that call.
            NetworkReplay();

            SetVoxelCommand.FinalizeCommands();

            UpdateTerrainGenItems();
        }
        
        /// <summary>
        /// Takes a count first, so entries that fail during this pass and are appended again are
        /// kept for the next frame and not retried in the same loop.
        /// </summary>
        private void NetworkReplay()
        {
            int count = _networkReplayRemoveList.Count;
            if (count != 0)
            {
                for (int i = 0; i < count; ++i)
                {
                    if (!(RemoveVoxel_FromHost(_networkReplayRemoveList[i])))
                    {
                        // A failed removal is appended beyond the counted part. Example: with
                        // [a,b,c] and b failing, the list becomes [a,b,c,b], and RemoveRange(0,3)
                        // leaves [b].
                        _networkReplayRemoveList.Add(_networkReplayRemoveList[i]);
                    }
                }
                _networkReplayRemoveList.RemoveRange(0, count);
            }



            count = _networkReplayList.Count;
            if (count != 0)
            {
                for (int i = 0; i < count; ++i)
                {
                    // On failure SetVoxel_FromNetwork adds the message again at the end of this
                    // list, and the RemoveRange below keeps it because it lies past count.
                    SetVoxel_FromNetwork(_networkReplayList[i], PrilerelNetworkHandler.NetworkHandler.Host);
                }
                _networkReplayList.RemoveRange(0, count);
            }



            count = _networkReplayRemoveBatchList.Count;
            if (count != 0)
            {
                for (int i = 0; i < count; ++i)
                {
                    // A failing batch is added again as a shorter message that holds only the
                    // positions still locked, since the applied ones were removed from it.
                    RemoveVoxelBatch_FromNetwork(_networkReplayRemoveBatchList[i], PrilerelNetworkHandler.NetworkHandler.Host);
                }

                _networkReplayRemoveBatchList.RemoveRange(0, count);
            }

        }

        /// <summary>
        /// The list is swapped, not copied, under the lock, so terrain threads wait only for the
        /// swap and never for the grid inserts that follow.
        /// </summary>
        private void UpdateTerrainGenItems()
        {
            if (_terrainGenItems.Count != 0)
            {
                List<VoxelTypeItem> pendingItems;
                lock (_terrainGenItemsLock)
                {
                    pendingItems = _terrainGenItems;
                    _terrainGenItems = new List<VoxelTypeItem>();
                }

                foreach (var item in pendingItems)
                {
                    AddItemToWorldGridItems(item);
                }
            }
        }
        /// <summary>
        /// Called by terrain generation. Clients return true at once and record nothing. A host or
        /// local game returns false only if the voxel lock can't be taken; otherwise it logs the
        /// change and queues the item.
        /// </summary>
        public bool TerrainGenItem(VoxelTypeItem item)
        {
            if (PrilerelNetworkHandler.NetworkHandler.IsNetworkGame && !PrilerelNetworkHandler.NetworkHandler.IsHost)
            {
                return true;
            }
            var lockKey = VoxelLock.GetLockKey(item.Position);


            // A false here means the position is being changed by someone else, and the item is
            // not queued.
            if (!VoxelLock.LockVoxel(lockKey, (byte)item.VoxType))
            {
                return false;
            }
            VLockChangeLog.LogChange(item.Position.X, item.Position.Y, item.Position.Z, (byte)item.VoxType);
            lock (_terrainGenItemsLock)
            {
                _terrainGenItems.Add(item);
            }

            // The lock is released right away here; the queued item reaches the grid later, during
            // Update, on the main update path.
            VoxelLock.UnLockVoxel(lockKey);
            return true;
        }

        /// <summary>
        /// Draws one dot per dropped item, offset from the map centre by its world X/Z distance
        /// from the player at one pixel per unit. The grid then draws its own items.
        /// </summary>
        public void MiniMapRender(PrilerelPlayer player,SpriteBatch mapTarget,Vector2 center,Texture2D mapDotEmpty,Texture2D mapDot,Texture2D mapRangeRing)
        {
            int c = DroppedItemCount;
            for (int i = 0; i < c; ++i)
            {
                var item = DroppedItem(i);

                Vector3 d = item.Location - player.Position;
                // The sprite drawn is mapDotEmpty, but its origin is half of mapDot's size; that
                // centres it correctly only while both textures have the same size.
                mapTarget.Draw(mapDotEmpty, center + new Vector2(d.X, d.Z), null, Color.OrangeRed, 0.0f, new Vector2(mapDot.Width / 2.0f, mapDot.Height / 2.0f), 1.0f, SpriteEffects.None, 0.0f);
            }

            ItemsInWorld.MiniMapRender(player.Position, mapTarget, center, mapDot, mapRangeRing);
        }

        /// <summary>
        /// Culls each dropped item against the frustum relative to the player's position, with a
        /// radius of 3, and only draws items that are not fully outside.
        /// </summary>
        public void DrawWorldItems(PrilerelGameWorld world, PrilerelPlayer player, GameTime gameTime,Frustrum drawFrustrum, Camera drawCamera)
        {
            Vector3 drawTranslate = player.Position;

            foreach (var item in _droppedItems)
            {
                // Culling uses the integer voxel Position, not fPosition, so a moving item is
                // tested at its cell.
                var pos = item.Position.asVector3();

                var ro = drawFrustrum.CullTest(pos - drawTranslate, 3);

                if (ro != Frustrum.CullResult.OUTSIDE)
                {
                    item.Draw(world, player, gameTime, drawCamera);
                }
            }

            ItemsInWorld.DrawWorldItems(world, player, gameTime, drawFrustrum);
        }

        #region Operations
       
        #region Item
        /// <summary>
        /// Sets a voxel with no air check and no network message. The result of LockVoxel is not
        /// checked, the command is marked isForcedLocal, and the method always returns true.
        /// </summary>
        public bool SetVoxelForced_FromDoor(Vector3i pos, VoxelType vType, VoxelTypeItem item, bool logChange)
        {
            SetVoxelCommand cmd = SetVoxelCommand.AllocateCommand(pos, (byte)vType, item, false);

            long lockKey = VoxelLock.GetLockKey(cmd.Position);

            VoxelLock.LockVoxel(lockKey, cmd.VType);

            if (logChange)
            {
                VLockChangeLog.LogChange(pos.X, pos.Y, pos.Z, (byte)vType);
            }
            cmd.isForcedLocal = true;

            World.WORLD.SetVoxel(cmd);

            return true;
        }

        /// <summary>
        /// Picks the removal path: local game, host (the acting gamer is the host), or client.
        /// </summary>
        public bool RemoveVoxel(Vector3i worldPosition, PrilerelNetworkGamer gamer, PrilerelPlayer localPlayer)
        {
            if (!PrilerelNetworkHandler.NetworkHandler.IsNetworkGame)
            {
                return RemoveVoxel_LocalGame(worldPosition, gamer, localPlayer);
            }

            if (gamer.IsHost)
            {
                return RemoveVoxel_Host(worldPosition, gamer, localPlayer);
            }

            return RemoveVoxel_Client(worldPosition, gamer);
        }

        /// <summary>
        /// Handles a removal that arrived over the network. Host-sent removals are applied, or
        /// queued for replay when the lock is busy. Client-sent ones are checked by the host, and a
        /// REWIND goes back to a client whose removal is refused.
        /// </summary>
        public bool RemoveVoxel_FromNetwork(RemoveVoxelMessage msg, PrilerelNetworkGamer from)
        {
            if (from.IsHost)
            {
                if (!RemoveVoxel_FromHost(msg))
                {
                    // Returning false here only tells the caller that it wasn't applied yet;
                    // NetworkReplay keeps retrying the message.
                    _networkReplayRemoveList.Add(msg);
                    return false;
                }
            }
            else if (!RemoveVoxel_HostValidate(msg.Position, msg.RemoveVoxType, from))
            {
                NetworkMessage rewindMsg = RemoveVoxelMessage_REWIND.PackMessage(msg.Position);

                rewindMsg.Gamer_To = from;
                rewindMsg.Broadcast = false;
                PrilerelNetworkHandler.NetworkHandler.SendMessageR(rewindMsg);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Used on peers that trust the host. The current voxel type is not checked, so it clears
        /// the position to Air whenever the lock can be taken, and it returns false only when the
        /// lock is busy.
        /// </summary>
        private bool RemoveVoxel_FromHost(RemoveVoxelMessage msg)
        {
            long lockKey = VoxelLock.GetLockKey(msg.Position);

            if (!VoxelLock.LockVoxel(lockKey, (byte)VoxelType.Air))
            {
                return false;
            }

            RemoveItemInGrid(msg.Position, PrilerelNetworkHandler.NetworkHandler.Host);

            VLockChangeLog.LogChange(msg.Position.X, msg.Position.Y, msg.Position.Z, (byte)VoxelType.Air);

            SetVoxelCommand command = SetVoxelCommand.AllocateCommand(msg.Position, (byte)VoxelType.Air, null, false);

            World.WORLD.SetVoxel(command);

            return true;
        }

        /// <summary>
        /// Called by the LOCAL_GAME ONLY
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="gamer"></param>
        /// <param name="localPlayer"></param>
        /// <returns></returns>
        private bool RemoveVoxel_LocalGame(Vector3i pos, PrilerelNetworkGamer gamer,PrilerelPlayer localPlayer)
        {
            // Succeeds only if it can take the lock and the voxel is solid. The removed thing goes
            // to the player's inventory, or is dropped if the inventory is full, and the voxel
            // becomes Air.
            long lockKey = VoxelLock.GetLockKey(pos);

            if (!VoxelLock.LockVoxel(lockKey, (byte)VoxelType.Air))
            {
                return false;
            }

            VoxelType vlockAt = (VoxelType)World.WORLD.VoxelAt(pos);

            if (vlockAt == VoxelType.Air || vlockAt == VoxelType.Invisible)
            {
                VoxelLock.UnLockVoxel(lockKey);
                return false;
            }

            BaseItem removedItem = RemoveItemInGrid(pos, gamer);

           
            if (removedItem == null)
            {
                // A plain voxel with no grid item gives a new item of its voxel type, so breaking
                // terrain still yields something.
                removedItem = ItemFactory.GetItem(vlockAt);
            }

            //if it is not a bot, give the item to the player
            if (!gamer.IsBot)
            {
                // Bots remove voxels without collecting anything; the item is simply discarded.
                if (!localPlayer.AddToInventory(removedItem))
                {
                    localPlayer.Drop(_gameWorld, removedItem);
                }
            }

            VLockChangeLog.LogChange(pos.X, pos.Y, pos.Z, (byte)VoxelType.Air);

            SetVoxelCommand command = SetVoxelCommand.AllocateCommand(pos, (byte)VoxelType.Air, null, false);

            World.WORLD.SetVoxel(command);

            return true;
        }

        /// <summary>
        /// Same steps as the local removal, plus a broadcast so that clients clear the voxel. The
        /// message carries type 0 because clients clear the position regardless of type.
        /// </summary>
        private bool RemoveVoxel_Host(Vector3i pos,PrilerelNetworkGamer gamer,PrilerelPlayer localPlayer)
        {
            long lockKey = VoxelLock.GetLockKey(pos);


            if (!VoxelLock.LockVoxel(lockKey, (byte)VoxelType.Air))
            {
                return false;
            }

            VoxelType vLock = (VoxelType)World.WORLD.VoxelAt(pos);

            // A failed check releases the lock that was just taken, so the position stays open for
            // later attempts.
            if (vLock == VoxelType.Air || vLock == VoxelType.Invisible)
            {//remove item mostly used for doors!
                VoxelLock.UnLockVoxel(lockKey);
                return false;
            }

            BaseItem removedItem = RemoveItemInGrid(pos, gamer);

            if (removedItem == null)
            {
                removedItem = ItemFactory.GetItem(vLock);
            }

            if (!gamer.IsBot)
            {
                if (!localPlayer.AddToInventory(removedItem))
                {
                    localPlayer.Drop(_gameWorld, removedItem);
                }
            }

            VLockChangeLog.LogChange(pos.X, pos.Y, pos.Z, (byte)VoxelType.Air);

            SetVoxelCommand command = SetVoxelCommand.AllocateCommand(pos, (byte)VoxelType.Air, null, false);

            if (PrilerelNetworkHandler.NetworkHandler.IsNetworkGame)
            {
                // The broadcast is sent before the local SetVoxel, and peers that can't lock yet
                // queue the message for replay.
                NetworkMessage msg = RemoveVoxelMessage.PackMessage(pos, 0);
                msg.Gamer_From = PrilerelNetworkHandler.NetworkHandler.Host;
                msg.Broadcast = true;
                PrilerelNetworkHandler.NetworkHandler.SendMessageR(msg);
            }

            World.WORLD.SetVoxel(command);

            return true;
        }

        /// <summary>
        /// Remove voxel 'CLIENT' only! [MULTIPLAYER]
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="gamer"></param>
        /// <returns></returns>
        private bool RemoveVoxel_Client(Vector3i pos, PrilerelNetworkGamer gamer)
        {
            // The client clears the voxel and its grid item right away but adds nothing to the
            // inventory. The item only comes with the host's ACK, through RemoveVoxel_ACK.
            long lockKey = VoxelLock.GetLockKey(pos);

            if (!VoxelLock.LockVoxel(lockKey, (byte)VoxelType.Air))
            {
                return false;
            }

            VoxelType vlockAt = (VoxelType)World.WORLD.VoxelAt(pos);

            if (vlockAt == VoxelType.Air || vlockAt == VoxelType.Invisible)
            {//remove item mostly used for doors!
                VoxelLock.UnLockVoxel(lockKey);
                return false;
            }

            RemoveItemInGrid(pos, gamer);

            VLockChangeLog.LogChange(pos.X, pos.Y, pos.Z, (byte)VoxelType.Air);

            // The flag is true only in the client paths, and ClearACK at this position is later
            // called by the ACK or REWIND handler.
            SetVoxelCommand command = SetVoxelCommand.AllocateCommand(pos, (byte)VoxelType.Air, null, true);

            World.WORLD.SetVoxel(command);

            // Sends the type the client saw, so the host can use it when its own world shows
            // Overflow at that position.
            NetworkMessage msg = RemoveVoxelMessage.PackMessage(pos, (byte)vlockAt);
            msg.Gamer_To = PrilerelNetworkHandler.NetworkHandler.Host;
            msg.Broadcast = false;
            PrilerelNetworkHandler.NetworkHandler.SendMessageR(msg);

            return true;
        }

        /// <summary>
        /// Host-side check of a client's removal. If it passes, the host clears the voxel and
        /// broadcasts an ACK naming the client; the grid item that was removed travels with the
        /// ACK.
        /// </summary>
        private bool RemoveVoxel_HostValidate(Vector3i pos, byte remVoxType, PrilerelNetworkGamer gamer)
        {
            long lockKey = VoxelLock.GetLockKey(pos);

            if (!VoxelLock.LockVoxel(lockKey, (byte)VoxelType.Air))
            {
                return false;
            }

            VoxelType vlockAt = (VoxelType)World.WORLD.VoxelAt(pos);

            // Overflow is resolved in two steps: first the change log's record, then, if that is
            // also Overflow, the type the client reported.
            if (vlockAt == VoxelType.Overflow)
            {
                //try redo a change from LOG (this might save an item that is lost)... this should be VERY unlikely and save an item that
                //would have been lost before
                vlockAt = (VoxelType)VLockChangeLog.GatherTypeAt(pos.X, pos.Y, pos.Z);

                if (vlockAt == VoxelType.Overflow)
                {
                    vlockAt = (VoxelType)remVoxType;
                }
            }

            if (vlockAt == VoxelType.Air || vlockAt == VoxelType.Invisible)
            {//remove item mostly used for doors!
                VoxelLock.UnLockVoxel(lockKey);
                return false;
            }

            // The removed item, or null, goes into the ACK, so the requesting client receives that
            // exact item and not a new one.
            BaseItem removedItem = RemoveItemInGrid(pos, gamer);

            VLockChangeLog.LogChange(pos.X, pos.Y, pos.Z, (byte)VoxelType.Air);

            SetVoxelCommand command = SetVoxelCommand.AllocateCommand(pos, (byte)VoxelType.Air, null, false);

            World.WORLD.SetVoxel(command);
            NetworkMessage msg = RemoveVoxelMessage_ACK.PackMessage(pos, removedItem, (byte)vlockAt, gamer.UniqueID);
            msg.Broadcast = true;
            msg.Gamer_From = PrilerelNetworkHandler.NetworkHandler.Host;
            PrilerelNetworkHandler.NetworkHandler.SendMessageR(msg);

            return true;
        }

        /// <summary>
        /// Peers other than the requester apply the removal as if the host had sent it, or queue it
        /// for replay. The requester clears its pending state and takes the item.
        /// </summary>
        public void RemoveVoxel_ACK(RemoveVoxelMessage_ACK msg, PrilerelPlayer localPlayer)
        {
            if (msg.AckTargetPlayerUniqueId != PrilerelNetworkHandler.NetworkHandler.ThisGamer.UniqueID)
            {
                var removeMsg = new RemoveVoxelMessage() { Position = msg.Position };
                if (!RemoveVoxel_FromHost(removeMsg))
                {
                    _networkReplayRemoveList.Add(removeMsg);
                }
            }
            else
            {
                //the acking player can clear any rewind information
                SetVoxelCommand.ClearACK(msg.Position);

                //but if the item that was there.. 
                BaseItem item = msg.Item;
                // If the ACK carried no grid item, a new one is made from the voxel type the host
                // confirmed.
                if (item == null)
                {
                    item = ItemFactory.GetItem((VoxelType)msg.VType);
                }

                if (!localPlayer.AddToInventory(item))
                {
                    localPlayer.Drop(_gameWorld, item);
                }
            }
        }

        /// <summary>
        /// Only clears the client's pending state for the position; the voxel and inventory are not
        /// touched here.
        /// </summary>
        public void RemoveVoxel_REWIND(RemoveVoxelMessage_REWIND msg)
        {
            //CLIENT PROCESSES THIS!!!
            SetVoxelCommand.ClearACK(msg.Position);
        }
        #endregion

        #region BATCH

        /// <summary>
        /// The batch version of RemoveVoxel. The host and client paths may shrink the caller's
        /// positions list in place.
        /// </summary>
        public void RemoveVoxelBatch(List<Vector3i> positions, PrilerelNetworkGamer gamer, PrilerelPlayer localPlayer)
        {
            if (!PrilerelNetworkHandler.NetworkHandler.IsNetworkGame)
            {
                RemoveVoxelBatch_LocalGame(positions, gamer);
                return;
            }

            if (gamer.IsHost)
            {
                RemoveVoxelBatch_Host(positions, gamer, localPlayer);
                return;
            }

            RemoveVoxelBatch_Client(positions, gamer);
        }

        /// <summary>
        /// Skips positions it can't lock or that are already Air/Invisible, and collects one
        /// command per removed voxel. The batch is applied even when no command was collected.
        /// Unlike single removals, nothing is added to an inventory.
        /// </summary>
        private void RemoveVoxelBatch_LocalGame(List<Vector3i> positions, PrilerelNetworkGamer gamer)
        {
            List<SetVoxelCommand> batchCommands = new List<SetVoxelCommand>();

            foreach (Vector3i vec in positions)
            {
                long lockKey = VoxelLock.GetLockKey(vec);

                if (VoxelLock.LockVoxel(lockKey, (byte)VoxelType.Air))
                {
                    VoxelType vlockAt = (VoxelType)World.WORLD.VoxelAt(vec);

                    if (vlockAt == VoxelType.Air || vlockAt == VoxelType.Invisible)
                    {
                        VoxelLock.UnLockVoxel(lockKey);
                    }
                    else
                    {
                        RemoveItemInGrid(vec, gamer);

                        VLockChangeLog.LogChange(vec.X, vec.Y, vec.Z, (byte)VoxelType.Air);
                        SetVoxelCommand command = SetVoxelCommand.AllocateCommand(vec, (byte)VoxelType.Air, null, false);

                        batchCommands.Add(command);
                    }
                }
            }

            World.WORLD.SetVoxelBatch(batchCommands);
        }

        /// <summary>
        /// A batch from the host is applied, with any locked leftovers replayed. A batch from a
        /// client is checked by the host, and rejected positions are dropped without a REWIND.
        /// </summary>
        public void RemoveVoxelBatch_FromNetwork(RemoveVoxelBatchMessage msg, PrilerelNetworkGamer from)
        {
            if (from.IsHost)
            {
                if (!RemoveVoxelBatch_FromHost(msg))
                {
                    _networkReplayRemoveBatchList.Add(msg);
                }
            }
            else
            {
                RemoveVoxelBatch_HostValidate(msg.Positions, from);
            }
        }

        /// <summary>
        /// Prunes positions that can't be locked or are already empty, broadcasts the rest, and
        /// applies them as one batch.
        /// </summary>
        private void RemoveVoxelBatch_Host(List<Vector3i> positions, PrilerelNetworkGamer gamer, PrilerelPlayer localPlayer)
        {
            List<SetVoxelCommand> batchCommands = new List<SetVoxelCommand>();

            for (int i = 0; i < positions.Count; ++i)
            {
                Vector3i vec = positions[i];

                long lockKey = VoxelLock.GetLockKey(vec);


                if (!VoxelLock.LockVoxel(lockKey, (byte)VoxelType.Air))
                {
                    // Removing at i and then decrementing i makes the loop check the element that
                    // moved into slot i. For [A,B,C] with A locked, it next looks at B at index 0.
                    positions.RemoveAt(i);
                    --i;
                    continue;
                }

                VoxelType vlockAt = (VoxelType)World.WORLD.VoxelAt(vec);

                if (vlockAt == VoxelType.Air || vlockAt == VoxelType.Invisible)
                {//remove item mostly used for doors!
                    VoxelLock.UnLockVoxel(lockKey);
                    positions.RemoveAt(i);
                    --i;
                    continue;
                }

                RemoveItemInGrid(vec, gamer);

                VLockChangeLog.LogChange(vec.X, vec.Y, vec.Z, (byte)VoxelType.Air);

                SetVoxelCommand command = SetVoxelCommand.AllocateCommand(vec, (byte)VoxelType.Air, null, false);
                batchCommands.Add(command);

            }

            // Only the positions that passed are sent, and only if any are left.
            if (PrilerelNetworkHandler.NetworkHandler.IsNetworkGame)
            {
                //if there is something in the list, send it back (otherwise why the hell bother asking?)
                if (positions.Count != 0)
                {
                    NetworkMessage msg = RemoveVoxelBatchMessage.PackMessage(positions);
                    msg.Gamer_From = PrilerelNetworkHandler.NetworkHandler.Host;
                    msg.Broadcast = true;
                    PrilerelNetworkHandler.NetworkHandler.SendMessageR(msg);
                }

            }

            if (batchCommands.Count != 0)
            {
                World.WORLD.SetVoxelBatch(batchCommands);
            }
        }

        /// <summary>
        /// Applies a batch remove sent by the host. Returns true if batch remove request is completed
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private bool RemoveVoxelBatch_FromHost(RemoveVoxelBatchMessage msg)
        {
            // Applies each position whose lock is free, with no check of the current type, and
            // removes it from the message. The caller can then retry the same message object
            // holding only the positions still left.
            List<SetVoxelCommand> batchCommands = new List<SetVoxelCommand>();

            for (int i = 0; i < msg.Positions.Count; ++i)
            {
                Vector3i vec = msg.Positions[i];
                long lockKey = VoxelLock.GetLockKey(vec);

                if (VoxelLock.LockVoxel(lockKey, (byte)VoxelType.Air))
                {
                    RemoveItemInGrid(vec, PrilerelNetworkHandler.NetworkHandler.Host);

                    VLockChangeLog.LogChange(vec.X, vec.Y, vec.Z, (byte)VoxelType.Air);

                    SetVoxelCommand command = SetVoxelCommand.AllocateCommand(vec, (byte)VoxelType.Air, null, false);
                    batchCommands.Add(command);
                    // Shrinking msg.Positions here is how a partial failure is carried over to
                    // NetworkReplay.
                    msg.Positions.RemoveAt(i);
                    --i;
                }
            }

            World.WORLD.SetVoxelBatch(batchCommands);

            // For example, if 5 positions came in and 2 were locked, 3 are applied, 2 stay in the
            // message, and the method returns false.
            return (msg.Positions.Count == 0);
        }

        /// <summary>
        /// Applies the removal locally at once and sends the positions that passed to the host.
        /// Positions that can't be locked or are already empty are removed from the caller's list
        /// and left out of the request.
        /// </summary>
        private void RemoveVoxelBatch_Client(List<Vector3i> positions, PrilerelNetworkGamer gamer)
        {
            List<SetVoxelCommand> batchCommands = new List<SetVoxelCommand>();

            for (int i = 0; i < positions.Count; ++i)
            {
                Vector3i vec = positions[i];

                long lockKey = VoxelLock.GetLockKey(vec);


                if (!VoxelLock.LockVoxel(lockKey, (byte)VoxelType.Air))
                {
                    positions.RemoveAt(i);
                    --i;
                    continue;
                }

                VoxelType vlockAt = (VoxelType)World.WORLD.VoxelAt(vec);

                if (vlockAt == VoxelType.Air || vlockAt == VoxelType.Invisible)
                {//remove item mostly used for doors!
                    VoxelLock.UnLockVoxel(lockKey);
                    positions.RemoveAt(i);
                    --i;
                    continue;
                }

                RemoveItemInGrid(vec, gamer);

                VLockChangeLog.LogChange(vec.X, vec.Y, vec.Z, (byte)VoxelType.Air);

                SetVoxelCommand command = SetVoxelCommand.AllocateCommand(vec, (byte)VoxelType.Air, null, false);
                
                batchCommands.Add(command);
            }

            if (positions.Count != 0)
            {
                NetworkMessage msg = RemoveVoxelBatchMessage.PackMessage(positions);
                msg.Gamer_To = PrilerelNetworkHandler.NetworkHandler.Host;
                msg.Broadcast = false;
                PrilerelNetworkHandler.NetworkHandler.SendMessageR(msg);
            }
            if (batchCommands.Count != 0)
            {
                World.WORLD.SetVoxelBatch(batchCommands);
            }
        }

        /// <summary>
        /// Host check of a client's batch. It applies what it can and broadcasts an ACK that lists
        /// only the accepted positions and names the requester.
        /// </summary>
        private void RemoveVoxelBatch_HostValidate(List<Vector3i> positions, PrilerelNetworkGamer gamer)
        {
            List<SetVoxelCommand> batchCommands = new List<SetVoxelCommand>();

            for (int i = 0; i < positions.Count; ++i)
            {
                Vector3i vec = positions[i];

                long lockKey = VoxelLock.GetLockKey(vec);


                if (!VoxelLock.LockVoxel(lockKey, (byte)VoxelType.Air))
                {
                    positions.RemoveAt(i);
                    --i;
                    continue;
                }

                VoxelType vlockAt = (VoxelType)World.WORLD.VoxelAt(vec);

                if (vlockAt == VoxelType.Air || vlockAt == VoxelType.Invisible)
                {//remove item mostly used for doors!
                    VoxelLock.UnLockVoxel(lockKey);
                    positions.RemoveAt(i);
                    --i;
                    continue;
                }

                RemoveItemInGrid(vec, gamer);

                VLockChangeLog.LogChange(vec.X, vec.Y, vec.Z, (byte)VoxelType.Air);

                SetVoxelCommand command = SetVoxelCommand.AllocateCommand(vec, (byte)VoxelType.Air, null, false);

                batchCommands.Add(command);

            }

            // The batch is applied before the ACK is sent.
            if (batchCommands.Count != 0)
            {
                World.WORLD.SetVoxelBatch(batchCommands);
            }

            if (positions.Count != 0)
            {
                NetworkMessage msg = RemoveVoxelBatchMessage_ACK.PackMessage(positions, gamer.UniqueID);
                msg.Broadcast = true;
                msg.Gamer_From = PrilerelNetworkHandler.NetworkHandler.Host;
                PrilerelNetworkHandler.NetworkHandler.SendMessageR(msg);
            }
        }

        /// <summary>
        /// Peers other than the requester apply the listed positions, queueing leftovers for
        /// replay. The requester does nothing, because it already applied the removal.
        /// </summary>
        public void RemoveVoxelBatch_ACK(RemoveVoxelBatchMessage_ACK msg)
        {
            //if the player it was meant for did not already send ACKNOWLEDGE message
            if (msg.AckTargetPlayerUniqueId != PrilerelNetworkHandler.NetworkHandler.ThisGamer.UniqueID)
            {
                // A new message object is built over the ACK's own Positions list, so the removals
                // done during apply also shrink that list.
                var newMsg = new RemoveVoxelBatchMessage() { Positions = msg.Positions };
                if (!RemoveVoxelBatch_FromHost(newMsg))
                {
                    _networkReplayRemoveBatchList.Add(newMsg);
                }
            }
        }
        #endregion
        #endregion

        #region Operations :  set:  Voxel/Item

        #region SetItem and SetVoxelItem (both methods)
        //set the item... SetVoxel_FromNetwork responds to broadcast ACK message and broadcast remove REWIND message?



        public bool SetVoxel(VoxelTypeItem item, PrilerelNetworkGamer gamer, PrilerelPlayer localPlayer)
        {
            //set the owner to the acting player id
            {
                //set the owner of the item if you need to be able to track that the item was removed
                IOwnerInteractive ownerInteractive = item as IOwnerInteractive;
                // Any item that supports an owner gets the local player's UniqueId stamped on it,
                // so later code can tell who placed it.
                if (ownerInteractive != null)
                {
                    ownerInteractive.UniqueId = localPlayer.UniqueId;
                }

                if (item != null)
                {
                    // A fresh network id is given before any path runs, so a network message and
                    // the local grid item share the same id.
                    item.NetworkId = GetItemNetworkID();
                }
            }
            //set the voxel or prepare to set it
            if (!PrilerelNetworkHandler.NetworkHandler.IsNetworkGame)
            {
                return SetVoxel_LocalGame(item, gamer);
            }

            if (gamer.IsHost)
            {
                return SetVoxel_Host(item, gamer, localPlayer);
            }

            return SetVoxel_Client(item, gamer, localPlayer);
        }

        //located in main game thread
        private bool SetVoxel_LocalGame(VoxelTypeItem item, PrilerelNetworkGamer gamer)
        {
            // Places the item only into Air. It locks the voxel with the item's type, puts the
            // item into the grid, logs the change and issues the set command.
            long lockKey = VoxelLock.GetLockKey(item.Position);

            if (!VoxelLock.LockVoxel(lockKey, (byte)item.VoxType))
            {
                return false;
            }

            VoxelType vlockAt = (VoxelType)World.WORLD.VoxelAt(item.Position);

            if (vlockAt != VoxelType.Air)
            {
                VoxelLock.UnLockVoxel(lockKey);
                return false;
            }


            AddItemToWorldGridItems(item);

            VLockChangeLog.LogChange(item.Position.X, item.Position.Y, item.Position.Z, (byte)item.VoxType);

            SetVoxelCommand command = SetVoxelCommand.AllocateCommand(item.Position, (byte)item.VoxType, item, false);
            World.WORLD.SetVoxel(command);

            return true;
        }

        /// <summary>
        /// Same check as the local placement, then broadcasts the placement together with the
        /// player's current energy weapon, so that peers can replay the weapon effect.
        /// </summary>
        private bool SetVoxel_Host(VoxelTypeItem item, PrilerelNetworkGamer gamer, PrilerelPlayer player)
        {
            long lockKey = VoxelLock.GetLockKey(item.Position);

            if (!VoxelLock.LockVoxel(lockKey, (byte)item.VoxType))
            {
                return false;
            }

            VoxelType vlockAt = (VoxelType)World.WORLD.VoxelAt(item.Position);

            if (vlockAt != VoxelType.Air)
            {
                VoxelLock.UnLockVoxel(lockKey);
                return false;
            }


            AddItemToWorldGridItems(item);

            VLockChangeLog.LogChange(item.Position.X, item.Position.Y, item.Position.Z, (byte)item.VoxType);

            SetVoxelCommand command = SetVoxelCommand.AllocateCommand(item.Position, (byte)item.VoxType, item, false);

            if (PrilerelNetworkHandler.NetworkHandler.IsNetworkGame)
            {
                //let all players know about the new voxel
                var weapon = player.GetTool() as EnergyWeapon;

                // The tooltip, weapon item id and bullet id let receivers look the weapon up and
                // run Place_IMP_Net.
                NetworkMessage msg = SetVoxelMessage.PackMessage(command, item, weapon.ToolTip, weapon.ItemId, weapon.GetBulletId());
                msg.Gamer_From = PrilerelNetworkHandler.NetworkHandler.Host;
                msg.Broadcast = true;
                PrilerelNetworkHandler.NetworkHandler.SendMessageR(msg);
            }

            World.WORLD.SetVoxel(command);

            return true;
        }
        
        //invoked by messages
        public bool SetVoxel_FromNetwork(SetVoxelMessage msg, PrilerelNetworkGamer from)
        {
            // A message from the host always returns true, even when it was only queued for
            // replay. A message from a client gets false, and a REWIND goes back to that client,
            // if the host check fails.
            if (from.IsHost)
            {
                if (!SetVoxel_FromHost(msg))
                {
                    _networkReplayList.Add(msg);
                }
                
                return true;
            }
            else
            {
                if (!SetVoxel_HostValidate(msg, from))
                {
                    // The REWIND carries the item and voxel type so the client can return the item
                    // to its inventory in SetVoxel_REWIND.
                    NetworkMessage rewindMsg = SetVoxelMessage_REWIND.PackMessage(msg.Position, msg.VoxelType, msg.item);

                    rewindMsg.Gamer_To = from;
                    rewindMsg.Broadcast = false;
                    PrilerelNetworkHandler.NetworkHandler.SendMessageR(rewindMsg);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Trusting apply on the receiving peer. It takes the lock, places the item and voxel, and
        /// plays the placement effect if the weapon id resolves to an EnergyWeapon. It fails only
        /// when the lock is busy.
        /// </summary>
        private bool SetVoxel_FromHost(SetVoxelMessage msg)
        {
            long lockKey = VoxelLock.GetLockKey(msg.Position);

            if (!VoxelLock.LockVoxel(lockKey, (byte)VoxelType.Air))
            {
                return false;
            }

            AddItemToWorldGridItems(msg.item);
            VLockChangeLog.LogChange(msg.Position.X, msg.Position.Y, msg.Position.Z, msg.VoxelType);

            SetVoxelCommand command = SetVoxelCommand.AllocateCommand(msg.Position, msg.VoxelType, msg.item as VoxelTypeItem, false);
            World.WORLD.SetVoxel(command);

            // The bullet is looked up with a type test, so it can be null if the id doesn't name a
            // Bullet, and it is passed on as it is.
            var b = ItemFactory.Factory.GetItem_ReadOnly(msg.BulletID) as Bullet;

            var weapon = ItemFactory.Factory.GetItem_ReadOnly(msg.WeaponID) as EnergyWeapon;

            if (weapon != null)
            {
                var start = msg.Position.asVector3();
                // The effect runs from the voxel's corner to a point half a unit further on each
                // axis. For voxel (4,2,7) that is (4,2,7) to (4.5,2.5,7.5).
                weapon.Place_IMP_Net(b, msg.ToolTip, start, start + Vector3.One * 0.5f);
            }

            return true;
        }

        /// <summary>
        /// The client places the voxel and grid item right away, then tells the host. If the host
        /// refuses, its REWIND takes the item out of the grid and gives it back to the player.
        /// </summary>
        private bool SetVoxel_Client(VoxelTypeItem item, PrilerelNetworkGamer gamer, PrilerelPlayer localPlayer)
        {
            long lockKey = VoxelLock.GetLockKey(item.Position);

            //if the lock is not even available there is no reason to check the world
            if (!VoxelLock.LockVoxel(lockKey, (byte)item.VoxType))
            {
                return false;
            }

            // Only an Air cell can take the item; any other type releases the lock and returns
            // false before anything is logged or sent.
            VoxelType vlockAt = (VoxelType)World.WORLD.VoxelAt(item.Position);

            //CLIENT IS ONLY THING THIS (rewind stage 1)
            if (vlockAt != VoxelType.Air)
            {
                VoxelLock.UnLockVoxel(lockKey);

                return false;
            }

            VLockChangeLog.LogChange(item.Position.X, item.Position.Y, item.Position.Z, (byte)item.VoxType);


            AddItemToWorldGridItems(item);

            // The flag is true for the client's own placement, and ClearACK at this position is
            // called when the host's ACK or REWIND arrives.
            SetVoxelCommand command = SetVoxelCommand.AllocateCommand(item.Position, (byte)item.VoxType, item, true);

            var bPlayer = localPlayer.GetTool() as EnergyWeapon;

            NetworkMessage msg = SetVoxelMessage.PackMessage(command, item, bPlayer.ToolTip, bPlayer.ItemId, bPlayer.GetBulletId());
            msg.Gamer_To = PrilerelNetworkHandler.NetworkHandler.Host;
            msg.Broadcast = false;
            PrilerelNetworkHandler.NetworkHandler.SendMessageR(msg);

            World.WORLD.SetVoxel(command);

            return true;
        }
        
        //ONLY HOST WILL HAS VALIDATE
        private bool SetVoxel_HostValidate(SetVoxelMessage msg, PrilerelNetworkGamer gamer)
        {
            // Host check of a client's placement. A weapon id that doesn't resolve to an
            // EnergyWeapon refuses the placement before any lock is taken.
            var b = ItemFactory.Factory.GetItem_ReadOnly(msg.BulletID) as Bullet;

            var weapon = ItemFactory.Factory.GetItem_ReadOnly(msg.WeaponID) as EnergyWeapon;

            //a placement can only be made with an energy weapon
            if (weapon == null)
            {
                return false;
            }

            long lockKey = VoxelLock.GetLockKey(msg.Position);

            //if the lock is not even available there is no reason to check the world
            if (!VoxelLock.LockVoxel(lockKey, (byte)VoxelType.Air))
            {
                return false;
            }

            VoxelType vlockAt = (VoxelType)World.WORLD.VoxelAt(msg.Position);

            // For Overflow the change log is asked for the last recorded type. If that is still
            // Overflow the placement is allowed, because of the test below.
            if (vlockAt == VoxelType.Overflow)
            {
                //try redo a change from LOG (this might save an item that is lost)...should be VERY unlikely and save an item that
                //would have been lost before
                vlockAt = (VoxelType)VLockChangeLog.GatherTypeAt(msg.Position.X, msg.Position.Y, msg.Position.Z);
            }

            // The placement is accepted only when the resolved cell is Air or Overflow.
            if ((vlockAt != VoxelType.Overflow) && (vlockAt != VoxelType.Air))
            {
                VoxelLock.UnLockVoxel(lockKey);
                return false;
            }

            AddItemToWorldGridItems(msg.item);

            VLockChangeLog.LogChange(msg.Position.X, msg.Position.Y, msg.Position.Z, msg.VoxelType);

            SetVoxelCommand command = SetVoxelCommand.AllocateCommand(msg.Position, msg.VoxelType, msg.item as VoxelTypeItem, false);

            
            

            // The ACK is broadcast before the host applies the placement itself, and it names the
            // requesting gamer so that only that client treats it as confirmation.
            NetworkMessage ackMsg = SetVoxelMessage_ACK.PackMessage(command, msg.item, gamer, msg.ToolTip, msg.WeaponID, msg.BulletID);
            ackMsg.Broadcast = true;
            ackMsg.Gamer_From = PrilerelNetworkHandler.NetworkHandler.Host;
            PrilerelNetworkHandler.NetworkHandler.SendMessageR(ackMsg);

            World.WORLD.SetVoxel(command);

            //do it
            var start= msg.Position.asVector3();
            // The host plays the placement effect locally, just as the receiving peers do in
            // SetVoxel_FromHost.
            weapon.Place_IMP_Net(b, msg.ToolTip,start, start + Vector3.One * 0.5f);


            return true;
        }

        //only the acting gamer will check if this is the voxel it requested
        public void SetVoxel_ACK(SetVoxelMessage_ACK msg, PrilerelNetworkGamer gamer)
        {
            // Peers that didn't request the placement rebuild a SetVoxelMessage from the ACK and
            // apply it, or queue it for replay. The requester only clears its pending state.
            if (msg.AckTargetPlayerUniqueId != PrilerelNetworkHandler.NetworkHandler.ThisGamer.UniqueID)
            {
                //do set voxel from the network message
                var failMsg = new SetVoxelMessage()
                    {
                        item = msg.item,
                        Position = msg.Position,
                        VoxelType = msg.VoxelType,
                        WeaponID = msg.WeaponID,
                        BulletID = msg.BulletID,
                        ToolTip = msg.ToolTip,
                    };

                if (!SetVoxel_FromHost(failMsg))
                {
                    _networkReplayList.Add(failMsg);
                }
            }
            else
            {
                SetVoxelCommand.ClearACK(msg.Position);
            }
        }

        public void SetVoxel_REWIND(SetVoxelMessage_REWIND msg, PrilerelNetworkGamer gamer, PrilerelPlayer localPlayer)
        {
            //the rewind can be handled just by local
            SetVoxelCommand.ClearACK(msg.Position);

            // The grid item at the position is taken back; if there is none, a new item is made
            // from the refused voxel type, so the player gets back what was placed.
            BaseItem removedItem = RemoveItemInGrid(msg.Position, PrilerelNetworkHandler.NetworkHandler.ThisGamer);

            if (removedItem == null)
            {
                removedItem = ItemFactory.GetItem((VoxelType)msg.VoxelType);
            }

            // If the inventory is full, the item is dropped into the world through the player
            // rather than lost.
            if (!localPlayer.AddToInventory(removedItem))
            {
                localPlayer.Drop(_gameWorld, removedItem);
            }
        }

        #endregion

        #endregion

        #region Network pack and unpack

        /// <summary>
        /// Puts the grid items and the live dropped list into one sync message, so a joining peer
        /// can rebuild both.
        /// </summary>
        public NetworkMessage PackItems()
        {
            List<BaseItem> worldItems = ItemsInWorld.GetAllItemsAsList();

            return SyncWorldItemsMessage.PackMessage(worldItems, _droppedItems);
        }
        public void UnPackItems(SyncWorldItemsMessage swiMsg)
        {
            // The grid is cleared before the received items are added, so items the sender doesn't
            // have don't survive the sync.
            ItemsInWorld.Clear();

            foreach (BaseItem item in swiMsg.WorldItemsList)
            {
                AddItemToWorldGridItems(item);
            }

            // The dropped list is replaced outright with the received items.
            _droppedItems.Clear();
            _droppedItems.AddRange(swiMsg.DroppedItemsList);
        }
        #endregion
    }
}
