using Microsoft.Maui.Controls;
using System.Net.Http;
using Microsoft.Maui.Controls.Internals;
using System.Net.Http.Headers;
using Microsoft.Maui.Graphics;
using Newtonsoft.Json;
using Microsoft.Maui.Layouts;
using System.IO.Pipes;
using System.Text.Json;
using Microsoft.Maui.Storage;

namespace Zentatec;

public partial class Dashboard : ContentPage
{
}
