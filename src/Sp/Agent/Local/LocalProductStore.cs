using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Sp.Agent.Core.Execution;
using Sp.Agent.Local.Core.Stores;
using Sp.Shared.Core;
using Sp.Shared.Core.System;

namespace Sp.Agent.Local
{
    /// <summary>
    /// Exported as a shared MEF part under the contract "ICustomStore" typed as object, so
    /// importers must cast. The metadata values are read by whoever selects the export.
    /// </summary>
    [Export("ICustomStore", typeof (object))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ExportMetadata("PermutationId", "fensadex-4.1.2080.28")]
    [ExportMetadata("TypeId", "4957cfdae5954cfc983891582a6f7126")]
    public sealed class LocalProductStore : ProductStore, ILocalProductStore, ILazyProductStore, ILocalLazyProductStore
    {
        /// <summary>
        /// May be null, since its import allows a default; Initialize handles that case.
        /// </summary>
        public readonly Action<DirectoryInfo> storeDirectoryInitializationAction;

        /// <summary>
        /// Also optional and null when the import is absent.
        /// </summary>
        public readonly Action<string> cbAccessAction;

        /// <summary>
        /// All parameters are typed object because the imports are untyped; the casts below throw
        /// InvalidCastException if a provided export has the wrong delegate type.
        /// </summary>
        [ImportingConstructor]
        public LocalProductStore(
            [Import("localLicenseStoreRootPath")] object storeRootPath,
            [Import("localFileStoreDirectoryInitializationAction", AllowDefault = true)] object storeDirectoryInitializationAction,
            [Import("localFileStoreCBAccess", AllowDefault = true)] object cbAccessAction)
            : base((string) storeRootPath)
        {
            // A plain cast passes null through, so no null check is needed for the optional
            // action.
            this.storeDirectoryInitializationAction = (Action<DirectoryInfo>) storeDirectoryInitializationAction;
            // Also optional, so null passes through the cast the same way.
            this.cbAccessAction = (Action<string>) cbAccessAction;
        }

        /// <summary>
        /// Returns the license path en clair.
        /// </summary>
        /// <returns>The license path.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetPlainLicensePath()
        {
            return (string) PermutedExecutionServices.ExecuteMethod(this, "d3196d21e56749498e6f352db8035ad1", "6B2BA02B5062A221BFA5234C923875ED", new object[0], null, null);
        }

        /// <summary>
        /// Gets the identifying name of this store.
        /// </summary>
        /// <returns>A string naming this store.</returns>
        public override string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (string) PermutedExecutionServices.ExecuteMethod(this, "eb2e5e557199477cb965bf3c24941eca", "6B2BA02B5062A221BFA5234C923875ED", new object[0], null, null);
            }
        }

        /// <summary>
        /// Returns the license path for reading.
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        /// <returns>The license path.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override string GetLicensePath(ProductId productId)
        {
            return (string) PermutedExecutionServices.ExecuteMethod(this, "a14cecbf3cc84c0ba5cae9c6c7229980", "6B2BA02B5062A221BFA5234C923875ED", new object[] { productId }, null, null);
        }

        /// <summary>
        /// Returns the license path for writing.
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        /// <returns>The license path.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override string GetWritableLicensePath(ProductId productId)
        {
            return (string) PermutedExecutionServices.ExecuteMethod(this, "c515894202b7457b943ca6781e8a423c", "6B2BA02B5062A221BFA5234C923875ED", new object[] { productId }, null, null);
        }

        /// <summary>
        /// Returns true, if the store is initialized lazily.
        /// </summary>
        internal override bool StoreIsLazyInitialized
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (bool) PermutedExecutionServices.ExecuteMethod(this, "f82093a82cf54619a0a30a57d4127608", "6B2BA02B5062A221BFA5234C923875ED", new object[0], null, null);
            }
        }

        /// <summary>
        /// Returns true, if the store needs a migration.
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        /// <returns>True, if the store needs a migration.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool StoreNeedsMigration(ProductId productId)
        {
            return (bool) PermutedExecutionServices.ExecuteMethod(this, "a56709dda80b4d509926092e38413430", "6B2BA02B5062A221BFA5234C923875ED", new object[] { productId }, null, null);
        }

        /// <summary>
        /// Migrates the store for a productId.
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void MigrateStore(ProductId productId)
        {
            PermutedExecutionServices.ExecuteMethod(this, "bd8f5b666a7c4289a20ebe52fdb8dd3e", "6B2BA02B5062A221BFA5234C923875ED", new object[] { productId }, null, null);
        }

        /// <summary>
        /// Initializes the store, e.g. creates the store file(system), if it doesn't exist.
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        void ILocalProductStore.Initialize(ProductId productId)
        {
            // The directory is resolved even when no action is set; without an action, Initialize
            // creates nothing itself.
            var storeDirectory = GetStoreDirectory(productId);
            // The null-conditional call makes initialization a no-op when no action was imported.
            storeDirectoryInitializationAction?.Invoke(storeDirectory);
        }

        /// <summary>
        /// Uninitializes the store.
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        /// <returns>True, if the store is completely uninitialized, e.g. no parts of the store are present anymore.</returns>
        bool ILocalProductStore.Uninitialize(ProductId productId)
        {
            // A folder that does not exist counts as already removed, so the method returns true.
            var storeDirectory = GetStoreDirectory(productId);
            if (storeDirectory.Exists)
            {
                // Any remaining license file blocks removal; the folder is left as is and false is
                // returned.
                if (GetLicenseFiles(storeDirectory.FullName).Any())
                {
                    return false;
                }

                // Must run before Delete so license files are guarded at the moment of removal.
                GuardAgainstRemovalOfLicenseFiles(productId);
                // Any other entry left in the folder keeps it, and false is returned.
                if (storeDirectory.EnumerateFileSystemInfos().Any())
                {
                    return false;
                }

                storeDirectory.Delete();
            }

            return true;
        }

        /// <summary>
        /// Returns a directory in which the store is located under the store root path for a product id.
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        /// <param name="name">The name.</param>
        /// <returns>The directory path.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        string ILocalLazyProductStore.GetFolder(ProductId productId, string name)
        {
            return (string) PermutedExecutionServices.ExecuteMethod(this, "a427af2a4a0e4b8d8c26754a0f886499", "6B2BA02B5062A221BFA5234C923875ED", new object[] { productId, name }, null, null);
        }

        /// <summary>
        /// Mounts the specified path as the root path to a license store.
        /// </summary>
        /// <param name="path">The path where the information is stored.</param>
        /// <remarks>
        ///  1. No <see langword="null"/> checks are performed.
        ///  2. No validation checks are performed.
        ///  3. By mounting a store another time, the root path of the store is changed.
        /// </remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void InitializeAccess(string path)
        {
            PermutedExecutionServices.ExecuteMethod(this, "e35304dd134f43f1b5866eb62770fac2", "6B2BA02B5062A221BFA5234C923875ED", new object[] { path }, null, null);
        }
    }
}
