/*
 * Holds a helper that deletes a single file at a path stored in its field.
 */
#pragma warning disable 1591

using Sp.Agent;
using Sp.Agent.Core.Execution;
using Sp.Agent.Local.Core.Stores;
using System;
using System.IO;
using System.Runtime.CompilerServices;

internal abstract partial class FileStoreBase
{
    private sealed class FileDeleter
    {
        public String path;
        /// <summary>
        /// Deletes the file at path; the path must be set before this is called.
        /// </summary>
        internal void Delete() => File.Delete(path);
    }
}

#pragma warning restore 1591
