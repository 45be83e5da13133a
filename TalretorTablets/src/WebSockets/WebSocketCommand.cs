/*
 * Command envelope serialized with one-letter keys: C for the command number and A for its
 * arguments.
 */
using Talretor.Tablets.Domain;
using Newtonsoft.Json;

namespace Talretor.Tablets.WebSockets
{
    public class WebSocketCommand
    {
        [JsonProperty("C")] public int Command { get; set; }
        [JsonProperty("A")] public object Args { get; set; }

        public WebSocketCommand(int command, object args)
        {
            Command = command;
            Args = args;
        }
    }
}
