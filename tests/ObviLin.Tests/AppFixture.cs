using System;
using System.Data;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using ObviLin.Device;
using ObviLin.Server;
using Xamarin.Essentials;
using Xunit;

namespace ObviLin.Tests
{
    /// <summary>
    /// The server stand-in, started once for the tests that drive the app, and a $HOME of the
    /// test run's own, so no test shares a database or preferences with a start.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        readonly WebApplication server;

        public AppFixture()
        {
            var home = Path.Combine(Path.GetTempPath(), "obvilin-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
            server = StandInServer.Start();
        }

        public DataTable Table(string name) => server.Services.GetRequiredService<Store>()[name];

        /// <summary>The devices the server lists for the user with this e-mail.</summary>
        public int Devices(string email)
        {
            var user = Table("Users").Select("EmailAddress = '" + email + "'")[0];
            return Table("UserDevices").Select("UserID = " + user["ID"]).Length;
        }

        /// <summary>A phone on the launcher's first screen, signed out.</summary>
        public Phone NewPhone()
        {
            Preferences.Clear();
            SecureStorage.RemoveAll();
            var phone = new Phone();
            phone.Start();
            return phone;
        }

        /// <summary>Signs in through the form and passes the first-start intro.</summary>
        public Phone SignedIn(string email, string password)
        {
            var phone = NewPhone();
            phone.Type("Email", email);
            phone.Tap("Next");
            phone.Type("Password", password);
            phone.Tap("Log in");
            if (phone.Screen().StartsWith("== IntroKnowledgeCenterPage"))
                phone.Tap("Got it");
            return phone;
        }

        public void Dispose() => server.DisposeAsync().AsTask().Wait();
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
