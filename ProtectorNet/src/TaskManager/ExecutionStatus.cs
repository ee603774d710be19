/*
 * Task states stored in a byte; Cancelled is 99, set apart from the 0–2 sequence.
 */
namespace ProtectorNet.TaskManager
{
    enum ExecutionStatus : byte
    {
        Waiting = 0,
        Executing = 1,
        Executed = 2,
        Cancelled = 99
    }
}
