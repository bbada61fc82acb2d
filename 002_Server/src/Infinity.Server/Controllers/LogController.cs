/*
 * Lists, downloads and deletes the log files in the application data folder. Downloads are capped
 * at roughly the last 10 MiB and are sent with the lines in reverse order, last line first.
 */
using Infinity.Server.Services.Environment;
using Microsoft.AspNetCore.Mvc;
using System;
using System.IO;
using System.Linq;

namespace Infinity.Server.Controllers;

[Route("api/[controller]")]
[ApiController]
public class LogController : ControllerBase
{
    private readonly EnvironmentService environmentService;

    public LogController(EnvironmentService environmentService)
    {
        this.environmentService = environmentService;
    }

    [HttpGet("EnumerateLogs")]
    public IActionResult EnumerateLogs()
    {
        // Only file names matching log*.log at the top level of that folder are listed, without
        // their directory part.
        var files = Directory.GetFiles(
            environmentService.AppDataPath,
            "log*.log");

        var relativeFileNames = files.Select(Path.GetFileName).ToArray();
        return Ok(relativeFileNames);
    }

    [HttpGet("GetLog/{fileName}")]
    public IActionResult GetLog(string fileName)
    {
        // Path.GetFileName drops any directory part of the route value, so only files directly in
        // the data folder are opened; deletion below does the same.
        var filePath = Path.Combine(environmentService.AppDataPath, Path.GetFileName(fileName));
        if (!System.IO.File.Exists(filePath))
        {
            return NotFound();
        }

        var lines = new List<string>();
        long totalBytes = 0;
        // ReadWrite sharing allows reading a log that is still open for writing.
        using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (var reader = new StreamReader(fileStream))
        {
            // For a file over 10 MiB, reading starts 10 MiB before the end and the first, possibly
            // partial, line is discarded.
            if (fileStream.Length > 10 * 1024 * 1024)
            {
                fileStream.Seek(-10 * 1024 * 1024, SeekOrigin.End);
                reader.ReadLine();
            }

            string? line;
            while ((line = reader.ReadLine()) != null)
            {
                totalBytes += System.Text.Encoding.UTF8.GetByteCount(line + System.Environment.NewLine);
                // The byte count adds a newline for each line and stops the loop once past 10 MiB,
                // which also bounds a file that grew after it was opened.
                if (totalBytes > 10 * 1024 * 1024)
                {
                    break;
                }

                lines.Add(line);
            }
        }

        var reversedLines = new System.Text.StringBuilder();
        for (int i = lines.Count - 1; i >= 0; i--)
        {
            reversedLines.AppendLine(lines[i]);
        }

        var byteArray = System.Text.Encoding.UTF8.GetBytes(reversedLines.ToString());
        var stream = new MemoryStream(byteArray);

        var contentType = "text/plain";
        // The download name gets a -reversed suffix, e.g. log.log becomes log-reversed.log.
        return File(stream, contentType, Path.GetFileNameWithoutExtension(fileName) + "-reversed" + Path.GetExtension(fileName));
    }

    [HttpDelete("DeleteLog/{fileName}")]
    public IActionResult DeleteLog(string fileName)
    {
        var filePath = Path.Combine(environmentService.AppDataPath, Path.GetFileName(fileName));
        if (!System.IO.File.Exists(filePath))
        {
            return NotFound("File not found.");
        }

        try
        {
            System.IO.File.Delete(filePath);
            return Ok($"File {fileName} deleted successfully.");
        }
        catch (IOException ex)
        {
            // Only IOException becomes 500; other exceptions from Delete are not caught here.
            return StatusCode(500, $"Error occurred while deleting the file: {ex.Message}");
        }
    }
}
