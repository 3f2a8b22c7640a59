/*
 * Keeps a UIDocument in step with the circuit it holds. Handlers bound to the circuit's
 * PropertyChanged and RegisteredUndo events mark the document as having unsaved changes and count
 * each change, but skip property names that only describe view or editing state. Undo steps are
 * registered as UndoWrapper commands named from the circuit's description. A template is loaded by
 * copying its file into memory, trying BSON first and an Eagle conversion second, and then saving
 * straight away to the document's own URL.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Circuit2.Elements;
using Circuit2.FileFormats;
using Circuit2.UI;
using CoreGraphics;
using Foundation;
using UIKit;
using Newtonsoft.Json;
using Circuit2.Utilities;
using System.Collections.Generic;

namespace Circuit2
{
    [Register ("CircuitDocument")]
    public partial class CircuitDocument : UIDocument
    {
        public event Action<Elements.Circuit, Elements.Circuit>? CircuitChanged;
		public event EventHandler UndoStateChanged;

		[JsonObject(IsReference = false)]
		public class SaveData
		{
			public Elements.Circuit Circuit;
		}

		[Register("UndoWrapper")]
		private class UndoWrapper : NSObject
		{
			/// <summary>
			/// Undoing the document's step registers the next one, so the undo manager keeps
			/// counting the circuit's changes.
			/// </summary>
			[Export("undoWrapped:")]
			void Undo(NSObject obj)
			{
				UndoWrapped(obj);
			}
		}

		/// <summary>
		/// BindCircuit and UnbindCircuit must be paired on the same circuit, so handlers are
		/// neither attached twice nor left on a circuit that was replaced.
		/// </summary>
		void BindCircuit(Elements.Circuit newCircuit)
		{
			newCircuit.PropertyChanged += Circuit_PropertyChanged;
			newCircuit.RegisteredUndo += Circuit_RegisteredUndo;
		}

		void UnbindCircuit(Elements.Circuit oldCircuit)
		{
			oldCircuit.PropertyChanged -= Circuit_PropertyChanged;
			oldCircuit.RegisteredUndo -= Circuit_RegisteredUndo;
		}

		private void Circuit_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// These names describe view or editing state, not circuit content, so they neither
			// mark the document dirty nor count as a change.
			if (e.PropertyName == "ViewMode" ||
				e.PropertyName == "ScopedElementUid" ||
				e.PropertyName == "SimulationStopped" ||
				e.PropertyName == "UserIsDrawingWire" ||
				e.PropertyName == "UserIsSelecting" ||
				e.PropertyName == "PrototypeElement")
				return;

			Debug.WriteLine($"Circuit PropertyChanged {e.PropertyName}");
			if (UndoManager.CanUndo)
			{
				Debug.WriteLine($"Action name: {UndoManager.UndoActionName}");
			}
			hasUnsavedChanges = true;
			CountChange();
		}

		private void Circuit_RegisteredUndo(object? sender, Entity.UndoEventArgs e)
		{
			Debug.WriteLine($"Circuit RegisteredUndo");
			var circuit = (Elements.Circuit)sender!;
			// A new undo step drops the element being placed; while undoing, it is kept.
			if (!UndoManager.IsUndoing)
				circuit.PrototypeElement = null;
			// With no description, a step registered during an undo is named "Undo", and any other
			// step is named "Set".
			var name = circuit.UndoActionDescription ??
				(UndoManager.IsUndoing ? "Undo" : "Set");
            UndoManager.RegisterUndoCommand<UndoWrapper>(name);
			hasUnsavedChanges = true;
			CountChange();
		}

		static void UndoWrapped(NSObject obj)
		{
			// Uses the app's current document rather than the sender, because this static callback
			// gets no document of its own.
			var doc = Document.CircuitDocument;
			doc.UndoManager.RegisterUndoCommand <UndoWrapper>(" ");
		}

		public void LoadFromTemplate(TemplateItem item)
		{
			if (item.FilePath == null)
			{
				throw new ArgumentNullException(nameof(item.FilePath));
			}

			// The copy in memory lets the same bytes be read from the start again between the BSON
			// probe and the real load.
			var mem = new MemoryStream();
			using (var file = File.OpenRead(item.FilePath))
			{
				file.CopyTo(mem);
			}

			mem.Seek(0, SeekOrigin.Begin);
			LoadFromStream(mem);
			RemoveTemplate();
		}

		private void LoadFromStream(Stream mem)
		{
			Elements.Circuit? circuit;
			// TryLoadBson reads from the stream, so the stream is rewound before each later read.
			if (CircuitLoader.TryLoadBson(mem))
			{
				mem.Seek(0, SeekOrigin.Begin);
				circuit = CircuitLoader.LoadBson(mem);
			}
			else
			{
				mem.Seek(0, SeekOrigin.Begin);

				var eagle = CircuitLoader.TryConvertFromEagle(mem);
				circuit = eagle.Circuit;

				// An Eagle error is only logged; any circuit the conversion returned is still
				// used.
				if (eagle.Error != null)
				{
					Debug.WriteLine($"Error parsing Eagle project");
				}
			}

			// Neither format gave a circuit, so loading fails with an exception.
			if (circuit == null)
			{
				throw new Exception("Could not load document");
			}

			Circuit = circuit;
		}

		void RemoveTemplate()
		{
			// Writes the loaded circuit to FileUrl as a new file, passing no completion handler.
			Save(FileUrl, UIDocumentSaveOperation.ForCreating, null!);
		}

		private void ClearUnsavedChanges()
		{
			MarkSaved();
			hasUnsavedChanges = false;
		}
	}
}
