/*
 * Holds circuit dump text with the path or repository name it came from. It also holds the names
 * of two folders and the record for one entry of a revision history.
 */
using System;

namespace Circuit
{
    public class CircuitDump
    {
        string repo_id;
        string _dump;

        public string RepositoryAppId { set { repo_id = value; } }

        public string Dump { set { _dump = value; } }

        public CircuitDump()
        {
        }

        /// <summary>
        /// Path goes through its property, while the dump goes straight to the field that Dump
        /// writes and Text reads.
        /// </summary>
        public CircuitDump(string path, string dump)
        {
            Path = path;
            _dump = dump;
        }

        /// <summary>
        /// The dump text.
        /// </summary>
        public string Text => _dump;

        /// <summary>
        /// Where the dump came from, or its name in a repository.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Returns the raw dump, so new CircuitDump { Dump = s }.ToString() gives s back unchanged.
        /// </summary>
        public override string ToString() => _dump;
    }

    public class Folder
    {
        public const string Trash = "Trash";
        public const string Examples = "Examples";
    }
    public class RevisionHistoryItem
    {
        string _title;

        public string Title { get { return _title; } set { _title = value; } }

        DateTime _time;

        public DateTime Time { get { return _time; } set { _time = value; } }

        bool _isActive;

        public bool IsActive { get { return _isActive; } set { _isActive = value; } }

        object _tag;

        /// <summary>
        /// Any object a caller attaches to the entry; nothing here reads it.
        /// </summary>
        public object Tag { get { return _tag; } set { _tag = value; } }
    }
}
