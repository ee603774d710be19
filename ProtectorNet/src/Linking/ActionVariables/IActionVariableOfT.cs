
/*
 * Reading a typed value takes an action context, while setting one does not.
 */
namespace ProtectorNet.Linking.ActionVariables
{
    public interface IActionVariable<T>
    { 
        T GetValue(IActionContext context);

        void SetValue(T val);
    }
}
