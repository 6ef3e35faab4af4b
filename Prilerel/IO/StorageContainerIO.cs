/*
 * Wraps one XNA storage device and container in a shared instance, _scIO, that the static members
 * work on. InitializeDevice shows the device selector, whose result arrives later in
 * GetDeviceCallBack. InitializeStorageContainer then opens a named container and blocks until it
 * is open, and only after that do file calls work. File names and directory names are cached, so
 * existence checks answer from memory and are only as current as the calls that update the caches.
 * _storageLock guards the handles and several cache reads. A device disconnect sets IOFailure,
 * which UseStorageContainer honours until InitializeDevice or DeInit clears it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;

namespace Prilerel.IO
{
    /// <summary>
    /// Work that UseStorageContainer runs under the storage lock, given the shared instance and the
    /// caller's object. Its bool becomes UseStorageContainer's result.
    /// </summary>
    public delegate bool StorageContainerCallBack(StorageContainerIO sc, object obj);

    public class StorageContainerIO
    {
        /// <summary>
        /// The shared instance built by the initializer of _scIO. LoadFile and SaveFile reach the
        /// container through it.
        /// </summary>
        public static StorageContainerIO SCIO
        {
            get
            {
                return _scIO;
            }
        }

        /// <summary>
        /// Null until InitializeStorageContainer opens a container, and null again after DeInit or
        /// a new device is chosen. Members that call SC need it open.
        /// </summary>
        public StorageContainer SC
        {
            get
            {
                return _storageContainer;
            }
        }

        /// <summary>
        /// Set by the DeviceChanged handler when the device is missing or disconnected. Only
        /// InitializeDevice and DeInit reset it, so a reconnect alone does not clear it.
        /// </summary>
        public static bool IOFailure { get; private set; }

        /// <summary>
        /// Asks for a device only when none is held. The selector opens asynchronously, so the
        /// device is usually still null when this returns; DeviceExists turns true later in
        /// GetDeviceCallBack once a device is chosen.
        /// </summary>
        public static void InitializeDevice()
        {
            IOFailure = false;
            if (_scIO._storageDevice == null)
            {
                lock (_scIO._storageLock)
                {
                    _scIO.GetStorageDevice();
                }
            }
        }

        /// <summary>
        /// Returns the instance to its starting state under the lock, so InitializeDevice can begin
        /// again. It clears the handles, both caches, the flags and the DeviceChanged subscription.
        /// </summary>
        public static void DeInit()
        {
            lock (_scIO._storageLock)
            {
                if (_scIO._storageContainer != null)
                {
                    _scIO._storageContainer.Dispose();
                    // Polls IsDisposed every 10 ms, up to 3000 times (about 30 seconds), before
                    // dropping the reference. The loop ends early once disposal completes.
                    for (int i = 3000; !_scIO._storageContainer.IsDisposed && i > 0; i--)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                }
                _scIO._storageContainer = null;
                _scIO._storageDevice = null;
                _scIO.Filenames.Clear();
                _scIO._fileNamesLoaded = false;
                _scIO.FlushDirectoryNames();
                IOFailure = false;
                _scIO.IsConnected = false;
                _scIO.IsShowingGuide = false;
                // Undoes the subscription that GetStorageDevice adds before showing the selector.
                StorageDevice.DeviceChanged -= StorageDevice_DeviceChanged;
            }
        }

        /// <summary>
        /// A missing or disconnected device sets IOFailure, which makes UseStorageContainer refuse
        /// work. A reconnect updates IsConnected but leaves IOFailure as it was.
        /// </summary>
        static void StorageDevice_DeviceChanged(object sender, EventArgs e)
        {
            if (_scIO._storageDevice == null)
            {
                _scIO.IsConnected = false;
                IOFailure = true;
                return;
            }
            _scIO.IsConnected = _scIO._storageDevice.IsConnected;
            if (!_scIO.IsConnected)
            {
                IOFailure = true;
            }
        }

        public static bool DeviceExists
        {
            get
            {
                return _scIO._storageDevice != null;
            }
        }

        public static bool ContainerExists
        {
            get
            {
                return _scIO._storageContainer != null;
            }
        }

        /// <summary>
        /// Returns false without calling callBack when no container is open or IOFailure is set.
        /// Otherwise it runs callBack under the lock and passes its result back. The container
        /// check happens before the lock is taken.
        /// </summary>
        public static bool UseStorageContainer(StorageContainerCallBack callBack, object callObject)
        {
            if (_scIO._storageContainer == null || IOFailure)
            {
                return false;
            }
            bool result;
            lock (_scIO._storageLock)
            {
                result = callBack(_scIO, callObject);
            }
            return result;
        }

        /// <summary>
        /// Guards the device and container handles and the name caches in the members that take it.
        /// UseStorageContainer callbacks also run under it.
        /// </summary>
        private object _storageLock = new object();

        private StorageDevice _storageDevice;
        private StorageContainer _storageContainer;
        /// <summary>
        /// Passed as the state object of BeginShowSelector.
        /// </summary>
        private object _stateobj = "Where do you want to Save";

        private bool IsConnected;
        /// <summary>
        /// True from the moment the selector is requested until GetDeviceCallBack runs, so a second
        /// request in between shows nothing.
        /// </summary>
        private bool IsShowingGuide;

        public StorageContainerIO()
        {

        }
        /// <summary>
        /// Does nothing while the Guide, or a selector of its own, is already showing. Otherwise it
        /// drops the old container and device, subscribes to DeviceChanged and starts the selector.
        /// Any exception leaves the device null and is logged, never rethrown.
        /// </summary>
        private void GetStorageDevice()
        {
            try
            {
                if (!Guide.IsVisible && !IsShowingGuide)
                {
                    if (_storageContainer != null)
                    {
                        _storageContainer.Dispose();
                        _storageContainer = null;
                    }
                    _storageDevice = null;
                    StorageDevice.DeviceChanged += StorageDevice_DeviceChanged;
                    AsyncCallback callback = new AsyncCallback(GetDeviceCallBack);
                    // Set before BeginShowSelector so that a call arriving while the selector is
                    // open is skipped. The catch below clears it again, so a failed start can be
                    // retried.
                    IsShowingGuide = true;
                    try
                    {
                        StorageDevice.BeginShowSelector(callback, _stateobj);
                    }
                    catch (Exception ex)
                    {
                        IsShowingGuide = false;
                        _storageDevice = null;
                        IsConnected = false;
                        Logger.Log(ex);
                        return;
                    }
                    
                    // The selector has normally not returned by this point, so IsConnected stays
                    // false here unless GetDeviceCallBack has already stored a device.
                    IsConnected = false;
                    if (_storageDevice != null)
                    {
                        IsConnected = _storageDevice.IsConnected;
                    }
                }
            }
            catch (Exception e)
            {
                _storageDevice = null;
                IsConnected = false;
                Logger.Log(e);
            }
        }

        /// <summary>
        /// Completes the selector: it stores the chosen device, which may be null, and frees the
        /// wait handle. Clearing IsShowingGuide lets InitializeDevice show the selector again.
        /// </summary>
        private void GetDeviceCallBack(IAsyncResult result)
        {
            _storageDevice = StorageDevice.EndShowSelector(result);
            // A container opened on the previous device is disposed, so InitializeStorageContainer
            // has to open one on the new device.
            if (_storageDevice != null && _storageContainer != null)
            {
                _storageContainer.Dispose();
                _storageContainer = null;
            }
            result.AsyncWaitHandle.Close();
            result.AsyncWaitHandle.Dispose();
            result = null;
            IsShowingGuide = false;
            if (_storageDevice != null)
            {
                IsConnected = _storageDevice.IsConnected;
            }
        }

        /// <summary>
        /// Does nothing without a device. Otherwise it disposes any open container, then opens the
        /// gameTitle container and waits on its handle, so the calling thread blocks until the open
        /// completes. If EndOpenContainer throws, the exception is logged and the container stays
        /// null. ContainerExists is then false and UseStorageContainer refuses work.
        /// </summary>
        public static void InitializeStorageContainer(string gameTitle)
        {
            if (_scIO._storageDevice == null)
            {
                return;
            }
            IAsyncResult async;
            if (_scIO._storageContainer != null)
            {
                lock (_scIO._storageLock)
                {
                    _scIO._storageContainer.Dispose();
                    _scIO._storageContainer = null;
                }
            }

            lock (_scIO._storageLock)
            {
                async = _scIO._storageDevice.BeginOpenContainer(gameTitle, null, null);
                async.AsyncWaitHandle.WaitOne();
                try
                {
                    _scIO._storageContainer = _scIO._storageDevice.EndOpenContainer(async);
                }
                catch (Exception e)
                {
                    if (_scIO._storageContainer != null)
                    {
                        _scIO._storageContainer.Dispose();
                        _scIO._storageContainer = null;
                    }
                    Logger.Log(e);
                    return;
                }
                finally
                {
                    async.AsyncWaitHandle.Close();
                }
            }
        }

        public static List<string> GetDirectoryNamesOnStartup()
        {
            return _scIO.GetDirectoryNames_OnStartup();
        }

        public static void GetFileNamesOnStartup()
        {
            _scIO.GetFileNames_OnStartup();
        }

        /// <summary>
        /// Loads the name cache on first use, then answers from it with List.Contains, which is an
        /// ordinal, case-sensitive match. Files added or removed outside this class stay invisible
        /// until ResetFilenames forces a reload. With no container it answers false.
        /// </summary>
        public bool CheckFileExists(string filename)
        {
            if (_storageContainer == null)
            {
                return false;
            }
            bool result;
            lock (_storageLock)
            {
                if (!_fileNamesLoaded)
                {
                    _fileNamesLoaded = GetFileNames();
                }
                result = Filenames.Contains(filename);
            }
            return result;
        }

        /// <summary>
        /// Fills the cache once. Later calls do nothing until ResetFilenames or DeInit clears
        /// _fileNamesLoaded.
        /// </summary>
        public void GetFileNames_OnStartup()
        {
            if (!_fileNamesLoaded)
            {
                _fileNamesLoaded = GetFileNames();
            }
        }

        /// <summary>
        /// Replaces Filenames with a new list, so references to the old list stop seeing changes.
        /// It collects the container's root names and, when GlobalHelpers.worldName is set, the
        /// names in that folder and its Network subfolder; for a world named Alpha it reads Alpha\
        /// and Alpha\Network\. A failure in the world part is logged and the method still returns
        /// true. False means only that no container was open.
        /// </summary>
        private bool GetFileNames()
        {
            Filenames = new List<string>();
            if (_storageContainer == null)
            {
                return false;
            }

            string[] names = _storageContainer.GetFileNames();
            foreach (string n in names)
            {
                Filenames.Add(n);
            }

            if (GlobalHelpers.worldName != null)
            {
                try
                {
                    if (_storageContainer.DirectoryExists(GlobalHelpers.worldName))
                    {
                        string world = GlobalHelpers.worldName + '\\';
                        names = _storageContainer.GetFileNames(world);
                        foreach (string n in names)
                        {
                            Filenames.Add(n);
                        }

                        string net = world + "Network\\";
                        if (_storageContainer.DirectoryExists(net))
                        {
                            names = _storageContainer.GetFileNames(net);
                            foreach (string n in names)
                            {
                                Filenames.Add(n);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }
            }

            return true;
        }

        /// <summary>
        /// Only clears the loaded flag. The old list stays in place until the next CheckFileExists
        /// or GetFileNamesOnStartup rebuilds it.
        /// </summary>
        public static void ResetFilenames()
        {
            if (_scIO == null)
            {
                return;
            }
            _scIO._fileNamesLoaded = false;
        }

        /// <summary>
        /// Adds to the cache only, without the lock or a duplicate check.
        /// </summary>
        public void AddFile(string fileName)
        {
            Filenames.Add(fileName);
        }

        /// <summary>
        /// Deletes an existing file first so the new stream starts empty. It adds the name to the
        /// cache only when it was not already there, keeping one entry per name. It needs an open
        /// container; when there is none, SaveFile logs the exception that results.
        /// </summary>
        public Stream CreateFile(string filename)
        {
            bool needsAdd = true;
            if (CheckFileExists(filename))
            {
                SC.DeleteFile(filename);
                needsAdd = false;
            }
            Stream stream = SC.CreateFile(filename);
            if (needsAdd)
            {
                Filenames.Add(filename);
            }
            return stream;
        }

        /// <summary>
        /// Clears the cache before anything else, so with no device or container the returned list
        /// is empty. It returns the cache list itself, not a copy. A failed listing is ignored and
        /// leaves whatever names were added before the failure.
        /// </summary>
        private List<string> GetDirectoryNames_OnStartup()
        {
            _directoryNames.Clear();
            lock (_storageLock)
            {
                if (_storageDevice == null || _storageContainer == null)
                {
                    return _directoryNames;
                }
                try
                {
                    string[] directories = _storageContainer.GetDirectoryNames();
                    foreach (string d in directories)
                    {
                        _directoryNames.Add(d);
                    }
                }
                catch (Exception)
                {
                }
            }
            return _directoryNames;
        }

        /// <summary>
        /// Returns a new list of the cached directory names whose first prefix.Length characters
        /// match prefix under string.Compare, a culture-sensitive, case-sensitive comparison. For
        /// the prefix Save and the names Save1, save2 and Load, the result is Save1 alone.
        /// </summary>
        public List<string> GetDirectoryNames(string prefix)
        {
            List<string> list = new List<string>();
            if (_directoryNames == null)
            {
                return list;
            }
            lock (_storageLock)
            {
                foreach (string n in _directoryNames)
                {
                    if (string.Compare(n, 0, prefix, 0, prefix.Length) == 0)
                    {
                        list.Add(n);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Updates the caches only; nothing is deleted from storage. File entries that start with
        /// world plus a backslash are dropped, so for world A the entries A\x and A\y go while AB\z
        /// stays.
        /// </summary>
        public void RemoveDirectory(string world)
        {
            _directoryNames.Remove(world);
            if (Filenames != null)
            {
                string path = world + '\\';
                for (int i = 0; i < Filenames.Count; i++)
                {
                    if (Filenames[i].StartsWith(path))
                    {
                        // RemoveAt shifts later entries down, so the index steps back to examine
                        // the entry that moved into this slot.
                        Filenames.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes only names already in the cache, and it does not load the cache itself. A
        /// storage exception is logged, the name stays cached and the result is false.
        /// </summary>
        public bool DeleteFile(string filename)
        {
            lock (_storageLock)
            {
                if (Filenames.Contains(filename))
                {
                    try
                    {
                        SC.DeleteFile(filename);
                        Filenames.Remove(filename);
                        return true;
                    }
                    catch (Exception e)
                    {
                        Logger.Log(e);
                    }
                }
            }
            return false;
        }

        public void DeleteDirectory(string directory)
        {
            DeleteDirectory(directory, true);
        }

        /// <summary>
        /// Deletes depth-first: subfolders, then this folder's files, then the folder itself.
        /// Nested calls pass update false, so only the top folder's name leaves the caches, and
        /// RemoveDirectory then drops every cached file under it by prefix. A failure to delete the
        /// folder is logged, while a failure while listing or deleting its contents propagates.
        /// </summary>
        private void DeleteDirectory(string directory, bool update)
        {
            string name = directory;
            directory += '\\';
            foreach (string d in SC.GetDirectoryNames(directory))
            {
                DeleteDirectory(d, false);
            }
            foreach (string f in SC.GetFileNames(directory))
            {
                SC.DeleteFile(f);
            }
            try
            {
                SC.DeleteDirectory(directory);
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
            if (update)
            {
                RemoveDirectory(name);
            }
        }

        /// <summary>
        /// Copies only when the target folder does not already exist, so it never merges into an
        /// existing folder.
        /// </summary>
        public void CopyDirectory(string directory, string copy)
        {
            if (SC.DirectoryExists(copy))
            {
                return;
            }
            CopyDirectory(directory, copy, true);
        }

        /// <summary>
        /// Creates the target and, on the top call only, adds it to the directory cache. It then
        /// copies the files and recurses into the subfolders, placing each under the target by
        /// ChangeParentPath. Filenames is not updated for the copied files.
        /// </summary>
        private void CopyDirectory(string directory, string copy, bool update)
        {
            SC.CreateDirectory(copy);
            if (update)
            {
                AddDirectory(copy);
            }
            directory += '\\';
            copy += '\\';
            foreach (string f in SC.GetFileNames(directory))
            {
                CopyFile(f, ChangeParentPath(f, copy));
            }
            foreach (string d in SC.GetDirectoryNames(directory))
            {
                CopyDirectory(d, ChangeParentPath(d, copy), false);
            }
        }

        /// <summary>
        /// Streams the file in 4096-byte chunks until Read returns 0. Any exception is logged and
        /// gives false.
        /// </summary>
        private bool CopyFile(string filename, string copy)
        {
            try
            {
                using (Stream read = SC.OpenFile(filename, FileMode.Open))
                {
                    byte[] buff = new byte[4096];
                    using (Stream write = SC.CreateFile(copy))
                    {
                        int read_amt;
                        while ((read_amt = read.Read(buff, 0, buff.Length)) > 0)
                        {
                            write.Write(buff, 0, read_amt);
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Log(e, "ERROR COPY");
                return false;
            }
        }

        /// <summary>
        /// Turns each '/' into '\' and keeps the text from the last separator on, so only the final
        /// segment moves under newParent. A name with no separator is kept whole: x.dat under Beta\
        /// becomes Beta\x.dat.
        /// </summary>
        private string ChangeParentPath(string fullpath, string newParent)
        {
            fullpath = fullpath.Replace('/', '\\');
            int index = fullpath.LastIndexOf('\\');
            if (index == -1)
            {
                index = 0;
            }
            return newParent + fullpath.Substring(index);
        }

        /// <summary>
        /// Public, and replaced wholesale by GetFileNames, so read the field each time rather than
        /// keeping the list reference.
        /// </summary>
        public List<string> Filenames = new List<string>();
        private List<string> _directoryNames = new List<string>();
        /// <summary>
        /// False until a cache load runs. ResetFilenames and DeInit clear it to force a reload.
        /// </summary>
        private bool _fileNamesLoaded;

        public void FlushDirectoryNames()
        {
            lock (_storageLock)
            {
                _directoryNames.Clear();
            }
        }

        public void AddDirectory(string dir)
        {
            _directoryNames.Add(dir);
        }

        /// <summary>
        /// Answers from the cache only. A folder on storage reads as absent until
        /// GetDirectoryNamesOnStartup, AddDirectory, VerifyDirectory or CopyDirectory records it.
        /// </summary>
        public bool DirectoryExists(string dir)
        {
            return _directoryNames.Contains(dir);
        }

        /// <summary>
        /// Creates the folder in the container only when it is not cached. An empty path is
        /// skipped.
        /// </summary>
        public void VerifyDirectory(string path)
        {
            if (_directoryNames.Contains(path) || path == string.Empty)
            {
                return;
            }
            SC.CreateDirectory(path);
            _directoryNames.Add(path);
        }

        /// <summary>
        /// Returns true only when the cached names contain filename and fileReader runs to the end
        /// without throwing. Any exception, whether from opening the file or from fileReader, is
        /// logged and gives false. The reader and the stream are disposed before it returns.
        /// </summary>
        public static bool LoadFile(Action<BinaryReader> fileReader, string filename)
        {
            bool worked = false;
            try
            {
                if (SCIO.CheckFileExists(filename))
                {
                    using (Stream stream = SCIO.SC.OpenFile(filename, FileMode.Open))
                    {
                        using (BinaryReader binaryReader = new BinaryReader(stream))
                        {
                            fileReader(binaryReader);
                        }
                    }
                    worked = true;
                }
            }
            catch (Exception e)
            {
                Logger.Log(e);
                worked = false;
            }
            return worked;
        }

        /// <summary>
        /// Replaces any existing file through CreateFile, which also records the name. If
        /// fileWriter throws, the result is false, but the file has already been created and may
        /// hold a partial write.
        /// </summary>
        public static bool SaveFile(Action<BinaryWriter> fileWriter, string filename)
        {
            bool worked = false;
            try
            {
                using (Stream stream = SCIO.CreateFile(filename))
                {
                    using (BinaryWriter binaryWriter = new BinaryWriter(stream))
                    {
                        fileWriter(binaryWriter);
                    }
                }
                worked = true;
            }
            catch (Exception e)
            {
                Logger.Log(e);
                worked = false;
            }
            return worked;
        }

        /// <summary>
        /// Created once when the type initializes. DeInit resets its state rather than replacing
        /// it.
        /// </summary>
        private static StorageContainerIO _scIO = new StorageContainerIO();
    }
}
