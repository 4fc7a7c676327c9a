// The account jobs through the player's scene and commands: the Login screen (email and password, guest,
// Facebook, forgotten password), the Register screen and the MyProfile screen; then the branches they rest on.
using System;
using System.Collections.Generic;
using Entities;
using LitJson;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Drives the account screens through Play: each Run feeds scripted commands (waits, clicks,
    /// typing) and returns the screen as text, which the tests search for messages, screens and
    /// button states. The server's side is checked apart from the screens, through direct Api
    /// calls, either with the token the game keeps or by logging in afresh. Each test makes its own
    /// Play in a using block. Where a test needs the same device again, it builds a second Play on
    /// the first one's DataPath or on a moved folder. PlayerPrefs keys and environment variables
    /// are process-wide state the tests read or set, so the Facebook variables are cleared in a
    /// finally block.
    /// </summary>
    public class AccountTests
    {
        // The loading clip ends with the intro at 1.5 s (2 s have run at the start); its LoginButton leads to Login (or to the profile once logged in).
        const string ToIntro = "wait 2", Intro = "\n  Intro\n", Login = "\n  Login\n", Profile = "\n  MyProfile\n";

        /// <summary>
        /// Makes the account through Play instead of the Register screen, and fails the test at
        /// once if the server refuses, so later steps never run against a missing account.
        /// </summary>
        static void NewAccount(Play play, string email, string password) => Assert.True(play.Register(email, password).Success);

        /// <summary>
        /// Posts the login form itself and parses the answer, so a test can check whether an email
        /// and password work without touching the screens or the game's stored token.
        /// </summary>
        static AuthenticationResponse LogIn(Play play, string email, string password) =>
            JsonMapper.ToObject<AuthenticationResponse>(play.Api("Account/Login", Play.Form("Email", email, "Password", password, "DeviceType", "Android"), ""));

        /// <summary>The user of the token the game keeps, as the server holds it.</summary>
        static User Me(Play play) => JsonMapper.ToObject<User>(play.Api("User"));


        [Fact]
        public void LogIn_WithEmailAndPassword_AfterAShortPasswordIsRefused()
        {
            using var play = new Play();
            NewAccount(play, "pilot@ship.io", "secret1");

            // The five-character password is refused with no trip to the server, and LogIn stays
            // disabled while the message is open.
            string shown = play.Run(ToIntro, "click LoginButton", "type Email pilot@ship.io", "type Password 12345", "click LogIn");
            Assert.Contains(Play.Message("Password must have 6 to 12 characters!"), shown);
            Assert.Contains("LogIn: (button, can't be pressed)", shown);

            // Yes closes the message and the retyped Password replaces the short one; the intro
            // without the Login screen shows the login led back.
            shown = play.Run("click Yes", "type Password secret1", "click LogIn");
            Assert.Contains(Intro, shown);
            Assert.DoesNotContain(Login, shown);
            // Me asks with the token the game stored, so this proves the stored token belongs to
            // the new login.
            Assert.Equal("pilot@ship.io", Me(play).Email);
        }

        [Fact]
        public void Guest_IsMadeAndWelcomedByShipName_AndTheNextStartLogsInAsTheSameGuest()
        {
            using var play = new Play();
            // Guest needs no fields; the server names the ship, and the welcome quotes that same
            // name, read back through Me.
            string shown = play.Run(ToIntro, "click LoginButton", "click Guest");
            var guest = Me(play);
            Assert.Null(guest.Email);
            Assert.StartsWith("Ship-", guest.UserName);
            Assert.Contains(Play.Message("Welcome Captain!!! You are assigned to fly space ship " + guest.UserName + "."), shown);
            Assert.Contains(Intro, play.Run("click Yes"));

            // A second Play on the same DataPath and Server acts as the game starting again on
            // this device; it is built without using, so only the first Play is disposed.
            var again = new Play(play.DataPath, play.Server);
            shown = again.Run(ToIntro, "click LoginButton", "click Guest");
            Assert.Contains(Play.Message("Welcome Captain!!! You are assigned to fly space ship " + guest.UserName + "."), shown);
            // Same Id, not only the same name: the kept guest token logged back into the existing
            // guest instead of making a new one.
            Assert.Equal(guest.Id, Me(again).Id);
        }

        [Fact]
        public void Register_RefusesPasswordsThatDoNotMatch_ThenMakesTheAccount()
        {
            using var play = new Play();
            string shown = play.Run(ToIntro, "click LoginButton", "click Register",
                "type Email new@ship.io", "type Password secret1", "type ConfirmPassword secret2", "click SignUp");
            // The mismatch stops the sign-up before any account is made, so logging in with the
            // first password fails.
            Assert.Contains(Play.Message("Password must match with confirmation password."), shown);
            Assert.False(LogIn(play, "new@ship.io", "secret1").Success);

            shown = play.Run("click Yes", "type ConfirmPassword secret1", "click SignUp");
            Assert.Contains(Play.Message("Captain, your ship new is safe now!!!"), shown);
            Assert.Contains(Intro, play.Run("click Yes"));
            Assert.Equal("new@ship.io", Me(play).Email);
            Assert.True(LogIn(play, "new@ship.io", "secret1").Success);
        }

        [Fact]
        public void ForgottenPassword_ShowsTheServersAnswer()
        {
            using var play = new Play();
            NewAccount(play, "pilot@ship.io", "secret1");

            // The reset uses only the ResetEmail field of the Login screen, and the message shown
            // is the server's own text.
            string shown = play.Run(ToIntro, "click LoginButton", "type ResetEmail pilot@ship.io", "click ResetPassword");
            Assert.Contains(Play.Message("A password reset link was sent to pilot@ship.io"), shown);
            Assert.Contains(Login, shown);
            // Asking for a reset logs nobody in and leaves the old password working.
            Assert.False(PlayerPrefs.HasKey("Authorization"));
            Assert.True(LogIn(play, "pilot@ship.io", "secret1").Success);
        }

        [Fact]
        public void Facebook_CancelledWithoutAnAccount_ThenLogsIn_ReachedThroughTheMenu()
        {
            using var play = new Play();
            // Facebook is reached from the menu without opening Login; with the FB_ variables
            // unset the login ends as cancelled.
            string shown = play.Run(ToIntro, "click MenuButton", "click Facebook");
            Assert.Contains(Play.Message("Facebook login is cancelled."), shown);

            // These variables give the Facebook identity the game reads; they are process-wide, so
            // the finally block clears them even if Run throws.
            Environment.SetEnvironmentVariable("FB_USER_ID", "fb-77");
            Environment.SetEnvironmentVariable("FB_EMAIL", "fb@ship.io");
            try
            {
                shown = play.Run("click Yes", "click Facebook");
            }
            finally
            {
                Environment.SetEnvironmentVariable("FB_USER_ID", null);
                Environment.SetEnvironmentVariable("FB_EMAIL", null);
            }
            Assert.Contains(Intro, shown);
            var user = Me(play);
            Assert.Equal(("fb-77", "fb@ship.io"), (user.FB_UserId, user.Email));
        }

        [Fact]
        public void Profile_OfAGuest_RegistersIt()
        {
            using var play = new Play();
            play.Run(ToIntro, "click LoginButton", "click Guest", "click Yes");
            string guestName = Me(play).UserName;

            // Once logged in, LoginButton opens MyProfile; a guest's profile shows the password
            // fields and Register, but no Save.
            string shown = play.Run("click LoginButton");
            Assert.Contains(Profile, shown);
            Assert.Contains("UserName: [" + guestName + "]", shown);
            Assert.Contains("ConfirmPassword: []", shown);
            Assert.DoesNotContain("Save:", shown);

            shown = play.Run("type UserName Captain", "type Email cap@ship.io", "type Password secret1", "type ConfirmPassword secret1", "click Register");
            Assert.Contains(Play.Message("Your profile has been successfully updated"), shown);
            Assert.Contains(Intro, play.Run("click Yes"));
            Assert.Equal(("Captain", "cap@ship.io"), (Me(play).UserName, Me(play).Email));
            // Registering turns the guest into a full account, so the game drops its GuestToken
            // key.
            Assert.False(PlayerPrefs.HasKey("GuestToken"));
            Assert.True(LogIn(play, "cap@ship.io", "secret1").Success);

            play.Server.Stop(); // the profile cannot be read: its OK leads back to the intro, from where it opens again
            Assert.Contains(Play.Message("Server is not available!"), play.Run("click LoginButton"));
            Assert.Contains(Intro, play.Run("click Yes"));
            Assert.Contains(Profile, play.Run("click Yes", "click LoginButton"));
        }

        [Fact]
        public void Profile_OfAUser_SavesANewName_AndLogsOut()
        {
            using var play = new Play();
            NewAccount(play, "pilot@ship.io", "secret1");
            play.Run(ToIntro, "click LoginButton", "type Email pilot@ship.io", "type Password secret1", "click LogIn");

            // A registered user's profile shows the email locked and offers Save in place of the
            // password fields.
            string shown = play.Run("click LoginButton");
            Assert.Contains("UserName: [pilot]", shown);
            Assert.Contains("Email: [pilot@ship.io] (locked)", shown);
            Assert.Contains("Save: (button)", shown);
            Assert.DoesNotContain("Password:", shown);

            shown = play.Run("type UserName Flyer", "click Save");
            Assert.Contains(Play.Message("Your profile has been successfully updated"), shown);
            Assert.Equal("Flyer", Me(play).UserName);

            // The token is kept before logging out so the server can be asked afterwards whether
            // it still takes it.
            string token = PlayerPrefs.GetString("Authorization");
            shown = play.Run("click Yes", "click LoginButton", "click LogOut", "click Yes");
            Assert.Contains(Play.Message("You are logged out successfully."), shown);
            Assert.False(PlayerPrefs.HasKey("Authorization"));
            // Unauthorized for the old token shows the logout ended the session on the server too,
            // not only on the device.
            Assert.Equal("Unauthorized", JsonMapper.ToObject<Response>(play.Api("User", null, token)).Message);
            // With no token kept, LoginButton leads to Login again instead of the profile.
            Assert.Contains(Login, play.Run("click Yes", "click LoginButton"));
        }

        [Fact]
        public void LogIn_OnTheSecondDayInARow_TheDroneBringsTheRetentionPoints()
        {
            using var play = new Play();
            // The server's Clock is a day back only while registering, so the account is one day
            // old when the login runs at the real time.
            play.Server.Clock = () => DateTime.UtcNow.AddDays(-1);
            NewAccount(play, "pilot@ship.io", "secret1");
            play.Server.Clock = () => DateTime.UtcNow;

            string shown = play.Run(ToIntro, "click LoginButton", "type Email pilot@ship.io", "type Password secret1", "click LogIn");
            // A login on the second day in a row earns retention points: the drone shows 20, the
            // same as TotalRetention on the server.
            Assert.Contains("Points for playing day after day", shown);
            Assert.Contains("\"20\"", shown);
            Assert.Equal(20, JsonMapper.ToObject<UserStatDetailBase>(play.Api("UserStat/Get")).TotalRetention);
            // Clicking the drone dismisses it and leaves the intro beneath.
            shown = play.Run("click DroneMessenger(Clone)");
            Assert.DoesNotContain("DroneMessenger", shown);
            Assert.Contains(Intro, shown);
        }

        [Fact]
        public void LogIn_Refusals_ReleaseTheControlsWhenClosed()
        {
            using var play = new Play();
            NewAccount(play, "pilot@ship.io", "secret1");

            // Each empty field gets its own message before any request; type Password with no text
            // empties that field.
            Assert.Contains(Play.Message("Email cannot be empty!"), play.Run(ToIntro, "click LoginButton", "type Password secret1", "click LogIn"));
            Assert.Contains(Play.Message("Password cannot be empty!"), play.Run("click Yes", "type Email pilot@ship.io", "type Password", "click LogIn"));
            // The wrong password gets the server's refusal; while that message is open Guest is
            // disabled, and Yes enables it again.
            string shown = play.Run("click Yes", "type Password secret2", "click LogIn");
            Assert.Contains(Play.Message("Invalid email or password"), shown);
            Assert.Contains("Guest: (button, can't be pressed)", shown);
            shown = play.Run("click Yes");
            Assert.Contains("Guest: (button)", shown);
            Assert.False(PlayerPrefs.HasKey("Authorization"));
        }

        [Fact]
        public void Guest_WhoseTokenTheServerNoLongerKnows_IsMadeAgain()
        {
            string dataPath, oldToken;
            // The folder is moved to a new name while the first Play still lives; the second Play
            // gets the moved folder but not the old server, so the kept guest token is one its
            // server never issued.
            using (var play = new Play())
            {
                play.Run(ToIntro, "click LoginButton", "click Guest", "click Yes");
                oldToken = PlayerPrefs.GetString("GuestToken");
                dataPath = play.DataPath + "-kept";
                System.IO.Directory.Move(play.DataPath, dataPath);
            }

            using var again = new Play(dataPath); // the same device, a server started afresh
            string shown = again.Run(ToIntro, "click LoginButton", "click Guest");
            Assert.Contains(Play.Message("Welcome Captain!!! You are assigned to fly space ship " + Me(again).UserName + "."), shown);
            // A new guest was made: the stored GuestToken changed, and the game sends that same
            // token as its Authorization.
            Assert.NotEqual(oldToken, PlayerPrefs.GetString("GuestToken"));
            Assert.Equal(PlayerPrefs.GetString("GuestToken"), PlayerPrefs.GetString("Authorization"));
        }

        [Fact]
        public void Register_TakenEmail_ShowsTheServersMessage_AndGoBackLeadsToLogin()
        {
            using var play = new Play();
            NewAccount(play, "pilot@ship.io", "secret1");

            string shown = play.Run(ToIntro, "click LoginButton", "click Register",
                "type Email pilot@ship.io", "type Password secret2", "type ConfirmPassword secret2", "click SignUp");
            // The taken email is refused by the server, its message shown as given, and SignUp
            // stays disabled while the message is open.
            Assert.Contains(Play.Message("The email pilot@ship.io is already registered"), shown);
            Assert.Contains("SignUp: (button, can't be pressed)", shown);
            // The existing account keeps its password: secret2 does not log in.
            Assert.False(LogIn(play, "pilot@ship.io", "secret2").Success);
            Assert.Contains(Login, play.Run("click Yes", "click GoBack"));
        }

        [Fact]
        public void Profile_EmptyName_AndGuestsInvalidEmail_Refused_LogOutCancelled_OrAlreadyEnded()
        {
            using var play = new Play();
            play.Run(ToIntro, "click LoginButton", "click Guest", "click Yes");
            string guestName = Me(play).UserName;

            // A guest's profile refuses cap@ship as an email, then an emptied UserName, each with
            // its own message.
            string shown = play.Run("click LoginButton", "type Email cap@ship", "type Password secret1", "type ConfirmPassword secret1", "click Register");
            Assert.Contains(Play.Message("Email is not valid."), shown);
            Assert.Contains(Play.Message("Username cannot be empty!"), play.Run("click Yes", "type UserName", "click Register"));
            // Neither refusal reached the server: the guest still has no email.
            Assert.Null(Me(play).Email);

            // No on the logout question keeps the profile open, LogOut still usable and the guest
            // name unchanged.
            shown = play.Run("click Yes", "click LogOut", "click No");
            Assert.Contains(Profile, shown);
            Assert.Contains("LogOut: (button)", shown);
            Assert.Equal(guestName, Me(play).UserName);
            Assert.Contains("Text: \"Go back\"", shown);
            Assert.Contains(Intro, play.Run("click Continue"));

            play.Run("click LoginButton");
            // Logging out through the Api ends the session behind the game's back, so the game's
            // own logout then gets the server's already-logged-out answer.
            play.Api("Account/Logout");
            Assert.Contains(Play.Message("You have already logged out."), play.Run("click LogOut", "click Yes"));
            Assert.Contains(Intro, play.Run("click Yes"));
        }

        [Fact]
        public void ServerStopped_EachAccountRequest_ShowsServerIsNotAvailable()
        {
            using var play = new Play();
            // Login is opened while the server still runs, then the server stops, so each button
            // below meets a server that is down.
            play.Run(ToIntro, "click LoginButton");
            play.Server.Stop();
            string down = Play.Message("Server is not available!");

            // Every request gets the same message, and each Yes closes it before the next request
            // is tried.
            Assert.Contains(down, play.Run("type Email pilot@ship.io", "type Password secret1", "click LogIn"));
            Assert.Contains(down, play.Run("click Yes", "click Guest"));
            Assert.Contains(down, play.Run("click Yes", "type ResetEmail pilot@ship.io", "click ResetPassword"));
            Assert.Contains(down, play.Run("click Yes", "click Register", "type Email pilot@ship.io",
                "type Password secret1", "type ConfirmPassword secret1", "click SignUp"));
        }
    }
}
