using System;
using System.IO;
using Foundation;
using ObjCRuntime;
using UIKit;

namespace Circuit2
{
	public partial class CircuitDocument
	{
		Elements.Circuit circuit;

		/// <summary>
		/// Set when the document has changes not saved yet.
		/// </summary>
		bool hasUnsavedChanges;

		public CircuitDocument(NSUrl url) : base(url)
		{
		}

		public Elements.Circuit Circuit
		{
			get { return circuit; }
			set
			{
				var old = circuit;
				if (old == value)
				{
					return;
				}
				if (old != null)
				{
					UnbindCircuit(old);
				}
				circuit = value;
				if (value != null)
				{
					BindCircuit(value);
				}
				CircuitChanged?.Invoke(old, value);
			}
		}

		public bool HasChanges => hasUnsavedChanges;

		/// <summary>
		/// Counts a change to the document, so it gets saved, and tells the UI the undo state
		/// changed.
		/// </summary>
		void CountChange()
		{
			UpdateChangeCount(UIDocumentChangeKind.Done);
			UndoStateChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Marks the document saved.
		/// </summary>
		void MarkSaved()
		{
			UpdateChangeCount(UIDocumentChangeKind.Cleared);
			UndoStateChanged?.Invoke(this, EventArgs.Empty);
		}

		public override bool LoadFromContents(NSObject contents, string typeName, out NSError outError)
		{
			outError = null;
			try
			{
				LoadFromStream(new MemoryStream((contents as NSData)?.ToArray() ?? new byte[0]));
				ClearUnsavedChanges();
				return true;
			}
			catch (Exception ex)
			{
				outError = new NSError(ex.Message);
				return false;
			}
		}

		public override NSObject ContentsForType(string typeName, out NSError outError)
		{
			outError = null;
			using (var mem = new MemoryStream())
			{
				CircuitLoader.SaveBson(circuit ?? new Elements.Circuit(), mem);
				ClearUnsavedChanges();
				return NSData.FromArray(mem.ToArray());
			}
		}
	}

	static class NSUndoManagerEx
	{
		/// <summary>
		/// Registers one undo step under the name, with a new T as its target.
		/// </summary>
		public static void RegisterUndoCommand<T>(this NSUndoManager undoManager, string name) where T : NSObject, new()
		{
			var target = new T();
			undoManager.RegisterUndoWithTarget(target, new Selector("undoWrapped:"), target);
			undoManager.SetActionName(name);
		}
	}
}
