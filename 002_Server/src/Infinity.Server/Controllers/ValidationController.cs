/*
 * Answers whether an intercom with the given name already exists, comparing names
 * case-insensitively so "Lobby" matches "lobby"; a blank name gets 400.
 */
using Infinity.Server.Services;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Mvc;

namespace Infinity.Server.Controllers;

[ApiController]
[Route("api/[controller]")]
public class ValidationController(DataService dataService) : ControllerBase
{
    [HttpGet("IntercomNameExists")]
    public ActionResult<bool> IntercomNameExists([FromQuery] string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return BadRequest("Name parameter is required.");
        }

        var exists = dataService.Data.Intercoms.Any(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
        return Ok(exists);
    }
}
