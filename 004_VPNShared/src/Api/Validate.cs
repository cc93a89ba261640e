/*
 * Each check builds a new Result that holds one localized message when the value breaks its rule
 * and none when it passes, so IsValid is true exactly when Messages is empty.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using GetText;

namespace VPNShared.Api
{
    /// <summary>
    /// The rules of the account forms, with the messages to show
    /// </summary>
    public static class Validate
    {
        public const int MIN_PASSWORD_LENGTH = 6;

        public class Result
        {
            public bool IsValid
            {
                get { return Messages.Count == 0; }
            }

            public List<string> Messages { get; } = new List<string>();
        }

        static Result Check(bool valid, string message)
        {
            var result = new Result();
            if (!valid)
                result.Messages.Add(message);
            return result;
        }

        public static Result Name(string name)
        {
            return Check(!string.IsNullOrWhiteSpace(name), L._("Please enter your name"));
        }

        public static Result Email(string email)
        {
            return Check(email != null && Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$"), L._("Please enter a valid email address"));
        }

        public static Result Password(string password)
        {
            // Length is taken untrimmed, so "abcdef" passes and "abcde" or null fails; the message
            // fills {0} with 6.
            return Check(password != null && password.Length >= MIN_PASSWORD_LENGTH, L._("Password must be at least {0} characters", MIN_PASSWORD_LENGTH));
        }

        public static Result PasswordConfirmation(string password, string confirmation)
        {
            // Plain string equality, so two nulls match and pass.
            return Check(password == confirmation, L._("Passwords do not match"));
        }
    }
}
