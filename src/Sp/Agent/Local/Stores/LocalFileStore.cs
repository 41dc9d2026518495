using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

using Sp.Agent.Core.Execution;
using Sp.Agent.Core.Stores;
using Sp.Agent.Local.Core.Stores;

namespace Sp.Agent.Local.Stores
{
    /// <summary>
    /// Base for stores that keep licences as named files under RootPath. The public interface
    /// members forward to internal abstract members, so only types in this assembly can supply the
    /// store-specific behaviour.
    /// </summary>
    public abstract class NamedFilesStore : IProductStore, ILicenseStore, IVerifiableStore, INamedFilesStore
    {
        /// <summary>
        /// Passed with every call to Execute. All the method ids in this file are resolved against
        /// it, so changing it affects every protected body at once.
        /// </summary>
        private const string PermutationKey = "4B650F5A6B5246D5B5DD6FC27CBEBB43";

        /// <summary>
        /// Assigned once in the constructor and never changed afterwards.
        /// </summary>
        public readonly string RootPath;

        internal abstract bool StoreIsLazyInitialized { get; }

        internal abstract void InitializeAccess(string path);

        public abstract string Name { get; }

        internal abstract string GetLicensePath(ProductId productId);

        public abstract string GetStoreId();

        internal abstract string GetWritableLicensePath(ProductId productId);

        internal abstract bool StoreNeedsMigration(ProductId productId);

        internal abstract void MigrateStore(ProductId productId);

        internal NamedFilesStore(string directory)
        {
            RootPath = directory;
        }

        /// <summary>
        /// Runs the protected implementation of a store method.
        /// </summary>
        internal static object Execute(object target, string methodId, params object[] arguments)
        {
            // The method id picks the protected body to run. Callers cast the returned object to
            // their own declared type. If a different type comes back, that cast throws
            // InvalidCastException. Where the caller unboxes to bool, a null result throws
            // NullReferenceException.
            return PermutedExecutionServices.ExecuteMethod(target, methodId, PermutationKey, arguments, null, null);
        }

        /// <summary>
        /// Every wrapper that calls Execute carries NoInlining, which keeps it a separate call
        /// frame. New wrappers should follow the same pattern.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<Tuple<string, byte[]>> GetStoredLicenses(ProductId productId)
        {
            return (IEnumerable<Tuple<string, byte[]>>)Execute(this, "74b25c583bc24644a75c01e1977ae92c", productId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<FileInfo> EnumerateFiles(string path)
        {
            return (IEnumerable<FileInfo>)Execute(this, "1ec0c56167bf490f87aa83371da01701", path);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Tuple<string, byte[]> ReadFile(FileInfo file)
        {
            // The method is static, so null is passed as the target.
            return (Tuple<string, byte[]>)Execute(null, "1faae32aadea4ecfa28d41a5644b4469", file);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Contains(string activationKey, ProductId productId)
        {
            return (bool)Execute(this, "eb3d947df7be4534acad55b93a39d864", activationKey, productId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Store(byte[] licenseData, string activationKey, ProductId productId)
        {
            Execute(this, "8583482f005e4bf5b4423753645e0f45", licenseData, activationKey, productId);
        }

        public string Location
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (string)Execute(this, "ad1e057e6c624d9d8fc6a97aa3241386");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Describe()
        {
            return (string)Execute(this, "2a293214390d4432a4d081971b4749c5");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IVerifiableStore.Verify(ProductId productId)
        {
            Execute(this, "2cb40b1a8eaa4be8af7658ea812fa18c", productId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DirectoryInfo GetInstanceStoreDirectory(ProductId productId)
        {
            return (DirectoryInfo)Execute(this, "1fcedfef04e940d8880c2d3c89678d90", productId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetStateFilePath(ProductId productId)
        {
            return (string)Execute(this, "67d7cd7aac394cf7a869cd2e3d53dc26", productId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool StoreExists(ProductId productId)
        {
            return (bool)Execute(this, "851a9be9cdbc4100b8db2e736c8c4885", productId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void PrepareUninitialize(ProductId productId)
        {
            Execute(this, "b963aaf458f24dfd84482669a65726f9", productId);
        }

        /// <summary>
        /// The public wrappers below only forward to the internal abstract members. This keeps the
        /// interface contract public while the overrides stay internal.
        /// </summary>
        public string GetStorePath(ProductId productId)
        {
            return GetLicensePath(productId);
        }

        public bool IsLazyInitialized()
        {
            return StoreIsLazyInitialized;
        }

        public string GetWritableStorePath(ProductId productId)
        {
            return GetWritableLicensePath(productId);
        }

        public bool NeedsMigration(ProductId productId)
        {
            return StoreNeedsMigration(productId);
        }

        public void InitializeStoreAccess(string path)
        {
            InitializeAccess(path);
        }

        public void Migrate(ProductId productId)
        {
            MigrateStore(productId);
        }
    }
    
    #region [ Local File Store ]

    /// <summary>
    /// Exports a builtin store for licensing based on the local file system.
    /// </summary>
    [Export("ICustomStore", typeof(object))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ExportMetadata("PermutationId", "fensadex-4.1.2072.29")]
    [ExportMetadata("TypeId", "4957cfdae5954cfc983891582a6f7126")]
    public sealed class LocalFileStore : NamedFilesStore, IInitializableStore, IUninitializableStore, ILocalFileStore
    {
        /// <summary>
        /// Both actions are optional imports and may be null. Check them before invoking.
        /// </summary>
        public readonly Action<DirectoryInfo> _directoryInitializationAction;
        public readonly Action<string> _storeInitializationAction;

        /// <summary>
        /// Constructs a LocalFileStore rooted at the specified directory. 
        /// </summary>
        [ImportingConstructor]
        public LocalFileStore(
            [Import("localLicenseStoreRootPath")]object directory,
            [Import("localFileStoreDirectoryInitializationAction", AllowDefault = true)]object directoryInitializationAction,
            [Import("localFileStoreCBAccess", AllowDefault = true)]object storeInitializationAction)
            : base((string)directory)
        {
            // The imports are declared as object, so these casts are where a wrongly typed export
            // fails, with InvalidCastException. A null import stays null.
            _directoryInitializationAction = (Action<DirectoryInfo>)directoryInitializationAction;
            _storeInitializationAction = (Action<string>)storeInitializationAction;
        }

        /// <summary>
        /// Returns the identifier of the store. 
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetStoreId()
        {
            return (string)Execute(this, "62a7d698be4843efb06aa3547204d121");
        }

        /// <summary>
        /// Gets the name of the store.
        /// </summary>
        public override string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (string)Execute(this, "ac9c4a18b0c64f2f9c2000af341342cc");
            }
        }

        /// <summary>
        /// Returns the path to the folder containing the store for the specified product id.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override string GetLicensePath(ProductId productId)
        {
            return (string)Execute(this, "f7da181400804626a563055567a2ac30", productId);
        }

        /// <summary>
        /// Returns the path to the writable folder containing the store for the specified product id.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override string GetWritableLicensePath(ProductId productId)
        {
            return (string)Execute(this, "9da52e5580154fadb42b0fe7c350f2a7", productId);
        }

        /// <summary>
        /// Gets whether the store is initialized lazily.
        /// </summary>
        internal override bool StoreIsLazyInitialized
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (bool)Execute(this, "8497235fadeb47529363a031adb7d2fe"); }
        }

        /// <summary>
        /// Gets whether the store needs migration.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool StoreNeedsMigration(ProductId productId)
        {
            return (bool)Execute(this, "bec2a29e92a5423391c3c66ad7870706", productId);
        }

        /// <summary>
        /// Migrates the store for the specified product id.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void MigrateStore(ProductId productId)
        {
            Execute(this, "f9435f2574c9454f9cbc1f4bb5b74df6", productId);
        }

        /// <summary>
        /// Initializes a new LocalFileStore using the specified license folder.
        /// </summary>
        /// <param name="productId">A ProductId for which to create the specific sub folder where licenses will be stored.</param>
        void IInitializableStore.Initialize(ProductId productId)
        {
            // The directory action receives the per-product directory only when an action was
            // imported. Without one, Initialize has no effect beyond this lookup.
            DirectoryInfo di = GetInstanceStoreDirectory(productId);
            if (_directoryInitializationAction != null)
            {
                _directoryInitializationAction(di);
            }
        }

        /// <summary>
        /// Removes the LocalFileStore, which must be empty (no licensing data or files physically left) for this operation to succeed.
        /// </summary>
        /// <param name="productId">The ProductId for which the relevant sub folder will be deleted, which must be empty (no licensing data or files physically left) for this operation to succeed.</param>
        /// <returns>Returns whether the specific sub folder belonging to the specified ProductId was removed.</returns>
        bool IInitializableStore.Uninitialize(ProductId productId)
        {
            // A store whose directory does not exist counts as already removed, and the method
            // returns true.
            DirectoryInfo di = GetInstanceStoreDirectory(productId);
            if (di.Exists)
            {
                // Any file left in the folder means licence data remains. The method then returns
                // false and touches nothing.
                if (EnumerateFiles(di.FullName).Any()) return false;

                // PrepareUninitialize must run before the delete, while the directory still
                // exists.
                PrepareUninitialize(productId);
                // Any entry still inside that the file check above did not count keeps the folder,
                // and the method returns false.
                if (di.EnumerateFileSystemInfos().Any()) return false;
                di.Delete();
            }

            // True covers both outcomes: the directory was deleted, or it was never present.
            return true;
        }

        /// <summary>
        /// Gets the folder that this file store writes to for a given ProductId.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        string ILocalFileStore.GetFolder(ProductId productId, string name)
        {
            // The folder is derived from both the product id and the name passed in, so different
            // names may map to different folders for the same product.
            return (string)Execute(this, "6eea912e5f574ef1ab6932835b3164e4", productId, name);
        }

        /// <summary>
        /// Initializes access to the store at the specified path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void InitializeAccess(string path)
        {
            Execute(this, "b491a5d9bebe4ce2b3752d73912c1f24", path);
        }
    }

    #endregion
}
