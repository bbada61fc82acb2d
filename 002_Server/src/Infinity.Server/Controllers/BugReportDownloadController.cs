/*
 * Serves the file BugReport.zip from the environment's files folder as a download, or 404 when it
 * does not exist.
 */
using Infinity.Server.Services.Environment;
using Microsoft.AspNetCore.Mvc;
using System;
using System.IO;

namespace Infinity.Server.Controllers;

[Route("/[controller]")]
[ApiController]
public class BugReportDownloadController : Controller
{
    private EnvironmentService environmentService;

    public BugReportDownloadController(EnvironmentService environmentService)
    {
        this.environmentService = environmentService;
    }

    [HttpGet]
    public IActionResult DownloadReport()
    {
        var filePath = "BugReport.zip";
        var filePathCombine = Path.Combine(environmentService.FilesPath, filePath);

        if (!System.IO.File.Exists(filePathCombine))
        {
            return NotFound();
        }

        // The file is copied fully into memory and its handle closed before the response is
        // written; FileShare.Read lets other readers keep it open meanwhile.
        var memStream = new MemoryStream();
        using (var fileStream = new FileStream(filePathCombine, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            fileStream.CopyTo(memStream);
        }
        memStream.Position = 0;

        var contentType = "application/octet-stream";

        return File(memStream, contentType, filePath);
    }
}
