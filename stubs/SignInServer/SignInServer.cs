// Stand-in for the training portal's sign-in service: the three calls the trainer makes (login, create account,
// password reset), answered on loopback from an in-memory account list, with the JSON shapes the trainer parses.
// A refused call gets HTTP 400 with {"errors":[{"message", "code"}]}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace IxroDor.SignIn
{
    public sealed class SignInServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, string> passwords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly List<string> emails = new List<string>();

        public SignInServer(int port)
        {
            Address = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Address + "/");
            listener.Start();
            Task.Run(Serve);
        }

        public string Address { get; }

        public static void Main(string[] args)
        {
            int port = args.Length == 2 && args[0] == "--port" ? int.Parse(args[1]) : 5080;
            using (var server = new SignInServer(port))
            {
                Console.WriteLine("Sign-in stand-in listening on " + server.Address + "; Enter stops it.");
                Console.ReadLine();
            }
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                Dictionary<string, string> form = new Dictionary<string, string>();
                foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = pair.Split('=', 2);
                    form[WebUtility.UrlDecode(parts[0])] = parts.Length > 1 ? WebUtility.UrlDecode(parts[1]) : "";
                }
                (int status, object answer) = Answer(context.Request.Url.AbsolutePath, form);
                byte[] bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(answer));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        static (int, object) Error(string message, int code)
        {
            return (400, new { errors = new[] { new { message, code } } });
        }

        (int, object) Answer(string path, Dictionary<string, string> form)
        {
            form.TryGetValue("email", out string email);
            form.TryGetValue("password", out string password);
            lock (passwords)
            {
                if (string.IsNullOrEmpty(email))
                {
                    return Error("email: can't be blank", 1);
                }
                switch (path)
                {
                    case "/bff/ixrodor/user/login":
                        if (string.IsNullOrEmpty(password))
                        {
                            return Error("password: can't be blank", 1);
                        }
                        if (!passwords.TryGetValue(email, out string known))
                        {
                            return Error("email: is not registered", 2);
                        }
                        if (known != password)
                        {
                            return Error("password: is incorrect", 3);
                        }
                        int id = emails.FindIndex(e => string.Equals(e, email, StringComparison.OrdinalIgnoreCase)) + 1;
                        return (200, new { access_token = Guid.NewGuid().ToString("N"), user_id = id, user = new { id = id.ToString(), email } });
                    case "/api/v3/users":
                        if (passwords.ContainsKey(email))
                        {
                            return Error("email: has already been taken", 4);
                        }
                        if (string.IsNullOrEmpty(password) || password.Length < 8)
                        {
                            return Error("password: is too short (minimum is 8 characters)", 5);
                        }
                        passwords[email] = password;
                        emails.Add(email);
                        return (201, new { id = emails.Count, email });
                    case "/api/user/password/reset":
                        return passwords.ContainsKey(email) ? (200, (object)new { }) : Error("email: is not registered", 2);
                    default:
                        return (404, new { errors = new[] { new { message = "not found", code = 404 } } });
                }
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
