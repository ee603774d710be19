// Stands in for WPF's System.Windows.Media.ImageSource (PresentationCore) when 003 runs under Mono
// in the tests: LiveCamera and PlaybackCamera keep a field of this type.
namespace System.Windows.Media
{
    public abstract class ImageSource
    {
    }
}
