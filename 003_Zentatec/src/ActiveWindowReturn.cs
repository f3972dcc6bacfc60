/*
 * Defines a response shape holding an error flag, numeric status, message, and a data object with
 * one job id string.
 */
namespace Zentatec
{
    class ActiveWindowReturn
    {
        public bool error { get; set; }
        public int status { get; set; } 
        public string message { get; set; } 
        public AcriveWindowJobId data { get; set; }
    }

    public class AcriveWindowJobId
    {
        public string jobId { get; set; }
    }
}
