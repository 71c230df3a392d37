/*
 * Plain data classes serialized with Newtonsoft.Json. HtmlAuthenticationForm parses the page's
 * eventData input into AuthenticationResponse. Log wraps one Event, which may hold an Error, and
 * ToJson writes it with default settings and the property names as declared.
 */
using System;
using Newtonsoft.Json;

namespace VelriRen.PSA.Common
{
    public class AuthenticationResponse
    {
        public string type { get; set; }
        public string authParams { get; set; }
    }

    public class Log
    {
        public Event Event { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    public class Event
    {
        public DateTime Date { get; set; }
        public Error Error { get; set; }
        public string Message { get; set; }
        public string Type { get; set; }
    }

    public class Error
    {
        public string Message { get; set; }
        public string Type { get; set; }
        public string StackTrace { get; set; }
    }
}
