/*
 * Drives the sign-in forms on the mode select in phone sessions, pointed at a SignInServer on a
 * free loopback port. It uses the shared helpers of ZalrofenTests, imported statically. Each test
 * opens sessions with Open, fills and submits forms through Register and Login, then asserts which
 * screens are shown and what the field labels say. xUnit makes a new instance for every test, so
 * each test gets its own server and prefs file, and Dispose removes both afterwards.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using IxroDor.Player;
using IxroDor.SignIn;
using UnityEngine;
using Xunit;
using static IxroDor.Tests.ZalrofenTests;

namespace IxroDor.Tests
{
    // Login, logout, register and reset password on the mode select, against the sign-in stand-in on loopback.
    public class ZalrofenLoginTests : IDisposable
    {
        /// <summary>
        /// Built per test instance on a port from FreePort. Its Address is the sign-in address Open
        /// passes when no other is given.
        /// </summary>
        readonly SignInServer server = new SignInServer(FreePort());
        /// <summary>
        /// A fresh temporary prefs path per instance. Sessions opened in the same test share it, so
        /// a second Open still finds a user stored by the first.
        /// </summary>
        readonly string prefs = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");

        static int FreePort()
        {
            // Binding port 0 makes the OS assign a free loopback port. It is read back and
            // released at once, so nothing holds it afterwards. The refused-login test relies on
            // this to get an address that has no listener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            server.Dispose();
            File.Delete(prefs);
        }

        /// <summary>
        /// A null address means the test's own server. Clicking the splash and waiting a second
        /// leaves the mode select up, where the login and register buttons are.
        /// </summary>
        Session Open(string address = null)
        {
            Session s = Phone("--prefs", prefs, "--signin", address ?? server.Address);
            Run(s, "click Splash", "wait 1");
            return s;
        }

        static string Label(string name)
        {
            // Reads the text of whichever UIText state is active. The field labels carry the
            // server's messages, such as is incorrect, this way.
            return Any(name).GetComponent<UIFramework.UIText>().GetActiveState().Text.Value;
        }

        static void Register(Session s, string email, string password)
        {
            // The EULA box is ticked before CreateAccount because that button stays Disabled until
            // it is, as the register test checks.
            Run(s, "click Register", "wait 1", "type RegisterEmail " + email, "type RegisterPassword " + password, "click AgreeToEula", "wait 1", "click CreateAccount", "wait 1");
        }

        static void Login(Session s, string email, string password)
        {
            // Opens the login form, fills both fields and submits, then waits a second for the
            // reply before the caller asserts.
            Run(s, "click Login", "wait 1", "type LoginEmail " + email, "type LoginPassword " + password, "click SubmitLogin", "wait 1");
        }

        [Fact]
        public void Login_WithAGoodAccount_HidesTheScreenAndStaysLoggedInOnTheNextStart()
        {
            Session s = Open();
            Register(s, "ann@clinic.test", "goodpassword");
            Login(s, "ann@clinic.test", "goodpassword");

            Assert.False(Shown("LoginRegister"));
            Assert.True(Shown("LoggedIn"));
            Assert.False(Shown("NeedLogin"));

            // A second session on the same prefs file must come up already logged in without a new
            // login.
            Open();
            Assert.True(Shown("LoggedIn"));
            Assert.False(Shown("NeedLogin"));
        }

        [Fact]
        public void Login_Refused_MarksTheFieldTheServerNames_AndNoServerGivesTheConnectionDialog()
        {
            Session s = Open();
            // The account exists first, so the wrong password is refused on the password field and
            // not on the email.
            Register(s, "ann@clinic.test", "goodpassword");
            Login(s, "ann@clinic.test", "wrongpassword");
            Assert.Equal("Error", State("LoginPasswordLabel"));
            Assert.Equal("is incorrect", Label("LoginPasswordLabel"));
            Assert.True(Shown("LoginRegister"));

            // Only the email is retyped. An unknown email moves the error to the email label and
            // returns the password label to Normal.
            Run(s, "type LoginEmail bob@clinic.test", "click SubmitLogin", "wait 1");
            Assert.Equal("Normal", State("LoginPasswordLabel"));
            Assert.Equal("is not registered", Label("LoginEmailLabel"));

            // A session aimed at a port nobody listens on turns the same login into the connection
            // dialog instead of a field error.
            s = Open("http://127.0.0.1:" + FreePort());
            Login(s, "ann@clinic.test", "goodpassword");
            Assert.Equal("Connection Error", Text("MessageTitle"));
            Assert.True(Shown("MessageBox"));
            Assert.False(Shown("LoggedIn"));
        }

        [Fact]
        public void Logout_ForgetsTheUserAndShowsLoginAgain()
        {
            Session s = Open();
            Register(s, "ann@clinic.test", "goodpassword");
            Login(s, "ann@clinic.test", "goodpassword");

            Run(s, "click Logout", "wait 1");

            Assert.True(Shown("NeedLogin"));
            Assert.False(Shown("LoggedIn"));
            // Logging out also clears the user stored in PlayerPrefs.
            Assert.Equal("", PlayerPrefs.GetString("user"));
        }

        [Fact]
        public void Register_CreateOnlyWithTheEula_ErrorsOnTheirFields_SuccessHidesTheScreen()
        {
            Session s = Open();
            // The password is shorter than eight characters, so the server, not the button state,
            // refuses it once the EULA is ticked.
            Run(s, "click Register", "wait 1", "type RegisterEmail ann@clinic.test", "type RegisterPassword short");
            Assert.Equal("Disabled", State("CreateAccount"));

            Run(s, "click AgreeToEula", "wait 1");
            Assert.Equal("Normal", State("CreateAccount"));
            Run(s, "click CreateAccount", "wait 1");
            Assert.Equal("is too short (minimum is 8 characters)", Label("RegisterPasswordLabel"));
            Assert.True(Shown("LoginRegister"));

            Run(s, "type RegisterPassword goodpassword", "click CreateAccount", "wait 1");
            Assert.False(Shown("LoginRegister"));

            // A second registration with the same email is refused on the email field only, and
            // the password label stays Normal.
            Register(s, "ann@clinic.test", "goodpassword");
            Assert.Equal("has already been taken", Label("RegisterEmailLabel"));
            Assert.Equal("Normal", State("RegisterPasswordLabel"));
        }

        [Fact]
        public void ResetPassword_WaitsThenIsDoneWithTheEmail_AndAnUnknownEmailIsMarked()
        {
            Session s = Open();
            Register(s, "ann@clinic.test", "goodpassword");
            Run(s, "click Login", "wait 1", "click ForgotPassword", "wait 1", "type ResetPasswordEmail ann@clinic.test", "click SubmitResetPassword");

            Assert.Equal("Waiting", State("ResetPasswordSteps"));
            Run(s, "wait 1");
            Assert.Equal("Done", State("ResetPasswordSteps"));
            Assert.Contains("ann@clinic.test", Label("ResetPasswordDoneEmail"));

            Run(s, "click ForgotPassword", "wait 1", "type ResetPasswordEmail bob@clinic.test", "click SubmitResetPassword", "wait 1");
            Assert.Equal("Reset", State("ResetPasswordSteps"));
            Assert.Equal("is not registered", Label("ResetPasswordEmailLabel"));
        }

        [Fact]
        public void ServerError_OnLoginRegisterOrReset_IsShownAsAnError()
        {
            // The listener is disposed when the method ends.
            using var failing = new HttpListener();
            string address = "http://127.0.0.1:" + FreePort();
            failing.Prefixes.Add(address + "/");
            failing.Start();
            byte[] body = Encoding.UTF8.GetBytes("{\"errors\":[{\"message\":\"internal error\",\"code\":500}]}");
            // Answers every request with status 500 and the JSON error body from a background
            // loop, so login, register and reset each meet a server error.
            Task.Run(() => { while (true) { HttpListenerContext c = failing.GetContext(); c.Response.StatusCode = 500; c.Response.OutputStream.Write(body); c.Response.Close(); } });

            Session s = Open(address);
            Login(s, "ann@clinic.test", "goodpassword");
            Assert.Equal("Server Error", Text("MessageTitle"));
            Assert.False(Shown("LoggedIn"));
            Assert.Equal("", PlayerPrefs.GetString("user"));

            // Closes the dialog and the login form so Register starts again from the mode select.
            Run(s, "click CloseMessage", "click CloseLogin", "wait 1");
            Register(s, "ann@clinic.test", "goodpassword");
            Assert.True(Shown("MessageBox"));
            Assert.True(Shown("LoginRegister"));

            // A failed reset returns the steps to Reset instead of leaving them at Waiting.
            Run(s, "click CloseMessage", "click Login", "wait 1", "click ForgotPassword", "wait 1", "type ResetPasswordEmail ann@clinic.test", "click SubmitResetPassword", "wait 1");
            Assert.True(Shown("MessageBox"));
            Assert.Equal("Reset", State("ResetPasswordSteps"));
        }
    }
}
