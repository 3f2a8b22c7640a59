/*
 * Draws a small live view of a Scope's traces on the canvas and raises Tapped when touched. The
 * Scope setter and the scope's PropertyChanged events both rebuild the list of tracks to draw and
 * request a redraw. Drawing and visibility depend on that list, so a scope with no circuit or no
 * typed plots shows nothing.
 */
using System;
using System.Linq;
using CrossGraphics;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using static Circuit.Scope;

namespace Circuit
{
	public class MiniScope: CanvasContent
	{
		Scope _scope;
		/// <summary>
		/// Plots to draw. Null when the scope has no circuit.
		/// </summary>
		ScopeTrack[] _tracks = null;

		public Scope Scope {
			[MethodImpl (MethodImplOptions.NoInlining)] set {
				// The handler comes off the old scope before the swap, so the old scope no longer
				// redraws this view. A null value is replaced by an empty Scope, so _scope is
				// never null.
				_scope.PropertyChanged -= HandleScopePropertyChanged;
				_scope = value ?? new Scope (null);
				_scope.PropertyChanged += HandleScopePropertyChanged;
				RefreshTracks ();
				SetNeedsDisplay ();
			}
		}

		Theme _theme;
		Color _backgroundColor;
		Color _textBackColor;
		Font _font;

		[MethodImpl (MethodImplOptions.NoInlining)]
		void HandleScopePropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			RefreshTracks ();
			SetNeedsDisplay ();
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		void RefreshTracks ()
		{
			// A scope without a circuit shows nothing. Otherwise only plots whose type is not None
			// are drawn.
			if (_scope.Circuit == null)
				_tracks = null;
			else
				_tracks = _scope.Plots.Where (t => t.Type != ScopeValueType.None).ToArray ();
		}

		public Theme Theme {
			[MethodImpl (MethodImplOptions.NoInlining)] set {
				_theme = value;
				_backgroundColor = value.PanelBackgroundColor;
				_textBackColor = value.TextBackgroundColor;
				_font = Font.SmallFont;
				SetNeedsDisplay ();
			}
		}


		public event EventHandler Tapped;

		/// <summary>
		/// Shown while it has tracks to show.
		/// </summary>
		public bool IsVisible { [MethodImpl (MethodImplOptions.NoInlining)] get => HasTracks; }

		public bool HasTracks { [MethodImpl (MethodImplOptions.NoInlining)] get => _tracks != null && _tracks.Length > 0; }

		[MethodImpl (MethodImplOptions.NoInlining)]
		public MiniScope ()
		{
			// A placeholder scope, so the Scope setter always has an old scope to detach from.
			this._scope = new Scope (null);
			this.PositionX = 4;
			this.PositionY = -4;
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public override void Draw (IGraphics g)
		{
			if (!HasTracks)
				return;
			var frame = Bounds;
			// The traces alone, on the panel's colour, without the scope's controls.
			_scope.Draw (g, _tracks, frame, false, false, false, false);
			// The frame is then outlined in the panel background colour, over the edge of the
			// traces.
			g.SetColor (_backgroundColor);
			g.DrawRect (frame.X, frame.Y, frame.Width, frame.Height);
		}

		/// <summary>
		/// A touch on the mini scope raises Tapped, for the host to show the whole scope.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public override void TouchesBegan (CanvasTouch[] touches, CanvasKeys keys)
		{
			// One touch inside the bounds is enough. Touches elsewhere are ignored.
			if (touches.Any (t => Bounds.Contains (t.Location)))
				Tapped?.Invoke (this, EventArgs.Empty);
		}
	}
}
