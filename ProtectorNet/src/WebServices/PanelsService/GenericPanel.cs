namespace ProtectorNet.WebServices.PanelsService
{
    using System.ComponentModel.DataAnnotations.Schema;
    using Db;

    /// <summary>
    /// A panel with only its name, description, site, partition and model filled in, returned to
    /// callers who may see panels without managing them. Not part of the database model.
    /// </summary>
    [NotMapped]
    public class GenericPanel : HardwarePanel
    {
    }
}
