/*
 * Describes a component with a running flag and asynchronous Start and Stop.
 */
namespace ProtectorNet
{
    using System.Threading.Tasks;

    public interface IAppComponent
    {
        bool IsRunning { get; }

        string Description { get; }

        Task Start();

        Task Stop();
    }
}
