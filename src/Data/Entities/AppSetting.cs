using System.ComponentModel.DataAnnotations;

namespace DiskSpaceCleaner.Data.Entities
{
    /// <summary>
    /// A named setting of the program.
    /// </summary>
    public class AppSetting
    {
        [Key]
        public string Key { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
    }
}
