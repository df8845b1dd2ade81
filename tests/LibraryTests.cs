/*
 * Tests the library parts that need no database: the JSON configuration file, how passwords are
 * stored, the handler runner's dependency order and cycle check, and the tracker of active
 * handlers. The runner is given Recorder for every type, so each run only records which type it
 * was.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Fennotor.WorkPlan.WebSync.Configuration;
using Fennotor.WorkPlan.WebSync.Configuration.Extensions;
using Fennotor.WorkPlan.WebSync.Configuration.Utils;
using Xunit;

namespace Fennotor.WorkPlan.WebSync.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void SavedConfigurationLoadsBackFromCamelCasedJson()
        {
            string file = Path.GetTempFileName();
            var source = new JsonFileConfigurationSource(file);
            source.Save(new Configuration.Configuration { ApiUrl = "http://web/", ClientNo = 3, IgnoreInvalidServerCertificate = true });
            // The saved file holds camelCased JSON with a space after each colon.
            Assert.Contains("\"apiUrl\": \"http://web/\"", File.ReadAllText(file));

            var config = new ConfigurationManager(source).Config;
            Assert.Equal(("http://web/", 3, true), (config.ApiUrl, config.ClientNo, config.IgnoreInvalidServerCertificate));
        }

        [Fact]
        public void PasswordsAreStoredAsAes256AndReadBack()
        {
            var config = new Configuration.Configuration();
            // The colon inside the password checks that the stored form keeps it intact.
            config.SetPassword("se:cret");
            Assert.StartsWith("aes256:", config.Password);
            Assert.Equal("se:cret", config.GetPassword());
        }

        [Fact]
        public void StoredPasswordsArePlainUnprefixedOrRefused()
        {
            // Only the first colon ends the prefix, so "plain:a:b" yields "a:b". A value without a
            // colon comes back unchanged, and any other prefix throws with its name in the
            // message.
            Assert.Equal("a:b", PasswordUtils.DecryptPassword("plain:a:b"));
            Assert.Equal("secret", PasswordUtils.DecryptPassword("secret"));
            Assert.Equal("Unsupported password type: rsa.", Assert.Throws<Exception>(() => PasswordUtils.DecryptPassword("rsa:x")).Message);
        }

        [Fact]
        public void AMissingConfigurationFileIsNamed()
        {
            string file = Path.Combine(Path.GetTempPath(), "missing-config.json");
            var error = Assert.Throws<Exception>(() => new JsonFileConfigurationSource(file).Load());
            // The message carries the full path that was asked for.
            Assert.Equal($"Configuration file '{file}' not found. Create one and try again.", error.Message);
        }

        [Fact]
        public async Task HandlersRunAfterTheHandlersTheyDependOn()
        {
            var order = new List<Type>();
            // Every type gets a Recorder that appends the type to order. The lock keeps the list
            // whole if the runner calls handlers on several threads at once.
            await new SyncHandlerAsyncRunner(type => new Recorder(() => { lock (order) { order.Add(type); } }), new SyncStatusTracker())
                .RunHandlers(SyncManager.SupportedSyncHandlerTypes);

            // Nine recorded runs are expected for the supported handlers.
            Assert.Equal(9, order.Count);
            foreach (Type handler in order)
            {
                foreach (DependsOnAttribute dependency in handler.GetCustomAttributes(typeof(DependsOnAttribute), false))
                {
                    // Each handler must come after every type named in its DependsOn attributes.
                    // The handler's name labels a failure.
                    Assert.True(order.IndexOf(dependency.DependsOnType) < order.IndexOf(handler), handler.Name);
                }
            }
        }

        [Fact]
        public async Task ACircularDependencyIsRefused()
        {
            var runner = new SyncHandlerAsyncRunner(type => new Recorder(() => { }), new SyncStatusTracker());
            // Only CircularA is passed, so the cycle is found only by following its DependsOn to
            // CircularB and back again.
            var error = await Assert.ThrowsAsync<Exception>(() => runner.RunHandlers(new[] { typeof(CircularA) }));
            Assert.Equal("Circular dependency detected on CircularA!", error.Message);
        }

        [Fact]
        public void AHandlerIsActiveUntilItsReporterIsDisposed()
        {
            var tracker = new SyncStatusTracker();
            // StartHandler returns a reporter, and disposing it removes the name from the active
            // list.
            using (tracker.StartHandler("Orders"))
            {
                Assert.Equal(new[] { "Orders" }, tracker.GetActiveHandlerNames());
            }
            Assert.Empty(tracker.GetActiveHandlerNames());
        }

        /// <summary>
        /// Sync ignores the reporter and calls the action given at construction.
        /// </summary>
        class Recorder : ISyncHandler
        {
            readonly Action sync;

            public Recorder(Action sync)
            {
                this.sync = sync;
            }

            public void Sync(ISyncHandlerStatusReporter statusReporter)
            {
                sync();
            }
        }

        /// <summary>
        /// CircularA and CircularB name each other in DependsOn, forming a cycle of two. Neither
        /// implements ISyncHandler.
        /// </summary>
        [DependsOn(typeof(CircularB))]
        class CircularA
        {
        }

        [DependsOn(typeof(CircularA))]
        class CircularB
        {
        }
    }
}
