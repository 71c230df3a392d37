using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace VelriRen.Common.Utilities
{
  /*
   * The following methods were created for the API Key project.
   * For the API Key key the client is NOT going to allow the system to generate
   * random values. 
   */
  public static class MemberApiKeyUtil
  {
    /// <summary>
    /// Each character is drawn independently from 62 letters and digits. The output depends on the
    /// Random the caller supplies. Length 0 gives an empty string, and a negative length throws.
    /// </summary>
    public static string GenerateKey(Random random,
                                      int length = 16)
    {
      return new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789",
                                          length)
                          .Select(c => c[random.Next(c.Length)])
                          .ToArray());
    }
    public static string Compute256ManagedHash(string privateKey, string salt)
    {
      using (var sha = new SHA256Managed())
      {
        // The salt is appended after the key before UTF-8 encoding, so swapping them changes the
        // hash.
        var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(privateKey + salt));

        var stringifiedHash = new StringBuilder(256); // this needs to be large enough to handle a SHA256
        foreach (var b in hash)
        {
          // "X2" keeps leading zeros (0x0A becomes "0A"), so the result is always 64 uppercase hex
          // characters.
          stringifiedHash.Append(string.Format("{0:X2}", b));
        }
        return stringifiedHash.ToString();
      }
    }
  }
}
