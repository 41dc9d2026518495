/*
 * Each store named in Stores is composed as a host would compose it, over a temporary root folder,
 * and then wrapped in StoreCalls so that every test can call it the same way and check the result
 * on disk. The expected layout is root/Product/1.0, holding one KEY.lic file per licence key and a
 * store.probe file that Verify writes there. xUnit builds a new instance for each test, so every
 * test gets a fresh root, and Dispose deletes it afterwards. Tests that need the probe file call
 * Initialize first and then Verify, because Verify throws while the product folder is missing.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Sp.Agent.Local.Core.Stores;
using Xunit;

namespace Sp.Agent.Local.Tests
{
    /// <summary>
    /// What the stores do, each started from a store composed as a host does, on a folder that
    /// the test makes.
    /// </summary>
    public sealed class StoreTests : IDisposable
    {
        /// <summary>
        /// Each entry is the name handed to StoreCalls.Compose, so every theory below runs once for
        /// each of the five names.
        /// </summary>
        public static readonly TheoryData<string> Stores = new TheoryData<string>
        {
            "LocalProductStore", "Stores.LocalFileStore", "cf.LocalFileStore", "StoreByCB", "lr2072_fensadex"
        };

        /// <summary>
        /// Serves as the directory initialization action, which makes a store eager. The cast test
        /// also passes it as the access action, where the store expects an Action&lt;string&gt;
        /// like the one MountMovesTheRootAndTellsTheAccessAction passes.
        /// </summary>
        private static readonly Action<DirectoryInfo> CreateFolder = folder => folder.Create();

        /// <summary>
        /// A new instance per test gives each test its own empty root.
        /// </summary>
        private readonly string root = Directory.CreateTempSubdirectory().FullName;
        private readonly ProductId product = new ProductId("Product", "1.0");

        /// <summary>
        /// The product folder is root, then the product name, then the version, for example
        /// root/Product/1.0.
        /// </summary>
        private string ProductFolder => Path.Combine(root, "Product", "1.0");

        public void Dispose()
        {
            // Recursive, because the stores leave product folders, licence files and probe files
            // under root.
            Directory.Delete(root, true);
        }

        private StoreCalls Open(string store, object initialize = null, object access = null)
        {
            // A null initialize or access leaves the store without that action, which is what the
            // lazy and no-folder cases rely on.
            return StoreCalls.For(StoreCalls.Compose(store, root, initialize, access));
        }

        [Fact]
        public void EachFlavourComposesItsStoresUnderTheirPermutationIds()
        {
            Assert.IsType<LocalProductStore>(StoreCalls.Compose("LocalProductStore", root));
            Assert.IsType<Stores.LocalFileStore>(StoreCalls.Compose("Stores.LocalFileStore", root));
            Assert.IsType<cf.LocalFileStore>(StoreCalls.Compose("cf.LocalFileStore", root));
            Assert.IsType<StoreByCB>(StoreCalls.Compose("StoreByCB", root));
            Assert.IsType<lr2072_fensadex>(StoreCalls.Compose("lr2072_fensadex", root));
        }

        [Theory, MemberData(nameof(Stores))]
        public void AWronglyTypedActionFailsWithInvalidCastException(string store)
        {
            // The access action has the wrong delegate type, so composing has to fail at
            // construction.
            var error = Record.Exception(() => StoreCalls.Compose(store, root, access: CreateFolder));
            // System.ComponentModel.Composition wraps what the constructor throws.
            Assert.IsType<InvalidCastException>((error is CompositionException composition ? composition.RootCauses.Single() : error).GetBaseException());
        }

        [Theory, MemberData(nameof(Stores))]
        public void InitializeHandsTheProductFolderToTheActionAndCreatesNothingWithoutOne(string store)
        {
            DirectoryInfo handed = null;
            // The lambda stores the DirectoryInfo it is handed, so the test can compare its path
            // afterwards.
            Open(store, new Action<DirectoryInfo>(folder => handed = folder)).Initialize(product);
            Assert.Equal(ProductFolder, handed.FullName);

            // With no action, Initialize must not create the folder itself.
            Open(store).Initialize(product);
            Assert.False(Directory.Exists(ProductFolder));
        }

        [Theory, MemberData(nameof(Stores))]
        public void WriteMakesTheFolderAndReplacesTheLicenceOfTheKey(string store)
        {
            var calls = Open(store);
            calls.Write(new byte[] { 1, 2, 3 }, "KEY-1", product);
            // The second write to the same key replaces the whole file rather than appending, so
            // the file holds only { 4 } and not { 1, 2, 3, 4 }.
            calls.Write(new byte[] { 4 }, "KEY-1", product);

            Assert.Equal(new byte[] { 4 }, File.ReadAllBytes(Path.Combine(ProductFolder, "KEY-1.lic")));
        }

        [Theory, MemberData(nameof(Stores))]
        public void HasLicenceTellsWhetherTheKeysLicenceIsThere(string store)
        {
            var calls = Open(store);
            Assert.False(calls.HasLicence("KEY-1", product));

            calls.Write(new byte[] { 1 }, "KEY-1", product);
            Assert.True(calls.HasLicence("KEY-1", product));
            // The check is made per key, so a licence for KEY-1 says nothing about KEY-2.
            Assert.False(calls.HasLicence("KEY-2", product));
        }

        [Theory, MemberData(nameof(Stores))]
        public void LicencesReadsBackEveryLicenceButNotTheProbeFile(string store)
        {
            var calls = Open(store);
            Assert.Empty(calls.Licences(product));

            calls.Write(new byte[] { 1, 2 }, "KEY-1", product);
            calls.Write(new byte[] { 3 }, "KEY-2", product);
            // Verify adds store.probe beside the two licence files, and Licences must skip it and
            // return only the .lic keys.
            calls.Verify(product);

            // Sorting by key keeps the assertions independent of the order in which the files are
            // listed.
            var licences = calls.Licences(product).OrderBy(licence => licence.Item1).ToList();
            Assert.Equal(new[] { "KEY-1", "KEY-2" }, licences.Select(licence => licence.Item1));
            Assert.Equal(new[] { new byte[] { 1, 2 }, new byte[] { 3 } }, licences.Select(licence => licence.Item2));
        }

        [Theory, MemberData(nameof(Stores))]
        public void VerifyFailsWithoutTheProductFolderAndLeavesTheProbeFileOnceItIsThere(string store)
        {
            var calls = Open(store, CreateFolder);
            // The folder does not exist yet, because the initialization action only runs on
            // Initialize.
            Assert.ThrowsAny<IOException>(() => calls.Verify(product));

            calls.Initialize(product);
            calls.Verify(product);
            Assert.True(File.Exists(Path.Combine(ProductFolder, "store.probe")));
        }

        [Theory, MemberData(nameof(Stores))]
        public void TheStoreTellsWhereItIs(string store)
        {
            var composed = StoreCalls.Compose(store, root);
            var calls = StoreCalls.For(composed);

            Assert.Equal(composed.GetType().Name, calls.Name());
            Assert.Equal(root, calls.StorePath());
            Assert.Equal(root, calls.PlainPath());
            // For a store of type StoreByCB, the description reads "StoreByCB at " followed by
            // root.
            Assert.Equal(composed.GetType().Name + " at " + root, calls.Description());
            Assert.Equal(ProductFolder, calls.LicencePath(product));
            Assert.Equal(ProductFolder, calls.WritablePath(product));
            Assert.Equal(ProductFolder, calls.ProductDirectory(product).FullName);
            Assert.Equal(Path.Combine(ProductFolder, "store.probe"), calls.ProbePath(product));
            Assert.Equal(Path.Combine(ProductFolder, "logs"), calls.Folder(product, "logs"));
        }

        [Theory, MemberData(nameof(Stores))]
        public void MountMovesTheRootAndTellsTheAccessAction(string store)
        {
            string told = null;
            var calls = Open(store, access: new Action<string>(path => told = path));
            var mounted = Path.Combine(root, "mounted");
            // Mount hands the new root to the access action and points all later paths at it.
            calls.Mount(mounted);

            Assert.Equal(mounted, told);
            Assert.Equal(mounted, calls.StorePath());
            calls.Write(new byte[] { 1 }, "KEY-1", product);
            // The write lands under the mounted root, not under the old one.
            Assert.True(File.Exists(Path.Combine(mounted, "Product", "1.0", "KEY-1.lic")));
        }

        [Theory, MemberData(nameof(Stores))]
        public void MigrateMovesTheLicencesOfTheOlderLayoutIntoTheProductFolder(string store)
        {
            var calls = Open(store);
            Assert.False(calls.NeedsMigration(product));

            // The older layout keeps licences directly in root/Product, with no version folder.
            Directory.CreateDirectory(Path.Combine(root, "Product"));
            File.WriteAllBytes(Path.Combine(root, "Product", "KEY-1.lic"), new byte[] { 7 });
            Assert.True(calls.NeedsMigration(product));

            // After Migrate the file sits in Product/1.0, and NeedsMigration is false again.
            calls.Migrate(product);
            Assert.False(calls.NeedsMigration(product));
            var licence = calls.Licences(product).Single();
            Assert.Equal("KEY-1", licence.Item1);
            Assert.Equal(new byte[] { 7 }, licence.Item2);
        }

        [Theory, MemberData(nameof(Stores))]
        public void AStoreWithoutADirectoryInitializationActionIsLazy(string store)
        {
            Assert.True(Open(store).Lazy());
            // Only the initialize action decides laziness; an access action plays no part in it.
            Assert.False(Open(store, CreateFolder).Lazy());
        }

        [Theory, MemberData(nameof(Stores))]
        public void HasDataCountsLicencesButNotTheProbeFile(string store)
        {
            var calls = Open(store, CreateFolder);
            calls.Initialize(product);
            calls.Verify(product);
            // Only the probe file is present, and it does not count as data.
            Assert.False(calls.HasData(product));

            calls.Write(new byte[] { 1 }, "KEY-1", product);
            Assert.True(calls.HasData(product));
        }

        [Theory, MemberData(nameof(Stores))]
        public void UninitializeIsRefusedWhileALicenceRemainsAndRemovesTheFolderOnceOnlyTheProbeIsLeft(string store)
        {
            var calls = Open(store, CreateFolder);
            // With no product folder at all, there is nothing to remove, and the call succeeds.
            Assert.True(calls.Uninitialize(product));

            calls.Initialize(product);
            calls.Verify(product);
            calls.Write(new byte[] { 1 }, "KEY-1", product);
            Assert.False(calls.Uninitialize(product));
            Assert.True(File.Exists(Path.Combine(ProductFolder, "KEY-1.lic")));

            File.Delete(Path.Combine(ProductFolder, "KEY-1.lic"));
            // Any file other than the probe blocks removal, not only licence files.
            File.WriteAllBytes(Path.Combine(ProductFolder, "data.bin"), new byte[] { 1 });
            Assert.False(calls.Uninitialize(product));
            Assert.True(File.Exists(Path.Combine(ProductFolder, "data.bin")));

            File.Delete(Path.Combine(ProductFolder, "data.bin"));
            // Now only store.probe is left, so the folder is deleted and the call returns true.
            Assert.True(calls.Uninitialize(product));
            Assert.False(Directory.Exists(ProductFolder));
        }

        [Fact]
        public void StreamsAreReadFromTheirPositionAndSharingViolationsAreTold()
        {
            // Reading starts at the stream's current position, so a position of 1 over { 1, 2, 3 }
            // yields { 2, 3 }.
            Assert.Equal(new byte[] { 2, 3 }, new MemoryStream(new byte[] { 1, 2, 3 }) { Position = 1 }.ToByteArray());

            var file = Path.Combine(root, "locked");
            // FileShare.None makes any second open of the file fail while this handle is held.
            using (File.Open(file, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.True(Assert.ThrowsAny<IOException>(() => File.OpenRead(file)).IsSharingViolation());
            }

            // A missing file raises FileNotFoundException, which is an IOException but not a
            // sharing violation.
            Assert.False(Assert.ThrowsAny<IOException>(() => File.OpenRead(Path.Combine(root, "missing"))).IsSharingViolation());
        }
    }
}
