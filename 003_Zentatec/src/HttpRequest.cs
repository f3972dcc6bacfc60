using System.Collections.Generic;

namespace Zentatec
{
    public enum HttpMethod
    {
        GET,
        POST,
        PUT,
        PATCH
    }

    /// <summary>
    /// A portal API request: method, path segments under AppConfiguration.ApiUrl, headers, query
    /// parameters and a JSON body.
    /// </summary>
    public class HttpRequest
    {
        public HttpMethod HttpMethod { get; private set; }
        public string[] PathSegments { get; private set; }
        public string Body { get; private set; }
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();
        public List<KeyValuePair<string, string>> QueryParameters { get; } = new List<KeyValuePair<string, string>>();

        public HttpRequest(HttpMethod httpMethod, string[] pathSegments)
        {
            HttpMethod = httpMethod;
            PathSegments = pathSegments;
        }

        public void SetBody(string body)
        {
            Body = body;
        }

        public void AddHeader(string name, string value)
        {
            Headers[name] = value;
        }

        public void AddQueryParameter(string name, string value)
        {
            QueryParameters.Add(new KeyValuePair<string, string>(name, value));
        }
    }
}
