/*
 * Fixed-message exception the stores throw when a token or its key can't be reached.
 */
using System;

namespace SignerLib
{
    public class TokenNotConnectedException : Exception
    {
        public TokenNotConnectedException() : base("Token is not connected!")
        {
        }
    }
}
