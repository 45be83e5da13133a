/*
 * Response shape with a command name, numeric command code and status.
 */
namespace Talretor.Tablets.WebSockets
{
    public class WebSocketResponseDTO
    {
        public string Command { get; private set; }
        public int C { get; private set; }
        public int Status { get; private set; }
    }
}
