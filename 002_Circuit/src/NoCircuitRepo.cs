/*
 * A repository that keeps only the latest saved state and no history: Save stores the new state,
 * CurrentRevisionDump returns it, and undo and redo stay unavailable and return null.
 */
using System;
using System.Collections.Generic;


namespace Circuit
{
    public partial class NoCircuitRepo : ICircuitRepository
    {
        public Func<string, CircuitDump> GetSubcircuitDumpFunc;
        string _lastState;
        string[] _folders;

        string _appId;
        string _name;
        string _folder;
        bool _canShare;

        public NoCircuitRepo()
        {
        }

        public string AppId { get { return _appId; } set { _appId = value; } }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Folder
        {
            get { return _folder; }
            set { _folder = value; }
        }

        public IEnumerable<string> Folders => _folders;

        /// <summary>
        /// Null until the first Save.
        /// </summary>
        public string CurrentRevisionDump => _lastState;

        /// <summary>
        /// The edit title and previous state are ignored; subclasses may override this.
        /// </summary>
        public virtual void Save(string editTitle, string previousState, string currentState)
        {
            _lastState = currentState;
        }

        public bool CanShare { set { _canShare = value;} }

        public bool CanUndo { get { return false; } }
        public bool CanRedo { get { return false; } }

        public string Undo() => null;
        public string Redo() => null;
    }
}
