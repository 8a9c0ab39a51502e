// Stands in for the company's web services: starts them on HTTPS with the certificate stubs/setup makes.
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ObviLin.Server
{
    /// <summary>
    /// The SOAP services (master, authentication, admin, main), the system-status text on
    /// systemstatus.obvilin.example and the files the operations hand out as URLs. Each start
    /// loads a fresh copy of the seed data; the Store service holds what the calls changed.
    /// </summary>
    public static class StandInServer
    {
        public const string CertificateFile = "/etc/obvilin-standin/server.crt";
        public const string KeyFile = "/etc/obvilin-standin/server.key";
        public const string StatusHost = "systemstatus.obvilin.example";

        /// <summary>
        /// Returns once listening; the caller stops it (StopAsync / DisposeAsync).
        /// </summary>
        public static WebApplication Start(string url = "https://127.0.0.1:443")
        {
            if (!File.Exists(CertificateFile) || !File.Exists(KeyFile))
                throw new FileNotFoundException("No certificate for the stand-in web services: run stubs/setup first.", CertificateFile);
            var certificate = X509Certificate2.CreateFromPemFile(CertificateFile, KeyFile);

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url);
            builder.WebHost.ConfigureKestrel(k => k.ConfigureHttpsDefaults(h => h.ServerCertificate = certificate));
            builder.Services.AddSingleton<Store>();

            var app = builder.Build();
            var store = app.Services.GetRequiredService<Store>();

            app.MapPost("/epwebservices/{service}.asmx", (HttpContext context, string service) => Soap.Handle(context, service, store));

            // Plain text: line 1 the notice, line 2 an optional link. An unknown language is not
            // found, so the client asks again without one and gets the English text.
            app.MapGet("/{lang?}", (string lang) =>
            {
                var row = store["SystemStatus"].AsEnumerable().FirstOrDefault(r => r.Field<string>("Language") == (lang ?? "en"));
                if (row == null)
                    return Results.NotFound();
                string link = row.Field<string>("URL");
                return Results.Text(row.Field<string>("Notice") + (string.IsNullOrEmpty(link) ? "" : "\n" + link), "text/plain; charset=utf-8");
            }).RequireHost(StatusHost);

            app.MapPost("/app/public/login_SAML.aspx", (HttpContext context) => MasterService.ReceiveSamlResponse(context, store));
            app.MapGet("/saml/signin", (HttpContext context) => AuthenticationService.SamlProviderSignIn(context, store));

            app.MapPost(WalletFileEndpoints.UploadPath, (HttpRequest request) => WalletFileEndpoints.Upload(request, store));
            app.MapGet(WalletFileEndpoints.FilePath, (HttpRequest request) => WalletFileEndpoints.Download(request, store));
            app.MapGet(PlaidLinkEndpoint.Path, (HttpRequest request) => PlaidLinkEndpoint.Page(request, store));

            app.MapGet("/backgrounds/{name}", (string name) =>
            {
                var stream = typeof(StandInServer).Assembly.GetManifestResourceStream("backgrounds/" + name);
                return stream == null ? Results.NotFound() : Results.Stream(stream, "image/png");
            });

            // Started off the caller's synchronization context, so a test's or UI thread's context
            // cannot deadlock the wait.
            Task.Run(() => app.StartAsync()).GetAwaiter().GetResult();
            return app;
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var app = StandInServer.Start(args.Length > 0 ? args[0] : "https://127.0.0.1:443");
            Console.WriteLine("Stand-in web services listening on " + string.Join(", ", app.Urls));
            app.WaitForShutdown();
        }
    }
}
