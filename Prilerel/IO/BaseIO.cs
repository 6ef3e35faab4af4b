/*
 * Gives a serializable object XML save and load through a storage container. Save and Load pass
 * SaveCallBack or LoadCallBack to StorageContainerIO.UseStorageContainer along with a directory,
 * and the callback builds the file path from that directory and the subclass's Filename. Saving
 * serializes the whole object, can rebuild the root through AddExternalSerialization, buffers the
 * XML in memory and copies it to the file. Loading deserializes the object, gives the result and
 * any named item elements to the Deserialize overloads, then calls Initialize. Both callbacks log
 * any exception and return false, and they run SaveAction or LoadAction only after success.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Linq;

namespace Prilerel.IO
{
    public abstract class BaseIO
    {
        /// <summary>
        /// These members are marked XmlIgnore so that the XmlSerializer built for this.GetType()
        /// leaves them out of the file.
        /// </summary>
        [XmlIgnore]
        public Action<string> LoadAction { get; set; }

        [XmlIgnore]
        public Action SaveAction { get; set; }

        [XmlIgnore]
        public bool IgnoreCompression { get; set; }

        protected abstract string Filename { get; }
        protected abstract void Deserialize(Object deserialized);

        public bool Save()
        {
            return Save(string.Empty);
        }

        public bool Save(string directory)
        {
            StorageContainerCallBack saveSubmit = SaveCallBack;
            // The directory given here reaches SaveCallBack as its Object argument.
            return StorageContainerIO.UseStorageContainer(saveSubmit, directory);
        }

        // NOTE: method must follow the function prototype bool foobar(StorageContainerIO, Object)
        public bool SaveCallBack(StorageContainerIO sc, Object directory)
        {
            // Without a container there is nothing to write to, so the save reports failure.
            if (sc == null)
            {
                return false;
            }

            // A non-string argument becomes null, which GetFilename treats like an empty path and
            // so yields a bare file name.
            string dir = directory as string;
            string file = this.GetFilename(dir);

            try
            {
                sc.VerifyDirectory(dir);

                XmlSerializer serializer = new XmlSerializer(this.GetType());
                using (var stream = sc.CreateFile(file))
                {

                    
                    // The XML is assembled in a memory stream first and copied to the file only
                    // afterwards.
                    Stream compressed = new MemoryStream();
                    // The two-pass route runs only when a subclass names an item element and turns
                    // AdditionalSave on. It serializes to a temporary stream, reparses that stream
                    // and lets AddExternalSerialization extend the root before saving.
                    if ((XmlItems != null || XmlDroppedItems != null) && this.AdditionalSave)
                    {
                        using (MemoryStream temp = new MemoryStream())
                        {
                            serializer.Serialize(temp, this);
                            XDocument document = XmlUtils.Load(temp);

                            XElement rootXml = document.Root;
                            // A document without a root ends the save with false, and SaveAction
                            // is not run.
                            if (rootXml == null)
                            {
                                return false;
                            }


                            this.AddExternalSerialization(rootXml);
                            rootXml.Save(compressed);

                        }
                    }
                    else
                    {
                        serializer.Serialize(compressed, this);
                    }


                    // The buffer is rewound because writing left its position at the end and
                    // CopyStream reads from the current position.
                    compressed.Seek(0, SeekOrigin.Begin);
                    CopyStream(compressed, stream);
                    compressed.Dispose();
                    stream.Dispose();
                }
            }
            catch (Exception e)
            {
                Logger.Log(e);
                return false;
            }

            if (this.SaveAction != null)
            {
                this.SaveAction();
            }

            return true;
        }


        /// <summary>
        /// Example: with Filename World and path Saves the result is Saves\World.xml, while a null
        /// or empty path gives World.xml.
        /// </summary>
        protected string GetFilename(string path)
        {
            const string extension = "xml";

            if (string.IsNullOrEmpty(path))
            {
                return string.Format("{0}.{1}", this.Filename, extension);
            }

            return string.Format(@"{0}\{1}.{2}", path, this.Filename, extension);
        }


        /// <summary>
        /// Copies in chunks of 1024 bytes until Read returns 0, then flushes and disposes dest, so
        /// the destination is closed when this returns.
        /// </summary>
        private static void CopyStream(Stream src, Stream dest)
        {
            byte[] buffer = new byte[1024];
            int count = src.Read(buffer, 0, buffer.Length);
            while (count > 0)
            {
                dest.Write(buffer, 0, count);
                count = src.Read(buffer, 0, buffer.Length);
            }
            dest.Flush();
            dest.Dispose();
        }

        /// <summary>
        /// Subclasses override these to name item elements. LoadCallBack looks those names up on
        /// the root.
        /// </summary>
        protected virtual string XmlItems => null;

        protected virtual string XmlDroppedItems => null;

        protected virtual bool AdditionalSave
        {
            get { return false; }
        }

        /// <summary>
        /// This hook lets a subclass add elements to the serialized root before it is written; the
        /// base adds nothing.
        /// </summary>
        protected virtual void AddExternalSerialization(XElement root)
        {
            return;
        }

        public bool Load()
        {
            return Load(string.Empty);
        }

        public bool Load(string worldDir)
        {
            return StorageContainerIO.UseStorageContainer(this.LoadCallBack, worldDir);
        }

        // NOTE: method must follow the function prototype bool foobar(StorageContainerIO, Object)
        public bool LoadCallBack(StorageContainerIO sc, Object worldDir_o)
        {
            if (sc == null)
            {
                return false;
            }

            string worldDir = worldDir_o as string;
            string file = this.GetFilename(worldDir);

            try
            {
                // A missing file is a plain failure rather than an exception, so nothing is
                // logged.
                if (!sc.CheckFileExists(file))
                {
                    return false;
                }

                XmlSerializer serializer = new XmlSerializer(this.GetType());
                Stream stream = sc.SC.OpenFile(file, FileMode.Open);
                Stream decompressed;

                Object deserialized;
                XElement rootXml, itemsXml;

                using (stream)
                {
                    
                    decompressed = stream;


                    // The object-typed overload receives the whole deserialized instance, and each
                    // subclass decides what to take from it.
                    deserialized = serializer.Deserialize(decompressed);
                    Deserialize(deserialized);                    

                    rootXml = XmlUtils.GetRoot(decompressed);

                    // Each item element found under the names from XmlItems and XmlDroppedItems
                    // goes to the XElement overload, which does nothing in the base class.
                    itemsXml = rootXml.Element(XmlItems);
                    if (itemsXml != null)
                    {
                        this.Deserialize(itemsXml);
                    }

                    itemsXml = rootXml.Element(this.XmlDroppedItems);
                    if (itemsXml != null)
                    {
                        this.Deserialize(itemsXml);
                    }

                    decompressed.Flush();
                    decompressed.Dispose();                    

            
                }
            }
            catch (Exception e)
            {
                Logger.Log(e);
                return false;
            }
                

            // Initialize runs only after a successful read and before LoadAction is told which
            // directory was loaded.
            this.Initialize();

            if (this.LoadAction != null)
            {
                this.LoadAction(worldDir);
            }

            return true;
        }

        /// <summary>
        /// Both hooks are empty by default, so a subclass needs to override them only if it stores
        /// item elements or needs setup after loading.
        /// </summary>
        protected virtual void Deserialize(XElement element) {}
        public virtual void Initialize() { }
    }
}
