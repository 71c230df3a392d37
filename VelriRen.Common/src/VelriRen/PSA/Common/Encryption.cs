using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace VelriRen.PSA.Common
{
  public class Encryption
  {
    public Encryption()
    {
    }
    /// <summary>
    /// converts a decimal number to a number in a particular base (less than or equal to 16)
    ///  i.e. calling DecimalToBaseN( 255, 16 ) will return the string 'FF'
    /// </summary>
    /// <param name="decimalNumber">the decimal number to convert</param>
    /// <param name="baseN">the base number to convert to</param>
    /// <returns>the converted number</returns>
    private static string DecimalToBaseN(int decimalNumber, int baseN)
    {
      // baseN must also be at least 2: base 1 never ends the loop and base 0 divides by zero. Zero
      // and negative inputs return "".
      if (baseN > 16)
      {
        throw new ApplicationException("DecimalToBaseN only handles up to base 16");
      }

      string value = "";
      while (decimalNumber > 0)
      {
        // Digits are prepended, so the most significant digit ends up first: 5 in base 3 gives
        // "12".
        value = getBaseNDigitFromDecimal(decimalNumber % baseN) + value;
        decimalNumber /= baseN;
      }

      return value.TrimStart(new[] { '0' });
    }
    /// <summary>
    /// converts a number from one base (less than or equal to 16) to a decimal number
    ///  i.e. calling BaseNToDecimal( 'FF', 16 ) will return the integer 255
    /// </summary>
    /// <param name="baseNValue">the number to convert</param>
    /// <param name="baseN">the base the number is in</param>
    /// <returns>the converted number</returns>
    private static int BaseNToDecimal(string baseNValue, int baseN)
    {
      if (baseN > 16)
      {
        throw new ApplicationException("BaseNToDecimal only handles up to base 16");
      }

      int value = 0;
      int baseCounter = 1;
      // Walks right to left and grows the place value each step: "FF" in base 16 is 15*1 + 15*16 =
      // 255. Digits are not checked against baseN, and letters must be upper case.
      for (int i = baseNValue.Length - 1; i >= 0; i--)
      {
        int digit = getDecimalDigitFromBaseN(baseNValue[i].ToString());
        value += digit * baseCounter;
        baseCounter *= baseN;
      }
      // this could be considered an error if value < 0, but at this time just have it return whatever it can convert
      return value;
    }

    /// <summary>
    /// converts a decimal 0-15 into its upper-cased equivalent character
    ///  getBaseNDigitFromDecimal( 13 ) will return the string 'D'
    /// </summary>
    /// <param name="decimalDigit">the decimalDigit to convert</param>
    /// <returns>the equivalent character value</returns>
    private static string getBaseNDigitFromDecimal(int decimalDigit)
    {
      if (decimalDigit < 10)
      {
        return decimalDigit.ToString();
      }
      else
      {
        string[] letter = new[] { "A", "B", "C", "D", "E", "F" };
        // Valid for 0 to 15 only: 10 maps to "A" and 15 to "F".
        return letter[decimalDigit % 10];
      }
    }
    /// <summary>
    /// converts a character representing 0-F to its equivalent int
    ///  getDecimalDigitFromBaseN( 'F' ) will return the int 15
    /// </summary>
    /// <param name="baseNDigit">the character to convert to an int</param>
    /// <returns>the equivalent int</returns>
    private static int getDecimalDigitFromBaseN(string baseNDigit)
    {
      if (Char.IsNumber(baseNDigit, 0))
      {
        return GetInt(baseNDigit);
      }
      int decimalVal = "ABCDEF".IndexOf(baseNDigit);
      if (decimalVal < 0)
      {
        throw new ApplicationException("Error converting " + baseNDigit + " to a decimal digit");
      }
      return (decimalVal + 10);
    }
    private static int GetIntOrDefaultValue(object obj, int defaultValue)
    {
      // Null, DBNull, non-convertible values and strings that fail to parse all give defaultValue.
      // OverflowException is not caught.
      if (obj != null && obj != DBNull.Value && obj is IConvertible)
      {
        try
        {
          return Convert.ToInt32(obj);
        }
        catch (InvalidCastException)
        {
          return defaultValue;
        }
        catch (FormatException)
        {
          return defaultValue;
        }
      }
      return defaultValue;
    }
    private static int GetInt(object obj)
    {
      return GetIntOrDefaultValue(obj, 0);
    }
    public static string RijndaelDecryptString(string encText, string key)
    {
      // Expects three decimal digits per byte, the format the encrypt method writes. Characters
      // after the last full triple are ignored.
      var btArray = new byte[encText.Length / 3];
      for (var nIndex = 0; nIndex < (encText.Length / 3); ++nIndex)
      {
        btArray[nIndex] = byte.Parse(encText.Substring(nIndex * 3, 3));
      }
      // Key and IV are taken as UTF-16 bytes, two per character, so the key length must give a key
      // size the algorithm accepts.
      var bytesKey = Encoding.Unicode.GetBytes(key);
      var iv = Encoding.Unicode.GetBytes("1234567890123456");
      var rj = SymmetricAlgorithm.Create();
      // Cuts or pads the IV to one block. The encrypt method derives it the same way, and both
      // sides must match.
      Array.Resize(ref iv, rj.BlockSize / 8);
      var mStream = new MemoryStream();
      var cryptoStream = new CryptoStream(mStream, rj.CreateDecryptor(bytesKey, iv), CryptoStreamMode.Write);
      cryptoStream.Write(btArray, 0, btArray.Length);
      cryptoStream.FlushFinalBlock();
      cryptoStream.Flush();
      cryptoStream.Close();
      var bytes = mStream.ToArray();
      return Encoding.Unicode.GetString(bytes);
    }

    public static async System.Threading.Tasks.Task<string> RijndaelEncryptStringAsync(string plainText, string key)
    {
      var bytesToEncode = Encoding.Unicode.GetBytes(plainText);
      var bytesKey = Encoding.Unicode.GetBytes(key);
      var bytesIv = Encoding.Unicode.GetBytes("1234567890123456");
      var symmetricAlgorithm = SymmetricAlgorithm.Create();
      Array.Resize(ref bytesIv, symmetricAlgorithm.BlockSize / 8);
      var memoryStream = new MemoryStream();

      var cryptoStream = new CryptoStream(memoryStream,
                                          symmetricAlgorithm.CreateEncryptor(bytesKey,
                                                                             bytesIv),
                                          CryptoStreamMode.Write);
      await cryptoStream.WriteAsync(bytesToEncode, 0, bytesToEncode.Length);
      cryptoStream.FlushFinalBlock();
      await cryptoStream.FlushAsync();
      cryptoStream.Close();
      var byteArray = memoryStream.ToArray();
      var strText = new StringBuilder(byteArray.Length);
      foreach (var b in byteArray)
      {
        // Each cipher byte becomes three digits, e.g. 7 as "007" and 255 as "255".
        strText.Append(b.ToString("000"));
      }
      return strText.ToString();
    }

    public static string Decrypt(string datum, string key)
    {
      // A key equal to "" goes to the one-argument overload instead.
      if (key == "")
      {
        return Decrypt(datum);
      }
      return DoEncryption(datum, "d", key);
    }
    /// <summary>
    /// This method was added for an emergency issue, need the below method now
    /// but if we get a new key, then must pass a key.
    /// </summary>
    /// <param name="datum"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public static string Encrypt(string datum, string key)
    {
      if (key == "")
      {
        return Encrypt(datum);
      }
      return DoEncryption(datum, "e", key);
    }
    /// <summary>
    /// created for decrypting the boards password, decrypting the fo version has
    /// a key of what to send us.
    /// </summary>
    /// <param name="datum"></param>
    /// <returns></returns>
    public static string Decrypt(string datum)
    {
      return DoEncryption(datum, "d", "ENCRYPTION_KEY_PLACEHOLDER");
    }
    /// <summary>
    /// created for encrypting the account password to store in the database.
    /// </summary>
    /// <param name="datum"></param>
    /// <returns></returns>
    public static string Encrypt(string datum)
    {
      return DoEncryption(datum, "e", "ENCRYPTION_KEY_PLACEHOLDER");
    }
    public static int DecryptFOLicense(string datum, string key)
    {
      string data = DoEncryption(datum, "d", key);
      // Maps the letter digits back to base 3 before dividing out the 1977 factor.
      data = data.Replace("a", "0").Replace("s", "1").Replace("d", "2");
      return BaseNToDecimal(data, 3) / 1977;
    }
    public static string EncryptFOLicense(int datum, string key)
    {
      // For example, 1 becomes 1977, which is "2201020" in base 3 and then "ddasada". datum must
      // be at most 1,086,233 so that datum * 1977 fits in an int. An input of 0 or below yields
      // "", which decrypts back to 0.
      string data = DecimalToBaseN(datum * 1977, 3);
      data = data.Replace("0", "a").Replace("1", "s").Replace("2", "d");
      return DoEncryption(data, "e", key);
    }
    private static string DoEncryption(string datum, string mode, string key)
    {
      // Null or empty input is returned unchanged.
      if (String.IsNullOrEmpty(datum))
      {
        return datum;
      }
      Encoding e1252 = Encoding.GetEncoding(1252);
      byte[] bdatum = e1252.GetBytes(datum);
      byte[] bkey = e1252.GetBytes(key);
      byte[] bbuffer = new byte[bdatum.Length];
      byte[] bresult = new byte[bdatum.Length];
      int nIndex = 0;
      int i;
      // Repeats the key cyclically to the data length: key "ab" over five bytes gives "ababa". The
      // key must have at least one character.
      for (i = 0; i <= (bdatum.Length - 1); i++)
      {
        bbuffer[i] = bkey[nIndex];
        if ((nIndex + 1) < bkey.Length)
        {
          nIndex += 1;
        }
        else
        {
          nIndex = 0;
        }
      }
      if (mode == "e")
      {
        nIndex = 0;
        for (i = 0; i <= (bdatum.Length - 1); i++)
        {
          // Zero bytes are skipped and not written, so bresult ends with one zero byte per skipped
          // byte.
          if (bdatum[i] != 0)
          {
            // Wraps modulo 255: 200 + 100 gives 45, and the decrypt branch turns 45 back into 45 +
            // 255 - 100 = 200.
            bresult[nIndex] = (byte) ((bdatum[i] + bbuffer[i]) % 255);
            nIndex += 1;
          }
        }
      }
      else
      {
        // Any mode other than "e" decrypts.
        nIndex = 0;
        for (i = 0; i <= (bdatum.Length - 1); i++)
        {
          if (bdatum[i] != 0)
          {
            if (bdatum[i] < bbuffer[i])
            {
              bresult[nIndex] = (byte) (bdatum[i] + 255 - bbuffer[i]);
            }
            else
            {
              bresult[nIndex] = (byte) (bdatum[i] - bbuffer[i]);
            }
            nIndex += 1;
          }
        }
      }
      return new string(e1252.GetChars(bresult));
    }
  }
}
