using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Taldeto.Oems.WebService.Tests
{
    /// <summary>
    /// Runs the stand-in program from stubs/ on a free loopback port, with its shipped data file or
    /// a copy changed by the test.
    /// </summary>
    public class StandIn : IDisposable
    {
        private readonly Process _process;
        private readonly HttpClient _http = new HttpClient();

        public StandIn(Action<JsonObject> change = null)
        {
            // The data file is expected beside the test binaries, and change may edit the parsed
            // object before it is written.
            var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "standin-data.json")))!.AsObject();
            change?.Invoke(data);
            // Each instance writes its own temporary copy, so one test's changes never reach
            // another server.
            var dataFile = Path.GetTempFileName();
            File.WriteAllText(dataFile, data.ToJsonString());

            // Uses the dotnet host named by DOTNET_HOST_PATH when that is set, and otherwise
            // whatever 'dotnet' resolves to.
            var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Port 0 lets the OS choose a free port, so the real port is only known from the log
            // line read below.
            foreach (var argument in new[] { Path.Combine(AppContext.BaseDirectory, "OemsStandIn.dll"), "--urls", "http://127.0.0.1:0", "--data", dataFile })
                info.ArgumentList.Add(argument);

            var listening = new TaskCompletionSource<string>();
            _process = new Process { StartInfo = info };
            _process.OutputDataReceived += (s, e) =>
            {
                // Captures host and port from the 'Now listening on' line. e.Data is null when the
                // stream ends, hence the empty-string fallback.
                var match = Regex.Match(e.Data ?? "", @"Now listening on: http://(127\.0\.0\.1:\d+)");
                if (match.Success)
                    listening.TrySetResult(match.Groups[1].Value);
            };
            // Standard error is read and discarded so that the redirected pipe cannot fill up and
            // stall the child process.
            _process.ErrorDataReceived += (s, e) => { };
            _process.Start();
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            // Blocks for up to 60 s, and a server that never prints its address fails construction
            // with a TimeoutException.
            if (!listening.Task.Wait(TimeSpan.FromSeconds(60)))
                throw new TimeoutException("The stand-in did not start.");
            Host = listening.Task.Result;
        }

        public string Host { get; }

        public string Api => "ws://" + Host + "/ws";

        public string TokenEndpoint => "http://" + Host + "/token";

        /// <summary>
        /// A client connected as the shipped data's single user, with client credentials.
        /// </summary>
        public async Task<APIClient> Connect()
        {
            // Signs in with the same client id, user and secret that the session tests use by
            // default.
            var client = new APIClient(Api, TokenEndpoint, "oems-app", "equities", "alice", clientSecret: "oems-secret");
            await client.Connect();
            return client;
        }

        public async Task Post(string pathAndQuery, string json = "{}")
        {
            // Throws HttpRequestException on any non-success status, which fails the calling test.
            var response = await _http.PostAsync("http://" + Host + pathAndQuery, new StringContent(json, Encoding.UTF8, "application/json"));
            response.EnsureSuccessStatusCode();
        }

        public async Task<JsonObject> Token(params (string Key, string Value)[] form)
        {
            // Posts the pairs as a form body, the way an OAuth token request is sent, and returns
            // the JSON reply as an object.
            var response = await _http.PostAsync(TokenEndpoint, new FormUrlEncodedContent(Array.ConvertAll(form, x => new System.Collections.Generic.KeyValuePair<string, string>(x.Key, x.Value))));
            return JsonNode.Parse(await response.Content.ReadAsStringAsync())!.AsObject();
        }

        /// <summary>
        /// Stops the stand-in as a service manager would, with SIGTERM, so it shuts down in order.
        /// </summary>
        public void Stop()
        {
            // Sends SIGTERM through the shell and waits for kill itself to finish, then gives the
            // server up to 30 s to exit, whereas Process.Kill would end it without an orderly
            // shutdown.
            Process.Start("/bin/sh", new[] { "-c", "kill -TERM " + _process.Id })!.WaitForExit();
            _process.WaitForExit(30000);
        }

        public void Dispose()
        {
            // Kill is only reached when the process is still running, for example when Stop was
            // never called.
            if (!_process.HasExited)
                _process.Kill();
            _process.Dispose();
            _http.Dispose();
        }
    }

    /// <summary>
    /// Keeps what a subscription delivers, for a test to wait on.
    /// </summary>
    public sealed class Updates<T>
    {
        /// <summary>
        /// Guarded by a lock on itself, since Add can run on a different thread from the test that
        /// reads.
        /// </summary>
        private readonly List<T> _items = new List<T>();

        public void Add(T item)
        {
            lock (_items)
                _items.Add(item);
        }

        public List<T> Items
        {
            get
            {
                // Returns a copy taken under the lock, so callers can enumerate it while more
                // updates arrive.
                lock (_items)
                    return _items.ToList();
            }
        }

        /// <summary>
        /// Polls a fresh snapshot every 50 ms for up to 10 s and returns the earliest arrived item
        /// that matches, or throws a TimeoutException.
        /// </summary>
        public async Task<T> WaitFor(Func<T, bool> match)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (DateTime.UtcNow < deadline)
            {
                var found = Items.Where(match).ToList();
                if (found.Count > 0)
                    return found[0];
                await Task.Delay(50);
            }
            throw new TimeoutException("No matching update arrived.");
        }
    }

    /// <summary>
    /// The one stand-in with the shipped data that the tests of a collection share.
    /// </summary>
    public sealed class SharedStandIn : StandIn
    {
        /// <summary>
        /// xUnit needs a parameterless constructor to create the collection fixture, and null keeps
        /// the shipped data unchanged.
        /// </summary>
        public SharedStandIn() : base(null)
        {
        }
    }

    [CollectionDefinition("stand-in")]
    public class StandInCollection : ICollectionFixture<SharedStandIn>
    {
    }
}
