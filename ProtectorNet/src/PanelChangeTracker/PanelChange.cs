/*
 * Empty class that implements IPanelChange and adds no members.
 */
namespace ProtectorNet.PanelChangeTracker
{
    public class PanelChange : IPanelChange
    {

    }
}
