// SCAFFOLD: replaced by the real start-up.
using System.Windows;

namespace DiskSpaceCleaner
{
    public partial class App : Application
    {
        public static IServiceProvider? ServiceProvider { get; private set; }
    }
}
