/*
 * Keeps one API token in memory as a SecureString and persists it in the application settings as
 * Base64, encrypted with Windows DPAPI for the current user. The constructor loads and decrypts
 * any saved value. SetToken encrypts and saves the token, replaces the in-memory copy and raises
 * TokenChanged. GetToken hands the plain value to ITokenProvider callers.
 */
using dravevio.Windows.Extensions;
using TellaVik.ApiClient;
using System;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace dravevio.Windows.Models
{
    public class AuthenticationTokenStore : ITokenProvider
    {
        /// <summary>
        /// Passed to DPAPI as the optional entropy on both Protect and Unprotect, so a saved token
        /// only decrypts with these same bytes, and changing the value makes earlier saved tokens
        /// unreadable.
        /// </summary>
        private const string Salt = "fake entropyzdfhuoh hsd fhsdfsdhfhsdfds";

        private SecureString Token { get; set; }

        /// <summary>
        /// Loads Token from the configuration.
        /// </summary>
        public AuthenticationTokenStore()
        {
            try
            {
                Token = DecryptToken(Convert.FromBase64String(Properties.Settings.Default.Token)).ToSecureString();
            }
            catch (Exception e) when (e is ArgumentException || e is ArgumentNullException || e is FormatException || e is TokenEncryptionException)
            {
                // A missing, non-Base64 or undecryptable setting, such as one written by another
                // Windows user, leaves the store empty instead of failing construction.
                Token = null;
            }
        }

        /// <summary>
        /// Returns the current token as plaintext version of SecureString.
        /// </summary>
        public string GetToken()
        {
            // Returns null while no token has been loaded or set.
            return Token?.GetStringValue();
        }

        /// <summary>
        /// Sets & saves the token in the store.
        /// </summary>
        /// <param name="token">The token to store.</param>
        public void SetToken(string token)
        {
            if (token == null)
            {
                throw new ArgumentNullException(nameof(token));
            }
            
            // Encryption runs before anything is written, so if it throws, the saved setting, the
            // in-memory token and TokenChanged listeners are all left untouched.
            var encryptedData = EncryptToken(token);
            Properties.Settings.Default.Token = Convert.ToBase64String(encryptedData);

            Properties.Settings.Default.Save();
            Token = token.ToSecureString();
            
            // Raised only after the setting is saved and Token is updated, so handlers that call
            // GetToken see the new value.
            TokenChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler TokenChanged;

        private static byte[] EncryptToken(string token)
        {
            try
            {
                return ProtectedData.Protect(Encoding.Unicode.GetBytes(token), Encoding.Unicode.GetBytes(Salt), DataProtectionScope.CurrentUser);
            }
            catch (Exception e) when (e is ArgumentException || e is ArgumentNullException)
            {
                throw;
            }
            catch (Exception e) when (e is DecoderFallbackException || e is CryptographicException || e is EncoderFallbackException)
            {
                // Encoding and DPAPI failures are wrapped in TokenEncryptionException so callers
                // can catch one type, while argument errors pass through unchanged.
                throw new TokenEncryptionException("Failed to encrypt token. See inner exception.", e);
            }
        }

        private static string DecryptToken(byte[] encryptedData)
        {
            try
            {
                return Encoding.Unicode.GetString(ProtectedData.Unprotect(encryptedData, Encoding.Unicode.GetBytes(Salt), DataProtectionScope.CurrentUser));
            }
            catch (Exception e) when (e is ArgumentException || e is ArgumentNullException)
            {
                throw;
            }
            catch (Exception e) when (e is DecoderFallbackException || e is CryptographicException || e is EncoderFallbackException)
            {
                throw new TokenEncryptionException("Failed to decrypt token. See inner exception.", e);
            }
        }
    }
}
