/*
 * Exception subclass whose two constructors pass an optional message straight to Exception.
 */
using System;

namespace ProtectorNet.CommServer
{
    public class DecryptionFailedException : Exception
    {
        public DecryptionFailedException(string message)
            : base(message)
        { }

        public DecryptionFailedException()
            : base()
        { }
    }
}
