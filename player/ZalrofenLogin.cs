/*
 * Builds the account screens of a Zalrofen scene and wires their fields and buttons to a
 * `LoginRegisterManager` and a shared `MessageBox`. The log-in/create-account panel, the logged-in
 * panel and the version text go under the mode select. The message box, the login/register root
 * and the reset-password screen go under the screens container. Login and register are two child
 * screens of one root, while reset password is a separate panel whose Reset, Waiting and Done
 * steps each own a child screen. Each input field has a label object with an "Error" state.
 */
using IxroDor.Zalrofen;
using UnityEngine;
using UnityEngine.UI;
using static IxroDor.Player.ZalrofenScene;

namespace IxroDor.Player
{
    // The account part of a Zalrofen scene: the login/register buttons on the mode select, the login, create account
    // and reset password screens, and the message box.
    public static class ZalrofenLogin
    {
        // Where the sign-in calls go: the sign-in stand-in on this machine (option --signin ADDRESS).
        public static string SignInAddress = "http://127.0.0.1:5080";

        /// <summary>
        /// Returns the login/register root so the caller can hold on to it.
        /// </summary>
        public static GameObject Build(ZalrofenShell s, Transform select, Transform screens)
        {
            LoginRegisterManager login = Add<LoginRegisterManager>(s.Managers, "LoginRegisterManager");
            // The address is copied when the manager is built. Setting `SignInAddress` afterwards
            // does not change a manager that already exists.
            login.SignInServerAddress = SignInAddress;
            // The message box is built before the screens and given to the login manager as
            // `MessageBoxRef`.
            MessageBox box = login.MessageBoxRef = Add<MessageBox>(s.Managers, "MessageBox");
            box.RootUI = Panel("MessageBox", screens, "Hidden", "Visible");
            box.TitleText = Tmp("MessageTitle", box.RootUI.transform, "");
            box.MessageText = Tmp("MessageText", box.RootUI.transform, "");
            Press("CloseMessage", box.RootUI.transform, box.OnClose, "OK");

            login.NeedLoginUI = Panel("NeedLogin", select, "Visible", "Hidden", "Hiding");
            Press("Login", login.NeedLoginUI.transform, login.OnLogin, "LOG IN");
            Press("Register", login.NeedLoginUI.transform, login.OnRegister, "CREATE ACCOUNT");
            login.LoggedInUI = Panel("LoggedIn", select, "Hidden", "Visible", "Hiding");
            Press("Logout", login.LoggedInUI.transform, login.OnLogout, "LOG OUT");
            login.AppVersionText = Label("AppVersion", select, "");

            GameObject root = login.RootUIScreen = Panel("LoginRegister", screens, "Hidden", "Visible", "Hiding");
            Press("CloseLogin", root.transform, login.OnCloseLoginScreen, "CLOSE");
            // The login and register screens share one root, so the single CLOSE button serves
            // both.
            login.LoginUIScreen = Stretch(Kit.Ui("LoginScreen", root.transform));
            login.LoginEmailAdressUIField = Field("LoginEmail", login.LoginUIScreen.transform, login.OnStartedTypingAtEmail);
            login.EmailLabelUIField = FieldLabel("LoginEmailLabel", login.LoginUIScreen.transform, "Email");
            login.LoginPasswordAdressUIField = Field("LoginPassword", login.LoginUIScreen.transform, login.OnStartedTypingAtPassword);
            login.PasswordLabelUIField = FieldLabel("LoginPasswordLabel", login.LoginUIScreen.transform, "Password");
            login.LoginButton = Press("SubmitLogin", login.LoginUIScreen.transform, login.OnLoginScreenTryLogin, "LOG IN");
            Press("ForgotPassword", login.LoginUIScreen.transform, login.OnResetPassword, "FORGOT PASSWORD");

            login.RegisterUIScreen = Stretch(Kit.Ui("RegisterScreen", root.transform));
            login.CreateAccount_EmailAdressUIField = Field("RegisterEmail", login.RegisterUIScreen.transform, login.OnStartedTypingAtEmail_CreateAccount);
            login.CreateAccount_EmailLabelUIField = FieldLabel("RegisterEmailLabel", login.RegisterUIScreen.transform, "Email");
            login.CreateAccount_PasswordAdressUIField = Field("RegisterPassword", login.RegisterUIScreen.transform, login.OnStartedTypingAtPassword_CreateAccount);
            login.CreateAccount_PasswordLabelUIField = FieldLabel("RegisterPasswordLabel", login.RegisterUIScreen.transform, "Password");
            login.CreateAccount_EulaToggle = Kit.Ui("EulaToggle", login.RegisterUIScreen.transform);
            // The toggle passes its new on/off value to `OnEulaToggleChanged`.
            login.CreateAccount_EulaToggle.AddComponent<Toggle>().onValueChanged.AddListener(login.OnEulaToggleChanged);
            Press("AgreeToEula", login.RegisterUIScreen.transform, login.OnAgreedToEula, "I AGREE");
            login.CreateAccount_CreateButton = Press("CreateAccount", login.RegisterUIScreen.transform, login.OnCreateAccountScreenTryCreateAccount, "CREATE ACCOUNT");

            login.ResetPassword_RootScreen = Panel("ResetPassword", screens, "Hidden", "Visible", "Hiding");
            login.ResetPassword_StateManager = Panel("ResetPasswordSteps", login.ResetPassword_RootScreen.transform, "Reset", "Waiting", "Done");
            login.ResetPassword_EnterEmail = Stretch(Kit.Ui("ResetPasswordEnterEmail", login.ResetPassword_StateManager.transform));
            // The reset email field gets no typing callback because it is passed null.
            login.ResetPassword_EmailField = Field("ResetPasswordEmail", login.ResetPassword_EnterEmail.transform, null);
            login.ResetPassword_EmailLabelField = FieldLabel("ResetPasswordEmailLabel", login.ResetPassword_EnterEmail.transform, "Email");
            login.ResetPassword_SubmitResetButton = Press("SubmitResetPassword", login.ResetPassword_EnterEmail.transform, login.OnSubmitResetPasswordButton, "RESET PASSWORD");
            login.ResetPassword_Waiting = Stretch(Kit.Ui("ResetPasswordWaiting", login.ResetPassword_StateManager.transform));
            login.ResetPassword_AllDone = Stretch(Kit.Ui("ResetPasswordDone", login.ResetPassword_StateManager.transform));
            login.ResetPassword_AllDoneEmail = Label("ResetPasswordDoneEmail", login.ResetPassword_AllDone.transform, "");
            return root;
        }

        /// <summary>
        /// Adds an `Image` and an `InputField` to a new UI object and returns the object, not the
        /// field.
        /// </summary>
        static GameObject Field(string name, Transform parent, System.Action onStartedTyping)
        {
            GameObject go = Kit.Ui(name, parent);
            go.AddComponent<Image>();
            InputField field = go.AddComponent<InputField>();
            if (onStartedTyping != null)
            {
                // The typed text is discarded and the callback runs on every change of the value,
                // not only on the first keystroke.
                field.onValueChanged.AddListener(text => onStartedTyping());
            }
            return go;
        }

        // A field's label, which shows the field's error in its "Error" state.
        static GameObject FieldLabel(string name, Transform parent, string text)
        {
            // The label switches between "Normal" and "Error". The default state shows the label
            // text, and the Error state's text starts empty.
            GameObject go = Switched(Kit.Ui(name, parent), "Normal", "Error");
            UIFramework.UIText label = Kit.Owner<UIFramework.UIText>(go);
            label.DefaultState.Text.Value = text;
            Kit.Set(label.GetState("Error").Text, "");
            return go;
        }
    }
}
