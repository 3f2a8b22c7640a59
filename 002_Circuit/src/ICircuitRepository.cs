using System.Collections.Generic;

namespace Circuit
{
    /// <summary>
    /// Stores a circuit's revisions: the current dump, and whether there is one to undo or redo.
    /// </summary>
    public interface ICircuitRepository
    {
        string AppId { get; }
        string Name { get; }
        string Folder { get; }
        IEnumerable<string> Folders { get; }
        string CurrentRevisionDump { get; }
        void Save(string editTitle, string previousState, string currentState);
        bool CanShare { set; }
        bool CanUndo { get; }
        bool CanRedo { get; }

        /// <summary>
        /// Steps back, or on, one revision and gives its dump; null when there is none.
        /// </summary>
        string Undo();
        string Redo();
    }

    /// <summary>
    /// Something whose settings are edited through EditInfo entries: a circuit or a scope.
    /// </summary>
    public interface IEditable
    {
        IEnumerable<EditInfo> EditValues { get; }
        void SetEditValue(EditInfo ei);
        void BeginEdit(string editTitle);
        void EndEdit();
    }

    /// <summary>
    /// Marks an element whose posts are named nodes; its posts win hit tests over other elements.
    /// </summary>
    public interface INamedNodes
    {
    }

    /// <summary>
    /// An element that can come to harm, such as a fuse or a part past its rating.
    /// </summary>
    public interface IHarmfulElement
    {
        bool ImmediateError { get; }
    }

    /// <summary>
    /// Records audio for the simulation's inputs.
    /// </summary>
    public interface IAudioRecorder
    {
        void Start();
        void Stop();
    }

    public class SubcircuitChangedEventArgs : System.EventArgs
    {
        public readonly string Name;

        public SubcircuitChangedEventArgs(string name)
        {
            Name = name;
        }
    }
}
