// SCAFFOLD: replaced by the real class.
using System.IO;

namespace DiskSpaceCleaner.Ntfs
{
    public class NtfsReader
    {
        public NtfsReader(DriveInfo drive, RetrieveMode mode) => throw new NotImplementedException();
        public List<INode> GetNodes(string rootPath) => throw new NotImplementedException();
    }
}
