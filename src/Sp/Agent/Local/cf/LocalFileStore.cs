/*
 * Implements a file-system license store that is built through System.Composition:
 * LocalFileStoreBase declares the path, migration and access hooks as abstract members and
 * implements the license-store interfaces, while the sealed LocalFileStore supplies those hooks
 * and is exported as a shared part. Nearly every member hands its work to
 * PermutedExecutionServices.ExecuteMethod, passing the instance (or null for the static reader), a
 * per-member identifier, a second identifier common to all of them, and its arguments boxed in an
 * object array. Only the probe-file helpers, the constructors and the store initializer run
 * inline. Initializing a product runs an optional imported action on its directory, and
 * uninitializing removes that directory only when no license files or other entries remain.
 */
using System;
using System.Collections.Generic;
using System.Composition;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Sp.Agent.Core.Execution;
using Sp.Agent.Local.Core.Stores;

namespace Sp.Agent.Local.cf
{
    /// <summary>
    /// Base for local file stores; every abstract member below is overridden in LocalFileStore by a
    /// call into the execution service, so the base depends on that dispatch for its paths, flags
    /// and migration.
    /// </summary>
    internal abstract class LocalFileStoreBase : ICustomStore, ICustomLicenseStore, ILicenseStore, ILicenseStoreLocation
    {
        /// <summary>
        /// Set once in the constructor and readonly, so it is fixed for the instance's lifetime.
        /// </summary>
        private readonly string rootPath;

        /// <summary>
        /// Reachable only from derived types, since the class is abstract; rootPath is kept as
        /// given, with no check for null or for the directory existing.
        /// </summary>
        internal LocalFileStoreBase(string rootPath)
        {
            this.rootPath = rootPath;
        }

        internal abstract void InitializeAccess(string path);

        internal abstract bool StoreIsLazyInitialized { get; }

        public abstract string Name { get; }

        internal abstract string GetLicensePath(ProductId productId);

        public abstract string ic();

        internal abstract string GetWritableLicensePath(ProductId productId);

        internal abstract bool StoreNeedsMigration(ProductId productId);

        internal abstract void MigrateStore(ProductId productId);

        /// <inheritdoc cref="ICustomLicenseStore" />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<Tuple<string, byte[]>> ce(ProductId productId) =>
            PermutedExecutionServices.ExecuteMethod(
                this,
                "83fadd89b9154ed9a80265a2d7012ccd",
                "795C324F3E2E4AEBAB2413E87E3DE1FE",
                new object[] { productId },
                null,
                null) as System.Collections.Generic.IEnumerable<System.Tuple<System.String, System.Byte[]>>;
        
        /// <summary>
        /// Result is cast with as, so a returned value of another type becomes null; Uninitialize
        /// calls Any on this result directly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal IEnumerable<FileInfo> GetLicenseFiles(string directoryPath) =>
            PermutedExecutionServices.ExecuteMethod(
                this,
                "8d61371b10ff4e759a4bbf6b5893b346",
                "795C324F3E2E4AEBAB2413E87E3DE1FE",
                new object[] { directoryPath },
                null,
                null) as System.Collections.Generic.IEnumerable<System.IO.FileInfo>;
        
        /// <summary>
        /// Static, so null is passed in place of the instance argument.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Tuple<string, byte[]> ReadLicenseFile(FileInfo file) =>
            PermutedExecutionServices.ExecuteMethod(
                null,
                "cff25e9d3b5b4343b4f85e23e222208b",
                "795C324F3E2E4AEBAB2413E87E3DE1FE",
                new object[] { file },
                null,
                null) as System.Tuple<System.String, System.Byte[]>;
        
        /// <inheritdoc cref="ICustomLicenseStore" />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool wd(string activationKey, ProductId productId) =>
            (bool)PermutedExecutionServices.ExecuteMethod(
                this,
                "bac5d5df845b459e955134fece311e53",
                "795C324F3E2E4AEBAB2413E87E3DE1FE",
                new object[] { activationKey, productId },
                null,
                null);

        /// <inheritdoc cref="ICustomLicenseStore" />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ws(byte[] licenseData, string activationKey, ProductId productId)
        {
            // Arguments are boxed in declaration order (license data, activation key, product id),
            // and the call's return value is discarded.
            PermutedExecutionServices.ExecuteMethod(
                this,
                "12cfe3e38a2342d7b4549eb2b08f7e23",
                "795C324F3E2E4AEBAB2413E87E3DE1FE",
                new object[] { licenseData, activationKey, productId },
                null,
                null);
        }

        /// <summary>
        /// Computed on every read through the execution service with an empty argument array;
        /// nothing is cached in this class.
        /// </summary>
        internal string StorePath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get =>
                PermutedExecutionServices.ExecuteMethod(
                    this,
                    "e2826ac22b54400a942e6600ef7c8f7f",
                    "795C324F3E2E4AEBAB2413E87E3DE1FE",
                    new object[0],
                    null,
                    null) as System.String;
        }
        
        /// <summary>
        /// Takes no arguments and returns the service result as a string, or null if the result is
        /// not one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string wr() =>
            PermutedExecutionServices.ExecuteMethod(
                this,
                "d6c879c64d8b4584bd8f4cf317cbc0e0",
                "795C324F3E2E4AEBAB2413E87E3DE1FE",
                new object[0],
                null,
                null) as System.String;

        /// <inheritdoc cref="ILicenseStore" />
        [MethodImpl(MethodImplOptions.NoInlining)]
        void ILicenseStore.Verify(ProductId productId)
        {
            // Explicit implementation, so it is reachable only through an ILicenseStore reference;
            // any result of the call is ignored.
            PermutedExecutionServices.ExecuteMethod(
                this,
                "9b74755712f94cd5a3a50dc4b3d7128d",
                "795C324F3E2E4AEBAB2413E87E3DE1FE",
                new object[] { productId },
                null,
                null);
        }

        /// <summary>
        /// Both Initialize and Uninitialize in LocalFileStore start from this directory;
        /// Uninitialize reads Exists on it, so a null result would throw there.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal DirectoryInfo GetProductDirectory(ProductId productId) =>
            PermutedExecutionServices.ExecuteMethod(
                this,
                "31cdef858ee74ed8ad2b8fc05cebc79e",
                "795C324F3E2E4AEBAB2413E87E3DE1FE",
                new object[] { productId },
                null,
                null) as System.IO.DirectoryInfo;
        
        /// <summary>
        /// Each probe-file helper below opens or creates the file at this path, so for a given
        /// product they all address the same file.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string GetProbeFilePath(ProductId productId) =>
            PermutedExecutionServices.ExecuteMethod(
                this,
                "39a2f06d47a84bae95fd7006129c3b77",
                "795C324F3E2E4AEBAB2413E87E3DE1FE",
                new object[] { productId },
                null,
                null) as System.String;

        /// <summary>
        /// The (bool) unboxing cast means a null result throws rather than reading as false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool viv(ProductId productId) =>
            (bool)PermutedExecutionServices.ExecuteMethod(
                this,
                "63e91a049c5546ff863aebcc67b8772a",
                "795C324F3E2E4AEBAB2413E87E3DE1FE",
                new object[] { productId },
                null,
                null);
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void DeleteProductFiles(ProductId productId)
        {
            // Uninitialize calls this after its license-file check and before its empty-directory
            // check.
            PermutedExecutionServices.ExecuteMethod(
                this,
                "dd421c8e9ee84b939570ed2213119e3f",
                "795C324F3E2E4AEBAB2413E87E3DE1FE",
                new object[] { productId },
                null,
                null);

            void DeleteFile(string path)
            {
                File.Delete(path);
            }
        }

        private void WriteVerify(ProductId productId, byte[] data)
        {
            // FileMode.Open requires the probe file to exist already; CreateFile is what makes it.
            using (var stream = new FileStream(GetProbeFilePath(productId), FileMode.Open, FileAccess.ReadWrite,
                FileShare.Read | FileShare.Write, 0x33))
            {
                // Writing from position 0 overwrites in place without shortening the file: 4 bytes
                // written over a 10-byte file leave bytes 4 to 9 as they were.
                stream.Position = 0;
                // Count() is the LINQ extension over the array, so a null data array throws before
                // anything is written.
                stream.Write(data, 0, data.Count());
                stream.Flush();
            }
        }

        private void ReadVerify(ProductId productId, out byte[] data)
        {
            // Opens read-only but still shares read and write, matching WriteVerify's sharing so
            // both handles can be open on the file at once.
            using (var fileStream = new FileStream(GetProbeFilePath(productId), FileMode.Open, FileAccess.Read,
                FileShare.Read | FileShare.Write, 0x33))
            {
                data = fileStream.ToByteArray();
            }
        }

        private void CreateFile(ProductId productId)
        {
            // File.Create makes the file or cuts an existing one to zero length, and Close
            // releases the handle at once so later opens are not blocked.
            File.Create(GetProbeFilePath(productId)).Close();
        }

        private void TruncateFile(ProductId productId)
        {
            // Same call as CreateFile: on an existing file File.Create truncates it to zero bytes,
            // which resets the length that WriteVerify alone cannot shorten.
            File.Create(GetProbeFilePath(productId)).Close();
        }
    }

    /// <summary>
    /// Exported under the contract name ICustomStore as object; Shared gives one instance per
    /// container, and the PermutationId metadata joins a fixed prefix with
    /// PermutationVersion.Version.
    /// </summary>
    [Export("ICustomStore", typeof(object))]
    [Shared]
    [ExportMetadata("PermutationId", "fensadex-" + PermutationVersion.Version)]
    [ExportMetadata("TypeId", "4957cfdae5954cfc983891582a6f7126")]
    internal sealed class LocalFileStore : LocalFileStoreBase, IStoreInitializer, IFileStore, IStoreFolderProvider
    {
        /// <summary>
        /// Imported with AllowDefault, so it is null when no export exists, and Initialize then
        /// does nothing.
        /// </summary>
        private readonly Action<DirectoryInfo> directoryInitializationAction;
        /// <summary>
        /// Also imported with AllowDefault, so it may be null.
        /// </summary>
        private readonly Action<string> accessAction;

        /// <inheritdoc cref="LocalFileStore" />
        [ImportingConstructor]
        public LocalFileStore
        (
            [Import("localLicenseStoreRootPath")] object rootPath,
            [Import("localFileStoreDirectoryInitializationAction", AllowDefault = true)] object directoryInitializationAction,
            [Import("localFileStoreCBAccess", AllowDefault = true)] object accessAction
        ) : base((string) rootPath)
        {
            // Explicit casts: null passes through, but an export of another type throws
            // InvalidCastException, which escapes the constructor.
            this.directoryInitializationAction = (System.Action<System.IO.DirectoryInfo>) directoryInitializationAction;
            this.accessAction = (System.Action<System.String>) accessAction;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ic() =>
            PermutedExecutionServices.ExecuteMethod(
                this,
                "6d464dcb7b2d40389f2a44776b50eb87",
                "795C324F3E2E4AEBAB2413E87E3DE1FE",
                new object[0],
                null,
                null) as System.String;

        public override string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get =>
                PermutedExecutionServices.ExecuteMethod(
                    this,
                    "ecf78a6e83ea4c86a1812951f3dd9d55",
                    "795C324F3E2E4AEBAB2413E87E3DE1FE",
                    new object[0],
                    null,
                    null) as System.String;
        }

        /// <summary>
        /// Overrides the base hook with the product id as the only argument; the result is null if
        /// the service returns a non-string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override string GetLicensePath(ProductId productId) =>
            PermutedExecutionServices.ExecuteMethod(
                this,
                "dff23ed7606247a681908ac7ca501261",
                "795C324F3E2E4AEBAB2413E87E3DE1FE",
                new object[] { productId },
                null,
                null) as System.String;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override string GetWritableLicensePath(ProductId productId) =>
            PermutedExecutionServices.ExecuteMethod(
                this,
                "f2940d6ef4914c4e8f46f4675d230cba",
                "795C324F3E2E4AEBAB2413E87E3DE1FE",
                new object[] { productId },
                null,
                null) as System.String;

        /// <summary>
        /// Unboxed with a cast, so the service must return a bool here.
        /// </summary>
        internal override bool StoreIsLazyInitialized
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get =>
                (bool)PermutedExecutionServices.ExecuteMethod(
                    this,
                    "c92b62493cbb4e779a087625c13f2ac5",
                    "795C324F3E2E4AEBAB2413E87E3DE1FE",
                    new object[0],
                    null,
                    null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool StoreNeedsMigration(ProductId productId) =>
            (bool)PermutedExecutionServices.ExecuteMethod(
                this,
                "4b1682d0d84f4b3bbed7fa039ded5813",
                "795C324F3E2E4AEBAB2413E87E3DE1FE",
                new object[] { productId },
                null,
                null);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void MigrateStore(ProductId productId)
        {
            PermutedExecutionServices.ExecuteMethod(
                this,
                "e4e3ebe114104eb4a2418934c38a7e5a",
                "795C324F3E2E4AEBAB2413E87E3DE1FE",
                new object[] { productId },
                null,
                null);
        }

        void IStoreInitializer.Initialize(ProductId productId)
        {
            // Nothing in this method creates the directory; any preparation comes from
            // GetProductDirectory or from the imported action.
            var productDirectory = GetProductDirectory(productId);
            directoryInitializationAction?.Invoke(productDirectory);
        }

        /// <summary>
        /// Returns true when the directory is removed or never existed, false when license files or
        /// other entries keep it. Example: a directory holding one license file returns false at
        /// the first check, with nothing deleted.
        /// </summary>
        bool IStoreInitializer.Uninitialize(ProductId productId)
        {
            var productDirectory = GetProductDirectory(productId);
            if (productDirectory.Exists)
            {
                // License files are checked before anything is deleted, so a product that still
                // has a license keeps every file.
                if (GetLicenseFiles(productDirectory.FullName).Any())
                {
                    return false;
                }

                // Other product files go first, because DirectoryInfo.Delete without the recursive
                // flag needs an empty directory.
                DeleteProductFiles(productId);

                // Any file still present at this point keeps the folder rather than being silently
                // removed, and false is returned.
                if (productDirectory.EnumerateFileSystemInfos().Any())
                {
                    return false;
                }

                productDirectory.Delete();
            }

            // Also reached when the directory never existed, so a missing directory counts as
            // success.
            return true;
        }

        /// <summary>
        /// Explicit IStoreFolderProvider member; the product id and the folder name are passed in
        /// that order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        string IStoreFolderProvider.GetFolder(ProductId productId, string name) =>
            PermutedExecutionServices.ExecuteMethod(
                this,
                "74d2d17f75b545bcb7bc54150bd5d765",
                "795C324F3E2E4AEBAB2413E87E3DE1FE",
                new object[] { productId, name },
                null,
                null) as System.String;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void InitializeAccess(string path)
        {
            // Overrides the base hook; the path is the only argument, and nothing is returned.
            PermutedExecutionServices.ExecuteMethod(
                this,
                "03fdea9baea44022b4c7d98450ad7f30",
                "795C324F3E2E4AEBAB2413E87E3DE1FE",
                new object[] { path },
                null,
                null);
        }
    }
}
