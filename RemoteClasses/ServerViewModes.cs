/*
 * Names the three modes the Server broadcasts when its ViewMode is set.
 */
namespace RemoteClasses
{
    public enum ServerViewModes
    {
        Shared,
        DemonstrationViewAll,
        DemonstrationDemo
    }
}
