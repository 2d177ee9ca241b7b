/*
 * One project the scanner found on disk: the .flp file, or the zip that holds one, with the size
 * and modification time read when it was found. The list, the search and the stats view all work
 * from these.
 */
using System;

namespace FlOverlay
{
    public sealed class ProjectItem
    {
        public string Path { get; set; }          // the .flp, or the zip holding it
        public bool IsArchive { get; set; }       // true for a zip
        public long SizeBytes { get; set; }
        public DateTime Modified { get; set; }    // local last-write time
    }
}
