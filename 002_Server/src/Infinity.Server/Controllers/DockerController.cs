/*
 * Forwards Docker management requests to DockerService: host listing, host info and container CPU
 * figures by host id, container start, stop, delete and running checks by container id, and image
 * lists. The controller adds only input checks and maps the service's null, empty or false results
 * onto HTTP error codes. It keeps no state beyond the two injected services.
 */
using Docker.DotNet.Models;
using Infinity.Server.Services;
using Infinity.Server.Services.Docker;
using Microsoft.AspNetCore.Mvc;

namespace Infinity.Server.Controllers;

/// <summary>
/// Without ApiController, a missing query value binds as null instead of producing an automatic
/// 400; the explicit id checks below handle that case.
/// </summary>
[Route("api/[controller]")]
public class DockerController : ControllerBase
{
    private DockerService dockerService;
    private DataService dataService;

    public DockerController(DockerService dockerService, DataService dataService)
    {
        this.dockerService = dockerService;
        this.dataService = dataService;
    }

    [HttpGet("GetHosts")]
    public IActionResult GetHosts()
    {
        // Reads the Docker servers straight from the shared data model.
        return Ok(dataService.Data.DockerServers);
    }

    [HttpGet("GetContainerCpuInfo")]
    public async Task<IActionResult> GetContainerCpuInfo([FromQuery] string hostId)
    {
        if (string.IsNullOrEmpty(hostId))
        {
            // An empty host id gives a validation problem response whose detail is that empty
            // value.
            return ValidationProblem(hostId);
        }

        var response = await dockerService.GetContainerCpuInfo(hostId);
        // A null result from the service becomes 404.
        if (response == null)
            return NotFound();

        return Ok(response);
    }

    [HttpGet("GetInfo")]
    public async Task<IActionResult> GetHostDetails([FromQuery] string hostId)
    {
        if (string.IsNullOrEmpty(hostId))
        {
            return ValidationProblem(hostId);
        }

        var response = await dockerService.GetDockerInfo(hostId);
        if (response == null)
            return NotFound();

        return Ok(response);
    }

    [HttpGet("GetContainerDtos")]
    public async Task<IActionResult> GetContainerDtos()
    {
        var response = await dockerService.GetContainerDtos();
        // Null and empty lists both become 404, so an empty list is never returned to the client.
        if (response == null || response.Count == 0)
            return NotFound();

        return Ok(response);
    }

    [HttpDelete("DeleteContainer")]
    public async Task<IActionResult> DeleteContainer([FromQuery] string containerId)
    {
        if (string.IsNullOrEmpty(containerId))
        {
            return BadRequest("Container ID cannot be null or empty.");
        }

        var success = await dockerService.DeleteContainer(containerId);

        if (success)
            return Ok();

        // A false result is reported as 404 whether the container was missing or deletion failed;
        // the boolean from the service does not say which.
        return NotFound($"Container with ID {containerId} not found or could not be deleted.");
    }

    [HttpGet("IsContainerStarted")]
    public async Task<IActionResult> IsContainerStarted([FromQuery] string containerId)
    {
        if (string.IsNullOrEmpty(containerId))
        {
            return BadRequest("Container ID cannot be null or empty.");
        }

        var isRunning = await dockerService.IsContainerRunning(containerId);
        // The running state is returned as a bare boolean with 200.
        return Ok(isRunning);
    }

    [HttpPost("StartContainer")]
    public async Task<IActionResult> StartContainer([FromQuery] string containerId)
    {
        if (string.IsNullOrEmpty(containerId))
        {
            return BadRequest("Container ID cannot be null or empty.");
        }

        var success = await dockerService.StartContainer(containerId);

        if (success)
        {
            return Ok("Container started successfully.");
        }

        // Start and stop failures map to 400, whereas a failed delete maps to 404.
        return BadRequest("Failed to start the container.");
    }

    [HttpPost("StopContainer")]
    public async Task<IActionResult> StopContainer([FromQuery] string containerId)
    {
        if (string.IsNullOrEmpty(containerId))
        {
            return BadRequest("Container ID cannot be null or empty.");
        }

        var success = await dockerService.StopContainer(containerId);
        if (success)
        {
            return Ok("Container stopped successfully.");
        }

        return BadRequest("Failed to stop the container.");
    }

    [HttpGet("GetAllImages")]
    public async Task<IActionResult> GetAllImages()
    {
        var response = await dockerService.GetAllCommonImages();
        if (response == null || response.Count == 0)
            return NotFound();

        return Ok(response);
    }

    [HttpGet("GetImages")]
    public async Task<IActionResult> GetImages([FromQuery] string hostId)
    {
        // Unlike the other host endpoints, the host id is passed on unchecked, so it may be null
        // or empty here.
        var response = await dockerService.GetAvailableImages(hostId);
        if (response == null || response.Count == 0)
            return NotFound();

        return Ok(response);
    }
}
