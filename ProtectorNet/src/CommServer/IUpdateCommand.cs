using System;
using ProtectorNet.Db;

namespace ProtectorNet.CommServer
{
    /// <summary>
    /// An ICommand that supports updating the database.
    /// </summary>
    public interface IUpdateCommand : ICommand, IDisposable
    {
        /// <summary>
        /// Lets callers skip the database update when there is nothing to write.
        /// </summary>
        Boolean HasData { get; }
        Customer Customer { get; }

    }
}
