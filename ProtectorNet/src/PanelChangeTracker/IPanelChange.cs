namespace ProtectorNet.PanelChangeTracker
{
    /// <summary>
    /// Marker for a change that affects what is stored on the panels.
    /// </summary>
    public interface IPanelChange
    {
    }
}
