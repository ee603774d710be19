/*
 * Generic variable set with one type and read, through an action context, as another.
 */
namespace ProtectorNet.Linking.ActionVariables
{
    public interface IActionVariable<IT, OT>
    {
        OT GetValue(IActionContext context);

        void SetValue(IT val);
    }
}
