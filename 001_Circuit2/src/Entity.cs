using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Circuit2
{
    /// <summary>
    /// Base of the model's objects: property change notification, references bound to the entity
    /// that holds them, undo registrations that bubble up through the owners to the document, and
    /// a unique id.
    /// </summary>
    public class Entity : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when this entity, or an entity bound to it as undoable, registers an undo.
        /// </summary>
        public event EventHandler<UndoEventArgs> RegisteredUndo;

        public class UndoEventArgs : EventArgs
        {
            public readonly Entity Entity;
            public readonly string PropertyName;
            public readonly Action<Entity> Undo;

            public UndoEventArgs(Entity entity, string propertyName, Action<Entity> undo)
            {
                Entity = entity;
                PropertyName = propertyName;
                Undo = undo;
            }
        }

        [JsonIgnore]
        public Guid Uid { get; } = Guid.NewGuid();

        readonly Dictionary<string, Entity> notifiedReferences = new Dictionary<string, Entity>();

        protected void Notify([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(propertyName);
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // A property that holds an entity keeps it bound, so its changes reach OnReferencePropertyChanged.
            var p = FindProperty(GetType(), propertyName);
            if (p != null && typeof(Entity).IsAssignableFrom(p.PropertyType) && p.CanRead && p.GetIndexParameters().Length == 0)
            {
                var value = (Entity)p.GetValue(this);
                notifiedReferences.TryGetValue(propertyName, out var old);
                if (old != value)
                {
                    if (old != null)
                        UnbindReference(propertyName, old, false);
                    if (value != null)
                        BindReference(propertyName, value, false);
                    notifiedReferences[propertyName] = value;
                }
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            var oldValue = field;
            AddUndo(e => FindProperty(e.GetType(), propertyName, true).SetValue(e, oldValue), propertyName);
            field = value;
            Notify(propertyName);
            return true;
        }

        /// <summary>
        /// Registers an undo that puts the calling property back to the value it has now.
        /// </summary>
        protected void AddUndo([CallerMemberName] string propertyName = null)
        {
            var p = FindProperty(GetType(), propertyName, true);
            var oldValue = p.GetValue(this);
            AddUndo(e => p.SetValue(e, oldValue), propertyName);
        }

        /// <summary>
        /// The named property (one that can be set, when asked); where a subclass hides one of its
        /// base, the subclass's.
        /// </summary>
        static PropertyInfo FindProperty(Type type, string name, bool settable = false)
        {
            for (var t = type; t != null && name != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && (!settable || p.CanWrite))
                {
                    return p;
                }
            }
            return null;
        }

        protected void AddUndo(Action<Entity> undo, [CallerMemberName] string propertyName = null)
        {
            OnRegisteredUndo(new UndoEventArgs(this, propertyName, undo));
        }

        protected virtual void OnRegisteredUndo(UndoEventArgs e)
        {
            RegisteredUndo?.Invoke(this, e);
        }

        public void BindReference(string propertyName, Entity reference)
        {
            BindReference(propertyName, reference, false);
        }

        public void UnbindReference(string propertyName, Entity reference)
        {
            UnbindReference(propertyName, reference, false);
        }

        /// <summary>
        /// This entity follows the changes of the reference; an undoable reference also passes its
        /// undo registrations up through this entity.
        /// </summary>
        protected virtual void BindReference(string propertyName, Entity reference, bool undoable)
        {
            reference.PropertyChanged += HandleReferencePropertyChanged;
            if (undoable)
                reference.RegisteredUndo += HandleReferenceRegisteredUndo;
        }

        protected virtual void UnbindReference(string propertyName, Entity reference, bool undoable)
        {
            reference.PropertyChanged -= HandleReferencePropertyChanged;
            if (undoable)
                reference.RegisteredUndo -= HandleReferenceRegisteredUndo;
        }

        void HandleReferencePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnReferencePropertyChanged(sender, e);
        }

        void HandleReferenceRegisteredUndo(object sender, UndoEventArgs e)
        {
            OnRegisteredUndo(e);
        }

        protected virtual void OnReferencePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The entity's members as text, read back by DeserializeMembers.
        /// </summary>
        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public void DeserializeMembers(Scanner scanner)
        {
            JsonConvert.PopulateObject(scanner.ReadToEnd(), this);
        }
    }

    /// <summary>
    /// Reads text written by Entity.Serialize.
    /// </summary>
    public class Scanner : IDisposable
    {
        readonly TextReader reader;

        public Scanner(string text)
        {
            reader = new StringReader(text ?? "");
        }

        public string ReadToEnd() => reader.ReadToEnd();

        public void Dispose() => reader.Dispose();
    }
}
