/*
 * A Port stands for one electrical connection point of another element. It holds its owning
 * element, which can be set only once, plus an inner point P0, an outer point P1, a type and the
 * connections attached to it. Set fixes the type, hit box and geometry in one call.
 * UpdatePortGeometry draws wire ports as a cylinder centred between P0 and P1, and all other types
 * as a sphere at P0, using shared caches keyed by radius. Each Update reads the port's voltage
 * from its element's circuit analysis, and ShowViewMode colours the port for selection, hover and
 * the normal state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SceneKit;
using Circuit2.Utilities;
using UIKit;
using CircuitTouchLib;

namespace Circuit2.Elements
{
    /// <summary>
    /// A physically represented electrical connection point.
    /// </summary>
    [InspectorIgnore]
    public class Port : Element, INumericValueProvider
    {
        public enum Type
        {
            Internal,
            Wire,
            Lug,
            Hit,
            InnerHit,
            Hard,
        }
        
        [InspectorIgnore]
        public Element Element
        {
            get { return element; }
            set
            {
                // The element can be assigned only once and never null. The port registers itself
                // through BindReference before the field is stored, so a throw there leaves the
                // field unset.
                if (element != null)
                {
                    throw new Exception("Port cannot change element");
                }
                if (value == null)
                {
                    throw new Exception("Port element cannot be null");
                }
                value.BindReference(nameof(Element), this);
                element = value;
            }
        }

        [InspectorIgnore]
        public int Index
        {
            get { return index; }
            set
            {
                index = value;
            }
        }

        [Inspector(Units = "V")]
        public double Voltage
        {
            get
            {
                // Rounded for display, so 1.234567 reads as 1.2346.
                return Math.Round(voltage, 4);
            }
        }

        public void SetVoltage(double newVoltage)
        {
            voltage = newVoltage;
        }

        /// <summary>
        /// The port's voltage over the ground from the last step, not rounded.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public double VoltageDiff => voltage;

        /// <summary>
        /// The net the simulation put the port on; 0 while it is on none.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public int Net { get; set; }

        /// <summary>
        /// The inner and outer ends of the port, in the element's coordinates.
        /// </summary>
        [InspectorIgnore]
        public SCNVector3 P0 { get; set; }

        /// <summary>
        /// Assigning P1 directly does not rebuild the geometry; Position and Set both do.
        /// </summary>
        [InspectorIgnore]
        public SCNVector3 P1 { get; set; }

        /// <summary>
        /// Where connections attach: the outer end. Moving it moves the inner end with it.
        /// </summary>
        [InspectorIgnore]
        public SCNVector3 Position { get => P1; set { P0 += value - P1; P1 = value; UpdatePortGeometry(); } }

        /// <summary>
        /// The outward direction of the port, from its inner end to its outer end.
        /// </summary>
        [InspectorIgnore]
        public SCNVector3 Normal => (P1 - P0).Normalized();

        /// <summary>
        /// The angle of the outward direction on the ground plane, in radians from X towards Z.
        /// </summary>
        [InspectorIgnore]
        public double NormalTheta => Math.Atan2(Normal.Z, Normal.X);

        /// <summary>
        /// The node whose physics body carries the port, that body, and the node's transform.
        /// </summary>
        [InspectorIgnore]
        public (SCNNode BodyNode, SCNPhysicsBody PhysicsBody, SCNMatrix4 BodyTransform) PhysicsInfo =>
            (element.PositionNode, element.PositionNode.PhysicsBody, element.PositionNode.Transform);

        /// <summary>
        /// How far along its element's direction the port sits from the element's middle.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public double Dx { get; set; }

        /// <summary>
        /// How far a rotor port has turned, in radians.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public double TheAngleRads { get; set; }

        /// <summary>
        /// The post of a two-dimensional element the port stands for.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public global::Circuit.CircuitPoint PostPoint { get; set; }

        /// <summary>
        /// What the editor does with the port's element.
        /// </summary>
        [JsonIgnore]
        [InspectorIgnore]
        public EntryNode ParentEntryNode => element?.EntryNode;

        [InspectorIgnore]
        public bool IsInternal => type == Type.Internal;

        [InspectorIgnore]
        public bool IsHard => type == Type.Hard;

        [InspectorIgnore]
        public bool IsLug => type == Type.Lug;

        [InspectorIgnore]
        public bool IsWire => type == Type.Wire;

        [InspectorIgnore]
        public bool IsBareWireReceiver
        {
            // Write-only. It is ignored unless the port is a Wire type, and the stored flag turns
            // the port purple in Normal mode.
            set
            {
                if (IsWire)
                {
                    hidingForBareWire = value;
                }
            }
        }

        [InspectorIgnore]
        public bool IsGround
        {
            // Write-only. A ground port is drawn with opacity 0 in Normal mode.
            set
            {
                isGround = value;
            }
        }

        /// <summary>
        /// Starts as Hit, the only type that Set may replace with a different one.
        /// </summary>
        private Type type = Type.Hit;

        private Element element;
        private int index;
        
        private double voltage;

        private bool isGround;
        private bool isHardToStartTarget;

        /// <summary>
        /// The red used for Normal and Hover until DefaultColor or SetColorBasedOnName replaces it.
        /// </summary>
        private UIColor defaultColor = new UIColor(0.9f, 0, 0, 1);

        private bool hidingForBareWire;

        private readonly Collection<Connection> connections = new Collection<Connection>();

        private double hitRadius;
        private double geometryRadius;
        private Element.HitBox.Expansion expandX;
        private Element.HitBox.Expansion expandY;
        private Element.HitBox.Expansion expandZ;
        private Material material;
        private double angleRadians;

        [InspectorIgnore]
        public virtual bool CanStartWiring
        {
            // Only an unconnected port can start a wire. That means a Hard port when the element's
            // ports are not flipped, or an Internal port when they are. Every other case returns
            // false.
            get
            {
                if (HasConnection)
                {
                    return false;
                }
                if (!element.PortsAreFlipped && IsHard)
                {
                    return true;
                }
                if (element.PortsAreFlipped && IsInternal)
                {
                    return true;
                }
                return false;                
            }
        }

        [InspectorIgnore]
        public UIColor DefaultColor
        {
            set
            {
                defaultColor = value;
            }
        }

        [InspectorIgnore]
        public double DoubleValue => Voltage;

        [InspectorIgnore]
        public string ValueUnits => "V";

        [InspectorIgnore]
        public Collection<Connection> Connections => connections;

        [JsonIgnore]
        [InspectorIgnore]
        public Connection FirstConnection => connections.FirstOrDefault();

        [JsonIgnore]
        [InspectorIgnore]
        public bool HasConnection => connections.Count > 0;
        
        [InspectorIgnore]
        public Material CurrentMaterial => material;

        /// <summary>
        /// Ports move with their element and are never dragged on their own.
        /// </summary>
        public override bool IsDraggable => false;
        
        public Port()
        {
        }

        public Port(string name) : base(name)
        {
        }

        /// <summary>
        /// A port at the point, in the element's coordinates.
        /// </summary>
        public Port(double x, double y, double z)
        {
            // Both ends are at the same point, so the lug sphere sits exactly there, with hit
            // radius 0.25, radius 0.05 and lead material.
            var p = new SCNVector3(x, y, z);
            Set(Type.Lug, p, p, 0.25, HitBox.Expansion.Both, HitBox.Expansion.Both, HitBox.Expansion.Both, 0.05, CircuitTouchLib.Material.Type.Lead);
        }

        public Port(string name, Type type, SCNVector3 internalPoint, SCNVector3 externalPoint, double hitRadius,
                    Element.HitBox.Expansion expandX, Element.HitBox.Expansion expandY, Element.HitBox.Expansion expandZ,
                    double geometryRadius, Material material, double angleRadians = 0) : this(name)
        {
            Set(type, internalPoint, externalPoint, hitRadius, expandX, expandY, expandZ, geometryRadius, material, angleRadians);
        }

        /// <summary>
        /// Designates the 3 valid external wiring types for the element
        /// </summary>
        /// <param name="type"></param>
        public void Set(Type type, SCNVector3 internalPoint, SCNVector3 externalPoint, double hitRadius,
                        Element.HitBox.Expansion expandX, Element.HitBox.Expansion expandY, Element.HitBox.Expansion expandZ,
                        double geometryRadius, Material material, double angleRadians = 0)
        {
            // The type can change only away from Hit, so a second Set with a different type
            // throws. Repeating the same type is allowed.
            if (this.type != type && this.type != Type.Hit)
            {
                throw new Exception("Internal physical");
            }

            this.hitRadius = hitRadius;
            this.expandX = expandX;
            this.expandY = expandY;
            this.expandZ = expandZ;
            this.geometryRadius = geometryRadius;
            this.material = material;
            this.angleRadians = angleRadians;

            this.type = type;
            P0 = internalPoint;
            P1 = externalPoint;

            // The hit box is reset after the new points are stored, and the geometry is rebuilt
            // from them last.
            ResetHitBox();

            UpdatePortGeometry();
        }

        [InspectorIgnore]
        public void SetColorBasedOnName()
        {
            SetColorBasedOnName(Name);
        }

        public void SetColorBasedOnName(string name)
        {
            // Checks "base", then "emitter", then "collector", ignoring case, and the first match
            // wins, so "base-emitter" gets blue. A null or unmatched name gives black.
            if (name?.ToLower().Contains("base") ?? false)
            {
                DefaultColor = UIColor.Blue;
            }
            else if (name?.ToLower().Contains("emitter") ?? false)
            {
                DefaultColor = UIColor.Yellow;
            }
            else if (name?.ToLower().Contains("collector") ?? false)
            {
                DefaultColor = UIColor.Orange;
            }
            else
            {
                DefaultColor = UIColor.Black;
            }
        }

        /// <summary>
        /// Keys are the radius in thousandths, truncated to int. A radius of 0.25 gives key 250 and
        /// a geometry of radius 0.25, and radii within the same thousandth share one geometry.
        /// </summary>
        static readonly Cache<int, SCNGeometry> wireGeometries = new Cache<int, SCNGeometry>(radius =>
        {
            return SCNCylinder.Create(radius / 1000f, 1);
        });

        static readonly Cache<int, SCNGeometry> lugGeometries = new Cache<int, SCNGeometry>(radius =>
        {
            return SCNSphere.Create(radius / 1000f);
        });

        private void UpdatePortGeometry()
        {
            SCNGeometry geometry;
            // The wire cylinder has a fixed height of 1. It is turned a quarter turn about Z
            // combined with angleRadians about X, and centred at the midpoint of P0 and P1.
            if (type == Type.Wire)
            {
                int geomKey = (int)(geometryRadius * 1000);
                geometry = wireGeometries[geomKey];
                
                TransformNode.Transform = SCNMatrix4.CreateRotationX((float)angleRadians) * SCNMatrix4.CreateRotationZ((float)(Math.PI / 2));
                TransformNode.Position = (P1 + P0) / 2;
            }
            else
            {
                int geomKey = (int)(geometryRadius * 1000);
                geometry = lugGeometries[geomKey];

                TransformNode.Transform = SCNMatrix4.Identity;
                TransformNode.Position = P0;
            }

            // When elements are not animatable, the geometry swap runs inside Animation.Disable().
            if (ElementsAreAnimatable)
            {
                geometryNode.Geometry = geometry;
            }
            else
            {
                using (Animation.Disable())
                {
                    geometryNode.Geometry = geometry;
                }
            }
        }

        public void AddConnection(Connection connection)
        {
            // A null connection is rejected with NullReferenceException before it can reach the
            // list.
            if (connection == null)
            {
                throw new NullReferenceException(nameof(connection));
            }
            
            connections.Add(connection);
        }

        public void RemoveConnection(Connection connection)
        {
            connections.Remove(connection);
        }

        public override void Update(ref UpdateInfo info)
        {
            var circuit = element.Circuit;
            // Uses the first analysis available: motor Norton, then motor Thevenin, then DC. An
            // unconnected port is set to 0 V without asking the analysis.
            var analysis = circuit.MotorNorton ?? circuit.MotorThevenin ?? circuit.Dc;
            double v = 0;
            if (HasConnection)
            {
                v = analysis.GetPortVoltage(this);
            }
            SetVoltage(v);
        }

        protected override void ShowViewMode(ViewMode mode)
        {
            base.ShowViewMode(mode);
            
            // Selected and Editing look the same: cyan and emissive. Hover shows the default
            // colour at half alpha. Normal restores the default colour, or purple for a bare-wire
            // receiver, and makes ground ports invisible. Other modes leave the material
            // unchanged.
            switch (mode)
            {
                case ViewMode.Selected:
                    material.DiffuseColor = UIColor.Cyan;
                    material.EmissionColor = UIColor.Cyan;
                    geometryNode.Opacity = 1;
                    break;

                case ViewMode.Editing:
                    material.DiffuseColor = UIColor.Cyan;
                    material.EmissionColor = UIColor.Cyan;
                    geometryNode.Opacity = 1;
                    break;

                case ViewMode.Hover:
                    material.DiffuseColor = defaultColor.ColorWithAlpha(0.5f);
                    material.EmissionColor = UIColor.Black;
                    geometryNode.Opacity = 1;
                    break;

                case ViewMode.Normal:
                    material.DiffuseColor = hidingForBareWire ? UIColor.Purple : defaultColor;
                    material.EmissionColor = UIColor.Black;
                    geometryNode.Opacity = isGround ? 0 : 1;
                    break;
            }
        }
        
        protected override void HideViewMode(ViewMode mode)
        {
            base.HideViewMode(mode);
        }

        [InspectorIgnore]        
        public virtual bool CanAddConnection => true;
    }
}
