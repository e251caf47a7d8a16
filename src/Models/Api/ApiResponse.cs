/*
 * Base shape holding a success flag and message; DownloadDbUpdateResponse inherits it and adds its
 * payload.
 */
using System.Text.Json.Serialization;

namespace DiskSpaceCleaner.Models.Api
{
    /// <summary>
    /// API 响应基类
    /// </summary>
    public class ApiResponse
    {
        public bool IsSuccess { get; set; }
        public string? Message { get; set; }
    }
}
