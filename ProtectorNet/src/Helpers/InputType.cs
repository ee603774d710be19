/*
 * Internal form input kinds, from numbers to checkboxes and passwords.
 */
namespace ProtectorNet.Helpers
{
    internal enum InputType
    {
        Number,
        StringSingleLine,
        StringMultiLine,
        Checkbox,
        Password,
        NumberXEditable
    }
}
