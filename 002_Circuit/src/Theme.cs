using System;
using System.Runtime.CompilerServices;
using CrossGraphics;

namespace Circuit {
/// <summary>
/// Base colour scheme; the colours are set by subclasses, while the tint colours are static and the
/// same for every theme.
/// </summary>
public abstract class Theme
{
	// App background color (not of a text entry element)
	public CrossGraphics.Color BackgroundColor { get; protected set; }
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

	/// <summary>
	/// Supplied by the host to report whether the system is in dark mode; it is null until
	/// assigned.
	/// </summary>
	public static Func<bool> IsSystemDark;

	public bool IsDark { [MethodImpl(MethodImplOptions.NoInlining)] get; }

	public abstract string Name { get; }

	/// <summary>
	/// Fixed at construction; all four themes shown pass false.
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
		// White tint, shared by all themes.
		TintColor = new CrossGraphics.Color(0xff, 0xff, 0xff);
		VibrantTintColor = new CrossGraphics.Color(0xfd, 0x8d, 0);
	}

} // HS: Theme

/// <summary>
/// Fixed dark theme, not tied to the system appearance.
/// </summary>
public class BlackTheme : Theme
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	public BlackTheme() : base(false)
	{
	}

	public override string Name { [MethodImpl(MethodImplOptions.NoInlining)] get; }
} // HS: BlackTheme

/// <summary>
/// Fixed light theme, not tied to the system appearance.
/// </summary>
public class WhiteTheme : Theme
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	public WhiteTheme() : base(false)
	{
	}

	public override string Name { [MethodImpl(MethodImplOptions.NoInlining)] get; }
} // HS: WhiteTheme

public class PaperTheme : Theme
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	public PaperTheme() : base(false)
	{
	}

	public override string Name { [MethodImpl(MethodImplOptions.NoInlining)] get; }
} // HS: PaperTheme

public class BlueTheme : Theme
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	public BlueTheme() : base(false)
	{
	}

	public override string Name { [MethodImpl(MethodImplOptions.NoInlining)] get; }
} // HS: BlueTheme

} // NS: Circuit
