/*
 * Each Update pulls incoming messages into a receive list and offers each one to every registered
 * handler in registration order. Messages no handler claims are carried into the next Update
 * unless they are marked IgnoreIfUnhandled. One shared instance is exposed statically, and Clear
 * drops pending messages and, optionally, the handlers.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using Prilerel.IO;

namespace Prilerel.Network
{
    /// <summary>
    /// Manages state  in the game, relates to Network State not Game State
    /// </summary>
    public class NetworkGameState
    {
        public static readonly NetworkGameState GameState = new NetworkGameState();
        private readonly List<NetworkMessage> _receiveList = new List<NetworkMessage>(30);
        private readonly List<NetworkMessage> _requeueList = new List<NetworkMessage>(30);
        private readonly List<INetworkMessageHandler> _messageHandlers = new List<INetworkMessageHandler>(10);

        public void Clear()
        {
            // Parameterless Clear also drops every handler.
            Clear(true);
        }

        public void Clear(bool clearMessageHandlers)
        {
            _receiveList.Clear();
            _requeueList.Clear();
            if (clearMessageHandlers) _messageHandlers.Clear();
        }

        public void AddMessageHandler(INetworkMessageHandler handler)
        {
            _messageHandlers.Add(handler);
        }

        public void RemoveMessageHandler(INetworkMessageHandler handler)
        {
            _messageHandlers.Remove(handler);
        }

        public void Update(GameTime gameTime)
        {
            PrilerelNetworkHandler.NetworkHandler.ReceiveMessages(_receiveList);
            for (int i = 0; i < _receiveList.Count; i++)
            {
                bool handled = false;
                NetworkMessage message = _receiveList[i];
                for (int j = 0; j < _messageHandlers.Count; j++)
                {
                    bool msgHandled = _messageHandlers[j].HandleMessage(message, gameTime);
                    handled |= msgHandled;
                    // Once any handler has claimed the message, the buffer is rewound after each
                    // handler, so later handlers read it from the start.
                    if (handled && message.Buffer != null) message.Buffer.Position = 0;
                }
                // Unclaimed messages wait for a later Update, when other handlers may be
                // registered.
                if (!handled && !message.IgnoreIfUnhandled)
                {
                    _requeueList.Add(message);
                }
            }
            // Requeued messages stay in the receive list for the next Update's ReceiveMessages
            // call.
            _receiveList.Clear();
            _receiveList.AddRange(_requeueList);
            _requeueList.Clear();
        }

        private void LogCode(String message, byte code, object value)
        {
        }
    }
}
