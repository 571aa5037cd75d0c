/*
 * Declares sync, commit and destroy hooks for component properties, and a three-level
 * PermissionLevel enum.
 */
using KS.Reactor;

namespace VALSANO.SceneFusion 
{
    internal interface ISyncComponentProperty
    {
        void Sync(ComponentProperty property);
        void Commit(ComponentProperty property);
        void OnDestroy();
    }

    internal enum PermissionLevel
    {
        ALLOWED,
        TIER_RESTRICTED,
        USER_RESTRICTED
    }
}
