/*
 * Empty marker attribute with no members or data of its own.
 */
namespace ProtectorNet.PanelChangeTracker
{
  public class IgnorePanelChangeAttribute : System.Attribute {}
}
