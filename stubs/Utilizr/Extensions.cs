// Stand-in of Utilizr's string, date and secure-string helpers.
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace Utilizr
{
    public static class StringEx
    {
        public static bool IsNullOrEmpty(string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static SecureString ToSecureString(this string value)
        {
            var secure = new SecureString();
            foreach (var c in value ?? string.Empty)
                secure.AppendChar(c);
            secure.MakeReadOnly();
            return secure;
        }

        public static string ToUnsecureString(this SecureString value)
        {
            if (value == null)
                return null;
            var ptr = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }

        public static string HashSHA256(this string value)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(value));
                return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }

    public static class DateTimeEx
    {
        static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static int ToUnixTimestamp(this DateTime value, DateTimeKind kind)
        {
            var utc = kind == DateTimeKind.Local ? value.ToUniversalTime() : value;
            return (int)(utc - Epoch).TotalSeconds;
        }

        public static DateTime ToDateTime(this int timestamp, DateTimeKind kind)
        {
            var utc = Epoch.AddSeconds(timestamp);
            return kind == DateTimeKind.Local ? utc.ToLocalTime() : utc;
        }
    }

    public static class Platform
    {
        public static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        public static bool IsMac
        {
            get { return !IsWindows && System.IO.Directory.Exists("/System/Library/CoreServices"); }
        }
    }
}

namespace Utilizr.Conversion
{
    public static class StringFormat
    {
        public static string format(this string value, params object[] args)
        {
            return string.Format(value, args);
        }
    }
}

namespace GetText
{
    public static class L
    {
        /// <summary>The message, formatted with its arguments (no catalogues ship).</summary>
        public static string _(string msgid, params object[] args)
        {
            return args == null || args.Length == 0 ? msgid : string.Format(msgid, args);
        }
    }
}
