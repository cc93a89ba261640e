/*
 * Holds the persisted account state as Loadable singletons: the profile, the plan, the pre-shared
 * keys and the secrets. Secure's setter methods encrypt each secret with ProtectedData for the
 * current user and store it as Base64. Its getter methods decrypt to a SecureString, falling back
 * to AES with a key derived from Details' hardware id when ProtectedData rejects the data.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Utilizr;

namespace VPNShared
{
    /// <summary>
    /// The signed-in account's details
    /// </summary>
    public class Details : Loadable<Details>
    {
        public string Username { get; set; }

        public string EmailAddress { get; set; }

        public string Name { get; set; }

        public string Id { get; set; }

        public string GetHardwareId()
        {
            // Joins the machine and user names with a colon and hashes the result with HashSHA256.
            // Renaming either one changes this id, and with it the key that CreateAes derives.
            return (Environment.MachineName + ":" + Environment.UserName).HashSHA256();
        }
    }

    /// <summary>
    /// The account's plan
    /// </summary>
    public class Account : Loadable<Account>
    {
        public const string TRIAL_PLAN_CODE = "trial";

        public string PlanName { get; set; }

        public string PlanCode { get; set; }

        public int DiscountPercentage { get; set; }

        public DateTime PlanExpires { get; set; }

        [JsonIgnore]
        public bool IsTrial
        {
            // Exact, case-sensitive comparison: a PlanCode of "Trial" or null is not a trial.
            get { return PlanCode == TRIAL_PLAN_CODE; }
        }
    }

    /// <summary>
    /// The VPN's pre-shared keys
    /// </summary>
    public class Keys : Loadable<Keys>
    {
        public string CiscoPresharedKey { get; set; }

        public string L2TPPresharedKey { get; set; }

        public string IKEv2PresharedKey { get; set; }
    }

    /// <summary>
    /// Secrets, kept encrypted for this user (ProtectedData: a key of the user's own key store, with an integrity check):
    /// the Encrypted* and PasswordSecure properties hold cipher text. Secrets saved before with the machine key still read.
    /// </summary>
    public class Secure : Loadable<Secure>
    {
        public string EncryptedToken { get; set; }

        public string PasswordSecure { get; set; }

        public string EncryptedSSOToken { get; set; }

        public int SSOExpiryTimestamp { get; set; }

        public string SSOQueryParam { get; set; }

        public string EncryptedPushToken { get; set; }

        public int PushTokenExpiryTimestamp { get; set; }

        public string PushChannel { get; set; }

        public SecureString Token()
        {
            // Decrypt gives an empty string for an unset secret, and that is what ToSecureString
            // receives.
            return Decrypt(EncryptedToken).ToSecureString();
        }

        public void Token(string token)
        {
            // Encrypt keeps null as null, so passing null clears the stored token.
            EncryptedToken = Encrypt(token);
        }

        public SecureString Pwd()
        {
            return Decrypt(PasswordSecure).ToSecureString();
        }

        public void Pwd(string password)
        {
            PasswordSecure = Encrypt(password);
        }

        public void SSOToken(string token)
        {
            EncryptedSSOToken = Encrypt(token);
        }

        public SecureString PushToken()
        {
            return Decrypt(EncryptedPushToken).ToSecureString();
        }

        public void PushToken(string token)
        {
            EncryptedPushToken = Encrypt(token);
        }

        /// <summary>The machine key that secrets were saved with before: read only</summary>
        static Aes CreateAes()
        {
            var aes = Aes.Create();
            using (var sha = SHA256.Create())
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(Loadable<Details>.Instance.GetHardwareId()));
            return aes;
        }

        static string Encrypt(string value)
        {
            if (value == null)
                return null;
            // Protect returns binary data, so it is Base64-encoded to be stored as a text
            // property.
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser));
        }

        static string Decrypt(string value)
        {
            // Null or empty stored text means no secret. Text that isn't valid Base64 throws
            // FormatException on the next line, before either scheme is tried.
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            var data = Convert.FromBase64String(value);
            try
            {
                // A CryptographicException here is taken to mean the data is in the older AES
                // format, and control falls through to that path.
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser));
            }
            catch (CryptographicException)
            {
                // saved before with the machine key
            }
            using (var aes = CreateAes())
            {
                // The older format is one IV block (16 bytes for AES) followed by the cipher text.
                // For 48 bytes of data, bytes 0 to 15 become the IV and bytes 16 to 47 are
                // decrypted.
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
            }
        }
    }
}
