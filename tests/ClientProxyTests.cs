using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using Melreren.AlvaDex;
using Xunit;
using static AlvaDex.Tests.TestEnvironment;

namespace AlvaDex.Tests
{
    /// <summary>
    /// The front end's proxy, as Melreren.AlvaDexClient builds it into bin/client, talking to the
    /// real service through the client endpoint of the front end's App.config (merged into the
    /// tests' config).
    /// </summary>
    public class ClientProxyTests
    {
        static readonly string ClientExe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "..", "..", "..", "..", "bin", "client", "Melreren.AlvaDexClient.exe"));

        [Fact]
        public void TheFrontEndsProxyLogsInSavesAndReadsProfilesThroughItsOwnEndpoint()
        {
            Reset();
            UserInfo user = NewUser();
            using (var running = new RunningService())
            {
                // Mono's service host serves one session at a time: the test's own channel steps aside.
                ((ICommunicationObject)running.Channel).Close();
                Type proxyType = Assembly.LoadFrom(ClientExe).GetType("Melreren.AlvaDexClient.PsService.WcfServiceClient", true);
                var proxy = (ClientBase<IWcfService>)Activator.CreateInstance(proxyType, true);
                var service = (IWcfService)proxy;

                LoginResult login = service.UserLogin(user);
                var saved = new ProfileCollection();
                saved.Profiles.Add(ProfileInfo("Home", 0, true, false, Query("QUERY.DnsSuffix", "home.lan")));
                Assert.True(service.SaveProfiles(saved, false, true, false, user));
                ProfileCollection profiles = service.GetProfileCollection(user);
                proxy.Close();

                Assert.Equal("net.tcp://localhost:8523/AlvaDex", proxy.Endpoint.Address.Uri.ToString());
                Assert.True(login.Successful);
                Assert.Equal(60, login.TrialDaysToRun);
                ProfileInfo home = Assert.Single(profiles.Profiles);
                Assert.Equal(new[] { "Home", "home.lan" }, new[] { home.ProfileName, home.Queries.Single().QueryValue });
            }
        }
    }
}
