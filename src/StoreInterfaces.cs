using System;
using System.Collections.Generic;

/// <summary>
/// Identifies a product; Sp.Agent.ProductId implements it.
/// </summary>
public interface Iq2072_fensadex
{
}

/// <summary>
/// A store that the host composes under the contract "ICustomStore".
/// </summary>
public interface Ic2072_fensadex
{
    /// <summary>
    /// Returns a description of the store.
    /// </summary>
    string wr();
}

/// <summary>
/// A store that reads and writes the licences of products.
/// </summary>
public interface IT2072_fensadex
{
    /// <summary>
    /// Gets the activation key and contents of every licence of a product.
    /// </summary>
    IEnumerable<Tuple<string, byte[]>> ce(Iq2072_fensadex productId);

    /// <summary>
    /// Returns true, if a licence for the activation key is present for the product.
    /// </summary>
    bool wd(string activationKey, Iq2072_fensadex productId);

    /// <summary>
    /// Writes a licence under its activation key.
    /// </summary>
    void ws(byte[] licenseData, string activationKey, Iq2072_fensadex productId);

    /// <summary>
    /// Returns true, if the product has licence data in the store.
    /// </summary>
    bool viv(Iq2072_fensadex productId);
}

/// <summary>
/// A store that can verify that it can be written and read back.
/// </summary>
public interface IW2072_fensadex
{
    /// <summary>
    /// Verifies the store for a product.
    /// </summary>
    void Verify(Iq2072_fensadex productId);
}

/// <summary>
/// A store that tells where it is.
/// </summary>
public interface Ie2072_fensadex
{
    /// <summary>
    /// Returns the licence path en clair.
    /// </summary>
    string ic();
}

/// <summary>
/// A store that is initialized and uninitialized for each product.
/// </summary>
public interface Ik2072_fensadex
{
    /// <summary>
    /// Initializes the store of a product.
    /// </summary>
    void Initialize(Iq2072_fensadex productId);

    /// <summary>
    /// Uninitializes the store of a product; true, if no part of it is left.
    /// </summary>
    bool Uninitialize(Iq2072_fensadex productId);
}

/// <summary>
/// A store kept in files.
/// </summary>
public interface IO2072_fensadex
{
    /// <summary>
    /// Gets the name of the store.
    /// </summary>
    string Name { get; }
}

/// <summary>
/// A store that provides folders for a product.
/// </summary>
public interface IZ2072_fensadex
{
    /// <summary>
    /// Returns the folder of the name in the store of a product.
    /// </summary>
    string GetFolder(Iq2072_fensadex productId, string name);
}
