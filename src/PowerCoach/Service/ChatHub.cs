/*
 * Relays a chat message through SignalR to both the sender's and receiver's connections, and drops
 * it when either user identifier is missing.
 */
using Microsoft.AspNetCore.SignalR;
using System.Threading.Tasks;

namespace PowerCoach.Service
{
    public class ChatHub : Hub
    {
        public async Task SendMessage(string receiverId, string message)
        {
            var senderId = Context.UserIdentifier; // ID aktuálně přihlášeného uživatele

            if (string.IsNullOrEmpty(senderId) || string.IsNullOrEmpty(receiverId))
                return;

            await Clients.Users(senderId, receiverId).SendAsync("ReceiveMessage", senderId, message);
        }
    }
}
