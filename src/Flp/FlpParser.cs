/*
 * Loads a project file from disk and, when its first bytes carry the zip signature, parses the
 * best project entry inside the archive instead; otherwise it parses the bytes directly. Both
 * paths end in ParseFlp, which checks the header, then walks the event stream once, sizing each
 * event's payload from its ID and copying the fields it recognises into a new FlpProject. File
 * path, size and modification time are filled in afterwards by the caller path, from either the
 * file or the zip entry. Malformed structure raises InvalidDataException, while a truncated event
 * stream just stops the walk and keeps what was read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace FlOverlay.Flp
{
    /// <summary>
    /// Minimal parser for FL Studio .flp project files, or a zip archive that
    /// holds one. Reads only the header chunk (FLhd) and the event stream inside
    /// the FLdt chunk, pulling tempo, version, title, artist, genre, comment,
    /// plugin and channel names, and channel/pattern counts.
    ///
    /// The .flp event format: a header ("FLhd"), then "FLdt" followed by a flat
    /// stream of events. Each event is a 1-byte ID followed by a payload whose
    /// size is inferred from the ID range:
    ///   0-63   -> 1 byte
    ///   64-127 -> 2 bytes (uint16)
    ///   128-191 -> 4 bytes (uint32), except event 172 which has 3 bytes
    ///   192+   -> varint length prefix, then that many bytes (text or binary)
    /// No third-party dependencies — only System.IO, System.IO.Compression, and
    /// System.Text, all part of the .NET Framework 4.x BCL.
    /// </summary>
    public static class FlpParser
    {
        // Event ID ranges.
        private const int WordStart = 64;
        /// <summary>
        /// DWORD events start at 128, so 64 to 127 are WORD events.
        /// </summary>
        private const int DwordStart = 128;
        private const int TextStart = 192;

        // Notable event IDs (relative to their respective ranges).
        private const int EvNewChan = WordStart + 0;       // 64: new channel
        private const int EvNewPat = WordStart + 1;          // 65: new pattern
        private const int EvTempo = WordStart + 2;           // 66: tempo
        private const int EvFineTempo = DwordStart + 28;     // 156: tempo precise (x1000)

        private const int EvVersion = TextStart + 7;         // 199: FL version string
        private const int EvPluginName = TextStart + 9;      // 201: plugin display name
        private const int EvChanName = TextStart + 11;       // 203: channel sample/plugin name
        private const int EvTitle = TextStart + 2;           // 194: project title
        private const int EvComment = TextStart + 3;         // 195: project comment/notes
        private const int EvGenre = TextStart + 14;          // 206: project genre
        private const int EvArtist = TextStart + 15;         // 207: project artist
        /// <summary>
        /// Event 172 sits in the DWORD range but carries only 3 bytes, so the payload switch below
        /// treats it specially.
        /// </summary>
        private const int EvOddSized172 = 172;               // 172: 3-byte dword

        /// <summary>
        /// Parses from a full in-memory copy of the file, so file size is only read back from
        /// FileInfo for the plain case.
        /// </summary>
        public static FlpProject Parse(string path)
        {
            byte[] raw = File.ReadAllBytes(path);
            // The "PK" signature is the zip local-header magic, so the zip branch is chosen by
            // content rather than by extension.
            if (LooksLikeZip(raw))
                return ParseArchive(path, raw);

            var info = new FileInfo(path);
            var project = ParseFlp(raw);
            project.FilePath = path;
            project.FileSizeBytes = info.Length;
            project.LastModified = info.LastWriteTime;
            return project;
        }

        private static FlpProject ParseArchive(string path, byte[] raw)
        {
            using (var ms = new MemoryStream(raw))
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Read))
            {
                // Returns null when no entry name ends in .flp, which is reported with the
                // archive's file name.
                ZipArchiveEntry entry = PickFlpEntry(zip);
                if (entry == null)
                    throw new InvalidDataException("No .flp file found inside \"" + Path.GetFileName(path) + "\".");

                byte[] inner;
                using (Stream s = entry.Open())
                using (var m = new MemoryStream())
                {
                    // Copying into memory is needed because ParseFlp works on a byte array with
                    // random access, not a stream.
                    s.CopyTo(m);
                    inner = m.ToArray();
                }

                var project = ParseFlp(inner);
                project.FilePath = path;
                project.SourceEntry = entry.FullName;
                project.FileSizeBytes = inner.Length; // uncompressed size for display
                // Zip entry times are converted to local time so they match FileInfo.LastWriteTime
                // in the plain-file path.
                project.LastModified = entry.LastWriteTime.LocalDateTime;
                return project;
            }
        }

        private static ZipArchiveEntry PickFlpEntry(ZipArchive zip)
        {
            ZipArchiveEntry best = null;
            foreach (ZipArchiveEntry e in zip.Entries)
            {
                // Name is the last path segment, so entries in subfolders still qualify.
                if (!e.Name.EndsWith(".flp", StringComparison.OrdinalIgnoreCase)) continue;
                // Prefer a real (non-Backup) entry; among ties, pick the largest.
                if (best == null || IsBetterEntry(e, best))
                    best = e;
            }
            return best;
        }

        /// <summary>
        /// A non-backup path always beats a backup path whatever the sizes, e.g. "song.flp" at 40
        /// KB wins over "Backup/song.flp" at 50 KB. Between two of the same kind the strictly
        /// larger one wins, so on equal lengths the entry seen first stays.
        /// </summary>
        private static bool IsBetterEntry(ZipArchiveEntry candidate, ZipArchiveEntry current)
        {
            bool candidateBackup = IsBackup(candidate.FullName);
            bool currentBackup = IsBackup(current.FullName);
            if (candidateBackup != currentBackup) return !candidateBackup;
            return candidate.Length > current.Length;
        }

        /// <summary>
        /// A path with "backup" anywhere in it, in any case, is a backup copy; the stats count
        /// backups by the same rule.
        /// </summary>
        internal static bool IsBackup(string path)
        {
            return path.IndexOf("backup", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static bool LooksLikeZip(byte[] b)
        {
            return b.Length >= 4 && b[0] == 'P' && b[1] == 'K';
        }

        private static FlpProject ParseFlp(byte[] bytes)
        {
            var project = new FlpProject();

            // ---- FLhd header chunk (14 bytes total: "FLhd", size, format, channels, ppq) ----
            if (bytes.Length < 14 || Encoding.ASCII.GetString(bytes, 0, 4) != "FLhd")
                throw new InvalidDataException("Not a valid .flp file (missing FLhd header).");

            // The header length field counts bytes after the first 8, so with the usual value 6
            // the data chunk starts at offset 14; Format is at offset 8 and Ppq at 12, skipping
            // the channels field at 10.
            int headerSize = BitConverter.ToInt32(bytes, 4);
            project.Format = BitConverter.ToInt16(bytes, 8);
            project.Ppq = BitConverter.ToInt16(bytes, 12);

            // ---- FLdt data chunk ----
            int pos = 8 + headerSize;
            if (pos + 8 > bytes.Length || Encoding.ASCII.GetString(bytes, pos, 4) != "FLdt")
                throw new InvalidDataException("Not a valid .flp file (missing FLdt data chunk).");
            int dataSize = BitConverter.ToInt32(bytes, pos + 4);
            pos += 8;

            // The end is clamped to the buffer, so a data size larger than the file still parses
            // whatever bytes are present.
            int end = Math.Min(bytes.Length, pos + dataSize);
            // Sets count distinct indices, so a channel or pattern announced twice is counted
            // once.
            var channelIds = new HashSet<int>();
            var patternIds = new HashSet<int>();

            while (pos < end)
            {
                int id = bytes[pos++];
                long word = 0; // value for byte/word/dword events
                byte[] text = null; // bytes for text/binary events

                int payload;
                if (id < WordStart) payload = 1;
                else if (id < DwordStart) payload = 2;
                else if (id < TextStart) payload = id == EvOddSized172 ? 3 : 4;
                else payload = -1; // text/binary event, varint-prefixed

                if (id < TextStart)
                {
                    // A payload cut short by the end of data stops the loop instead of throwing;
                    // fields already found are kept.
                    if (pos + payload > end) break;
                    if (payload == 1) word = bytes[pos];
                    else if (payload == 2) { word = BitConverter.ToUInt16(bytes, pos); }
                    else if (payload == 4) word = BitConverter.ToUInt32(bytes, pos);
                    else word = bytes[pos] | (bytes[pos + 1] << 8) | (bytes[pos + 2] << 16);
                    pos += payload;
                }
                else
                {
                    int len = ReadVarInt(bytes, ref pos, end);
                    // Both a bad varint and a length running past the end stop parsing.
                    if (len < 0 || pos + len > end) break;
                    text = new byte[len];
                    Array.Copy(bytes, pos, text, 0, len);
                    pos += len;
                }

                switch (id)
                {
                    case EvNewChan:
                        channelIds.Add((int)word);
                        break;
                    case EvNewPat:
                        patternIds.Add((int)word);
                        break;
                    case EvTempo:
                        // Coarse tempo is only a fallback: if the precise tempo came first it is
                        // kept, and if it comes later it overwrites this one.
                        if (!project.Bpm.HasValue && IsPlausibleBpm(word)) project.Bpm = word;
                        break;
                    case EvFineTempo:
                        // Precise tempo, stored as BPM*1000. Prefer it if sane.
                        double precise = word / 1000.0;
                        if (IsPlausibleBpm(precise)) project.Bpm = precise;
                        break;
                    case EvVersion:
                        // Text fields take the last occurrence, so a later event, even an empty
                        // one that decodes to null, replaces an earlier value.
                        project.Version = DecodeText(text);
                        break;
                    case EvTitle:
                        project.Title = DecodeText(text);
                        break;
                    case EvComment:
                        project.Comment = DecodeText(text);
                        break;
                    case EvGenre:
                        project.Genre = DecodeText(text);
                        break;
                    case EvArtist:
                        project.Artist = DecodeText(text);
                        break;
                    case EvPluginName:
                        AddDistinct(project.Plugins, DecodeText(text));
                        break;
                    case EvChanName:
                        AddDistinct(project.ChannelNames, DecodeText(text));
                        break;
                }
            }

            // When no new-channel events appear, the count of distinct channel names stands in.
            project.ChannelCount = channelIds.Count > 0 ? channelIds.Count : project.ChannelNames.Count;
            project.PatternCount = patternIds.Count;
            return project;
        }

        private static bool IsPlausibleBpm(double bpm)
        {
            // Inclusive range applied to both tempo events; coarse values are converted from long
            // to double here.
            return bpm >= 10.0 && bpm <= 522.0;
        }

        private static void AddDistinct(List<string> list, string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return;
            // Comparison is case-sensitive, so names differing only in case are both kept.
            if (!list.Contains(value)) list.Add(value);
        }

        // FL's varint: 7 bits per byte, high bit = continuation.
        private static int ReadVarInt(byte[] b, ref int pos, int end)
        {
            // Guard allows at most 5 bytes: a fifth byte that still has the continuation bit
            // returns -1. For example 0x96 0x01 gives 0x16 | (1 << 7) = 150.
            int result = 0, shift = 0, guard = 0;
            while (pos < end)
            {
                byte x = b[pos++];
                // On the fifth byte the shift is 28, so large values can set the sign bit and come
                // out negative, which the caller rejects like -1.
                result |= (x & 0x7F) << shift;
                if ((x & 0x80) == 0) return result;
                shift += 7;
                if (++guard > 4) return -1;
            }
            // Running out of data before a terminating byte also gives -1.
            return -1;
        }

        // FL strings are UTF-16 LE or ANSI, null-terminated.
        // We detect by null-byte pattern: an even number of bytes with a 0x00
        // at every odd index is almost certainly UTF-16 LE.
        private static string DecodeText(byte[] data)
        {
            if (data == null || data.Length == 0) return null;

            // Odd lengths and single bytes are always read as ANSI; "Hi" in UTF-16 LE is 48 00 69
            // 00, zero at every odd index.
            bool looksUtf16 = data.Length >= 2 && data.Length % 2 == 0;
            for (int i = 1; i < data.Length && looksUtf16; i += 2)
                if (data[i] != 0) looksUtf16 = false;

            string s = looksUtf16
                ? Encoding.Unicode.GetString(data)
                : Encoding.Default.GetString(data);

            // Anything after the first NUL, including the terminator, is dropped before trimming
            // whitespace.
            int nul = s.IndexOf('\0');
            if (nul >= 0) s = s.Substring(0, nul);
            return s.Trim();
        }
    }
}
