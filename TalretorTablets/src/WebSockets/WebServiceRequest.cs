/*
 * Declares a request type that carries no members.
 */
using Fleck;
using Talretor.Tablets.Domain;
using Newtonsoft.Json;

namespace Talretor.Tablets.WebSockets
{
    public class WebServiceRequest
    {
    }
}
