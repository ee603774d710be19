/*
 * Text encodings to choose from: ASCII, UTF-7, UTF-8 or UTF-32.
 */
namespace ProtectorNet.Linking.Actions
{
    public enum EncodingType
    {
        Ascii,
        UTF7,
        UTF8,
        UTF32,
    }
}
