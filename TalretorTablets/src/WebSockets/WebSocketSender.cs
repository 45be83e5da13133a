using Talretor.Tablets.WebServices;
using Talretor.Util;
using Newtonsoft.Json;
using System;
using System.IO;

namespace Talretor.Tablets.WebSockets
{
  public class WebSocketSender
  {
    public JsonSerializer JsonSer { get; set; }

    public WebSocketSender( JsonSerializer jsonSer ) {
      Guard.AgainstNull(jsonSer, "jsonSer");
      this.JsonSer = jsonSer;
    }

    /// <summary>
    /// Sends a command with the content serialized
    /// </summary>
    /// <param name="connection"></param>
    /// <param name="command"></param>
    /// <param name="args"></param>
    public void Send(Connection connection, int command, object args) {
      using (var sw = new StringWriter()) {
        using (var jsonTextWriter = new JsonTextWriter(sw)) {
          this.JsonSer.Serialize(jsonTextWriter, new WebServiceResponseDTO( "0", new WebSocketCommand( command, args) ));
          this.SendString( connection, sw.ToString());
        }
      }
    }

    /// <summary>
    /// Sends a command with an string already serialized
    /// </summary>
    /// <param name="connection"></param>
    /// <param name="command"></param>
    /// <param name="str"></param>
    public void SendCommandString(Connection connection, int command, string str) {
      this.SendString(connection, String.Format("{{\"Status\":\"0\",\"Response\":{{\"C\":{0},\"A\":{1}}}}}", command, str));
    }

    public void SendString( Connection connection, string str) {
      if (connection != null && connection.WsConnection.IsAvailable) {
        connection.Send(str);
      }
    }
  }
}
