/*
 * Reports the outcome of moving one folder as a success flag, the source, an optional destination,
 * and an optional error message and exception.
 */
using System;

namespace DiskSpaceCleaner.Models
{
    public class MigrationResult
    {
        public bool Success { get; set; }
        public string SourcePath { get; set; } = string.Empty;
        public string? DestinationPath { get; set; }
        public string? ErrorMessage { get; set; }
        public Exception? Exception { get; set; }
    }
}
