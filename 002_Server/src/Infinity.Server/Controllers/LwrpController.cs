/*
 * Exposes the connections held by LwrpService over HTTP. One action lists every entry of its
 * tcpClients dictionary as text, and another finds one connection by address and port and returns
 * its Last100Messages, either as JSON or as a simple HTML page. The controller keeps no state of
 * its own; everything it reads comes from the injected service.
 */
using Infinity.Server.Services.Lwrp;
using Microsoft.AspNetCore.Mvc;
using System.Text;
using System.Web;

namespace Infinity.Server.Controllers
{
    [Route("/[controller]")]
    [ApiController]
    public class LwrpController : Controller
    {
        private LwrpService _lwrpService;

        public LwrpController(LwrpService lwrpService)
        {
            _lwrpService = lwrpService;
        }

        // GET: /<LwrpController>
        [HttpGet]
        public ActionResult<Shared.Dtos.Intercom> Get()
        {
            // Each entry becomes one string: the address and port joined by a colon, then a space
            // and True or False from Socket.Connected. The dictionary keys are not used.
            var tcpClients = new List<string>();

            // Iterate over each key-value pair in the dictionary
            foreach (var kvp in _lwrpService.tcpClients)
            {
                // kvp.Key gives you the tuple key
                var connection = kvp.Value;

                // Add the connection details to our list
                tcpClients.Add(connection.IPAddress.ToString() + ":" + connection.Port.ToString() + " " + connection.Socket.Connected.ToString());
            }
            return Ok(tcpClients);
        }

        // GET: /<LwrpController>
        [HttpGet("{ipAddress}/{port}")]
        public ActionResult GetLast100Message(string ipAddress, int port)
        {
            // Both query values are lowercased, so format=HTML works the same as format=html. A
            // missing parameter gives an empty string, which falls through to the JSON result at
            // the end.
            var requestedFormat = HttpContext.Request.Query["format"].ToString().ToLower();
            var requestedDirection = HttpContext.Request.Query["direction"].ToString().ToLower();

            var connection = _lwrpService.GetConnection(ipAddress, port);
            if (connection == null)
            {
                return NotFound("Connection not found.");
            }

            if (requestedFormat == "html")
            {
                var sb = new StringBuilder();
                sb.Append("<html><body style=\"font-family:monospace\">");
                // Reverse only flips the order used for display; it does not change the stored
                // collection.
                IEnumerable<string> displayOrder = connection.Last100Messages;
                if (requestedDirection == "reverse")
                {
                    displayOrder = displayOrder.Reverse();
                }
                foreach (var message in displayOrder)
                {
                    // Every message is HTML-encoded first so device text is not rendered as
                    // markup. The prefixed cases below encode only the text after the prefix.
                    var encodedMessage = HttpUtility.HtmlEncode(message);
                    // + override
                    if (message.StartsWith(">>"))
                    {
                        var replacementMessage = HttpUtility.HtmlEncode(message.Substring(2).TrimStart());
                        // For example ">>  LOGIN" becomes a green right-pointing triangle followed
                        // by LOGIN, with the two prefix characters and the leading spaces removed.
                        encodedMessage = "<span><span style=\"color:green\">&#9654;</span> " + replacementMessage + "</span>";
                    }
                    // - override
                    if (message.StartsWith("<<"))
                    {
                        var replacementMessage = HttpUtility.HtmlEncode(message.Substring(2).TrimStart());
                        encodedMessage = "<span><span style=\"color:blue\">&#9664;</span> " + replacementMessage + "</span>";
                    }
                    sb.AppendFormat("<p>{0}</p>", encodedMessage);
                }
                sb.Append("</body></html>");
                return Content(sb.ToString(), "text/html");
            }
            return Ok(connection.Last100Messages);
        }
    }
}
