/*
 * Defines the abstract base for a file-based license store that fulfils IAdvancedStore, IStore,
 * IExtendedStore and ILicenseStore. Subclasses provide path lookup, lazy-initialization state,
 * migration and access setup through abstract members. Every concrete member except the
 * constructor forwards its arguments to PermutedExecutionServices.ExecuteMethod and casts whatever
 * comes back. The only field is the base path captured at construction.
 */
using System;
using System.Collections.Generic;
using System.Composition;
using System.IO;
using System.Runtime.CompilerServices;

using Sp.Agent;
using Sp.Agent.Core;
using Sp.Agent.Core.Execution;
using Sp.Agent.Core.Management.Services;

using Sp.Agent.Local.Core.Stores;

internal abstract class Store : IAdvancedStore, IStore, IExtendedStore, ILicenseStore
{
    /// <summary>
    /// Set once from the subclass constructor and never reassigned, because it is readonly.
    /// </summary>
    private readonly string _basePath;

    internal abstract bool StoreIsLazyInitialized
    {
        get;
    }

    internal abstract void InitializeAccess(string path);

    public abstract string Name
    {
        get;
    }

    /// <summary>
    /// Reading and writable paths are separate abstract members, so a subclass may return different
    /// locations for the same product.
    /// </summary>
    internal abstract string GetLicensePath(IProductIdentifier productId);

    public abstract string GetLicensesRootPath();

    internal abstract string GetWritableLicensePath(IProductIdentifier productId);

    internal abstract bool StoreNeedsMigration(IProductIdentifier productId);

    internal abstract void MigrateStore(IProductIdentifier productId);

    /// <summary>
    /// Internal, so only types in this assembly can derive from it. The path is stored as given,
    /// with no null or format check.
    /// </summary>
    internal Store(string basePath)
    {
        this._basePath = basePath;
    }

    /// <summary>
    /// Like every concrete member below, the body passes this instance, two identifier strings and
    /// the arguments packed into an object array to PermutedExecutionServices.ExecuteMethod. It
    /// then casts the result. NoInlining stops the JIT from folding the method into its caller.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public IEnumerable<Tuple<string, Byte[]>> ReadFiles(IProductIdentifier productId)
    {
        return (IEnumerable<Tuple<string, Byte[]>>)PermutedExecutionServices.ExecuteMethod(this, "731f0d1dd45d4a24a5fc2c660f9b91b2", "78ED4DBFFA5260F241CA14A3260E4860", new object[] { productId }, null, null);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal IEnumerable<FileInfo> ReadFilesInternal(string path)
    {
        return (IEnumerable<FileInfo>)PermutedExecutionServices.ExecuteMethod(this, "31e9545130e24f34a79ec3a3d116f619", "78ED4DBFFA5260F241CA14A3260E4860", new object[] { path }, null, null);
    }

    /// <summary>
    /// Static, so null is passed in place of an instance.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static Tuple<string, byte[]> ReadLicenseFile(FileInfo file)
    {
        return (Tuple<string, byte[]>)PermutedExecutionServices.ExecuteMethod(null, "bffcd96e3694435b9fb29b4d7eb8f8b0", "78ED4DBFFA5260F241CA14A3260E4860", new object[] { file }, null, null);
    }

    /// <summary>
    /// The result is unboxed to bool, so a null result from the dispatcher throws
    /// NullReferenceException rather than returning false.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool WriteActivationContext(string activationKey, IProductIdentifier productId)
    {
        return (bool)PermutedExecutionServices.ExecuteMethod(this, "8c31497531284ee2b7a3287356c6fd79", "78ED4DBFFA5260F241CA14A3260E4860", new object[] { activationKey, productId }, null, null);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void WriteFile(Byte[] licenseData, string activationKey, IProductIdentifier productId)
    {
        PermutedExecutionServices.ExecuteMethod(this, "284131bafa23462e9b3858812f79b38a", "78ED4DBFFA5260F241CA14A3260E4860", new object[] { licenseData, activationKey, productId }, null, null);
    }

    /// <summary>
    /// The getter goes through the same dispatch with an empty argument array instead of reading
    /// the field itself.
    /// </summary>
    internal string BasePath
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return (string)PermutedExecutionServices.ExecuteMethod(this, "4bc09c5bdf21466ab24d57d141333476", "78ED4DBFFA5260F241CA14A3260E4860", new object[0], null, null);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string Identifier()
    {
        return (string)PermutedExecutionServices.ExecuteMethod(this, "9a1b18487598469fb142c7f3b6869ce5", "78ED4DBFFA5260F241CA14A3260E4860", new object[0], null, null);
    }

    /// <summary>
    /// An explicit interface implementation, so it can be called only through an IExtendedStore
    /// reference.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void IExtendedStore.Verify(IProductIdentifier productId)
    {
        PermutedExecutionServices.ExecuteMethod(this, "766f657e91004728b0e1d01c5521323e", "78ED4DBFFA5260F241CA14A3260E4860", new object[] { productId }, null, null);
    }

    /// <summary>
    /// Used by StoreByCB's Initialize and Uninitialize to find the product's directory.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal DirectoryInfo GetTargetDirectoryInfo(IProductIdentifier productId)
    {
        return (DirectoryInfo)PermutedExecutionServices.ExecuteMethod(this, "dc4f4819246445839387fcec60c86a75", "78ED4DBFFA5260F241CA14A3260E4860", new object[] { productId }, null, null);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal string GetTargetFilePath(IProductIdentifier productId)
    {
        return (string)PermutedExecutionServices.ExecuteMethod(this, "bd3eb5fad75749ceb7a171fe2f5234aa", "78ED4DBFFA5260F241CA14A3260E4860", new object[] { productId }, null, null);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HasLicense(IProductIdentifier productId)
    {
        return (bool)PermutedExecutionServices.ExecuteMethod(this, "40444b0f94ac450fb3e4a2b02728573f", "78ED4DBFFA5260F241CA14A3260E4860", new object[] { productId }, null, null);
    }

    /// <summary>
    /// Uninitialize calls this only after finding no license files in the target directory.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void DeleteProductFiles(IProductIdentifier productId)
    {
        PermutedExecutionServices.ExecuteMethod(this, "26bbf4a34bc04ef9a6251488d15ae752", "78ED4DBFFA5260F241CA14A3260E4860", new object[] { productId }, null, null);
    }
}
