/*
 * Base for diode-like elements with an anode and a cathode, backed by a DiodeModel. Stamp and
 * DoStep pass the two nets and the anode-to-cathode voltage to the model. CalculateCurrent reads
 * the model's current and derives the heating from it. ForwardVoltage keeps the model's forward
 * drop in step. PaintLed is a helper for subclasses that turns per-channel intensities into
 * colours for an optional light and emitter material.
 */
namespace Circuit2.Elements.Primitives
{
  using Newtonsoft.Json;
  using System;
  using System.Runtime.CompilerServices;
  using UIKit;
  using OpenTK;
  using Utilities;
  using SceneKit;

  using static System.Math;

  public abstract class DiodeBase : CircuitElement
  {
    private const double defaultdrop = 1.1;
    protected readonly DiodeModel model;
    protected double zvoltage;

    /// <summary>
    /// The setter updates the model only when the value actually changes.
    /// </summary>
    private double fwdrop = defaultdrop;
    [Inspector(Units="V")]
    public double ForwardVoltage { get => fwdrop; [MethodImpl(MethodImplOptions.NoInlining)] set { if (SetProperty(ref fwdrop, value)) model.ForwardDrop = value; } }

    private double maxVoltage = 120;
    [Inspector(Units="V")]
    public double MaxVoltage { get => maxVoltage; [MethodImpl(MethodImplOptions.NoInlining)] set { SetProperty(ref maxVoltage, value); } }

    private double maxCurrent = 1;
    [Inspector(Units="A")]
    public double MaxCurrent { get => maxCurrent; [MethodImpl(MethodImplOptions.NoInlining)] set { SetProperty(ref maxCurrent, value); } }

    protected const float DiodeOpacity = 0.75f;

    public override string DescriptionText { [MethodImpl(MethodImplOptions.NoInlining)] get { return "Diode"; } }
    public override string WikipediaUrl { [MethodImpl(MethodImplOptions.NoInlining)] get { return "https://en.wikipedia.org/wiki/Diode"; } }
    /// <summary>
    /// Marks the element as nonlinear for the simulation.
    /// </summary>
    public override bool IsNonLinear { [MethodImpl(MethodImplOptions.NoInlining)] get; } = true;

    public override bool PortsTurnToWire { [MethodImpl(MethodImplOptions.NoInlining)] get; } = true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public DiodeBase()
    {
      // fwdrop already holds its initializer value here, so the model starts at 1.1 V.
      model = new DiodeModel(fwdrop);
      // The anode, where the current goes in, and the cathode.
      SetPorts(new[] { Lead("Anode", AnodePortWireLength), Lead("Cathode", -PortWireLength) });
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Reset(ResetOptions options)
    {
      // Clears only the model's state; the forward drop is kept.
      model.Reset();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Stamp(Simulation simulation, int[] nets, int[] volts)
    {
      model.Stamp(simulation, nets[0], nets[1]);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void DoStep(Simulation simulation, int[] nets, int[] volts)
    {
      var vd = VoltageDifference(0, 1);
      // The same voltage difference is passed for both of the model's voltage arguments.
      model.DoStep(simulation, nets[0], nets[1], vd, vd);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void CalculateCurrent(Simulation simulation, int[] nets, int[] volts)
    {
      BranchCurrent = model.Current;
      JouleHeating = VoltageDifference(0, 1)*BranchCurrent;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected static void PaintLed(double intensityR, double intensityG, double intensityB, SCNVector3 color, SCNMaterial emitterMaterial, SCNLight light, bool paintDiffuse)
    {
      // Any intensity that MathX.IsValid rejects is treated as 0 before any power is taken.
      if (!MathX.IsValid(intensityR)) intensityR = 0;
      if (!MathX.IsValid(intensityG)) intensityG = 0;
      if (!MathX.IsValid(intensityB)) intensityB = 0;

      var hue = color;
      var alpha = Pow(intensityR, 1);
      var alphaG = Pow(intensityG, 3);
      var alphaB = Pow(intensityB, 6);
      var white = Pow(Min(intensityR, Min(intensityG, intensityB)), 2);
      alpha = Max(Max(alpha, alphaG), alphaB);

      // The brightest of the three channels.
      var health = Max(intensityR, Max(intensityG, intensityB));

      var glowR = Pow(intensityR, 3);
      var glowG = Pow(intensityG, 3);
      var glowB = Pow(intensityB, 3);
      // For example, intensities (1, 0.5, 0.8) cube to 1, 0.125 and 0.512. The smallest, 0.125,
      // has a square root of about 0.354.
      var glow = Pow(Min(glowR, Min(glowG, glowB)), 0.5);

      light?.SetColor(new
        SCNVector3(
          (float)Pow(intensityR, 0.1),
          (float)Pow(intensityG, 0.1),
          (float)Pow(intensityB, 0.1))*10);

      // The diffuse colour is set to the raw intensities only when the caller asks for it.
      if (paintDiffuse)
      {
        emitterMaterial?.Diffuse.SetColor(
        new SCNVector3(
            (float)intensityR,
            (float)intensityG,
            (float)intensityB
            ));
      }

      // The colour is scaled by its own x component, then lifted by the white term plus glow. Red
      // and green get half the glow times health, and blue gets the full glow.
      var colorRand = color*hue.X + new SCNVector3((float)(white+glow*0.5*(health)), (float)(white+glow*0.5*(health)), (float)(white+glow));
      var dot = SCNVector3.Dot(color, hue);
      // A colour whose dot product with itself rounds to 0 takes colorRand outright. Otherwise it
      // moves toward colorRand by at least half, so a unit red colour moves exactly halfway.
      hue = (float)dot == 0 ? colorRand : SCNVector3.Lerp(hue, colorRand, Max(0.5f, 1 - (float)dot));

      // This sets the light again, so this colour replaces the one set above.
      light?.SetColor(hue*(float)Dots.Value);
      // Emission rises from 0.02 to 0.22 of the hue as the brightest channel goes from 0 to 1.
      emitterMaterial?.Emission.SetColor(hue*(float)(0.02 + 0.2*Max(intensityR, Max(intensityG, intensityB))));

      var c2 = hue*(float)Dots.Value;
      hue = new
        SCNVector3(
          (float)Pow(c2.X, 1),
          (float)Pow(c2.Y, 1),
          (float)Pow(c2.Z, 1))*10;
    }
  }
}
