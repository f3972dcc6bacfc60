/*
 * Reads the stored user session under one fixed key, either directly or, in the async variant,
 * after a fixed 100 ms delay.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;

namespace Zentatec.Utilities;

public static class UserSessionManager
{
    public static UserSession GetCurrentUserSession()
    {
        return StateStorage.GetCurrentState<UserSession>("USER_SESSION");
    }

    public static async Task<UserSession> GetCurrentUserSessionAsync()
    {
        await Task.Delay(100);
        return StateStorage.GetCurrentState<UserSession>("USER_SESSION");
    }
}
