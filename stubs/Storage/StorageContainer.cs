// Stands in for XNA 4.0's Microsoft.Xna.Framework.Storage.StorageContainer: a real folder whose
// files are real files. Names are relative to the folder, with '\' between parts as the game
// writes them; listed names come back the same way.
using System;
using System.IO;
using System.Linq;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageContainer : IDisposable
    {
        readonly string _folder;

        internal StorageContainer(string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
        }

        public bool IsDisposed { get; private set; }

        public void CreateDirectory(string directory) { Directory.CreateDirectory(PathOf(directory)); }
        public void DeleteDirectory(string directory) { Directory.Delete(PathOf(directory)); }
        public bool DirectoryExists(string directory) { return Directory.Exists(PathOf(directory)); }

        public Stream CreateFile(string file) { return File.Create(PathOf(file)); }
        public Stream OpenFile(string file, FileMode fileMode) { return File.Open(PathOf(file), fileMode); }
        public void DeleteFile(string file) { File.Delete(PathOf(file)); }

        public string[] GetFileNames() { return GetFileNames("*"); }
        public string[] GetDirectoryNames() { return GetDirectoryNames("*"); }

        /// <summary>"World\" lists the files in World as "World\name"; a last part after the '\' is a pattern.</summary>
        public string[] GetFileNames(string searchPattern)
        {
            string folder, pattern;
            Split(searchPattern, out folder, out pattern);
            return Directory.GetFiles(PathOf(folder), pattern).Select(f => folder + Path.GetFileName(f)).ToArray();
        }

        public string[] GetDirectoryNames(string searchPattern)
        {
            string folder, pattern;
            Split(searchPattern, out folder, out pattern);
            return Directory.GetDirectories(PathOf(folder), pattern).Select(d => folder + Path.GetFileName(d)).ToArray();
        }

        /// <summary>Nothing is cached: files are written as they are closed.</summary>
        public void Dispose() { IsDisposed = true; }

        string PathOf(string name)
        {
            return Path.Combine(_folder, name.Replace('\\', '/'));
        }

        static void Split(string searchPattern, out string folder, out string pattern)
        {
            string name = searchPattern.Replace('/', '\\');
            int cut = name.LastIndexOf('\\') + 1;
            folder = name.Substring(0, cut);
            pattern = cut == name.Length ? "*" : name.Substring(cut);
        }
    }
}
