/*
 * Defines the app's colour themes: an abstract base that holds every colour as a property, four
 * concrete themes, and fixed colour sets shared by all. Each subclass constructor sets IsDark and
 * passes six colours (background, element, text, two grid shades and panel) to SetColors, which
 * fills every other colour from those six or from constants. FromName picks a theme by its Name.
 * Static tints and the Dial and EditingMode colours don't depend on the theme.
 */
using System;
using System.Runtime.CompilerServices;
using CrossGraphics;

namespace Circuit {
public abstract class Theme
{
	// App background color (not of a text entry element)
	public CrossGraphics.Color BackgroundColor { get; protected set; }
	/// <summary>
	/// Both tints are fixed in the static constructor rather than per theme: TintColor is white,
	/// and VibrantTintColor is the same orange as the dial's Highlight and Pin.
	/// </summary>
	public static readonly CrossGraphics.Color TintColor;
	public static readonly CrossGraphics.Color VibrantTintColor;

	public CrossGraphics.Color ElementColor { get; protected set; }
	public CrossGraphics.Color ElementFillColor { get; protected set; }
	public CrossGraphics.Color ElementSecondaryColor { get; protected set; }
	public CrossGraphics.Color ElementTextColor { get; protected set; }
	public CrossGraphics.Color ElementSecondaryTextColor { get; protected set; }
	public CrossGraphics.Color CircuitNameColor { get; protected set; }
	public CrossGraphics.Color TextColor { get; protected set; }

    public string BackgroundTexture { get; protected set; }
	public CrossGraphics.Color TextBackgroundColor { get; protected set; }
	public CrossGraphics.Color PanelBackgroundColor { get; protected set; }
	public CrossGraphics.Color ToolbarBackgroundColor { get; protected set; }
	public CrossGraphics.Color GridLightLineColor { get; protected set; }
	public CrossGraphics.Color GridDarkLineColor { get; protected set; }

	public CrossGraphics.Color LedLitColor { get; protected set; }
	public CrossGraphics.Color LedDimColor { get; protected set; }

	public CrossGraphics.Color SelectColor { get; protected set; }
	public CrossGraphics.Color SelectIndirectColor { get; protected set; }
	public CrossGraphics.Color SelectTextColor { get; protected set; }

	public CrossGraphics.Color ReticleBadColor { get; protected set; }
	public CrossGraphics.Color ReticleOnNodeColor { get; protected set; }
	public CrossGraphics.Color WiringLineColor { get; protected set; }
	public CrossGraphics.Color WiringOnNodeColor { get; protected set; }

	public CrossGraphics.Color ErrorColor { get; protected set; }
	public CrossGraphics.Color ErrorTextColor { get; protected set; }

	public CrossGraphics.Color WarningColor { get; protected set; }

	public CrossGraphics.Color GaugeBackgroundColor { get; protected set; }
	public CrossGraphics.Color GaugeLabelColor { get; protected set; }
	public CrossGraphics.Color GaugeValueColor { get; protected set; }

	public static Func<bool> IsSystemDark;

	/// <summary>
	/// Set in each subclass constructor: true for Black and Blue, false for White and Paper.
	/// </summary>
	public bool IsDark { [MethodImpl(MethodImplOptions.NoInlining)] get; protected set; }

	/// <summary>
	/// The colour of the labels drawn beside instruments such as the dial.
	/// </summary>
	public System.Drawing.Color LabelText { get; protected set; }

	/// <summary>
	/// The dial's colours, the same in every theme.
	/// </summary>
	public static class Dial
	{
		public static readonly System.Drawing.Color Highlight = System.Drawing.Color.FromArgb(0xfd, 0x8d, 0);
		public static readonly System.Drawing.Color Back = System.Drawing.Color.FromArgb(0x30, 0x30, 0x30);
		public static readonly System.Drawing.Color Mid = System.Drawing.Color.FromArgb(0x60, 0x60, 0x60);
		public static readonly System.Drawing.Color Arrow = System.Drawing.Color.White;
		public static readonly System.Drawing.Color Pin = System.Drawing.Color.FromArgb(0xfd, 0x8d, 0);
	}

	/// <summary>
	/// The editing modes' colours, the same in every theme.
	/// </summary>
	public static class EditingMode
	{
		/// <summary>
		/// Same RGB as SelectIndirectColor, but as a System.Drawing colour.
		/// </summary>
		public static readonly System.Drawing.Color WireSelected = System.Drawing.Color.FromArgb(0x80, 0xc0, 0xff);
	}

	/// <summary>
	/// The four themes by their names; null for a name none has.
	/// </summary>
	public static Theme FromName(string name)
	{
		// Builds a new instance of every theme on each call, so each caller gets its own object.
		// The match ignores case, so "paper" finds PaperTheme, and a null or unknown name falls
		// through to null.
		foreach (var t in new Theme[] { new BlackTheme(), new WhiteTheme(), new PaperTheme(), new BlueTheme() })
			if (string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase))
				return t;
		return null;
	}

	/// <summary>
	/// Sets the colours every theme derives the same way from its background, elements and text.
	/// </summary>
	protected void SetColors(CrossGraphics.Color background, CrossGraphics.Color element, CrossGraphics.Color text, CrossGraphics.Color gridLight, CrossGraphics.Color gridDark, CrossGraphics.Color panel)
	{
		BackgroundColor = background;
		ElementColor = element;
		// Fill and text background take the background colour, so filled element bodies match the
		// canvas.
		ElementFillColor = background;
		// The dark grid-line colour doubles as the colour of secondary element lines and text.
		ElementSecondaryColor = gridDark;
		ElementTextColor = text;
		ElementSecondaryTextColor = gridDark;
		CircuitNameColor = text;
		TextColor = text;
		TextBackgroundColor = background;
		PanelBackgroundColor = panel;
		ToolbarBackgroundColor = panel;
		GridLightLineColor = gridLight;
		GridDarkLineColor = gridDark;
		// From here down to the gauge colours, the LED, selection, reticle, wiring-node, error and
		// warning colours are constants shared by all four themes.
		LedLitColor = new CrossGraphics.Color(0xff, 0x30, 0x30);
		LedDimColor = new CrossGraphics.Color(0x60, 0x20, 0x20);
		SelectColor = new CrossGraphics.Color(0, 0xc0, 0xff);
		SelectIndirectColor = new CrossGraphics.Color(0x80, 0xc0, 0xff);
		// Selected text takes the background colour, for example black in BlackTheme and white in
		// WhiteTheme.
		SelectTextColor = background;
		ReticleBadColor = new CrossGraphics.Color(0xff, 0x40, 0x40);
		ReticleOnNodeColor = new CrossGraphics.Color(0x40, 0xff, 0x40);
		// Wiring lines match the element colour; only the on-node marker is a fixed green.
		WiringLineColor = element;
		WiringOnNodeColor = new CrossGraphics.Color(0x40, 0xff, 0x40);
		ErrorColor = new CrossGraphics.Color(0xff, 0x20, 0x20);
		ErrorTextColor = CrossGraphics.Color.White;
		WarningColor = new CrossGraphics.Color(0xff, 0xc0, 0);
		GaugeBackgroundColor = panel;
		GaugeLabelColor = text;
		GaugeValueColor = text;
		// Copies the text colour's R, G and B into System.Drawing; FromArgb with three arguments
		// makes it fully opaque whatever the source alpha.
		LabelText = System.Drawing.Color.FromArgb(text.R, text.G, text.B);
	}

	public abstract string Name { get; }

	/// <summary>
	/// Every theme defined here passes false to the base constructor.
	/// </summary>
	public bool IsAutoDarkLight { get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

	[MethodImpl(MethodImplOptions.NoInlining)]
	public Theme(bool isAutoDarkLight)
	{
		IsAutoDarkLight = isAutoDarkLight;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	static Theme()
	{
		// Set once, before any theme is used.
		TintColor = new CrossGraphics.Color(0xff, 0xff, 0xff);
		VibrantTintColor = new CrossGraphics.Color(0xfd, 0x8d, 0);
	}

} // HS: Theme

public class BlackTheme : Theme
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	public BlackTheme() : base(false)
	{
		IsDark = true;
		// Arguments in SetColors order: background, element, text, light grid line, dark grid
		// line, panel. Here that is a black canvas with white elements and text.
		SetColors(new CrossGraphics.Color(0, 0, 0), CrossGraphics.Color.White, CrossGraphics.Color.White, new CrossGraphics.Color(0x20, 0x20, 0x20), new CrossGraphics.Color(0x40, 0x40, 0x40), new CrossGraphics.Color(0x18, 0x18, 0x18));
	}

	public override string Name { [MethodImpl(MethodImplOptions.NoInlining)] get => "Black"; }
} // HS: BlackTheme

public class WhiteTheme : Theme
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	public WhiteTheme() : base(false)
	{
		IsDark = false;
		SetColors(CrossGraphics.Color.White, CrossGraphics.Color.Black, CrossGraphics.Color.Black, new CrossGraphics.Color(0xe8, 0xe8, 0xe8), new CrossGraphics.Color(0xc0, 0xc0, 0xc0), new CrossGraphics.Color(0xf0, 0xf0, 0xf0));
	}

	public override string Name { [MethodImpl(MethodImplOptions.NoInlining)] get => "White"; }
} // HS: WhiteTheme

public class PaperTheme : Theme
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	public PaperTheme() : base(false)
	{
		IsDark = false;
		// A warm off-white canvas with one dark brown for elements and text; its grid and panel
		// shades sit between those two.
		SetColors(new CrossGraphics.Color(0xf4, 0xec, 0xd8), new CrossGraphics.Color(0x30, 0x28, 0x20), new CrossGraphics.Color(0x30, 0x28, 0x20), new CrossGraphics.Color(0xe4, 0xda, 0xc4), new CrossGraphics.Color(0xc8, 0xbc, 0xa4), new CrossGraphics.Color(0xe8, 0xe0, 0xcc));
	}

	public override string Name { [MethodImpl(MethodImplOptions.NoInlining)] get => "Paper"; }
} // HS: PaperTheme

public class BlueTheme : Theme
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	public BlueTheme() : base(false)
	{
		IsDark = true;
		// A dark blue canvas; the grid lines are lighter blues and the panel is darker than the
		// background.
		SetColors(new CrossGraphics.Color(0x10, 0x30, 0x60), CrossGraphics.Color.White, CrossGraphics.Color.White, new CrossGraphics.Color(0x20, 0x44, 0x78), new CrossGraphics.Color(0x38, 0x5c, 0x90), new CrossGraphics.Color(0x0c, 0x24, 0x48));
	}

	public override string Name { [MethodImpl(MethodImplOptions.NoInlining)] get => "Blue"; }
} // HS: BlueTheme

} // NS: Circuit
