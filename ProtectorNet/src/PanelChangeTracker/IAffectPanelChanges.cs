/*
 * Lets an implementing type state, as a PanelChangeAffectsMethod value, which panel changes it
 * causes.
 */
namespace ProtectorNet.PanelChangeTracker
{
    public interface IAffectPanelChanges
    {
        PanelChangeAffectsMethod AffectsChanges { get; }
    }
}
