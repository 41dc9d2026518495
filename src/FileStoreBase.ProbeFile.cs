/*
 * Holds helpers that read, create, empty and overwrite a product's probe file. Each helper holds
 * its inputs in public fields and exposes one parameterless method. Each method resolves the file
 * location through the store's GetProbeFilePath for the given productId.
 */
#pragma warning disable 1591

using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Sp.Agent;
using Sp.Agent.Core.Execution;
using Sp.Agent.Local.Core.Stores;

internal abstract partial class FileStoreBase
{
    private sealed class ProbeFileReader
    {
        public FileStoreBase store;
        public Iq2072_fensadex productId;
        public byte[] data;

        internal void Read()
        {
            // FileShare.ReadWrite lets other handles keep reading and writing the file while it is
            // being read here.
            using (var fileStream = new FileStream(store.GetProbeFilePath(productId), FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 51))
            {
                // The whole stream is copied into memory, so the caller gets the full file
                // contents in data.
                data = StreamExtensions.ToByteArray(fileStream);
            }
        }
    }
}

internal abstract partial class FileStoreBase
{
    private sealed class ProbeFileCreator
    {
        public FileStoreBase store;
        public Iq2072_fensadex productId;

        /// <summary>
        /// File.Create makes the file, or cuts an existing one to zero length, and Dispose releases
        /// the handle at once.
        /// </summary>
        internal void Create() => File.Create(store.GetProbeFilePath(productId)).Dispose();
    }
    
    private sealed class ProbeFileTruncator
    {
        public FileStoreBase store;
        public Iq2072_fensadex productId;

        /// <summary>
        /// Does the same as ProbeFileCreator.Create: the file ends up existing and empty.
        /// </summary>
        internal void Truncate() => File.Create(store.GetProbeFilePath(productId)).Dispose();
    }

    private sealed class ProbeFileWriter
    {
        public FileStoreBase store;
        public Iq2072_fensadex productId;
        public byte[] data;

        internal void Write()
        {
            // FileMode.Open throws if the probe file does not exist, so it must be created first.
            using (var fileStream = new FileStream(store.GetProbeFilePath(productId), FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 51))
            {
                fileStream.Position = 0;
                // Writes every byte of data from the start; bytes past data's length keep their
                // old values unless the file was emptied beforehand.
                fileStream.Write(data, 0, data.Count());
                fileStream.Flush();
            }
        }
    }
}

#pragma warning restore 1591
