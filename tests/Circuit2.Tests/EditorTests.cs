/*
 * Drives the Circuit2 editor end to end through UIKit, SceneKit and document APIs, checking the
 * circuit, undo stack, camera, inspector and saved file after each step. Most tests build a
 * circuit in memory, and `Open` saves it to a temp file and hands it to the document browser's
 * pick callback, which yields the presented `EditorViewController`. They then feed synthetic
 * touches through `Touch` at points from `OnScreen` and pump the main run loop with `RunUntil` so
 * frames and simulation advance. The last two tests start the whole app on a separate thread and
 * reach its objects only through `OnMain` and `Await`, stopping that thread's run loop when done.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Circuit2.Elements;
using Circuit2.Elements.Actuators;
using Circuit2.Elements.Batteries;
using Circuit2.Views;
using CoreGraphics;
using Foundation;
using SceneKit;
using UIKit;
using Xunit;

namespace Circuit2.Tests
{
	/// <summary>
	/// xUnit never runs tests of one collection in parallel, which keeps these tests from sharing
	/// the main run loop and the static `Document.CircuitDocument` at the same time.
	/// </summary>
	[Collection ("Document")]
	public class EditorTests
	{
		/// <summary>
		/// The document picked in the browser, shown in the editor it presents.
		/// </summary>
		static EditorViewController Open (Elements.Circuit circuit)
		{
			// A random name gives each call a fresh file, so no test opens a document written by
			// another.
			var path = Path.Combine (Path.GetTempPath (), Path.GetRandomFileName () + ".icircuit3d");
			// The document must exist on disk before the browser's delegate is told it was picked.
			new CircuitDocument (NSUrl.FromFilename (path)) { Circuit = circuit }.Save (NSUrl.FromFilename (path), UIDocumentSaveOperation.ForCreating, null);
			var browser = new UIDocumentBrowserViewController (new[] { DocumentsBrowserDelegate.DocumentType }) { Delegate = new DocumentsBrowserDelegate () };
			// Calling the delegate directly stands in for a user's pick; the delegate then
			// presents a navigation controller over the browser.
			browser.Delegate.DidPickDocumentsAtUrls (browser, new[] { NSUrl.FromFilename (path) });
			// `IsType` fails the test unless the top controller is the editor, and returns it
			// typed.
			return Assert.IsType<EditorViewController> (((UINavigationController) browser.PresentedViewController).TopViewController);
		}

		/// <summary>
		/// One `UITouch` is moved through every later point, so a single point is a tap and more
		/// points make a drag; an empty path throws on `path[0]`.
		/// </summary>
		static void Touch (UIView view, params CGPoint[] path)
		{
			var touch = new UITouch (view, path[0]);
			// The same set goes to every phase so the view sees one continuing touch rather than
			// new ones.
			var set = new NSSet (touch);
			view.TouchesBegan (set, new UIEvent (set));
			foreach (var p in path.Skip (1)) {
				touch.MoveTo (p);
				view.TouchesMoved (set, new UIEvent (set));
			}
			view.TouchesEnded (set, new UIEvent (set));
		}

		/// <summary>
		/// `ProjectPoint` also returns a depth, which is dropped to get view coordinates.
		/// </summary>
		static CGPoint OnScreen (SCNView view, SCNVector3 world) => view.ProjectPoint (world).ToCGPoint ();

		/// <summary>
		/// Runs the main loop, and with it the renderer's frames, until done or 5 s have passed.
		/// </summary>
		static void RunUntil (Func<bool> done)
		{
			// The time is checked before `done`, and the loop returns quietly on timeout, so each
			// caller asserts its condition afterwards.
			for (var end = DateTime.UtcNow.AddSeconds (5); DateTime.UtcNow < end && !done ();)
				NSRunLoop.Main.RunOnce (TimeSpan.FromMilliseconds (20));
		}

		[Fact]
		public void APickedDocumentIsShownInTheEditorAndSimulatesUnderTheRenderer ()
		{
			// Two wires close a loop through the 3 V cell and the 6 Ω motor, which should draw 3 /
			// 6 = 0.5 A.
			var c = new Elements.Circuit ();
			c.Add (new AABattery { Name = "A", Voltage = 3 });
			c.Add (new DCMotor { Name = "M", InternalResistance = 6 });
			c.Add (new Wire (c.Children[0].Ports[0], c.Children[1].Ports[0]));
			c.Add (new Wire (c.Children[1].Ports[1], c.Children[0].Ports[1]));

			var editor = Open (c);

			Assert.Equal (new[] { "A", "M" }, editor.Circuit.Children.Take (2).Select (x => x.Name));
			Assert.Same (editor, editor.Circuit.Editor);
			Assert.Contains (editor.SceneView, editor.View.Subviews);
			Assert.NotNull (editor.Circuit.Node.ParentNode);
			// The editor starts simulating as soon as it opens the document.
			Assert.True (editor.Circuit.IsSimulating);
			var motor = (DCMotor) editor.Circuit.Children[1];
			var beat = false;
			editor.HeartbeatReceiver.OnNextHeartbeat (() => beat = true);
			// The power readout is the first label of the one power view.
			var power = editor.View.GetSubviews<UI.CircuitPowerView> ().Single ().GetSubviews<UILabel> ().First ();
			try {
				// All three are awaited together because each comes from a different frame or
				// callback.
				RunUntil (() => beat && motor.Current > 0 && power.Text != null);
				Assert.True (beat);
				Assert.Equal (0.5, motor.Current, 2);
				Assert.StartsWith ("Using", power.Text);
			}
			finally {
				// Turning the visible switch off and sending `ValueChanged` acts as the user
				// would, and the `finally` does it even when an assert fails, so the simulation
				// never outlives the test.
				var sim = editor.View.GetSubviews<UISwitch> ().Single (x => !x.Hidden);
				sim.On = false;
				sim.SendActionForControlEvents (UIControlEvent.ValueChanged);
			}
			// The switch both stops the simulation and removes the power view.
			Assert.False (editor.Circuit.IsSimulating);
			Assert.Empty (editor.View.GetSubviews<UI.CircuitPowerView> ());
		}

		[Fact]
		public void TouchesSelectDragAndWirePartsUndoTakesTheDragBackAndDoneSaves ()
		{
			var c = new Elements.Circuit ();
			c.Add (new AABattery { Name = "A" });
			// The motor sits 3 units left so it is not under the battery's centre.
			c.Add (new DCMotor { Name = "M", Transform = SCNMatrix4.CreateTranslation (-3, 0, 0) });
			var editor = Open (c);
			editor.Circuit.IsSimulating = false;
			var a = editor.Circuit.Children[0];
			var m = editor.Circuit.Children[1];
			var view = editor.SceneView;
			var undo = editor.NavigationItem.RightBarButtonItems.Single (b => b.Title == "Undo");
			var redo = editor.NavigationItem.RightBarButtonItems.Single (b => b.Title == "Redo");
			// A freshly opened document has nothing to undo.
			Assert.False (undo.Enabled);

			var start = OnScreen (view, a.Bounds.Center);
			Touch (view, start);
			Assert.Equal (new[] { a }, editor.Circuit.SelectedElements);

			// A touch-down on the selected part followed by moves drags it; it moves along X only.
			Touch (view, start, new CGPoint (start.X + 50, start.Y), new CGPoint (start.X + 100, start.Y));
			var moved = a.Node.Position;
			Assert.True (moved.X > 0.5 && Math.Abs (moved.Y) < 1e-4, $"moved to {moved}");

			// A drag from one port's projected position to another's creates a wire between them.
			Touch (view, OnScreen (view, a.Ports[0].TransformNode.WorldPosition), OnScreen (view, m.Ports[0].TransformNode.WorldPosition));
			var wire = Assert.Single (editor.Circuit.Children.OfType<Wire> ());
			Assert.Same (a.Ports[0], wire.ActiveStartPort);
			Assert.Same (m, wire.ActiveEndElement);

			// A tap near the corner, away from both parts, clears the selection.
			Touch (view, new CGPoint (5, 5));
			Assert.Empty (editor.Circuit.SelectedElements);

			// The two undos take back the wire and then the move, emptying the undo stack; the two
			// redos restore both so the save below holds the wire.
			Assert.True (undo.Enabled);
			undo.Tap ();
			Assert.Empty (editor.Circuit.Children.OfType<Wire> ());
			Assert.True (redo.Enabled);
			undo.Tap ();
			Assert.Equal (SCNVector3.Zero, a.Node.Position);
			Assert.False (undo.Enabled);
			redo.Tap ();
			redo.Tap ();

			// The browser presented the navigation controller that holds the editor.
			var browser = editor.ParentViewController.PresentingViewController;
			editor.NavigationItem.LeftBarButtonItems.Single (b => b.Title == "Done").Tap ();
			Assert.Null (browser.PresentedViewController);
			// Saving after Done runs asynchronously, so the test waits for the document to report
			// no unsaved changes.
			RunUntil (() => !Document.CircuitDocument.HasUnsavedChanges);
			// Reopening from the same URL reads what was actually written.
			var saved = new CircuitDocument (Document.CircuitDocument.FileUrl);
			saved.Open (null);
			Assert.Single (saved.Circuit.Children.OfType<Wire> ());
		}

		[Fact]
		public void ADragOnEmptyGroundPansTheCameraAndAPinchZoomsIt ()
		{
			var c = new Elements.Circuit ();
			c.Add (new AABattery { Name = "A" });
			var editor = Open (c);
			var view = editor.SceneView;
			var at = OnScreen (view, editor.Circuit.Children[0].Bounds.Center);

			// A point 200 points right of the battery is expected to hit only ground.
			var ground = new CGPoint (at.X + 200, at.Y);
			var end = new CGPoint (ground.X + 60, ground.Y + 20);
			// `PointOnLevel` gives the world point at height 0 under the finger; `.Value` throws
			// if no such point is found.
			var under = UI.SceneController.PointOnLevel (view, ground, 0).Value;
			Touch (view, ground, new CGPoint (ground.X + 30, ground.Y), end);
			// A pan keeps the grabbed ground point under the finger, so it ends where the drag
			// ended, within one point.
			Assert.Equal (end.X, OnScreen (view, under).X, 1);
			Assert.Equal (end.Y, OnScreen (view, under).Y, 1);

			var far = (editor.CameraNode.WorldPosition - under).Length;
			// The fingers start 40 points apart and end 80 apart; doubling the spread should halve
			// the camera's distance to the point.
			var f1 = new UITouch (view, new CGPoint (end.X - 20, end.Y));
			var f2 = new UITouch (view, new CGPoint (end.X + 20, end.Y));
			var both = new NSSet (f1, f2);
			view.TouchesBegan (both, new UIEvent (both));
			f1.MoveTo (new CGPoint (end.X - 40, end.Y));
			f2.MoveTo (new CGPoint (end.X + 40, end.Y));
			view.TouchesMoved (both, new UIEvent (both));
			view.TouchesEnded (both, new UIEvent (both));
			Assert.Equal (far / 2, (editor.CameraNode.WorldPosition - under).Length, 3);
		}

		[Fact]
		public void ACutOfAWiredBatteryIsOneUndoStepAndTheMotorStopsUntilItIsUndone ()
		{
			var c = new Elements.Circuit ();
			c.Add (new AABattery { Name = "A", Voltage = 3 });
			c.Add (new DCMotor { Name = "M", InternalResistance = 6, Transform = SCNMatrix4.CreateTranslation (-3, 0, 0) });
			c.Add (new Wire (c.Children[0].Ports[0], c.Children[1].Ports[0]));
			c.Add (new Wire (c.Children[1].Ports[1], c.Children[0].Ports[1]));
			var editor = Open (c);
			var parts = editor.Circuit.Children.ToArray ();
			var motor = (DCMotor) parts[1];
			try {
				RunUntil (() => motor.Current > 0.4);
				// The tap selects the battery so `Cut` acts on it.
				Touch (editor.SceneView, OnScreen (editor.SceneView, parts[0].Bounds.Center));
				editor.Cut (null);
				// Cutting the battery also removes both wires that joined it, leaving only the
				// motor.
				Assert.Same (motor, editor.Circuit.Children.Single ());
				RunUntil (() => motor.Current == 0);
				Assert.Equal (0, motor.Current);

				var undo = editor.NavigationItem.RightBarButtonItems.Single (b => b.Title == "Undo");
				// A single undo restores the battery and both wires in their original order; undo
				// then being disabled shows the cut was one step and the tap added none.
				undo.Tap ();
				Assert.True (parts.SequenceEqual (editor.Circuit.Children), string.Join (",", editor.Circuit.Children.Select (x => x.GetType ().Name)));
				Assert.False (undo.Enabled);
				RunUntil (() => motor.Current > 0.4);
				Assert.Equal (0.5, motor.Current, 2);
			}
			finally {
				editor.Circuit.IsSimulating = false;
			}
		}

		[Fact]
		public void AChipsValueTypedInItsInspectorGoesToItsElementAndTheCurrentFollows ()
		{
			var c = new Elements.Circuit ();
			c.Add (new AABattery { Voltage = 3 });
			// The resistor comes from the library as a `Chip`, the element type checked below.
			c.Add (Library.Load ().All.Single (i => i.Title == "Resistor").Create ());
			// The resistor is moved 40 units away so a tap on its centre does not hit the battery.
			c.Children[1].Transform = SCNMatrix4.CreateTranslation (40, 0, 0);
			c.Add (new Wire (c.Children[0].Ports[0], c.Children[1].Ports[0]));
			c.Add (new Wire (c.Children[1].Ports[1], c.Children[0].Ports[1]));
			var editor = Open (c);
			var r = (Elements.Circuit1.Chip)editor.Circuit.Children[1];
			var at = OnScreen (editor.SceneView, r.Bounds.Center);
			// The first tap selects the part; the second, on the selected part, opens its
			// inspector.
			Touch (editor.SceneView, at);
			Touch (editor.SceneView, at);

			var popup = Assert.IsType<UI.InspectorEditViewController> (((UINavigationController)editor.PresentedViewController).TopViewController);
			var text = popup.View.GetSubviews<UI.DialEditor> ().Single (x => x.EditInfo.PrettyName == "Resistance (Ω)").GetSubviews<UITextField> ().Single ();
			// The text "2.2k" is stored as 2200, which the element's dump ends with.
			text.Type ("2.2k");
			text.SendActionForControlEvents (UIControlEvent.EditingDidEnd);
			Assert.EndsWith (" 2200", r.Dump);
			try {
				// With 3 V across 2200 Ω the current should settle at about 1.364 mA, within 1e-6
				// A.
				RunUntil (() => Math.Abs (r.Current - 3 / 2200.0) <= 1e-6);
				Assert.Equal (3 / 2200.0, r.Current, 6);
			}
			finally {
				editor.Circuit.IsSimulating = false;
			}
		}

		[Fact]
		public void LockedInTheSchematicOnlyModeNoPartIsDraggedAndUnlockedTouchesEditAgain ()
		{
			var c = new Elements.Circuit ();
			c.Add (new AABattery { Name = "A" });
			var editor = Open (c);
			editor.EditMode = EditMode.SchematicOnly;
			var a = editor.Circuit.Children[0];
			var view = editor.SceneView;
			var at = OnScreen (view, a.Bounds.Center);
			// The lock toggle is the last left bar item.
			var lockItem = editor.NavigationItem.LeftBarButtonItems.Last ();

			lockItem.Tap ();
			Touch (view, at, new CGPoint (at.X + 50, at.Y), new CGPoint (at.X + 100, at.Y));
			// While locked, the drag leaves the battery at the origin.
			Assert.Equal (SCNVector3.Zero, a.Node.Position);

			lockItem.Tap ();
			// After unlocking, a tap on empty space clears any selection before the part is tapped
			// again.
			Touch (view, new CGPoint (5, 5));
			Touch (view, at);
			Assert.Equal (new[] { a }, editor.Circuit.SelectedElements);
			Touch (view, at, new CGPoint (at.X + 50, at.Y), new CGPoint (at.X + 100, at.Y));
			Assert.True (a.Node.Position.X > 0.5, $"moved to {a.Node.Position}");
			// The centre is projected again because the battery has moved; a tap on it while
			// selected opens the inspector.
			Touch (view, OnScreen (view, a.Bounds.Center));
			Assert.IsType<UI.InspectorEditViewController> (((UINavigationController) editor.PresentedViewController).TopViewController);
		}

		[Fact]
		public void AMotorBesideACellIsSelectedDraggedAndWiredAtItsSecondLug ()
		{
			var c = new Elements.Circuit ();
			c.Add (new AABattery { Name = "A" });
			c.Add (new DCMotor { Name = "M", Transform = SCNMatrix4.CreateTranslation (40, 0, 0) });
			var editor = Open (c);
			editor.Circuit.IsSimulating = false;
			var a = editor.Circuit.Children[0];
			var m = editor.Circuit.Children[1];
			var view = editor.SceneView;
			// 25 mm long, a lug 6.9 mm beyond each end, beside a cell 50.5 mm long.
			Assert.Equal (38.8, m.Ports[0].TransformNode.WorldPosition.X - m.Ports[1].TransformNode.WorldPosition.X, 3);
			// The motor's span of 38.8 is 25 + 2 × 6.9 between its lugs, with port 0 on the larger
			// X.
			Assert.Equal (50.5, a.Bounds.Size.Y, 3);

			var at = OnScreen (view, m.Bounds.Center);
			Touch (view, at);
			Assert.Equal (new[] { m }, editor.Circuit.SelectedElements);
			Touch (view, at, new CGPoint (at.X + 50, at.Y), new CGPoint (at.X + 100, at.Y));
			Assert.True (m.Node.Position.X > 45, $"moved to {m.Node.Position}");
			// This wire runs from the cell's first port to the motor's second lug.
			Touch (view, OnScreen (view, a.Ports[0].TransformNode.WorldPosition), OnScreen (view, m.Ports[1].TransformNode.WorldPosition));
			var wire = Assert.Single (editor.Circuit.Children.OfType<Wire> ());
			Assert.Same (m.Ports[1], wire.ActiveEndPort);

			// Dragged on, the motor draws its wire longer.
			double Length ()
			{
				// The bounding box is filled by reference; its diagonal serves as the wire's drawn
				// length.
				SCNVector3 min = default, max = default;
				wire.PartNode.GetBoundingBox (ref min, ref max);
				return (max - min).Length;
			}
			// The wire's geometry appears only after a frame, so the test waits for a non-zero
			// length.
			RunUntil (() => Length () > 0);
			var before = Length ();
			// The motor's centre is projected again because it has moved; the tap reselects it
			// before the longer drag.
			at = OnScreen (view, m.Bounds.Center);
			Touch (view, at);
			Touch (view, at, new CGPoint (at.X + 100, at.Y), new CGPoint (at.X + 200, at.Y));
			RunUntil (() => Length () > before + 20);
			Assert.True (before > 0 && Length () > before + 20, $"{before} -> {Length ()}");
		}

		[Fact]
		public void ARobotImportedThroughTheEditorStandsUprightWithItsLinkAboveItsBase ()
		{
			// A fixed name under the temp folder, overwritten on each run.
			var path = Path.Combine (Path.GetTempPath (), "two-links.urdf");
			// The base is a 100 × 80 × 20 mm box; the arm is a 20 mm wide, 100 mm cylinder whose
			// visual sits 50 mm up its link, and the fixed joint places the link 10 mm above the
			// base.
			File.WriteAllText (path, @"<robot name=""t""><link name=""base""><visual><geometry><box size=""0.1 0.08 0.02""/></geometry></visual></link>
				<link name=""arm""><visual><origin xyz=""0 0 0.05""/><geometry><cylinder radius=""0.01"" length=""0.1""/></geometry></visual></link>
				<joint name=""j"" type=""fixed""><parent link=""base""/><child link=""arm""/><origin xyz=""0 0 0.01""/></joint></robot>");
			var editor = Open (new Elements.Circuit ());

			editor.ShowImportTypeMenu (null);
			var menu = (UIAlertController)editor.PresentedViewController;
			// Choosing "Robot" presents a document picker, and picking the file imports it.
			menu.Choose (menu.Actions.Single (a => a.Title == "Robot"));
			((UIDocumentPickerViewController)editor.PresentedViewController).Pick (new[] { NSUrl.FromFilename (path) });

			// The arm's middle stands 10 + 50 mm straight above the base's, where the file puts it.
			var d = editor.Circuit.Children[1].Node.WorldPosition - editor.Circuit.Children[0].Node.WorldPosition;
			// URDF lengths are in metres and its z is the scene's Y, so 0.01 + 0.05 m becomes 60
			// on Y.
			Assert.Equal ((0, 60, 0), (Math.Round (d.X, 3), Math.Round (d.Y, 3), Math.Round (d.Z, 3)));
			// The base lies flat, 20 mm high; the arm stands 100 mm up its z, the scene's Y.
			(double, double, double) Size (Element e) => (Math.Round (e.Bounds.Size.X), Math.Round (e.Bounds.Size.Y), Math.Round (e.Bounds.Size.Z));
			// The box's 0.1, 0.08, 0.02 m become X 100, Z 80 and Y 20 once z maps to Y.
			Assert.Equal ((100, 20, 80), Size (editor.Circuit.Children[0]));
			// The cylinder is 2 × 0.01 m wide on X and Z and 0.1 m long on Y.
			Assert.Equal ((20, 100, 20), Size (editor.Circuit.Children[1]));
		}

		[Fact]
		public void WiresOnImportedBoardsAndARobotsJointReopenOnTheirPinsAndCopyWhole ()
		{
			var c = new Elements.Circuit ();
			// The board is built from the Eagle text in `FormatsTests.Uno`, and must yield a port
			// named "5V".
			var board = new Elements.Boards.EagleBoard { Name = "uno", File = new FileData { FileName = "uno.brd", Bytes = System.Text.Encoding.UTF8.GetBytes (FormatsTests.Uno) } };
			// The Fritzing part declares two connectors, GND and VCC, which become its named
			// ports.
			var part = new Elements.Boards.FritzingPart { Name = "sensor", File = new FileData { FileName = "sensor.fzp",
				Bytes = System.Text.Encoding.UTF8.GetBytes (@"<module><connectors><connector id=""c0"" name=""GND""/><connector id=""c1"" name=""VCC""/></connectors></module>") } };
			var robot = new FileFormats.Urdf.UrdfDocument (System.Text.Encoding.UTF8.GetBytes (@"<robot name=""r""><link name=""base""><visual><geometry><box size=""0.1 0.1 0.02""/></geometry></visual></link>
				<link name=""ball""><visual><origin xyz=""0 0 0.03""/><geometry><sphere radius=""0.01""/></geometry></visual></link>
				<joint name=""spin"" type=""continuous""><parent link=""base""/><child link=""ball""/><origin xyz=""0 0 0.01""/></joint></robot>"));
			var cell = new AABattery ();
			// Children go in as board, part, the robot's elements and then the cell.
			foreach (var e in robot.CreateElements ().Prepend (part).Prepend (board).Append (cell))
				c.Add (e);
			// The editor's frames draw the parts before they are wired, and after they reopen.
			c.UpdateSimulation (0.01);
			c.Add (new Wire (cell.Ports[0], board.Ports.Single (p => p.Name == "5V")));
			c.Add (new Wire (cell.Ports[1], part.Ports.Single (p => p.Name == "VCC")));

			// Opening saves the circuit and reads it back, so the wires checked below are the
			// reloaded ones.
			var editor = Open (c);
			editor.Circuit.UpdateSimulation (0.01);

			var children = editor.Circuit.Children;
			var wires = children.OfType<Wire> ().ToArray ();
			// After reloading, each wire finds its pin again by element and port name.
			Assert.Equal (new[] { ("uno", "5V"), ("sensor", "VCC") }, wires.Select (w => (w.ActiveEndElement.Name, w.ActiveEndPort.Name)));
			// Each reloaded wire is the first connection on its end port.
			Assert.All (wires, w => Assert.Same (w, w.ActiveEndPort.FirstConnection));
			var joint = Assert.Single (children.OfType<ContinuousJoint> ());
			Assert.Equal (("base", "ball"), (joint.ActiveStartElement.Name, joint.ActiveEndElement.Name));
			// The ball's link lies 10 mm from the joint plus 30 mm for its visual, 40 above the
			// base on Y.
			Assert.Equal (40, joint.ActiveEndElement.Node.WorldPosition.Y - joint.ActiveStartElement.Node.WorldPosition.Y, 3);

			editor.SelectAll (null);
			// Duplicating everything doubles every element: one of each becomes two, and the two
			// wires become four.
			editor.Circuit.DuplicateSelection (Library.Load (), true);
			editor.SelectAll (null);
			editor.Copy (null);
			// Copy and paste of the doubled set doubles it again: four of each element, eight
			// wires.
			editor.Paste (null);
			Assert.All (children.GroupBy (e => e.GetType ()), g => Assert.Equal (g.Key == typeof (Wire) ? 8 : 4, g.Count ()));
			// Every connection, the joints included, is listed on both of its ports, so copies are
			// joined to the copied ports rather than the originals.
			Assert.All (children.OfType<Connection> (), w => Assert.Contains (w, w.ActiveStartPort.Connections.Intersect (w.ActiveEndPort.Connections)));
		}

		[Fact]
		public void ATapOnTheSelectedPartOpensItsInspectorWhoseEditorsEditIt ()
		{
			var c = new Elements.Circuit ();
			c.Add (new AABattery { Name = "A" });
			var editor = Open (c);
			var a = (AABattery) editor.Circuit.Children[0];
			var at = OnScreen (editor.SceneView, a.Bounds.Center);

			Touch (editor.SceneView, at);
			Touch (editor.SceneView, at);

			var popup = Assert.IsType<UI.InspectorEditViewController> (((UINavigationController) editor.PresentedViewController).TopViewController);
			Assert.Same (a, popup.Element);
			var voltage = popup.View.GetSubviews<UI.DialEditor> ().Single (x => x.EditInfo.PrettyName == "Voltage (V)");
			var text = voltage.GetSubviews<UITextField> ().Single ();
			text.Type ("3.3");
			text.SendActionForControlEvents (UIControlEvent.EditingDidEnd);
			// The typed "3.3" reaches the battery as 3.3 V.
			Assert.Equal (3.3, a.Voltage);
			// The edit is recorded as an undo step named after the edited property.
			Assert.Equal ("Voltage", editor.Circuit.NextUndoDescription);
		}
	
		/// <summary>
		/// Runs `f` through the main run loop and hands back the value it set; callers with nothing
		/// to return give 0 to fit the `Func` shape.
		/// </summary>
		static T OnMain<T> (Func<T> f) { var r = default (T); NSRunLoop.Main.Invoke (() => r = f ()); return r; }

		static T Await<T> (Func<T> f) where T : class
		{
			// Polls every 20 ms for up to 10 s and returns the first non-null result, or null on
			// timeout, which makes the caller fail later.
			for (var end = DateTime.UtcNow.AddSeconds (10); DateTime.UtcNow < end; Thread.Sleep (20))
				if (OnMain (f) is T r)
					return r;
			return null;
		}

		/// <summary>
		/// The app's document browser, once Main runs on the thread.
		/// </summary>
		static UIDocumentBrowserViewController Start (Thread main)
		{
			// The current root is noted so a browser left from an earlier run is not taken for the
			// new app's.
			var earlier = UIApplication.SharedApplication?.KeyWindow?.RootViewController;
			main.Start ();
			// Waits until the key window's root is a browser other than the one noted.
			return Await (() => UIApplication.SharedApplication.KeyWindow?.RootViewController is UIDocumentBrowserViewController b && b != earlier ? b : null);
		}

		/// <summary>
		/// Add, the search, then a tap on the one item found; with the app running.
		/// </summary>
		static Element AddFromLibrary (EditorViewController editor, string search)
		{
			// The last right bar item is the Add button that presents the library.
			OnMain (() => { editor.NavigationItem.RightBarButtonItems.Last ().Tap (); return 0; });
			var library = Await (() => (editor.PresentedViewController as UINavigationController)?.TopViewController as UI.LibraryViewController);
			var items = OnMain (() => {
				var field = library.View.GetSubviews<UITextField> ().First ();
				field.Type (search);
				// `EditingChanged` makes the library filter its items by the typed text.
				field.SendActionForControlEvents (UIControlEvent.EditingChanged);
				return library.View.GetSubviews<SCNView> ().Single ();
			});
			// Waits until exactly one non-camera node remains and its text child reads the
			// upper-case search term.
			var found = Await (() => items.Scene.RootNode.ChildNodes.Where (n => n.Camera == null).ToArray () is var n && n.Length == 1
				&& n[0].ChildNodes.Any (t => (t.Geometry as SCNText)?.String?.ToString ().ToUpperInvariant () == search) ? n[0] : null);
			// The child count is taken before the tap so the new part can be recognised by the
			// count rising.
			var count = OnMain (() => editor.Circuit.Children.Count);
			// The found item's projected point is converted into the library view's coordinates,
			// where its tap recognizer is fired.
			OnMain (() => { library.View.GestureRecognizers.OfType<UITapGestureRecognizer> ().First ().Tap (items.ConvertPointToView (OnScreen (items, found.WorldPosition), library.View)); return 0; });
			return Await (() => editor.Circuit.Children.Count > count ? editor.Circuit.Children.Last () : null);
		}

		[Fact]
		public void InANewDocumentAPartFromTheLibraryIsSeenWholeAndOneAddedBesideItIsInspected ()
		{
			// Removing the stored bookmark keeps the app from reopening a document, so it starts
			// at the browser.
			NSUserDefaults.StandardUserDefaults.RemoveObject (new NSString (EditorViewController.OpenedUrlBookmarkDataKey));
			var main = new Thread (() => UIApplication.Main (new string[0], null, "AppDelegate"));
			try {
				var browser = Start (main);
				OnMain (() => {
					// A fresh documents directory keeps the new document apart from earlier runs.
					browser.DocumentsDirectory = Path.Combine (Path.GetTempPath (), Path.GetRandomFileName ());
					browser.RequestDocumentCreation ();
					((UI.ChooseTemplateViewController) ((UINavigationController) browser.PresentedViewController).TopViewController).CollectionView.TapItem (NSIndexPath.FromItemSection (0, 0));
					return 0;
				});
				var editor = Await (() => (browser.PresentedViewController as UINavigationController)?.TopViewController as EditorViewController);
				var view = editor.SceneView;

				var motor = Assert.IsType<DCMotor> (AddFromLibrary (editor, "DC MOTOR"));
				var at = OnMain (() => {
					// The motor is seen whole when its lugs are at least 1 point apart and within
					// half the view's width.
					var width = OnScreen (view, motor.Ports[0].TransformNode.WorldPosition).X - OnScreen (view, motor.Ports[1].TransformNode.WorldPosition).X;
					Assert.InRange (width, 1, view.Bounds.Width / 2);
					return OnScreen (view, motor.Bounds.Center);
				});
				// The motor is dragged 250 points right before the next part is added.
				OnMain (() => { Touch (view, at, new CGPoint (at.X + 100, at.Y), new CGPoint (at.X + 250, at.Y)); return 0; });

				var chip = Assert.IsType<Elements.Circuit1.Chip> (AddFromLibrary (editor, "RESISTOR"));
				OnMain (() => {
					at = OnScreen (view, chip.Bounds.Center);
					Touch (view, at);
					// Two taps, select then open, bring up the inspector for the resistor chip.
					Touch (view, at);
					return 0;
				});
				Assert.Same (chip, Await (() => (editor.PresentedViewController as UINavigationController)?.TopViewController as UI.InspectorEditViewController).Element);
			}
			finally {
				// Stopping the main run loop lets `UIApplication.Main` return so the thread can be
				// joined before the next test starts.
				NSRunLoop.Main.Stop ();
				main.Join ();
			}
		}

		[Fact]
		public void APartPickedInTheLibraryIsAddedToTheCircuit ()
		{
			var path = Path.Combine (Path.GetTempPath (), "library-test.icircuit3d");
			new CircuitDocument (NSUrl.FromFilename (path)) { Circuit = new Elements.Circuit () }.Save (NSUrl.FromFilename (path), UIDocumentSaveOperation.ForCreating, null);
			// The document's path is passed as the app's argument.
			var main = new Thread (() => UIApplication.Main (new[] { path }, null, "AppDelegate"));
			try {
				var browser = Start (main);
				// Here the editor comes up without a pick in the browser, for the file named in
				// the arguments.
				var editor = Await (() => (browser.PresentedViewController as UINavigationController)?.TopViewController as EditorViewController);
				OnMain (() => { editor.NavigationItem.RightBarButtonItems.Last ().Tap (); return 0; });
				var library = Await (() => (editor.PresentedViewController as UINavigationController)?.TopViewController as UI.LibraryViewController);
				// The first non-camera node of the library's scene is its first item.
				var item = Await (() => library.View.GetSubviews<SCNView> ().Single ().Scene.RootNode.ChildNodes.FirstOrDefault (n => n.Camera == null));
				OnMain (() => {
					var sceneView = library.View.GetSubviews<SCNView> ().Single ();
					library.View.GestureRecognizers.OfType<UITapGestureRecognizer> ().First ().Tap (sceneView.ConvertPointToView (OnScreen (sceneView, item.WorldPosition), library.View));
					return 0;
				});
				var part = Await (() => editor.Circuit.Children.FirstOrDefault ());
				// The added part has the type that the library's first entry creates.
				Assert.IsType (OnMain (() => library.library.All[0].Create ().GetType ()), part);
				Assert.True (OnMain (() => part.IsSelected));
				// Picking a part dismisses the library and leaves the new part selected.
				Assert.Null (OnMain (() => editor.PresentedViewController));
			}
			finally {
				NSRunLoop.Main.Stop ();
				main.Join ();
			}
		}
	}
}
