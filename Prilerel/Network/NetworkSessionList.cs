using System;
using System.Collections.Generic;

namespace Prilerel.Network
{
    /// <summary>
    /// The sessions GetSessionList found. Dispose it once searching is done.
    /// </summary>
    public abstract class NetworkSessionList : List<NetworkSessionInfo>, IDisposable
    {
        public abstract void Dispose();
    }
}
