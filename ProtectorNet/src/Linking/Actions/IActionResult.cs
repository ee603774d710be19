namespace ProtectorNet.Linking.Actions
{
    /// <summary>
    /// Marks the result of an action
    /// </summary>
    public interface IActionResult
    {
    }
}
