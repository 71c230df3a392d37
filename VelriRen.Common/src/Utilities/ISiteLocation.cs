/*
 * Declares asynchronous lookups of two site strings by company name.
 */
using System.Threading.Tasks;

namespace VelriRen.Common.Utilities
{
  public interface ISiteLocation
  {
    Task<string> GetFrontendSiteAsync(string companyName);
    Task<string> GetApiSiteAsync(string companyName);
  }
}
