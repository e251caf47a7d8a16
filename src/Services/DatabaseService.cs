using DiskSpaceCleaner.Data;
using DiskSpaceCleaner.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace DiskSpaceCleaner.Services
{
    /// <summary>
    /// Reads and writes the program's settings in the configuration database.
    /// </summary>
    public class DatabaseService
    {
        /// <summary>
        /// Each call makes and disposes its own context, so no tracked entity outlives a call.
        /// </summary>
        private readonly IDbContextFactory<ConfigDbContext> _contextFactory;

        public DatabaseService(IDbContextFactory<ConfigDbContext> contextFactory)
        {
            _contextFactory = contextFactory;
        }

        public async Task<string?> GetSettingAsync(string key)
        {
            using var context = await _contextFactory.CreateDbContextAsync();
            var setting = await context.Settings.FindAsync(key);
            // A key that was never set gives null.
            return setting?.Value;
        }

        public async Task SetSettingAsync(string key, string value)
        {
            using var context = await _contextFactory.CreateDbContextAsync();
            var setting = await context.Settings.FindAsync(key);
            // Adds the row the first time a key is set, otherwise updates it; one SaveChanges
            // writes either.
            if (setting == null)
            {
                context.Settings.Add(new AppSetting { Key = key, Value = value });
            }
            else
            {
                setting.Value = value;
            }
            await context.SaveChangesAsync();
        }
    }
}
