/*
 * Tests account handling through the shared AppState. SignUp gives each caller a fresh signed-in
 * account, and the Gui helpers and job tests reuse it. One fact checks that creating an account
 * for an email already known signs in to it. The other checks that a refused password change both
 * throws ApiException and raises a tray notification.
 */
using System;
using System.Collections.Concurrent;
using Engine.Mac;
using Utilizr;
using VPNShared;
using Xunit;

namespace Tests
{
    public class AccountTests
    {
        const string PASSWORD = "password1";

        public AccountTests()
        {
            TestEnv.Init();
        }

        static AppState AppState
        {
            get { return VPNApp.AppState; }
        }

        /// <summary>Creates an account on the service through AppState, which signs in to it.</summary>
        public static string SignUp()
        {
            // Eight hex digits of a new Guid give each call an unused email, so CreateAccount
            // makes a new account rather than reaching an existing one.
            var email = "user-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            if (AppState.IsLoggedIn)
                AppState.LogOut(true);
            AppState.RTMClient.StopConnection();
            AppState.CreateAccount("Test User", email, PASSWORD);
            return email;
        }

        [Fact]
        public void CreateAccount_OnAnEmailAlreadyKnownSignsIn()
        {
            var email = SignUp();
            AppState.LogOut(true);

            AppState.CreateAccount("Test User", email, PASSWORD);

            Assert.True(AppState.IsLoggedIn);
            Assert.Equal(email, Loadable<Details>.Instance.EmailAddress);
        }

        [Fact]
        public void ChangePassword_NotifiesTheFailure()
        {
            SignUp();
            var notifications = new BlockingCollection<string>();
            AppState.NotificationManager.ShowTrayNotification += (s, e) => notifications.Add(e.Text);

            Assert.Throws<ApiException>(() => AppState.ChangePassword("123"));
            Assert.StartsWith("Failed to change password", TestEnv.Next(notifications));
        }
    }
}
