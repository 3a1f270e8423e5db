/*
 * Serves the ISS API from a Kestrel host of its own, on a plain HTTP port and, when SSL is
 * enabled, also on an HTTPS port with a self-signed certificate. Ports and credentials are read
 * from the plug-in's INI file, and each property setter writes its value back through SaveSetting.
 * Start keeps the host in m_server only once it is listening, and IsRunning tests exactly that
 * field. Every request goes to Answer, which checks Basic credentials before handing the path to
 * HandleRequest.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace HSPI_ImperiHome
{
    class ISSServerCustom : ISSServer
    {
        private const string CERT_PATH = "Data/ImperiHome/";

        private WebApplication m_server;
        private int m_port;
        private bool m_sslEnabled;
        private int m_sslPort;
        private string m_username;
        private string m_password;

        public ISSServerCustom(ISSCache cache) : base(cache)
        {
            // Convert.ToInt32 throws on a non-numeric value, so a malformed port stops
            // construction of the server object.
            m_port = Convert.ToInt32(m_hs.GetINISetting(ImperiHomeApp.INI_SECTION_ISS, "port", "8090", m_app.IniFile));
            m_sslEnabled = Convert.ToBoolean(m_hs.GetINISetting(ImperiHomeApp.INI_SECTION_ISS, "ssl_enabled", "false", m_app.IniFile));
            m_sslPort = Convert.ToInt32(m_hs.GetINISetting(ImperiHomeApp.INI_SECTION_ISS, "ssl_port", "8443", m_app.IniFile));
            // An empty username turns off authentication in Answer, and the password is then not
            // checked.
            m_username = m_hs.GetINISetting(ImperiHomeApp.INI_SECTION_ISS, "username", "", m_app.IniFile);
            m_password = m_hs.GetINISetting(ImperiHomeApp.INI_SECTION_ISS, "password", "", m_app.IniFile);
        }

        public int Port
        {
            get => m_port;
            set
            {
                m_port = value;
                SaveSetting("port", m_port.ToString());
            }
        }

        public bool SslEnabled
        {
            get => m_sslEnabled;
            set
            {
                m_sslEnabled = value;
                SaveSetting("ssl_enabled", m_sslEnabled.ToString());
            }
        }

        public int SslPort
        {
            get => m_sslPort;
            set
            {
                m_sslPort = value;
                SaveSetting("ssl_port", m_sslPort.ToString());
            }
        }

        public string Username
        {
            get => m_username;
            set
            {
                m_username = value;
                SaveSetting("username", m_username);
            }
        }

        public string Password
        {
            get => m_password;
            set
            {
                m_password = value;
                SaveSetting("password", m_password);
            }
        }

        // A changed setting takes effect at once on a running server
        private void SaveSetting(string key, string value)
        {
            m_hs.SaveINISetting(ImperiHomeApp.INI_SECTION_ISS, key, value, m_app.IniFile);
            if (IsRunning())
            {
                // Stop must come first: Start returns at once while m_server is set, so without it
                // the new value would not be applied.
                Stop();
                Start();
            }
        }

        public bool IsRunning()
        {
            return m_server != null;
        }

        public override void Start()
        {
            if (m_server != null)
            {
                return;
            }
            WebApplication server = null;
            try
            {
                WebApplicationBuilder builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());
                builder.WebHost.UseKestrelCore().ConfigureKestrel(options =>
                {
                    options.ListenAnyIP(m_port);
                    if (m_sslEnabled)
                    {
                        // The certificate is fetched while Kestrel applies these options, which
                        // happens inside the try, so a certificate failure is logged like any
                        // other start failure.
                        options.ListenAnyIP(m_sslPort, listen => listen.UseHttps(GetCertificate()));
                    }
                });
                server = builder.Build();
                // Run installs Answer as terminal middleware, so every request reaches Answer
                // whatever its method or path.
                server.Run(Answer);
                server.StartAsync().GetAwaiter().GetResult();
                // Set only after a successful start, so a failed start leaves IsRunning false and
                // a later Start tries again.
                m_server = server;
                Logger.LogInfo("ISS server listening on port {0}{1}", m_port, m_sslEnabled ? " and on HTTPS port " + m_sslPort : "");
            }
            catch (Exception ex)
            {
                Logger.LogError("Cannot start ISS server: {0}", ex.Message);
                Logger.LogDebug("Stack: " + ex.StackTrace);
                // server is still null when Build itself threw; otherwise the built but unstarted
                // host is released.
                server?.DisposeAsync().AsTask().GetAwaiter().GetResult();
            }
        }

        public override void Stop()
        {
            if (m_server != null)
            {
                m_server.StopAsync().GetAwaiter().GetResult();
                m_server.DisposeAsync().AsTask().GetAwaiter().GetResult();
                m_server = null;
                Logger.LogInfo("ISS server stopped");
            }
        }

        private async Task Answer(HttpContext context)
        {
            // The whole header is compared as one string: for username "a" and password "b" it
            // must be exactly "Basic YTpi", so a different scheme casing or extra spaces also
            // fail.
            if (!string.IsNullOrEmpty(m_username) &&
                context.Request.Headers.Authorization != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(m_username + ":" + m_password)))
            {
                context.Response.StatusCode = 401;
                context.Response.Headers.WWWAuthenticate = "Basic realm=\"ImperiHome\"";
                return;
            }
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(HandleRequest(context.Request.Path.Value));
        }

        // Self-signed certificate, made once
        private X509Certificate2 GetCertificate()
        {
            // The file name follows the INI file's name: an INI file "X.ini" gives
            // "Data/ImperiHome/X.pfx".
            string file = CERT_PATH + Path.ChangeExtension(m_app.IniFile, ".pfx");
            if (!File.Exists(file))
            {
                using (RSA rsa = RSA.Create(2048))
                {
                    // A 2048-bit RSA key with the host name as subject, valid for ten years.
                    // Validity starts a day back, so the certificate is valid at once on a client
                    // whose clock runs slightly behind.
                    var request = new CertificateRequest("CN=" + Dns.GetHostName(), rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    using (X509Certificate2 cert = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(10)))
                    {
                        Directory.CreateDirectory(CERT_PATH);
                        File.WriteAllBytes(file, cert.Export(X509ContentType.Pfx));
                    }
                }
            }
            // Later starts load the existing file, so clients keep seeing the same certificate;
            // deleting the file makes a new one.
            return X509CertificateLoader.LoadPkcs12FromFile(file, null);
        }
    }
}
