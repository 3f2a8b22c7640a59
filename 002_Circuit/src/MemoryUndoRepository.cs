using System;
using System.Collections.Generic;

namespace Circuit
{
    public partial class MemoryUndoRepository : ICircuitRepository
    {
        class Item : RevisionHistoryItem
        {
            string _state;

            public string State
            {
                get => _state;
                set => _state = value;
            }
        }

        string _name;
        string _folder;
        List<Item> _history;
        int _currentItemIndex;
        bool _canShare;
        int LatestItemIndex
        {
            get => _history.Count - 1;
        }

        /// <summary>
        /// The dump is Base64 text holding '&amp;'-separated "key=value" pairs with URI-escaped
        /// values. Pairs shorter than three characters are skipped. Any key but "state" throws, and
        /// a pair with no '=' throws when split[1] is read.
        /// </summary>
        public MemoryUndoRepository(string dump) {
            var dump2 = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(dump));
            var parts = dump2.Split('&');
            foreach (var keyValue in parts) {
                if (keyValue.Length < 3) continue;
                var split = keyValue.Split('=');
                var value = Uri.UnescapeDataString (split[1]);
                switch (split [0]) {
                case "state":
                        AddRevision (null, value);
                    break;
                default:
                    throw new Exception ("Found unknown key '" + split [0] + "'");
                }
            }
        }

        /// <summary>
        /// Convert a repository into memory undo for easier tracking
        /// </summary>
        /// <param name="orig"></param>
        public MemoryUndoRepository(ICircuitRepository orig)
        {
            _name = orig.Name;
            _folder = orig.Folder;
            {
                var item = new Item();
                item.State = orig.CurrentRevisionDump;

                _history = new List<Item>();
                _history.Add(item);
            }
            _currentItemIndex = _history.Count - 1;
        }

        public string CurrentRevisionDump {
            get {
                return new CircuitDump {
                    Dump = _history [_currentItemIndex].State
                }.ToString ();

            }
        }

        /// <summary>
        /// The state before the edit is kept first when the history does not end on it, as when
        /// the circuit was loaded after the history began; a history that began with no state
        /// takes it as its first.
        /// </summary>
        public void Save(string editTitle, string previousState, string currentState)
        {
           if (_history != null && _history[_currentItemIndex].State == null)
               _history[_currentItemIndex].State = previousState;
           else if (_history == null || _history[_currentItemIndex].State != previousState)
               AddRevision(null, previousState);
           AddRevision(editTitle, currentState);
        }

        /// <summary>
        /// Adds an entry after the current one, dropping the entries that were undone, and
        /// starts a one-entry history when there is none or the index is out of range. The index
        /// then moves to the last entry.
        /// </summary>
        void AddRevision (string editTitle, string currentState)
        {
            // Then save the new state
            if (_history != null && _currentItemIndex >= 0 && _currentItemIndex < _history.Count)
            {
                _history.RemoveRange(_currentItemIndex + 1, _history.Count - _currentItemIndex - 1);
                _history.Add(new Item { Title = editTitle, Time = DateTime.Now, State = currentState });
            }
            else
            {
                var item = new Item();
                item.State = currentState;

                _history = new List<Item>();
                _history.Add(item);
            }
            _currentItemIndex = _history.Count - 1;

            Commit(currentState);
        }

        protected virtual void Commit(string state)
        {
        }



        public bool CanShare { set { _canShare = value; } }
        /// <summary>
        /// Undo needs an entry before the current one; redo needs one after it.
        /// </summary>
        public bool CanUndo { get { return _currentItemIndex > 0; } }
        public bool CanRedo { get { return _currentItemIndex < LatestItemIndex; } }

        public string Undo()
        {
            if (!CanUndo)
                return null;
            _currentItemIndex--;
            return _history[_currentItemIndex].State;
        }

        public string Redo()
        {
            if (!CanRedo)
                return null;
            _currentItemIndex++;
            return _history[_currentItemIndex].State;
        }
        public string AppId { protected set; get; }
        public virtual string Name { get { return _name; } set { _name = value; } }
        public virtual string Folder { get { return _folder; } set { _folder = value; } }


        /// <summary>
        /// Folders offered by default, with Trash first.
        /// </summary>
        protected List<string> _folders = new List<string>(new[] { global::Circuit.Folder.Trash, "Capacitors", "Resistors", "Transistors", "Analog", "Math", "Troubleshooting" });
        public IEnumerable<string> Folders { get { return _folders; } }
    }
}
