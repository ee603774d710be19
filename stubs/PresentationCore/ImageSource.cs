// Stands in for WPF's System.Windows.Media.ImageSource (PresentationCore) when Valnebex.Web.Silverlight.Core runs under Mono
// in the tests: LiveCamera and PlaybackCamera keep a field of this type.
namespace System.Windows.Media
{
    public abstract class ImageSource
    {
    }
}
