/*
 * Holds one task as an identifier paired with a title, nested inside the Dashboard page class.
 */
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using TimeZoneConverter;

namespace Zentatec;

public partial class Dashboard : ContentPage
{
    public class TaskItem
    {
        public string TaskId { get; set; }
        public string TaskTitle { get; set; }
    }
}
