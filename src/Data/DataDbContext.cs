using DiskSpaceCleaner.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace DiskSpaceCleaner.Data
{
    /// <summary>
    /// Folder descriptions and the records of migrated folders.
    /// </summary>
    public class DataDbContext : DbContext
    {
        public DataDbContext(DbContextOptions<DataDbContext> options) : base(options)
        {
        }

        public DbSet<FolderDescription> FolderDescriptions => Set<FolderDescription>();
        public DbSet<HardLinkBackup> HardLinkBackups => Set<HardLinkBackup>();
    }
}
