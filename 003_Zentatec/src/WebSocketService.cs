using SocketIOClient;

namespace Zentatec
{
    /// <summary>
    /// The socket.io connection to the portal (the host of AppConfiguration.ApiUrl), over which the
    /// app reports the user's online status.
    /// </summary>
    public class WebSocketService
    {
        private SocketIO socket;

        public async Task SendUserStatus(string status)
        {
            if (socket == null)
            {
                socket = new SocketIO(new Uri(new Uri(AppConfiguration.ApiUrl), "/"));
            }
            if (!socket.Connected)
            {
                await socket.ConnectAsync();
            }
            string userId = StateStorage.GetCurrentState<string>("USER_ID");
            await socket.EmitAsync("userStatus", new object[] { new { userId, status } });
        }
    }
}
