using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Sp.Agent.Core.Execution;
using Sp.Agent.Local.Core.Stores;
using Sp.Shared.Core;
using Sp.Shared.Core.System;

namespace Sp.Agent.Local
{
    /// <summary>
    /// Base for license stores that keep one folder per product under a root path. Public wrappers
    /// near the end expose the internal abstract members through the store interfaces, so derived
    /// classes only implement the internal hooks.
    /// </summary>
    public abstract class ProductStore : StoreBase, IProductStore, IVerifiableStore, ILicenseStore
    {
        /// <summary>
        /// The root path under which the store is located.
        /// </summary>
        public readonly string StoreRootPath;

        /// <summary>
        /// When implemented in a derived class, returns true, if the store is initialized lazily.
        /// </summary>
        internal abstract bool StoreIsLazyInitialized { get; }

        /// <summary>
        /// When implemented in a derived class, initializes the access to the store according to the path.
        /// </summary>
        /// <param name="path">The path where the information is stored.</param>
        internal abstract void InitializeAccess(string path);

        /// <summary>
        /// When implemented in a derived class, returns the name of the store.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// When implemented in a derived class, returns the license path for reading.
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        /// <returns>The license path.</returns>
        internal abstract string GetLicensePath (ProductId productId);

        /// <summary>
        /// When implemented in a derived class, returns the license path en clair.
        /// </summary>
        /// <returns>The license path.</returns>
        public abstract string GetPlainLicensePath();

        /// <summary>
        /// When implemented in a derived class, returns the license path for writing.
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        /// <returns>The license path.</returns>
        internal abstract string GetWritableLicensePath (ProductId productId);

        /// <summary>
        /// When implemented in a derived class, returns true, if the store needs a migration.
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        /// <returns>True, if the store needs a migration.</returns>
        internal abstract bool StoreNeedsMigration (ProductId productId);

        /// <summary>
        /// When implemented in a derived class, migrates the store for a productId.
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        internal abstract void MigrateStore (ProductId productId);

        /// <summary>
        /// Creates a store located under the given root path.
        /// </summary>
        /// <param name="rootPath">The root path of the store.</param>
        internal ProductStore(string rootPath)
        {
            // Kept as given, with no null or format check; the readonly field cannot be reassigned
            // after construction, so remounting through InitializeAccess does not change this
            // value.
            StoreRootPath = rootPath;
        }

        /// <summary>
        /// Gets a list of tuples (contents, entity) of all license
        /// blobs in the product store for a product ID.
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<Tuple<string, byte[]>> GetLicenseFileContents(ProductId productId)
        {
            // The body runs through the execution runtime, addressed by a method key and a shared
            // group key. The result is cast back, so a result of a different type throws
            // InvalidCastException here rather than inside the runtime.
            return (IEnumerable<Tuple<string, byte[]>>) PermutedExecutionServices.ExecuteMethod(this, "057d5a4ffe0243faa762a2774a6042a3", "6B2BA02B5062A221BFA5234C923875ED", new object[] { productId }, null, null);
        }

        /// <summary>
        /// Returns a list of all license files in a license store folder.
        /// </summary>
        /// <param name="path">The path to the license store folder.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<FileInfo> GetLicenseFiles(string path)
        {
            // NoInlining keeps this method as its own frame, which the runtime dispatch relies on;
            // removing the attribute could let the JIT merge the call into the caller.
            return (IEnumerable<FileInfo>) PermutedExecutionServices.ExecuteMethod(this, "2d1a6af3b4014f0db87f70d570c8abe2", "6B2BA02B5062A221BFA5234C923875ED", new object[] { path }, null, null);
        }

        /// <summary>
        /// Returns a tuple of the contents and entity of a license file.
        /// </summary>
        /// <param name="file">The license file.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Tuple<string, byte[]> GetContents(FileInfo file)
        {
            // Static, so the runtime is called with a null instance; the file is passed through
            // without a check here.
            return (Tuple<string, byte[]>) PermutedExecutionServices.ExecuteMethod(null, "31c899043d0e4d79af6265b3bea20dcd", "6B2BA02B5062A221BFA5234C923875ED", new object[] { file }, null, null);
        }

        /// <summary>
        /// Returns true, if a license for the activation key is present in the store for the product ID.
        /// </summary>
        /// <param name="activationKey">The activation key.</param>
        /// <param name="productId">The product identifier.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasLicense(string activationKey, ProductId productId)
        {
            // The cast to bool unboxes the result, so a null result throws NullReferenceException
            // instead of returning false.
            return (bool) PermutedExecutionServices.ExecuteMethod(this, "5fea4282f3354490af7342096486698f", "6B2BA02B5062A221BFA5234C923875ED", new object[] { activationKey, productId }, null, null);
        }

        /// <summary>
        /// Writes the contents of the product license to the store.
        /// </summary>
        /// <param name="licenseData">An entity of a license.</param>
        /// <param name="activationKey">The preferred name for the title of the license (activation key).</param>
        /// <param name="productId">The identifier of the product to write to the store.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Write(byte[] licenseData, string activationKey, ProductId productId)
        {
            // Returns nothing; any failure of the write surfaces only as an exception from the
            // runtime call.
            PermutedExecutionServices.ExecuteMethod(this, "9487144ba82f410cbe988c29037d7878", "6B2BA02B5062A221BFA5234C923875ED", new object[] { licenseData, activationKey, productId }, null, null);
        }

        /// <summary>
        /// Gets the path of the store.
        /// </summary>
        public string StorePath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // A property getter still routes through the runtime, so every read makes a fresh
                // call and nothing is cached in this class.
                return (string) PermutedExecutionServices.ExecuteMethod(this, "8e70f24e9ede4194b43f221d4f75e0ac", "6B2BA02B5062A221BFA5234C923875ED", new object[0], null, null);
            }
        }

        /// <summary>
        /// Returns a description of the store.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetStoreDescription()
        {
            return (string) PermutedExecutionServices.ExecuteMethod(this, "812f833d8631406dab97d12c5ab639e9", "6B2BA02B5062A221BFA5234C923875ED", new object[0], null, null);
        }

        /// <summary>
        /// Verifies the store for a product ID.
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IVerifiableStore.Verify(ProductId productId)
        {
            // Explicit implementation, so this is reachable only through an IVerifiableStore
            // reference.
            PermutedExecutionServices.ExecuteMethod(this, "6bd22b30033444bc8800a3a84a8c780d", "6B2BA02B5062A221BFA5234C923875ED", new object[] { productId }, null, null);
        }

        /// <summary>
        /// Returns the directory in which the store is located for a product ID.
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DirectoryInfo GetStoreDirectory(ProductId productId)
        {
            // Uninitialize in the derived class checks Exists on the result, so this must return a
            // DirectoryInfo even when the folder has not been created yet.
            return (DirectoryInfo) PermutedExecutionServices.ExecuteMethod(this, "1c6363e0c2554dec96b7fa25a18203d7", "6B2BA02B5062A221BFA5234C923875ED", new object[] { productId }, null, null);
        }

        /// <summary>
        /// Returns the path of the license file for a product ID.
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetLicenseFilePath(ProductId productId)
        {
            return (string) PermutedExecutionServices.ExecuteMethod(this, "cc25295c5ead4a978292074c89c0de01", "6B2BA02B5062A221BFA5234C923875ED", new object[] { productId }, null, null);
        }

        /// <summary>
        /// Returns true, if the product data is present in the store for the product ID.
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasData(ProductId productId)
        {
            // Same unboxing rule as HasLicense: a null result throws rather than meaning false.
            return (bool) PermutedExecutionServices.ExecuteMethod(this, "c865954da9bd4c19bc45e421b19e7f89", "6B2BA02B5062A221BFA5234C923875ED", new object[] { productId }, null, null);
        }

        /// <summary>
        /// Guards the license files of a product ID against removal.
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void GuardAgainstRemovalOfLicenseFiles(ProductId productId)
        {
            // Called by Uninitialize right before the folder is deleted, after the check that no
            // license files remain.
            PermutedExecutionServices.ExecuteMethod(this, "dcf8e26749f34117b5b21b7c7deb1283", "6B2BA02B5062A221BFA5234C923875ED", new object[] { productId }, null, null);
        }

        /// <summary>
        /// Public entry to the internal GetLicensePath so code outside the assembly can reach it
        /// via the interface.
        /// </summary>
        public string ResolveLicensePath(ProductId productId)
        {
            return GetLicensePath(productId);
        }

        /// <summary>
        /// Reports the derived class's lazy-initialization flag.
        /// </summary>
        public bool IsLazy()
        {
            return StoreIsLazyInitialized;
        }

        /// <summary>
        /// Writable counterpart of ResolveLicensePath; the read and write paths come from separate
        /// hooks and need not be equal.
        /// </summary>
        public string ResolveWritableLicensePath(ProductId productId)
        {
            return GetWritableLicensePath(productId);
        }

        public bool NeedsMigration(ProductId productId)
        {
            return StoreNeedsMigration(productId);
        }

        /// <summary>
        /// Mount forwards to InitializeAccess; calling it again changes the root used for access.
        /// </summary>
        public void Mount(string path)
        {
            InitializeAccess(path);
        }

        public void Migrate(ProductId productId)
        {
            MigrateStore(productId);
        }
    }
}
