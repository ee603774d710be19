/*
 * Event arguments carrying a list of Card objects in ToDisable; the constructor keeps the caller's
 * list, not a copy.
 */
namespace ProtectorNet.AD
{
    using System.Collections.Generic;

    using ProtectorNet.Db;

    public class UserDisabledEventArgs : System.EventArgs
    {
        public List<Card> ToDisable { get; set; }

        public UserDisabledEventArgs(List<Card> toDisable)
        {
            this.ToDisable = toDisable;
        }
    }
}
