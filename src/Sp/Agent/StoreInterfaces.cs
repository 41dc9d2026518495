namespace Sp.Agent
{
    /// <summary>
    /// A store that keeps licences for products.
    /// </summary>
    public interface IProductStore
    {
        /// <summary>
        /// Returns true, if the store of a product needs a migration.
        /// </summary>
        bool NeedsMigration(ProductId productId);

        /// <summary>
        /// Migrates the store of a product.
        /// </summary>
        void Migrate(ProductId productId);
    }

    /// <summary>
    /// A store that can verify that it can be written and read back.
    /// </summary>
    public interface IVerifiableStore
    {
        /// <summary>
        /// Verifies the store for a product ID.
        /// </summary>
        void Verify(ProductId productId);
    }

    /// <summary>
    /// A store of licence files.
    /// </summary>
    public interface ILicenseStore
    {
    }

    /// <summary>
    /// A store kept in files.
    /// </summary>
    public interface IFileStore
    {
        /// <summary>
        /// Gets the name of the store.
        /// </summary>
        string Name { get; }
    }
}
