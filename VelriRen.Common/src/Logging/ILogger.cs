/*
 * Declares logging at Info, Warn and Error levels. Every overload takes code and company strings,
 * and most also take a format message with params arguments. Some add an Exception or a string
 * metadata dictionary.
 */
using System;
using System.Collections.Generic;

namespace VelriRen.Common.Logging
{
  public interface ILogger
  {
    void Info(string code, string company, Exception ex, string formatMsg, params object[] args);
    /// <summary>
    /// A Dictionary passed right after formatMsg binds to metaData here rather than becoming a
    /// format argument.
    /// </summary>
    void Info(string code, string company, string formatMsg, Dictionary<string, string> metaData, params object[] args);
    void Info(string code, string company, string formatMsg, params object[] args);
    void Warn(string code, string company, Exception ex, string formatMsg, params object[] args);
    void Warn(string code, string company, string formatMsg, Dictionary<string, string> metaData, params object[] args);
    void Warn(string code, string company, string formatMsg, params object[] args);
    void Error(string code, string company, Exception ex, string formatMsg, params object[] args);
    void Error(string code, string company, string formatMsg, params object[] args);
    void Error(string code, string company, string formatMsg, Dictionary<string, string> metaData, params object[] args);
    void Error(string code, string company, Exception ex);
  }
}
