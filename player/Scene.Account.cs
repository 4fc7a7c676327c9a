// The console player's scene (see Scene.cs): the Account part - the Login screen (Login, FacebookInit,
// Reset), the Register screen and the MyProfile screen.
using Assets.Scripts;
using Assets.Scripts.Providers.Account;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public partial class Scene
    {
        void BuildAccount()
        {
            BuildLogin();
            BuildRegister();
            BuildProfile();
        }

        /// <summary>Email and password with the log-in button, Facebook, guest, register, and the forgotten password's email with its button.</summary>
        void BuildLogin()
        {
            var login = LoginScreen.AddComponent<Login>();
            var facebook = LoginScreen.AddComponent<FacebookInit>();
            var reset = LoginScreen.AddComponent<Reset>();
            login.Rest = facebook.Rest = reset.Rest = Rest;
            facebook.loginScript = login;
            login.IntroScene = Intro;
            login.RegisterView = RegisterScreen;
            login.UserName = Field("Email", LoginScreen);
            login.Password = Field("Password", LoginScreen);
            login.LoginBtn = Btn("LogIn", LoginScreen, login, "LogIn");
            login.FacebookBtn = Btn("Facebook", LoginScreen, facebook, "LoginWithFB");
            login.GuestBtn = Btn("Guest", LoginScreen, login, "SkipRegistration");
            login.RegisterBtn = Btn("Register", LoginScreen, login, "LoadRegisterView");
            login.EmailForget = reset.UserName = Field("ResetEmail", LoginScreen);
            login.ResetBtn = Btn("ResetPassword", LoginScreen, reset, "ForgetPassword");
        }

        void BuildRegister()
        {
            var register = RegisterScreen.AddComponent<Register>();
            register.Rest = Rest;
            register.IntroScene = Intro;
            register.LoginScene = LoginScreen;
            register.UserName = Field("Email", RegisterScreen);
            register.Password = Field("Password", RegisterScreen);
            register.ConfirmPassword = Field("ConfirmPassword", RegisterScreen);
            register.RegisterBtn = Btn("SignUp", RegisterScreen, register, "RegisterUser");
            register.GoBackBtn = Btn("GoBack", RegisterScreen, register, "GoBack");
        }

        /// <summary>
        /// Every control is in objects (the profile hides them all until the user's reply shows the ones for a
        /// guest or a registered user); Continue's label is the Text the profile sets and its listener is added by the code.
        /// </summary>
        void BuildProfile()
        {
            var profile = ProfileScreen.AddComponent<MyProfile>();
            profile.Rest = Rest;
            profile.IntroScene = Intro;
            profile.mainButtonsController = Menu;
            profile.UserName = Field("UserName", ProfileScreen).gameObject;
            profile.Email = Field("Email", ProfileScreen).gameObject;
            profile.Password = Field("Password", ProfileScreen).gameObject;
            profile.ConfirmPassword = Field("ConfirmPassword", ProfileScreen).gameObject;
            profile.SubmitBtn = Btn("Save", ProfileScreen, profile, "Submit").gameObject;
            profile.RegisterBtn = Btn("Register", ProfileScreen, profile, "Register").gameObject;
            profile.ContinueBtn = Btn("Continue", ProfileScreen).gameObject;
            Label("Text", profile.ContinueBtn, "Continue");
            profile.LogOutBtn = Btn("LogOut", ProfileScreen, profile, "Logout").gameObject;
            profile.objects = new[] { profile.UserName, profile.Email, profile.Password, profile.ConfirmPassword,
                profile.SubmitBtn, profile.RegisterBtn, profile.ContinueBtn, profile.LogOutBtn };
        }
    }
}
