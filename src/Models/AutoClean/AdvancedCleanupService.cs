// SCAFFOLD: replaced by the real class.
namespace DiskSpaceCleaner.Models.AutoClean
{
    public class AdvancedCleanupService
    {
    }
}
