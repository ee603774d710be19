namespace ProtectorNet.WebServices
{
    /// <summary>
    /// An Attribute to mark an endpoint not to be included In the API Documentations (Such as controling elements like Elements, Devices, and Partitions)
    /// </summary>
    public class NotDocumentedAttribute : System.Attribute
    {
    }
}
