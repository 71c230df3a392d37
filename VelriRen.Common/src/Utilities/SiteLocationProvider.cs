/*
 * Picks the frontend or API site address from a cloud or an on-premise ISiteLocation, depending on
 * isCloudFunction. It keeps both that choice and each address in the shared ICache for five
 * minutes. Each public method reads its own cache key first. Only on a miss does it ask the cloud
 * check, which has its own cached key, and then the chosen provider.
 */
using VelriRen.Common.Caching;
using System;
using System.Threading.Tasks;

namespace VelriRen.Common.Utilities
{
  public class SiteLocationProvider : ISiteLocation
  {
    readonly ISiteLocation cloudProvider;
    readonly ISiteLocation onPremiseProvider;
    readonly ICache cache;
    readonly Func<string, Task<bool>> isCloudFunction;

    public SiteLocationProvider(ISiteLocation cloudProvider,
                                ISiteLocation onPremiseProvider,
                                ICache cache,
                                Func<string, Task<bool>> isCloudFunction)
    {
      this.cloudProvider = cloudProvider;
      this.onPremiseProvider = onPremiseProvider;
      this.cache = cache;
      this.isCloudFunction = isCloudFunction;
    }

    async Task<bool> isCloudServerAsync(string companyName)
    {
      // The cache keys don't include companyName, so for five minutes every company name gets the
      // first result stored.
      var (success, isCloud) = await cache.TryGetAsync<bool>("/is_cloud_server_key");

      if (success)
      {
        return isCloud;
      }

      isCloud = await isCloudFunction(companyName);

      await cache.SetAsync("/is_cloud_server_key", isCloud, TimeSpan.FromMinutes(5));

      return isCloud;
    }

    public async Task<string> GetFrontendSiteAsync(string companyName)
    {
      var (success, site) = await cache.TryGetAsync<string>("/site_location/frontend");

      if (success)
      {
        return site;
      }

      if (await isCloudServerAsync(companyName))
      {
        site = await cloudProvider.GetFrontendSiteAsync(companyName);
      }
      else
      {
        site = await onPremiseProvider.GetFrontendSiteAsync(companyName);
      }

      // Frontend and API addresses use separate keys, so one method can miss the cache while the
      // other hits it and still reuses the cached cloud check.
      await cache.SetAsync("/site_location/frontend", site, TimeSpan.FromMinutes(5));

      return site;
    }

    public async Task<string> GetApiSiteAsync(string companyName)
    {
      var (success, site) = await cache.TryGetAsync<string>("/site_location/api");

      if (success)
      {
        return site;
      }

      if (await isCloudServerAsync(companyName))
      {
        site = await cloudProvider.GetApiSiteAsync(companyName);
      }
      else
      {
        site = await onPremiseProvider.GetApiSiteAsync(companyName);
      }

      await cache.SetAsync("/site_location/api", site, TimeSpan.FromMinutes(5));

      return site;
    }
  }
}
