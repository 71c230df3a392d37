/*
 * Tests VelriRen.Common.Lazy across threads, LoginVersionInfo's version strings, and
 * SiteLocationProvider, which asks an is-cloud function, picks the cloud or the on-premise
 * ISiteLocation, and keeps its answers in the ICache it is given.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VelriRen.Common;
using VelriRen.Common.Caching;
using VelriRen.Common.Utilities;
using Xunit;

namespace VelriRen.Tests.Common
{
    public class ValuesTests
    {
        [Fact]
        public void LazyMakesItsValueOnceAcrossThreads()
        {
            var made = 0;
            // Named in full to tell it apart from System.Lazy.
            var lazy = new VelriRen.Common.Lazy<string>(() =>
            {
                Interlocked.Increment(ref made);
                Thread.Sleep(50);
                return "value";
            });
            Assert.False(lazy.IsValueCreated);

            // Eight parallel readers overlap during the 50 ms sleep, yet the factory runs only
            // once.
            Parallel.For(0, 8, i => Assert.Equal("value", lazy.Value));

            Assert.Equal(1, made);
            Assert.True(lazy.IsValueCreated);
            Assert.Equal("value", lazy.ToString());
            // Without a factory a value is still made.
            Assert.NotNull(new VelriRen.Common.Lazy<List<int>>().Value);
            // A null factory throws at construction, not on first read.
            Assert.Throws<ArgumentNullException>(() => new VelriRen.Common.Lazy<string>(null));
        }

        [Fact]
        public void LoginVersionInfoOfThe2015Scheme()
        {
            Assert.Equal("15.4", LoginVersionInfo.VersionNumber);
            Assert.Equal("15.4.0.0", LoginVersionInfo.AssemblyVersionNumber);
            Assert.Equal("2015.4", LoginVersionInfo.ReleaseVersionNumber);
            Assert.Equal("15.04.00.00", LoginVersionInfo.AssemblyVersionNumberLoginFile);
            Assert.Equal("2015", LoginVersionInfo.CopyrightYear);
            Assert.Equal("2016.2", LoginVersionInfo.GetReleaseVersionFromAssembly("16.2.0.102"));
            Assert.Equal("2015.4", LoginVersionInfo.GetReleaseVersionFromAssembly("17"));
        }

        /// <summary>
        /// A cache as the caller of SiteLocationProvider hands it in.
        /// </summary>
        private class DictionaryCache : ICache
        {
            /// <summary>
            /// Get throws on a missing key, and validFor is ignored, so nothing ever expires.
            /// </summary>
            private readonly Dictionary<string, object> items = new Dictionary<string, object>();

            public T Get<T>(string key) => (T)items[key];
            public ValueTask<T> GetAsync<T>(string key) => new ValueTask<T>(Get<T>(key));
            public bool TryGet<T>(string key, out T item)
            {
                object value;
                var exists = items.TryGetValue(key, out value);
                item = exists ? (T)value : default(T);
                return exists;
            }
            public ValueTask<(bool exists, T item)> TryGetAsync<T>(string key)
            {
                T item;
                var exists = TryGet(key, out item);
                return new ValueTask<(bool exists, T item)>((exists, item));
            }
            public void Set<T>(string key, T obj) => items[key] = obj;
            public void Set<T>(string key, T obj, TimeSpan validFor) => Set(key, obj);
            public ValueTask SetAsync<T>(string key, T obj) => SetAsync(key, obj, TimeSpan.Zero);
            public ValueTask SetAsync<T>(string key, T obj, TimeSpan validFor)
            {
                Set(key, obj);
                return default(ValueTask);
            }
        }

        private class Location : ISiteLocation
        {
            private readonly string name;
            public int Calls;

            public Location(string name) => this.name = name;

            public Task<string> GetFrontendSiteAsync(string companyName)
            {
                // Both methods add to Calls, so the test can count location lookups of either
                // kind.
                Calls++;
                return Task.FromResult($"https://{name}.example.com/{companyName}");
            }

            public Task<string> GetApiSiteAsync(string companyName)
            {
                Calls++;
                return Task.FromResult($"https://api.{name}.example.com/{companyName}");
            }
        }

        [Theory]
        [InlineData(true, "cloud")]
        [InlineData(false, "premise")]
        public async Task SiteLocationComesFromTheCloudOrOnPremiseProviderThenFromTheCache(bool isCloud, string expected)
        {
            var cloud = new Location("cloud");
            var onPremise = new Location("premise");
            var isCloudCalls = 0;
            // Tracing the calls: "acme" asks the is-cloud function once, then makes one front-end
            // lookup and one API lookup; for "other" both answers come from the cache and still
            // name acme, so the cached values are not keyed by company.
            var provider = new SiteLocationProvider(cloud, onPremise, new DictionaryCache(), company =>
            {
                isCloudCalls++;
                return Task.FromResult(isCloud);
            });

            Assert.Equal($"https://{expected}.example.com/acme", await provider.GetFrontendSiteAsync("acme"));
            Assert.Equal($"https://api.{expected}.example.com/acme", await provider.GetApiSiteAsync("acme"));
            Assert.Equal($"https://{expected}.example.com/acme", await provider.GetFrontendSiteAsync("other"));
            Assert.Equal($"https://api.{expected}.example.com/acme", await provider.GetApiSiteAsync("other"));

            Assert.Equal(1, isCloudCalls);
            Assert.Equal(2, cloud.Calls + onPremise.Calls);
        }
    }
}
