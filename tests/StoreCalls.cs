/*
 * Gives tests one shape for five store classes that expose the same operations under different
 * members and interfaces. Compose builds a container the way a host does and returns a single
 * store, picked by its metadata. For binds each delegate field to that store's member for the same
 * purpose, so one set of assertions runs against every store. The delegates all hold one instance,
 * so state that StoreBodies keeps per instance, such as a mounted root, carries across calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Composition.Hosting;
using System.IO;
using System.Linq;
using Sp.Agent.Core;
using Sp.Agent.Core.Management.Services;
using Sp.Agent.Core.Stores;
using Sp.Agent.Local.cf;
using Sp.Shared.Core.System;

namespace Sp.Agent.Local.Tests
{
    /// <summary>
    /// Composes a store as a host does and calls it through its members and interfaces, under one
    /// name for each call whichever store it is.
    /// </summary>
    internal sealed class StoreCalls
    {
        /// <summary>
        /// For binds each field to one store instance. The names are the same for every store, so a
        /// test calls Licences whichever member that store uses.
        /// </summary>
        public Func<ProductId, IEnumerable<Tuple<string, byte[]>>> Licences;
        public Func<string, ProductId, bool> HasLicence;
        public Action<byte[], string, ProductId> Write;
        public Action<ProductId> Verify, Initialize, Migrate;
        public Func<ProductId, bool> Uninitialize, NeedsMigration, HasData;
        public Func<string> Name, StorePath, PlainPath, Description;
        public Func<ProductId, string> LicencePath, WritablePath, ProbePath;
        public Func<ProductId, DirectoryInfo> ProductDirectory;
        public Func<ProductId, string, string> Folder;
        public Action<string> Mount;
        public Func<bool> Lazy;

        /// <summary>
        /// Composes the store of the class named from the root path and the optional actions, and
        /// picks it by its PermutationId: the public stores through
        /// System.ComponentModel.Composition, the internal ones through System.Composition.
        /// </summary>
        public static object Compose(string store, object rootPath, object initialize = null, object access = null)
        {
            // Null values are dropped rather than exported, so a store composed without an action
            // gets no export under that name. In StoreBodies, a store without a
            // directory-initialization action counts as lazy and creates the product's folder on
            // its first write.
            var exports = new Dictionary<string, object>
            {
                ["localLicenseStoreRootPath"] = rootPath,
                ["localFileStoreDirectoryInitializationAction"] = initialize,
                ["localFileStoreCBAccess"] = access
            }.Where(export => export.Value != null).ToList();
            // An unknown name throws KeyNotFoundException. The ids repeat: LocalProductStore and
            // cf.LocalFileStore share one, and Stores.LocalFileStore and lr2072_fensadex share
            // another. An id therefore picks a single store only together with the container
            // chosen below.
            var permutationId = new Dictionary<string, string>
            {
                ["LocalProductStore"] = "fensadex-4.1.2080.28", ["Stores.LocalFileStore"] = "fensadex-4.1.2072.29",
                ["cf.LocalFileStore"] = "fensadex-4.1.2080.28", ["StoreByCB"] = "fensadex-4.1.2076.4",
                ["lr2072_fensadex"] = "fensadex-4.1.2072.29"
            }[store];
            if (store == "LocalProductStore" || store == "Stores.LocalFileStore")
            {
                var container = new CompositionContainer(new AssemblyCatalog(typeof(ProductId).Assembly));
                // ComposeExportedValue infers object as its type argument here, so each value is
                // exported as object under its contract name, as the host does.
                exports.ForEach(export => container.ComposeExportedValue(export.Key, export.Value));
                // Single throws InvalidOperationException when no export carries the id, or when
                // several do. Reading Value is what creates the store.
                return container.GetExports<object, IDictionary<string, object>>("ICustomStore")
                    .Single(export => (string) export.Metadata["PermutationId"] == permutationId).Value;
            }

            var configuration = new ContainerConfiguration().WithAssembly(typeof(ProductId).Assembly);
            // WithExport likewise registers each value as object under its name, and the container
            // is created only after every export has been added.
            exports.ForEach(export => configuration.WithExport(export.Value, export.Key));
            // Exports come back as Lazy with metadata, so only the Value of the chosen export
            // creates a store.
            return configuration.CreateContainer().GetExports<Lazy<object, IDictionary<string, object>>>("ICustomStore")
                .Single(export => (string) export.Metadata["PermutationId"] == permutationId).Value;
        }

        /// <summary>
        /// A store of any type other than the four named cases reaches the cast to lr2072_fensadex,
        /// which throws InvalidCastException.
        /// </summary>
        public static StoreCalls For(object store)
        {
            switch (store)
            {
                case LocalProductStore a:
                    // Each method group becomes a delegate bound to a. The interface casts bind
                    // their members through those interfaces. Properties such as Name and
                    // StorePath are wrapped in lambdas, so they are read on every call rather than
                    // once here.
                    return new StoreCalls
                    {
                        Licences = a.GetLicenseFileContents, HasLicence = a.HasLicense, Write = a.Write,
                        Verify = ((IVerifiableStore) a).Verify,
                        Initialize = ((ILocalProductStore) a).Initialize, Uninitialize = ((ILocalProductStore) a).Uninitialize,
                        Migrate = a.Migrate, NeedsMigration = a.NeedsMigration, HasData = a.HasData,
                        Name = () => a.Name, StorePath = () => a.StorePath, PlainPath = a.GetPlainLicensePath, Description = a.GetStoreDescription,
                        LicencePath = a.ResolveLicensePath, WritablePath = a.ResolveWritableLicensePath, ProbePath = a.GetLicenseFilePath,
                        ProductDirectory = a.GetStoreDirectory, Folder = ((ILocalLazyProductStore) a).GetFolder, Mount = a.Mount, Lazy = a.IsLazy
                    };
                case Stores.LocalFileStore b:
                    // In StoreBodies, the mount body records the path for this instance, so after
                    // Mount the root-based paths of this same store start from the new path.
                    return new StoreCalls
                    {
                        Licences = b.GetStoredLicenses, HasLicence = b.Contains, Write = b.Store,
                        Verify = ((IVerifiableStore) b).Verify,
                        Initialize = ((IInitializableStore) b).Initialize, Uninitialize = ((IInitializableStore) b).Uninitialize,
                        Migrate = b.Migrate, NeedsMigration = b.NeedsMigration, HasData = b.StoreExists,
                        Name = () => b.Name, StorePath = () => b.Location, PlainPath = b.GetStoreId, Description = b.Describe,
                        LicencePath = b.GetStorePath, WritablePath = b.GetWritableStorePath, ProbePath = b.GetStateFilePath,
                        ProductDirectory = b.GetInstanceStoreDirectory, Folder = ((ILocalFileStore) b).GetFolder,
                        Mount = b.InitializeStoreAccess, Lazy = b.IsLazyInitialized
                    };
                case cf.LocalFileStore c:
                    // The four licence calls all go through ICustomLicenseStore, which is cast
                    // once and held in licences.
                    var licences = (ICustomLicenseStore) c;
                    return new StoreCalls
                    {
                        Licences = licences.ce, HasLicence = licences.wd, Write = licences.ws,
                        Verify = ((cf.ILicenseStore) c).Verify,
                        Initialize = ((IStoreInitializer) c).Initialize, Uninitialize = ((IStoreInitializer) c).Uninitialize,
                        Migrate = c.MigrateStore, NeedsMigration = c.StoreNeedsMigration, HasData = licences.viv,
                        Name = () => ((IFileStore) c).Name, StorePath = () => c.StorePath, PlainPath = ((ILicenseStoreLocation) c).ic,
                        Description = ((ICustomStore) c).wr,
                        LicencePath = c.GetLicensePath, WritablePath = c.GetWritableLicensePath, ProbePath = c.GetProbeFilePath,
                        ProductDirectory = c.GetProductDirectory, Folder = ((IStoreFolderProvider) c).GetFolder,
                        Mount = c.InitializeAccess, Lazy = () => c.StoreIsLazyInitialized
                    };
                case StoreByCB d:
                    var files = (IStore) d;
                    // In StoreBodies, the description is the class name, then " at ", then the
                    // root, e.g. "StoreByCB at /r" for a store rooted at /r.
                    return new StoreCalls
                    {
                        Licences = files.ReadFiles, HasLicence = files.WriteActivationContext, Write = files.WriteFile,
                        Verify = ((IExtendedStore) d).Verify,
                        Initialize = ((IContainerStore) d).Initialize, Uninitialize = ((IContainerStore) d).Uninitialize,
                        Migrate = d.MigrateStore, NeedsMigration = d.StoreNeedsMigration, HasData = ((IAdvancedStore) d).HasLicense,
                        Name = () => ((IFileStore) d).Name, StorePath = () => d.BasePath, PlainPath = ((IAdvancedStore) d).GetLicensesRootPath,
                        Description = ((IAdvancedStore) d).Identifier,
                        LicencePath = d.GetLicensePath, WritablePath = d.GetWritableLicensePath, ProbePath = d.GetTargetFilePath,
                        ProductDirectory = d.GetTargetDirectoryInfo, Folder = ((ICommonStore) d).GetFolder,
                        Mount = d.InitializeAccess, Lazy = () => d.StoreIsLazyInitialized
                    };
                default:
                    // After this cast, each interface cast throws if the store does not implement
                    // that interface.
                    var e = (lr2072_fensadex) store;
                    var data = (IT2072_fensadex) e;
                    // In StoreBodies, ProductDirectory is root/name/version whether or not that
                    // folder exists, e.g. root /r and product (App, 2.1) give /r/App/2.1.
                    return new StoreCalls
                    {
                        Licences = data.ce, HasLicence = data.wd, Write = data.ws,
                        Verify = ((IW2072_fensadex) e).Verify,
                        Initialize = ((Ik2072_fensadex) e).Initialize, Uninitialize = ((Ik2072_fensadex) e).Uninitialize,
                        Migrate = e.MigrateStore, NeedsMigration = e.StoreNeedsMigration, HasData = data.viv,
                        Name = () => ((IO2072_fensadex) e).Name, StorePath = () => e.StorePath, PlainPath = ((Ie2072_fensadex) e).ic,
                        Description = ((Ic2072_fensadex) e).wr,
                        LicencePath = e.GetLicensePath, WritablePath = e.GetWritableLicensePath, ProbePath = e.GetProbeFilePath,
                        ProductDirectory = e.GetProductDirectory, Folder = ((IZ2072_fensadex) e).GetFolder,
                        Mount = e.InitializeAccess, Lazy = () => e.StoreIsLazyInitialized
                    };
            }
        }
    }
}
