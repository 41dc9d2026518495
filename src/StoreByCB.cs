/*
 * Supplies a concrete store that System.Composition exports under the "ICustomStore" contract as a
 * shared instance. The constructor receives the root path and two optional callbacks from named
 * imports. Most members use the same dispatch as the base class. The two members written out here
 * handle the product container's lifecycle. Initialize hands the product directory to the
 * directory callback. Uninitialize removes that directory only when no license files and no other
 * entries remain.
 */
using System;
using System.Collections.Generic;
using System.Composition;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

using Sp.Agent;
using Sp.Agent.Core;
using Sp.Agent.Core.Execution;

using Sp.Agent.Local.Core.Stores;

/// <summary>
/// PermutationId metadata joins the prefix with StoreVersion, for example "fensadex-4.1.2076.4".
/// Shared gives every importer of this export the same instance.
/// </summary>
[Export("ICustomStore", typeof(object))]
[Shared]
[ExportMetadata("PermutationId", "fensadex-" + LocalStoreConstants.StoreVersion)]
[ExportMetadata("TypeId", "4957cfdae5954cfc983891582a6f7126")]
internal sealed class StoreByCB : Store, IContainerStore, IFileStore, ICommonStore
{
    /// <summary>
    /// Null when no "localFileStoreDirectoryInitializationAction" export exists, because that
    /// import allows a default.
    /// </summary>
    private readonly Action<DirectoryInfo> _directoryCallback;
    private readonly Action<string> _accessCallback;

    /// <summary>
    /// Imports are typed as object and cast here. A root-path export that is not a string throws
    /// InvalidCastException, and so does a callback export of another delegate type. Missing
    /// callbacks arrive as null, which casts without error.
    /// </summary>
    [ImportingConstructor]
    public StoreByCB([Import("localLicenseStoreRootPath")]
                     object localLicenseStoreRootPath,
                     [Import("localFileStoreDirectoryInitializationAction", AllowDefault = true)]
                     object dirAction,
                     [Import("localFileStoreCBAccess", AllowDefault = true)]
                     object accessCallback)
        : base((string)localLicenseStoreRootPath)
    {
        this._directoryCallback = (Action<DirectoryInfo>)dirAction;
        this._accessCallback = (Action<string>)accessCallback;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override string GetLicensesRootPath()
    {
        return (string)PermutedExecutionServices.ExecuteMethod(this, "a82e312f797340739c23edb2203e8d15", "78ED4DBFFA5260F241CA14A3260E4860", new object[0], null, null);
    }

    public override string Name
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return (string)PermutedExecutionServices.ExecuteMethod(this, "84f7b71a60a243f2b25395fa4e4b0351", "78ED4DBFFA5260F241CA14A3260E4860", new object[0], null, null);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal override string GetLicensePath(IProductIdentifier productId)
    {
        return (string)PermutedExecutionServices.ExecuteMethod(this, "9fa4b58817734574a2b5da479d3f72d3", "78ED4DBFFA5260F241CA14A3260E4860", new object[] { productId }, null, null);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal override string GetWritableLicensePath(IProductIdentifier productId)
    {
        return (string)PermutedExecutionServices.ExecuteMethod(this, "3aeb2b2947754efab9ad26496b30920e", "78ED4DBFFA5260F241CA14A3260E4860", new object[] { productId }, null, null);
    }

    /// <summary>
    /// The result is unboxed to bool, so a null result from the dispatcher would throw.
    /// </summary>
    internal override bool StoreIsLazyInitialized
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return (bool)PermutedExecutionServices.ExecuteMethod(this, "7422cf291fa94d8b84db686a0bec7292", "78ED4DBFFA5260F241CA14A3260E4860", new object[0], null, null);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal override bool StoreNeedsMigration(IProductIdentifier productId)
    {
        return (bool)PermutedExecutionServices.ExecuteMethod(this, "d58005e7d69c4c7dabd73735750b6a0f", "78ED4DBFFA5260F241CA14A3260E4860", new object[] { productId }, null, null);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal override void MigrateStore(IProductIdentifier productId)
    {
        PermutedExecutionServices.ExecuteMethod(this, "426e90d024134f18842a41ff30c6769f", "78ED4DBFFA5260F241CA14A3260E4860", new object[] { productId }, null, null);
    }

    /// <summary>
    /// Passes the product's directory to the directory hook, which may not exist yet. With no hook
    /// registered, this does nothing.
    /// </summary>
    void IContainerStore.Initialize(IProductIdentifier productId)
    {
        DirectoryInfo targetDir = this.GetTargetDirectoryInfo(productId);

        if (this._directoryCallback != null)
            this._directoryCallback(targetDir);
    }

    /// <summary>
    /// Returns true when the directory never existed or was removed, and false when anything
    /// remains. Example: a directory holding one license file returns false with nothing deleted.
    /// </summary>
    bool IContainerStore.Uninitialize(IProductIdentifier productId)
    {
        // Resolves the same directory that Initialize passes to the callback.
        DirectoryInfo targetDir = this.GetTargetDirectoryInfo(productId);

        // If directory does not exist, then return immediately
        if (targetDir.Exists)
        {
            // Do not uninitialize directory if it is not empty
            IEnumerable<FileInfo> files = this.ReadFilesInternal(targetDir.FullName);
            // Any stops at the first file, so a large directory is not fully enumerated.
            if (files.Any())
            {
                return false;
            }

            // Delete the store's own files, as no licence is left
            this.DeleteProductFiles(productId);
            // Any other entry left keeps the folder
            if (targetDir.EnumerateFileSystemInfos().Any())
            {
                return false;
            }

            // The non-recursive Delete removes only an empty directory, which the check above
            // ensures.
            targetDir.Delete();
        }

        return true;
    }

    /// <summary>
    /// An explicit ICommonStore implementation that forwards both the product and the folder name
    /// to the dispatcher.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    string ICommonStore.GetFolder(IProductIdentifier productId, string name)
    {
        return (string)PermutedExecutionServices.ExecuteMethod(this, "f3e23a934c9f44999535e49bc080e5df", "78ED4DBFFA5260F241CA14A3260E4860", new object[] { productId, name }, null, null);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal override void InitializeAccess(string path)
    {
        PermutedExecutionServices.ExecuteMethod(this, "02ec486ed7fa48ef834516c9bd2f577d", "78ED4DBFFA5260F241CA14A3260E4860", new object[] { path }, null, null);
    }
}
