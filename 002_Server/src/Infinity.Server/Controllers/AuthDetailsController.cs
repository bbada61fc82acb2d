/*
 * Returns the access token cookie set by the login callback, but only when a Secrets:Login value
 * is configured; otherwise the response is 400. The configured value itself is only tested for
 * presence.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Infinity.Server.Services;
using Infinity.Server.Services.Environment;

namespace Infinity.Server.Controllers;

[Route("api/[controller]")]
[ApiController]
public class AuthDetailsController : ControllerBase
{
    [HttpGet]
    public IActionResult GetAuthDetails(IConfiguration configuration)
    {
        var token = Request.Cookies["Infinity.Dashboard.jwtToken"];
        var value = configuration.GetValue<string?>("Secrets:Login");

        if (value != null)
        {
            return Ok(token);
        }

        return BadRequest();
    }
}
