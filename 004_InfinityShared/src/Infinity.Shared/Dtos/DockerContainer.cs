/*
 * Plain data holder for one Docker container: its id, name, status and state, the host it runs on,
 * and the repository, tag, size and creation time of its image.
 */
using System;

namespace Infinity.Shared.Dtos
{
    public class DockerContainer
    {
        public string? Id { get; set; }
        public string? Name { get; set; }
        public string? Status { get; set; }
        public string? Host { get; set; }
        public object? ImageRepository { get; set; }
        public object? ImageTag { get; set; }
        public long ImageSize { get; set; }
        public DateTime ImageCreatedAt { get; set; }
        public string? State { get; set; }

        public string? HostName { get; set; }
    }
}
