/*
 * Puts every store through the same four steps against one folder, so a failure points at one
 * store. The stores from the System.ComponentModel.Composition container are created while its
 * list is built, and the stores from the System.Composition container are appended after them.
 * Both containers receive the same two named values. Calls then picks the delegates for each store
 * by its runtime type. An exception from any store ends the run and leaves the later stores
 * untried.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Composition.Hosting;
using System.IO;
using System.Linq;
using Sp.Agent;
using Sp.Agent.Core;
using Sp.Agent.Core.Management.Services;
using Sp.Agent.Core.Stores;
using Sp.Agent.Local;
using Sp.Agent.Local.cf;
using Sp.Shared.Core.System;

// Does the host's part: composes the stores from a root folder with both MEF flavours and, for
// each store found, initializes a product, writes a licence, reads the licences back and verifies.
if (args.Length != 5)
{
    // Any other argument count prints the usage to standard error and exits with code 1 before any
    // file is read.
    Console.Error.WriteLine("usage: <root folder> <product name> <product version> <activation key> <licence file>");
    return 1;
}

var root = args[0];
var product = new ProductId(args[1], args[2]);
var licence = File.ReadAllBytes(args[4]);
// The stores receive this as their directory-initialization action. DirectoryInfo.Create does
// nothing for a folder that already exists, so the action can run for every store and product.
Action<DirectoryInfo> initialize = folder => folder.Create();

var container = new CompositionContainer(new AssemblyCatalog(typeof(ProductId).Assembly));
container.ComposeExportedValue<object>("localLicenseStoreRootPath", root);
container.ComposeExportedValue<object>("localFileStoreDirectoryInitializationAction", initialize);
// ToList reads each export's Value at this point, so these stores exist before the second
// container is built.
var stores = container.GetExports<object, IDictionary<string, object>>("ICustomStore").Select(export => (export.Metadata, export.Value)).ToList();

var host = new ContainerConfiguration().WithAssembly(typeof(ProductId).Assembly)
    .WithExport<object>(root, "localLicenseStoreRootPath")
    .WithExport<object>(initialize, "localFileStoreDirectoryInitializationAction")
    .CreateContainer();
stores.AddRange(host.GetExports<Lazy<object, IDictionary<string, object>>>("ICustomStore").Select(export => (export.Metadata, export.Value)));

foreach (var (metadata, store) in stores)
{
    var calls = Calls(store);
    Console.WriteLine(metadata["PermutationId"] + ": " + calls.Describe());
    // Initialize runs before Write and Verify. Verify writes a probe file into the product's
    // folder and fails with an I/O error when that folder is missing.
    calls.Initialize(product);
    calls.Write(licence, args[3], product);
    foreach (var (activationKey, contents) in calls.Read(product))
    {
        // The key is the licence file's name without .lic. Only *.lic files are read, so the probe
        // file that Verify writes is never listed here.
        Console.WriteLine("  " + activationKey + ": " + contents.Length + " bytes");
    }

    calls.Verify(product);
    Console.WriteLine("  verified");
}

return 0;

// The members of each store that the host calls, through its interfaces where its class is internal.
static (Func<string> Describe, Action<ProductId> Initialize, Action<byte[], string, ProductId> Write, Func<ProductId, IEnumerable<Tuple<string, byte[]>>> Read, Action<ProductId> Verify) Calls(object store) => store switch
{
    LocalProductStore a => (a.GetStoreDescription, ((ILocalProductStore) a).Initialize, a.Write, a.GetLicenseFileContents, ((IVerifiableStore) a).Verify),
    Sp.Agent.Local.Stores.LocalFileStore b => (b.Describe, ((IInitializableStore) b).Initialize, b.Store, b.GetStoredLicenses, ((IVerifiableStore) b).Verify),
    ICustomLicenseStore c => (((ICustomStore) c).wr, ((IStoreInitializer) c).Initialize, c.ws, c.ce, ((Sp.Agent.Local.cf.ILicenseStore) c).Verify),
    IStore d => (((IAdvancedStore) d).Identifier, ((IContainerStore) d).Initialize, d.WriteFile, d.ReadFiles, ((IExtendedStore) d).Verify),
    _ => (((Ic2072_fensadex) store).wr, ((Ik2072_fensadex) store).Initialize, ((IT2072_fensadex) store).ws, ((IT2072_fensadex) store).ce, ((IW2072_fensadex) store).Verify)
};
