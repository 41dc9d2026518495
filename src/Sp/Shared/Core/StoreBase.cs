namespace Sp.Shared.Core
{
    /// <summary>
    /// Base of the stores.
    /// </summary>
    public abstract class StoreBase
    {
    }
}
