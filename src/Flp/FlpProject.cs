/*
 * Holds the values read from one project: where it lives on disk or inside a zip, its info fields,
 * its channel and pattern counts, and its channel and plugin names. The name and size properties
 * are derived from the stored path, zip entry and byte count.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace FlOverlay.Flp
{
    /// <summary>
    /// Everything interesting a .flp file can tell us:
    /// project info block + channel names + unique plugin names.
    /// </summary>
    public sealed class FlpProject
    {
        public string FilePath { get; set; }       // .flp on disk, or the zip that holds it
        public string SourceEntry { get; set; }    // zip entry name when this project lives inside an archive
        /// <summary>
        /// Example: FilePath "D:\dl\pack.zip" with SourceEntry "songs/beat.flp" gives FileName
        /// "beat.flp" and ArchiveName "pack.zip". With no entry, both name properties come from
        /// FilePath alone.
        /// </summary>
        public string FileName => !string.IsNullOrEmpty(SourceEntry) ? Path.GetFileName(SourceEntry) : FilePath == null ? null : Path.GetFileName(FilePath);
        public string ArchiveName => !string.IsNullOrEmpty(SourceEntry) ? Path.GetFileName(FilePath) : null;
        public long FileSizeBytes { get; set; }
        public DateTime LastModified { get; set; }

        public int Format { get; set; }            // FLP format number
        public int Ppq { get; set; }
        public string Version { get; set; }
        public string Title { get; set; }
        public string Artist { get; set; }
        public string Genre { get; set; }
        public string Comment { get; set; }
        public double? Bpm { get; set; }           // null if never stored

        public int ChannelCount { get; set; }
        public int PatternCount { get; set; }

        // per-channel names, e.g. "Kick", "CLAP 1"
        public List<string> ChannelNames { get; private set; } = new List<string>();
        // unique plugin names referenced (3xOsc, Sytrus, Fruity Parametric EQ 2 …)
        public List<string> Plugins { get; private set; } = new List<string>();

        public string FileSizeDisplay
        {
            get
            {
                double kb = FileSizeBytes / 1024.0;
                // Example: 1536 bytes shows "1.5 KB", while 1048576 bytes makes kb exactly 1024
                // and shows "1.00 MB". There is no larger unit, and the current culture sets the
                // decimal mark.
                return kb < 1024 ? kb.ToString("0.0") + " KB" : (kb / 1024.0).ToString("0.00") + " MB";
            }
        }
    }
}
