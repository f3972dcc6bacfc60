using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Zentatec
{
    /// <summary>
    /// Sends an HttpRequest to the portal API and maps the answer to a Response: a 2xx answer is
    /// returned whole in Data with an empty Message; any other answer is an error whose Message is
    /// the JSON envelope text (the body's own envelope, else one built from the HTTP status).
    /// A server that cannot be reached throws HttpRequestException.
    /// </summary>
    public static class HttpAdapter
    {
        private static readonly HttpClient client = new HttpClient();

        public static async Task<Response> RequestAsync(HttpRequest request)
        {
            string url = AppConfiguration.ApiUrl.TrimEnd('/') + "/" + string.Join("/", request.PathSegments);
            if (request.QueryParameters.Count > 0)
            {
                url += "?" + string.Join("&", request.QueryParameters.Select(p =>
                    Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
            }

            using var message = new HttpRequestMessage(new System.Net.Http.HttpMethod(request.HttpMethod.ToString()), url);
            foreach (var header in request.Headers)
            {
                message.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            if (request.Body != null)
            {
                message.Content = new StringContent(request.Body, Encoding.UTF8, "application/json");
            }

            using HttpResponseMessage httpResponse = await client.SendAsync(message);
            string body = await httpResponse.Content.ReadAsStringAsync();

            if (httpResponse.IsSuccessStatusCode)
            {
                return new Response(false, StatusCode.SUCCESS, "", ParseOrDefault(body));
            }

            JsonElement envelope = ParseOrDefault(body);
            if (!IsEnvelope(envelope))
            {
                body = JsonSerializer.Serialize(new
                {
                    error = true,
                    status = (int)httpResponse.StatusCode,
                    message = $"HTTP Error: {httpResponse.StatusCode}, Reason: {httpResponse.ReasonPhrase}",
                    data = (object)null
                });
                envelope = ParseOrDefault(body);
            }
            return new Response(true, (StatusCode)envelope.GetProperty("status").GetInt32(), body, envelope);
        }

        private static JsonElement ParseOrDefault(string body)
        {
            try
            {
                return JsonSerializer.Deserialize<JsonElement>(body);
            }
            catch (JsonException)
            {
                return new JsonElement();
            }
        }

        private static bool IsEnvelope(JsonElement body)
        {
            return body.ValueKind == JsonValueKind.Object
                && body.TryGetProperty("error", out _)
                && body.TryGetProperty("status", out JsonElement status) && status.ValueKind == JsonValueKind.Number
                && body.TryGetProperty("message", out _)
                && body.TryGetProperty("data", out _);
        }
    }
}
