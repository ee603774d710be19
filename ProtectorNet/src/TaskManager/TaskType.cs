/*
 * Byte-backed task kinds, System (1) and Linking (2), the filter that CancelAll(TaskType) takes.
 */
namespace ProtectorNet.TaskManager
{
    enum TaskType : byte
    {
        System = 1,
        Linking = 2
    }
}
