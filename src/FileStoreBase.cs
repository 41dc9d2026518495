/*
 * Defines a file-based store and its concrete MEF-exported implementation, whose members take a
 * product identifier. Most members forward to PermutedExecutionServices.ExecuteMethod, passing the
 * instance (or null when static), two identifier strings and the arguments as an object array.
 * Each then casts the returned object to its declared type. Initialize resolves the product
 * directory and runs an optional injected action on it. Uninitialize deletes that directory only
 * when no licence files or other entries remain.
 */
using System;
using System.Collections.Generic;
using System.Composition;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Sp.Agent;
using Sp.Agent.Core.Execution;
using Sp.Agent.Local.Core.Stores;

internal abstract partial class FileStoreBase : Ic2072_fensadex, IT2072_fensadex, IW2072_fensadex, Ie2072_fensadex
{
    private readonly string rootPath;

    /// <summary>
    /// Keeps the root path given at construction; the concrete class passes its imported value cast
    /// to string.
    /// </summary>
    internal FileStoreBase(string rootPath) => this.rootPath = rootPath;
    internal abstract bool StoreIsLazyInitialized { get; }

    internal abstract void InitializeAccess(string path);

    public abstract string Name { get; }

    internal abstract string GetLicensePath(Iq2072_fensadex productId);

    public abstract string ic();

    internal abstract string GetWritableLicensePath(Iq2072_fensadex productId);

    internal abstract bool StoreNeedsMigration(Iq2072_fensadex productId);

    internal abstract void MigrateStore(Iq2072_fensadex productId);

    /// <summary>
    /// NoInlining here and below keeps each forwarding member as its own call frame rather than
    /// merging it into callers.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public IEnumerable<Tuple<string, byte[]>> ce(Iq2072_fensadex productId) =>
        (IEnumerable<Tuple<string, byte[]>>)PermutedExecutionServices.ExecuteMethod(this, "fb721e9fd8de44508d54de924cd4805c", "B2193653CEB1C33F32488E71B3F5D2FF", new object[] { productId });


    /// <summary>
    /// Uninitialize only checks whether this sequence has any element, so one licence file is
    /// enough to block removal.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal IEnumerable<FileInfo> GetLicenseFiles(string directoryPath) =>
        (IEnumerable<FileInfo>)PermutedExecutionServices.ExecuteMethod(this, "2f00a7af6a8e48e5a0d1c3b0858f36aa", "B2193653CEB1C33F32488E71B3F5D2FF", new object[] { directoryPath });

    /// <summary>
    /// Static, so null is passed in place of an instance.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static Tuple<string, byte[]> ReadLicenseFile(FileInfo file) =>
        (Tuple<string, byte[]>)PermutedExecutionServices.ExecuteMethod(null, "0128bf5f24c34935bfe7830970a32480", "B2193653CEB1C33F32488E71B3F5D2FF", new object[] { file });

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool wd(string activationKey, Iq2072_fensadex productId) =>
        (bool)PermutedExecutionServices.ExecuteMethod(this, "e58e40fa81da4c87910d0579e1695fc0", "B2193653CEB1C33F32488E71B3F5D2FF", new object[] { activationKey, productId });

    /// <summary>
    /// The object returned by ExecuteMethod is discarded, since the method returns void.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ws(byte[] licenseData, string activationKey, Iq2072_fensadex productId) =>
        PermutedExecutionServices.ExecuteMethod(this, "e52b259272df4683ba3b3e0782163d6e", "B2193653CEB1C33F32488E71B3F5D2FF", new object[] { licenseData, activationKey, productId });


    internal string StorePath
    {
        // Takes no arguments, so an empty array is forwarded.
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => (string)PermutedExecutionServices.ExecuteMethod(this, "9c1487dadf9d41529566d0d310dd8119", "B2193653CEB1C33F32488E71B3F5D2FF", new object[] { });
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string wr() =>
        (string)PermutedExecutionServices.ExecuteMethod(this, "5e2036c93ea541638effa7d92ce56a37", "B2193653CEB1C33F32488E71B3F5D2FF", new object[] { });

    /// <summary>
    /// As an explicit interface implementation, it can only be called through an IW2072_fensadex
    /// reference.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void IW2072_fensadex.Verify(Iq2072_fensadex productId) =>
        PermutedExecutionServices.ExecuteMethod(this, "c3e6309835fe47b6b443c22e626835c4", "B2193653CEB1C33F32488E71B3F5D2FF", new object[] { productId });

    /// <summary>
    /// Initialize and Uninitialize both resolve the product folder here; Uninitialize then reads
    /// Exists and FullName, enumerates it and deletes it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal DirectoryInfo GetProductDirectory(Iq2072_fensadex productId) =>
        (DirectoryInfo)PermutedExecutionServices.ExecuteMethod(this, "07f4bd2b335345299196e3d8abbc9875", "B2193653CEB1C33F32488E71B3F5D2FF", new object[] { productId });

    /// <summary>
    /// Every probe-file helper opens or creates the file at the path this returns.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal string GetProbeFilePath(Iq2072_fensadex productId) =>
        (string)PermutedExecutionServices.ExecuteMethod(this, "8504c5e41c2f4ebea0bf593e49374458", "B2193653CEB1C33F32488E71B3F5D2FF", new object[] { productId });

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool viv(Iq2072_fensadex productId) =>
        (bool)PermutedExecutionServices.ExecuteMethod(this, "3b8ea5a39170404da6204e4dfa7e2f13", "B2193653CEB1C33F32488E71B3F5D2FF", new object[] { productId });

    /// <summary>
    /// Uninitialize calls this only after GetLicenseFiles found nothing, and before checking
    /// whether the folder is empty.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void DeleteProductFiles(Iq2072_fensadex productId) =>
        PermutedExecutionServices.ExecuteMethod(this, "de5f00b8bab74486aa788cae1ff4127d", "B2193653CEB1C33F32488E71B3F5D2FF", new object[] { productId });
}

/// <summary>
/// Shared gives one instance per composition container. StoreVersion is a constant, so
/// PermutationId is fixed at compile time as "fensadex-4.1.2072.29".
/// </summary>
[Export("ICustomStore", typeof(object)), Shared]
[ExportMetadata("PermutationId", "fensadex-" + FileStoreConstants.StoreVersion)]
[ExportMetadata("TypeId", "4957cfdae5954cfc983891582a6f7126")]
internal sealed class lr2072_fensadex : FileStoreBase, Ik2072_fensadex, IO2072_fensadex, IZ2072_fensadex
{
    /// <summary>
    /// May be null, because the import allows a default when nothing is exported.
    /// </summary>
    private readonly Action<DirectoryInfo> directoryInitializationAction;
    private readonly Action<string> accessAction;

    /// <summary>
    /// Casts throw InvalidCastException when an export has another type; a null import casts to
    /// null without error.
    /// </summary>
    [ImportingConstructor]
    public lr2072_fensadex([Import("localLicenseStoreRootPath")] object rootPath,
        [Import("localFileStoreDirectoryInitializationAction", AllowDefault = true)] object directoryInitializationAction,
        [Import("localFileStoreCBAccess", AllowDefault = true)] object accessAction) : base((string)rootPath)
    {
        this.directoryInitializationAction = (Action<DirectoryInfo>)directoryInitializationAction;
        // Like the initialization action, this may be null.
        this.accessAction = (Action<string>)accessAction;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override string ic() =>
        (string)PermutedExecutionServices.ExecuteMethod(this, "1d984a68301f4f66815f726a29c9c273", "B2193653CEB1C33F32488E71B3F5D2FF", new object[] { });

    public override string Name
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => (string)PermutedExecutionServices.ExecuteMethod(this, "0e10df74cbdc4eb9af6a22cd19cd9e25", "B2193653CEB1C33F32488E71B3F5D2FF", new object[] { });
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal override string GetLicensePath(Iq2072_fensadex productId) =>
        (string)PermutedExecutionServices.ExecuteMethod(this, "9c6a636aeab5407c975202b96873474c", "B2193653CEB1C33F32488E71B3F5D2FF", new object[] { productId });

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal override string GetWritableLicensePath(Iq2072_fensadex productId) =>
        (string)PermutedExecutionServices.ExecuteMethod(this, "bff1b983d7984baeac97fc63932d5319", "B2193653CEB1C33F32488E71B3F5D2FF", new object[] { productId });

    internal override bool StoreIsLazyInitialized
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => (bool)PermutedExecutionServices.ExecuteMethod(this, "bc46f28ac3b34715bf747702fa48ac00", "B2193653CEB1C33F32488E71B3F5D2FF", new object[] { });
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal override bool StoreNeedsMigration(Iq2072_fensadex productId) =>
        (bool)PermutedExecutionServices.ExecuteMethod(this, "b8261421bf1448e18a87d5646a8f68e3", "B2193653CEB1C33F32488E71B3F5D2FF", new object[] { productId });

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal override void MigrateStore(Iq2072_fensadex productId) =>
        PermutedExecutionServices.ExecuteMethod(this, "f185923fa24a41eeadf9a6f668954e65", "B2193653CEB1C33F32488E71B3F5D2FF", new object[] { productId });

    /// <summary>
    /// With no initialization action injected, nothing is done beyond resolving the directory.
    /// </summary>
    void Ik2072_fensadex.Initialize(Iq2072_fensadex productId)
    {
        DirectoryInfo productDirectory = GetProductDirectory(productId);
        directoryInitializationAction?.Invoke(productDirectory);
    }
    /// <summary>
    /// Returns false while licence files or other entries remain, and leaves the folder untouched.
    /// A missing folder counts as already removed.
    /// </summary>
    bool Ik2072_fensadex.Uninitialize(Iq2072_fensadex productId)
    {
        DirectoryInfo productDirectory = GetProductDirectory(productId);
        if (productDirectory.Exists)
        { 
            // This check comes first, so DeleteProductFiles runs only when no licence files were
            // found.
            if (GetLicenseFiles(productDirectory.FullName).Any())
            {
                return false;
            }
            // DeleteProductFiles runs before the folder delete. Anything that remains in the folder
            // afterwards keeps it, and false is returned.
            DeleteProductFiles(productId);
            // EnumerateFileSystemInfos also lists subfolders, so any leftover subfolder keeps the
            // folder in place.
            if (productDirectory.EnumerateFileSystemInfos().Any())
            {
                return false;
            }
            // Non-recursive delete, which throws IOException if an entry appeared after the
            // emptiness check.
            productDirectory.Delete();
        }
        return true;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    string IZ2072_fensadex.GetFolder(Iq2072_fensadex productId, string name) =>
        (string)PermutedExecutionServices.ExecuteMethod(this, "6588b3743dcc4238be2e1037abd58726", "B2193653CEB1C33F32488E71B3F5D2FF", new object[] { productId, name });

    [MethodImpl(MethodImplOptions.NoInlining)]
     internal override void InitializeAccess(string path)=>
        PermutedExecutionServices.ExecuteMethod(this, "dc2adf75c4514035bf787493fcf5f88c", "B2193653CEB1C33F32488E71B3F5D2FF", new object[] {path });
}

/// <summary>
/// Holds the version string that is built into the store's export metadata.
/// </summary>
internal static class FileStoreConstants
{
    public const string StoreVersion = "4.1.2072.29";
}
