using System;
using System.Linq;
using CrossGraphics;
using CirSimLib;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using static Circuit.Scope;

namespace Circuit
{
	/// <summary>
	/// Small oscilloscope overlay on the canvas; tapping it raises Tapped.
	/// </summary>
	public class MiniScope: CanvasContent
	{
		Scope _scope;
		ScopeTrack[] _tracks = null;

		public Scope Scope {
			[MethodImpl (MethodImplOptions.NoInlining)] set {
				
			}
		}

		Theme _theme;
		Color _backgroundColor;
		Color _textBackColor;
		Font _font;

		[MethodImpl (MethodImplOptions.NoInlining)]
		void HandleScopePropertyChanged (object sender, PropertyChangedEventArgs e)
		{
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		void RefreshTracks ()
		{
			// With no circuit attached there is nothing to read, so tracks are cleared.
			if (_scope.CirSim == null)
				_tracks = null;
			else
				_tracks = _scope.ScopeTracks.Where (t => t.Type != ScopeValueType.None).ToArray ();
		}

		public Theme Theme {
			[MethodImpl (MethodImplOptions.NoInlining)] set {
				
			}
		}


		public event EventHandler Tapped;

		public bool IsVisible { [MethodImpl (MethodImplOptions.NoInlining)] get; }

		public bool HasTracks { [MethodImpl (MethodImplOptions.NoInlining)] get; }

		[MethodImpl (MethodImplOptions.NoInlining)]
		public MiniScope ()
		{
			// Starts with a detached scope so _scope is never null before Scope is set.
			this._scope = new Scope (null);
			this.PositionX = 4;
			// Negative Y offset places the view measured from the opposite edge.
			this.PositionY = -4;
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public override void Draw (IGraphics g)
		{
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public override void TouchesBegan (CanvasTouch[] touches, CanvasKeys keys)
		{
		}
	}
}
