using System;

namespace dravevio.Windows.Models
{
    /// <summary>
    /// The stored token could not be encrypted or decrypted.
    /// </summary>
    public class TokenEncryptionException : Exception
    {
        public TokenEncryptionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
