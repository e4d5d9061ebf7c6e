/*
 * Lifecycle states a package or entry passes through while it is edited and saved.
 */
namespace CitiesXL.Content.Packages
{
    public enum ItemState
    {
        New,
        Unchanged,
        Changed,
        Deleted,
        Detached,
    }
}
