using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UIKit;

namespace Circuit2.Utilities
{
    /// <summary>
    /// One thing the inspector shows of an object: a property or a command (a method) marked
    /// [Inspector], shown as its attribute says, a number of an element of the simulator library, or a
    /// fixed label with an optional action.
    /// Edits reach the object through the property's setter, or an element's number through apply,
    /// which registers their undo.
    /// </summary>
    public class EditInfo
    {
        readonly object target;
        readonly InspectorAttribute attribute;
        readonly string label, text;
        readonly Action action;
        readonly global::Circuit.EditInfo entry;
        readonly Action<global::Circuit.EditInfo> apply;

        /// <summary>
        /// Raised when the value changed outside the editor, so the editor shows it again.
        /// </summary>
        public event EventHandler ValueUpdated;

        public EditInfo (EditContext context, MemberInfo member, object target)
        {
            Context = context;
            Member = member;
            this.target = target;
            attribute = member.GetCustomAttribute<InspectorAttribute> (inherit: true);
            if (target is INotifyPropertyChanged n) {
                n.PropertyChanged += HandleTargetPropertyChanged;
            }
        }

        public EditInfo (EditContext context, string label, string text)
        {
            Context = context;
            this.label = label;
            this.text = text;
        }

        public EditInfo (EditContext context, string label, string text, Action action) : this (context, label, text)
        {
            this.action = action;
        }

        /// <summary>
        /// A number of an element of the simulator library: its entry holds it, and apply gives the
        /// entry's new value to the element.
        /// </summary>
        public EditInfo (EditContext context, global::Circuit.EditInfo entry, Action<global::Circuit.EditInfo> apply)
            : this (context, string.IsNullOrEmpty (entry.UnitText) ? entry.Title : $"{entry.Title} ({entry.UnitText})", (string)null)
        {
            this.entry = entry;
            this.apply = apply;
        }

        public EditContext Context { get; }

        public MemberInfo Member { get; }

        /// <summary>
        /// The property's type; null for commands and labels.
        /// </summary>
        public Type Type => entry != null ? typeof (double) : (Member as PropertyInfo)?.PropertyType;

        public bool IsCommand => Member is MethodInfo || action != null;

        public bool CanEdit => entry != null || Member is PropertyInfo p && p.CanWrite && p.GetSetMethod () != null;

        /// <summary>
        /// The member's name in words ("StuckAngles" reads "Stuck Angles"), with its units.
        /// </summary>
        public string PrettyName {
            get {
                if (Member == null)
                    return label;
                if (attribute?.HideName == true)
                    return "";
                return attribute?.HasUnits == true ? $"{ShortTitle} ({attribute.Units})" : ShortTitle;
            }
        }

        public string ShortTitle => Member == null ? null : Regex.Replace (Member.Name, "(?<=[a-z0-9])(?=[A-Z])", " ");

        public string Title => PrettyName;

        public string LocalizedName => PrettyName;

        /// <summary>
        /// Where the member stands in the inspector's order.
        /// </summary>
        public int SortOrder => attribute?.Order ?? 0;

        /// <summary>
        /// How many classes down from Object the member is declared: a base class's members come
        /// before a subclass's.
        /// </summary>
        public int MemberDepth {
            get {
                var depth = 0;
                for (var t = Member?.DeclaringType; t != null; t = t.BaseType)
                    depth++;
                return depth;
            }
        }

        /// <summary>
        /// Whether the user can act on the value now: edit it, run the command, or read the label.
        /// </summary>
        public bool EvaluateAvailability () => Member == null || IsCommand || CanEdit;

        public object Value {
            get {
                if (Member is PropertyInfo p)
                    return p.GetValue (target);
                return entry != null ? entry.Value : Member == null ? text : null;
            }
            set {
                if (!CanEdit || Equals (Value, value))
                    return;
                if (entry != null) {
                    entry.Value = (double)value;
                    apply (entry);
                }
                else
                    ((PropertyInfo)Member).SetValue (target, value);
            }
        }

        public string StringValue => Convert.ToString (Value, CultureInfo.InvariantCulture) ?? "";

        /// <summary>
        /// The names an enum's value can take; null for other types.
        /// </summary>
        public string[] ValueChoices => Type != null && Type.IsEnum ? Enum.GetNames (Type) : null;

        public bool HasMinMax => attribute != null && attribute.Max > attribute.Min;

        /// <summary>
        /// The value is another entity the object holds bound, not a value of its own.
        /// </summary>
        public bool IsBinding => Value is Entity;

        /// <summary>
        /// A colour shows as its 32-bit hex code.
        /// </summary>
        public bool CoerceUIColor32 => attribute?.IsColor == true;

        /// <summary>
        /// The next id of a cell that shows no member.
        /// </summary>
        public static int NextId = 1;

        /// <summary>
        /// Runs the command (from the view and the item it was started from, if any); null for
        /// values.
        /// </summary>
        public Action<EditInfo, UIView, object> ExecuteAction => IsCommand ? (info, view, sender) => Commit () : (Action<EditInfo, UIView, object>)null;

        public double Min => HasMinMax ? attribute.Min : double.MinValue;

        public double Max => HasMinMax ? attribute.Max : double.MaxValue;

        static bool IsNumeric (Type t) => t == typeof (double) || t == typeof (float) || t == typeof (int) || t == typeof (long) || t == typeof (decimal);

        /// <summary>
        /// Reads the text as a value of the property's type and gives it to the object; false when
        /// the text is no such value or the property cannot be set.
        /// </summary>
        public bool EditString (string s)
        {
            if (!CanEdit || s == null)
                return false;
            if (entry != null) {
                // The library reads an element's value, with or without an SI prefix such as 2.2k.
                var r = new global::Circuit.Evaluator (CultureInfo.InvariantCulture).Evaluate (s);
                if (r.Success)
                    Value = r.Value;
                return r.Success;
            }
            object v;
            var t = Type;
            if (t == typeof (string)) {
                v = s;
            }
            else if (t == typeof (bool)) {
                if (!bool.TryParse (s, out var b))
                    return false;
                v = b;
            }
            else if (t.IsEnum) {
                if (!Enum.TryParse (t, s, true, out var e))
                    return false;
                v = e;
            }
            else if (IsNumeric (t)) {
                if (!double.TryParse (s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
                    return false;
                if (HasMinMax)
                    d = Math.Clamp (d, attribute.Min, attribute.Max);
                v = Convert.ChangeType (attribute?.IsIntegral == true ? Math.Round (d) : d, t, CultureInfo.InvariantCulture);
            }
            else {
                return false;
            }
            Value = v;
            return true;
        }

        /// <summary>
        /// True between BeginEdit and EndEdit: the user is changing the value.
        /// </summary>
        public bool IsEditing { get; private set; }

        public void BeginEdit ()
        {
            IsEditing = true;
        }

        /// <summary>
        /// Runs a command; a property already holds what was edited.
        /// </summary>
        public void Commit ()
        {
            if (Member is MethodInfo m)
                m.Invoke (target, null);
            action?.Invoke ();
        }

        public void EndEdit ()
        {
            IsEditing = false;
        }

        void HandleTargetPropertyChanged (object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Member.Name || string.IsNullOrEmpty (e.PropertyName))
                ValueUpdated?.Invoke (this, EventArgs.Empty);
        }

        /// <summary>
        /// The editor that suits the value: a switch, a choice, a colour, code, a button, a dial
        /// for numbers, text for the rest.
        /// </summary>
        public UI.InspectorEditor CreateEditor (EditContext context, double newWidth)
        {
            var t = Type;
            if (IsCommand)
                return new UI.CommandEditor (this, newWidth);
            if (t == typeof (bool))
                return new UI.BoolEditor (this, newWidth);
            if (t.IsEnum)
                return new UI.ChoiceEditor (this, newWidth);
            if (attribute?.IsColor == true || t == typeof (UIColor))
                return new UI.ColorEditor (this, newWidth);
            if (attribute?.IsCode == true)
                return new UI.CodeEditor (this, newWidth);
            if (IsNumeric (t))
                return new UI.DialEditor (this, newWidth);
            return new UI.MultiLineTextEditor (this, newWidth);
        }

        /// <summary>
        /// The values an object lists of its own that can be edited (IHasEditInfos), then its
        /// properties and commands marked [Inspector], by their order; lists are left out, as no
        /// editor edits them.
        /// </summary>
        public static IEnumerable<EditInfo> Find (object target)
        {
            if (target == null)
                return new EditInfo[0];
            var members = target.GetType ().GetMembers (BindingFlags.Public | BindingFlags.Instance)
                .Where (m => m.GetCustomAttribute<InspectorAttribute> (inherit: true) != null && m.GetCustomAttribute<InspectorIgnoreAttribute> (inherit: true) == null)
                .Where (m => m is PropertyInfo p ? p.CanRead && p.GetIndexParameters ().Length == 0 && (p.PropertyType == typeof (string) || !typeof (IEnumerable).IsAssignableFrom (p.PropertyType))
                    : m is MethodInfo mi && mi.GetParameters ().Length == 0 && !mi.IsSpecialName)
                .GroupBy (m => m.Name)
                .Select (g => g.First ());
            return ((target as IHasEditInfos)?.GetEditInfos (null).Where (e => e.CanEdit) ?? new EditInfo[0])
                .Concat (members
                .OrderBy (m => m.GetCustomAttribute<InspectorAttribute> (inherit: true).Order)
                .Select (m => new EditInfo (null, m, target)))
                .ToArray ();
        }
    }
}
