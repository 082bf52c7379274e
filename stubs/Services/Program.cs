// Stand-in for the network services that can't be had here (see README): one process, an http port for the
// HTTP APIs and a wss port (self-signed certificate made at start) for the sockets, both on 127.0.0.1.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace StandIn
{
    public static class StandInServices
    {
        public static void Main(string[] args)
        {
            var app = Build(args);
            app.Start();
            Console.WriteLine("Stand-in services at " + string.Join(", ", Addresses(app)));
            app.WaitForShutdown();
        }

        /// <summary>Builds the service; HttpPort (5080) and WssPort (5443) may be 0 for any free port.</summary>
        public static WebApplication Build(params string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ContentRootPath = AppContext.BaseDirectory
            });
            int httpPort = builder.Configuration.GetValue("HttpPort", 5080);
            int wssPort = builder.Configuration.GetValue("WssPort", 5443);
            var certificate = SelfSignedCertificate();
            builder.WebHost.ConfigureKestrel(kestrel =>
            {
                kestrel.Listen(IPAddress.Loopback, httpPort);
                kestrel.Listen(IPAddress.Loopback, wssPort, listen =>
                {
                    listen.Protocols = HttpProtocols.Http1;
                    listen.UseHttps(certificate);
                });
            });
            var accounts = new Accounts(builder.Configuration.GetSection("Accounts").Get<Dictionary<string, string>>());
            var app = builder.Build();
            app.UseWebSockets();
            AcapelaService.Map(app, accounts);
            CereVoiceService.Map(app, accounts);
            UberduckService.Map(app, accounts);
            StreamElementsService.Map(app);
            StreamlabsService.Map(app);
            PubSubService.Map(app);
            return app;
        }

        /// <summary>The bound addresses: http://127.0.0.1:port, https://127.0.0.1:port.</summary>
        public static List<string> Addresses(WebApplication app)
        {
            return app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.ToList();
        }

        private static X509Certificate2 SelfSignedCertificate()
        {
            using (var key = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var names = new SubjectAlternativeNameBuilder();
                names.AddDnsName("localhost");
                names.AddIpAddress(IPAddress.Loopback);
                request.CertificateExtensions.Add(names.Build());
                using (var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
                {
                    return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
                }
            }
        }
    }

    /// <summary>The accounts (login -> password) of the configuration, and the tokens issued to them.</summary>
    public class Accounts
    {
        private readonly IDictionary<string, string> passwords;
        private readonly ConcurrentDictionary<string, string> tokens = new ConcurrentDictionary<string, string>();

        public Accounts(IDictionary<string, string> passwords)
        {
            this.passwords = passwords ?? new Dictionary<string, string>();
        }

        public bool Check(string login, string password)
        {
            return login != null && passwords.TryGetValue(login, out var expected) && expected == password;
        }

        /// <summary>Checks "login:password" in base 64 (HTTP Basic).</summary>
        public bool CheckBasic(string authorization, out string login)
        {
            login = null;
            if (authorization == null || !authorization.StartsWith("Basic "))
            {
                return false;
            }
            try
            {
                var pair = Encoding.Latin1.GetString(Convert.FromBase64String(authorization.Substring(6))).Split(':', 2);
                login = pair[0];
                return pair.Length == 2 && Check(pair[0], pair[1]);
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike tokens of the real services, a token issued here never expires and is never
        /// revoked: IsIssued and Authorized accept it for the life of the process, however many are
        /// issued to the same login.
        /// </summary>
        public string Issue(string login)
        {
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = login;
            return token;
        }

        public bool IsIssued(string token)
        {
            return token != null && tokens.ContainsKey(token);
        }

        /// <summary>True when the Authorization header is "scheme token" with a token issued here.</summary>
        public bool Authorized(HttpRequest request, string scheme)
        {
            return Authorized(request, scheme, out _);
        }

        /// <summary>As above; login is the account the token was issued to.</summary>
        public bool Authorized(HttpRequest request, string scheme, out string login)
        {
            login = null;
            string header = request.Headers.Authorization;
            return header != null && header.StartsWith(scheme + " ")
                && tokens.TryGetValue(header.Substring(scheme.Length + 1).Trim(), out login);
        }
    }
}
