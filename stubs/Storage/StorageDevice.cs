// Stands in for XNA 4.0's Microsoft.Xna.Framework.Storage.StorageDevice: the device is the data
// folder named by the XENOSQUAD_DATA setting (default ~/.local/share/XenoSquad). Choosing it and
// opening a container complete at once, calling the callback before Begin... returns.
using System;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        // Raised by nothing: the data folder is never unplugged.
        public static event EventHandler<EventArgs> DeviceChanged;

        readonly string _folder;

        StorageDevice(string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
        }

        public bool IsConnected { get { return Directory.Exists(_folder); } }

        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            string folder = Environment.GetEnvironmentVariable("XENOSQUAD_DATA");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "XenoSquad");
            return new CompletedResult(new StorageDevice(folder), callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((CompletedResult)result).Result;
        }

        /// <summary>The container is the folder of that name in the data folder.</summary>
        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            return new CompletedResult(new StorageContainer(Path.Combine(_folder, displayName)), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((CompletedResult)result).Result;
        }

        sealed class CompletedResult : IAsyncResult
        {
            public CompletedResult(object result, AsyncCallback callback, object state)
            {
                Result = result;
                AsyncState = state;
                AsyncWaitHandle = new ManualResetEvent(true);
                if (callback != null) callback(this);
            }

            public object Result { get; private set; }
            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get; private set; }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }
}
