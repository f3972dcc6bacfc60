/*
 * Holds the outcome of an operation as an error flag, a status code, a message and an optional
 * JSON payload; only the message can change after construction.
 */
using System.Text.Json;

namespace Zentatec
{
    public class Response
    {
        public bool Error { get; private set; }
        public StatusCode StatusCode { get; private set; }
        public string Message { get; set; }
        public JsonElement Data { get; private set; }
        public bool Flagvalue { get; private set; }

        public Response(bool hasError, StatusCode statusCode, string message, JsonElement data)
        {
            this.Error = hasError;
            this.StatusCode = statusCode;
            this.Message = message;
            this.Data = data;
        }

        /// <summary>
        /// Without a payload, Data is a default JsonElement whose ValueKind is Undefined, so
        /// readers should check ValueKind before reading values from it.
        /// </summary>
        public Response(bool hasError, StatusCode statusCode, string message) : this(hasError, statusCode, message, new JsonElement())
        {

        }

        public bool IsError()
        {
            return this.Error;
        }

        public JsonElement getData()
        {
            return this.Data;
        }
    }
}
