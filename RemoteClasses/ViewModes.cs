/*
 * Seven view modes: the three ServerViewModes names plus Normal, DemonstrationViewOne,
 * DemonstrationWatching and DemonstrationWatched.
 */
namespace RemoteClasses
{
    public enum ViewModes
    {
        Normal,
        Shared,
        DemonstrationViewAll,
        DemonstrationViewOne,
        DemonstrationDemo,
        DemonstrationWatching,
        DemonstrationWatched

    }
}
