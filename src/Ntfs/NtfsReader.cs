using System.Collections.Generic;
using System.IO;
using DiscUtils.Ntfs;
using DiscUtils.Ntfs.Internals;
using DiscUtils.Streams;

namespace DiskSpaceCleaner.Ntfs
{
    /// <summary>
    /// Reads the files and folders of an NTFS volume from its master file table.
    /// Opening the raw volume needs administrator rights.
    /// </summary>
    public class NtfsReader
    {
        private const uint RootIndex = 5;

        private readonly DriveInfo _drive;

        /// <param name="mode">Names, parents, attributes and sizes are always read; that is all Minimal asks for.</param>
        public NtfsReader(DriveInfo drive, RetrieveMode mode)
        {
            _drive = drive;
        }

        /// <summary>
        /// One node per file and folder in use; full names start with <paramref name="rootPath"/>,
        /// which is the root folder's own name.
        /// </summary>
        public List<INode> GetNodes(string rootPath)
        {
            // The raw volume, e.g. \\.\C: ; reads on a volume must be sector aligned.
            using var volume = new FileStream(@"\\.\" + _drive.Name.TrimEnd('\\'), FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1 << 20);
            using var aligned = new AligningStream(SparseStream.FromStream(volume, Ownership.None), Ownership.Dispose, 4096);
            return ReadNodes(aligned, rootPath);
        }

        private static List<INode> ReadNodes(Stream volume, string rootPath)
        {
            using var fileSystem = new NtfsFileSystem(volume);
            var records = new Dictionary<uint, Node>();
            foreach (var entry in fileSystem.GetMasterFileTable().GetEntries(EntryStates.InUse))
            {
                // The record's own number (Index counts the entries listed); attributes that do not fit in
                // one record sit in extension records pointing to the base record.
                uint index = (uint)(entry.BaseRecordReference.RecordIndex != 0 ? entry.BaseRecordReference.RecordIndex : entry.SelfIndex);
                if (!records.TryGetValue(index, out var node))
                    records[index] = node = new Node { NodeIndex = index };

                if ((entry.Flags & MasterFileTableEntryFlags.IsDirectory) != 0)
                    node.Attributes |= Attributes.Directory;

                foreach (var attribute in entry.Attributes)
                {
                    switch (attribute)
                    {
                        case StandardInformationAttribute info:
                            node.Attributes |= (Attributes)info.FileAttributes;
                            break;
                        // A file with several hard links keeps its first name; the DOS short name is skipped.
                        case FileNameAttribute name when node.Name == null && name.FileNameNamespace != NtfsNamespace.Dos:
                            node.Name = name.FileName;
                            node.ParentNodeIndex = (uint)name.ParentDirectory.RecordIndex;
                            break;
                        case { AttributeType: AttributeType.Data, FirstFileCluster: 0 } when string.IsNullOrEmpty(attribute.Name):
                            node.Size = (ulong)attribute.ContentLength;
                            break;
                    }
                }
            }

            var paths = new Dictionary<uint, string> { [RootIndex] = rootPath };
            string PathOf(uint index)
            {
                if (paths.TryGetValue(index, out var path)) return path;
                if (!records.TryGetValue(index, out var node) || node.Name == null) return "";
                paths[index] = ""; // a damaged table could make a folder its own parent
                string parent = PathOf(node.ParentNodeIndex);
                return paths[index] = parent.Length == 0 ? "" : parent.EndsWith('\\') ? parent + node.Name : parent + "\\" + node.Name;
            }

            var nodes = new List<INode>(records.Count);
            foreach (var node in records.Values)
            {
                if (node.Name == null) continue; // reserved records without a name are no files
                node.FullName = PathOf(node.NodeIndex);
                nodes.Add(node);
            }
            return nodes;
        }

        private sealed class Node : INode
        {
            public string? Name;
            public uint NodeIndex { get; init; }
            public uint ParentNodeIndex { get; set; }
            public Attributes Attributes { get; set; }
            public string FullName { get; set; } = "";
            public ulong Size { get; set; }
        }
    }
}
