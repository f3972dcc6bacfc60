/*
 * Both static methods have empty bodies, so calling them has no effect.
 */
using Microsoft.Maui.Controls;

namespace Zentatec;

public static class InactivityHandler
{
    public static void StartMonitoring()
    {
    }

    public static void ResetTimer()
    {
    }
}
