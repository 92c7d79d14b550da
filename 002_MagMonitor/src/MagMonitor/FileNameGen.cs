using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MagComm;

namespace MagMonitor
{
    // This static class handles file name replacement.
    // First call InitializeReplacements as soon as possible to get some replacements ready.
    // Then you can use ReplaceTags on any string, with one of the supported
    // tags enclosed in &lt; &gt;.  There is also a method to remove tags and report
    // any non-valid tags.
    internal static class FileNameGen
    {
        public const string UNKNOWN_SN = "UNKNOWN-SN";
        public const string UNKNOWN_DT = "UNKNOWN-DT";

        public class FileTag
        {
            private string m_tag;
            private Func<string> m_repl;

            public FileTag(string tag, string desc, Func<string> repl)
            {
                m_tag = tag;
                Description = desc;
                m_repl = repl;
            }

            // just the tag, itself
            public string Tag { get { return m_tag; } }

            // tag surrounded by < > for display purposes
            public string DecoratedTag { get { return $"<{m_tag}>"; } }

            // textual description of the tag
            public string Description { get; private set; }

            // the replacement string
            public string Replacement { get { return m_repl(); } }
        };

        private static List<FileTag> m_tags;
        private static string m_sn;
        private static bool m_invalidTag;
        private static Regex m_rex;

        static FileNameGen()
        {
            // The tag group matches word characters only, so "<my-tag>" is not matched and stays
            // in the name unchanged.
            m_rex = new Regex(@"\<(?<tag>\w+)\>", RegexOptions.Compiled);

            m_tags = new List<FileTag>()
            {
                new FileTag("dt", "The current date/time", GetDateTimeRepl),
                new FileTag("d", "The current date", GetDateRepl),
                new FileTag("sn", "The serial number of the device", GetSerialRepl),
            };
        }

        // Initialize any replacements that require a connected device.
        // This must be called and wait to complete before making any calls
        // to ReplaceTags or RemoveTags.
        public static async Task InitializeReplacements(Monitor monitor)
        {
            // The value is stored in m_sn, which ReplaceTags and SaveTextData read; until this
            // completes, SerialNumber returns null and "<sn>" is replaced with an empty string.
            await Helper.GetAsyncValue(monitor.GetSerialNumberAsync, v => m_sn = v, () => m_sn = UNKNOWN_SN, 3);
        }

        // Get the list of tags that are valid and supported.
        // This tags are returned without <> around them.
        // Tag Description
        //  dt   The current date/time.
        //  d    The current date.
        //  sn   The serial number of the device.
        public static IEnumerable<FileTag> Tags { get { return m_tags; } }

        // Get the serial number of the device connected to the computer.
        // Returns null if it is unknown.
        public static string SerialNumber { get { return m_sn; } }

        // Remove any tags that are enclosed in <>'s.
        // If the name contains invalid tags, then true is returned and those tags are removed.
        public static bool RemoveTags(ref string name)
        {
            // This flag is shared static state that the Remove callback sets, so overlapping calls
            // to RemoveTags can overwrite each other's result.
            m_invalidTag = false;

            // Every tag, valid or not, is stripped; for example "log_<sn>_<x>" becomes "log__" and
            // the call returns true because of "x".
            name = m_rex.Replace(name, Remove);

            return m_invalidTag;
        }

        // Replace any valid tags defined by <> with their assigned value.
        // Any tag that is not recognized will be removed.
        // Use RemoveTags to test for invalid tags, first.
        public static string ReplaceTags(string name)
        {
            return m_rex.Replace(name, Replace);
        }

        // this static routine is set as a callback to the regex, so we can do a replacement
        private static string Replace(Match m)
        {
            // get the tag that was found ( without the <> )
            string tag = m.Groups["tag"].Value;

            // get the replacement for the argument
            return GetFileTag(tag)?.Replacement ?? string.Empty;
        }

        private static string Remove(Match m)
        {
            // get the tag that was found ( without the <> )
            string tag = m.Groups["tag"].Value;

            // if we do not find this tag, then remove it and report it as bad
            if (GetFileTag(tag) == null)
                m_invalidTag = true;

            // in either case, just remove it from the string
            return string.Empty;
        }

        private static FileTag GetFileTag(string tag)
        {
            foreach (var ft in m_tags)
            {
                // The match is case-sensitive, so "<SN>" is not recognised as a tag.
                if (ft.Tag == tag)
                    return ft;
            }

            return null;
        }

        /// <summary>
        /// Hyphens separate the time parts because a colon is not allowed in Windows file names.
        /// </summary>
        private static string GetDateTimeRepl() { return DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss"); }
        private static string GetDateRepl() { return DateTime.Now.ToString("yyyy-MM-dd"); }
        private static string GetSerialRepl() { return m_sn; }
    }
}
