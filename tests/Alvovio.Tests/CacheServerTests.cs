using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel.Web;
using CacheServer;
using CacheServerShared;
using Xunit;
using CacheConfiguration = CacheServer.AppCacheConfigurationSection.AppCacheConfiguration;

namespace Alvovio.Tests
{
    // The cache service's jobs over HTTP, as Service hosts CacheServer, and the rules they rest on.
    public class CacheServerTests
    {
        const string Rev = "00000000042";
        const string HashA = "0123456789abcdef0123456789abcdef";
        const string HashB = "fedcba9876543210fedcba9876543210";
        static readonly string[] Clients = { "11111111-1111-4111-8111-111111111111", "22222222-2222-4222-8222-222222222222", "33333333-3333-4333-8333-333333333333" };

        static CacheServer.CacheServer NewServer(byte votes = 3, ulong maxEntries = 0, uint prune = 10)
        {
            return new CacheServer.CacheServer(new CacheConfiguration { MinimumVotesNeeded = votes, MaximumCacheEntries = maxEntries, CacheReductionAmount = prune, InitialCapacity = 64, CacheCleanupTimerInterval = 3600000 });
        }

        // Hosts the server the way Service does (WebServiceHost on 127.0.0.1) and hands a call helper to the test.
        static void Hosted(CacheServer.CacheServer server, Action<Func<string, string, string, string>> test)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string baseUri = "http://127.0.0.1:" + port + "/cache/";
            var host = new WebServiceHost(server, new Uri(baseUri));
            host.Open();
            try
            {
                test((method, path, body) =>
                {
                    using (var web = new WebClient())
                    {
                        // Mono's WCF cannot read an empty JSON or XML body, so a call without one is sent as text.
                        web.Headers[HttpRequestHeader.ContentType] = body == null ? "text/plain" : "application/json";
                        return method == "GET" ? web.DownloadString(baseUri + path) : web.UploadString(baseUri + path, method, body ?? "");
                    }
                });
            }
            finally
            {
                host.Close();
            }
        }

        static string SubmitPath(string client, string hash) => "submit/" + client + "/" + Rev + "/" + hash.Length + "/" + hash;

        [Fact]
        public void Submit_MarksHashCleanOnlyAtTheConfiguredVoteCount()
        {
            var server = NewServer();
            Hosted(server, call =>
            {
                Assert.Equal("true", call("PUT", SubmitPath(Clients[0], HashA), null));
                Assert.Equal("false", call("PUT", SubmitPath(Clients[0], HashA), null));
                Assert.Equal("true", call("PUT", SubmitPath(Clients[1], HashA), null));
                Assert.False(server.Request(new DefinitionVersion(Rev), HashA));
                Assert.Equal("true", call("PUT", SubmitPath(Clients[2], HashA), null));
                Assert.True(server.Request(new DefinitionVersion(Rev), HashA));
            });
        }

        [Fact]
        public void Request_AnswersCleanForVotedHashAndNotForUnknownOrNewerRevision()
        {
            var server = NewServer(votes: 1);
            Hosted(server, call =>
            {
                call("PUT", SubmitPath(Clients[0], HashA), null);
                Assert.Equal("true", call("GET", "request/" + Rev + "/32/" + HashA, null));
                Assert.Equal("false", call("GET", "request/" + Rev + "/32/" + HashB, null));
                Assert.Equal("false", call("GET", "request/00000000043/32/" + HashA, null));
            });
        }

        [Fact]
        public void Bulk_AnswersRequestsThenSubmissionsAndFailsOnlyTheBadHash()
        {
            var server = NewServer(votes: 1);
            Hosted(server, call =>
            {
                string body = "{\"Requests\":[\"" + HashA + "\",\"abc\"],\"Submissions\":[\"" + HashA + "\",\"" + HashB + "\"]}";
                Assert.Equal("[false,false,true,true]", call("POST", "bulk/" + Clients[0] + "/" + Rev + "/32", body));
                Assert.Equal("[true,false,true,true]", call("POST", "bulk/" + Clients[1] + "/" + Rev + "/32", body));
            });
        }

        [Fact]
        public void Status_ReportsCountersAndVoteCount()
        {
            var server = NewServer(votes: 2);
            server.Submit(Clients[0], Rev, "32", HashA);
            server.Submit(Clients[1], Rev, "32", HashA);
            server.Submit(Clients[0], Rev, "32", HashB);
            server.Request(Rev, "32", HashA);

            CacheStatus status = new CacheStatusServer(server).Status();

            Assert.Equal(new long[] { 2, 1, 3, 1, 2 }, new long[] { status.Items, status.CleanItems, status.Submits, status.Requests, status.VotesNeeded });
        }

        [Fact]
        public void LengthMismatch_IsRejectedBeforeTheCacheIsTouched()
        {
            var server = NewServer(votes: 1);
            Assert.Throws<HashParseException>(() => server.Submit(Clients[0], Rev, "31", HashA));
            Assert.False(server.Request(new DefinitionVersion(Rev), HashA));
            Hosted(server, call =>
            {
                var e = Assert.Throws<WebException>(() => call("GET", "request/" + Rev + "/31/" + HashA, null));
                Assert.Equal(HttpStatusCode.InternalServerError, ((HttpWebResponse)e.Response).StatusCode);
            });
        }

        [Fact]
        public void CleanCache_RemovesTheOldestEntriesOverTheEntryLimit()
        {
            var server = NewServer(votes: 1, maxEntries: 20, prune: 50);
            for (int i = 0; i < 25; i++)
            {
                server.Submit(Clients[0], Rev, "32", i.ToString("x32"));
                System.Threading.Thread.Sleep(2);
            }

            Assert.Equal(12, server.Cache.CleanCache());
            Assert.Equal(13, CachePerformance.Counters.Items.Value);
            Assert.False(server.Request(Rev, "32", 0.ToString("x32")));
            Assert.True(server.Request(Rev, "32", 24.ToString("x32")));
            Assert.Equal(0, server.Cache.CleanCache());
        }
    }
}
