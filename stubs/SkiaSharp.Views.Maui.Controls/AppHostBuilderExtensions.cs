// Stand-in for UseSkiaSharp() of the SkiaSharp.Views.Maui.Controls package, which is not served here.
// The real one registers the platform handlers; this host has no platform, so there is nothing to register.
using Microsoft.Maui.Hosting;

namespace SkiaSharp.Views.Maui.Controls.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseSkiaSharp(this MauiAppBuilder builder)
        {
            return builder;
        }
    }
}
