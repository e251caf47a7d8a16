using DiskSpaceCleaner.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace DiskSpaceCleaner.Data
{
    /// <summary>
    /// Activations and the program's settings.
    /// </summary>
    public class ConfigDbContext : DbContext
    {
        /// <summary>
        /// Options come from AddDbContextFactory in App, which points this context at config.db.
        /// </summary>
        public ConfigDbContext(DbContextOptions<ConfigDbContext> options) : base(options)
        {
        }

        public DbSet<Activation> Activations => Set<Activation>();
        public DbSet<AppSetting> Settings => Set<AppSetting>();
    }
}
