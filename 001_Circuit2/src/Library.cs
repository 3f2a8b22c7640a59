using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Foundation;

namespace Circuit2
{
    /// <summary>
    /// Builds the parts library once: a flat list of every addable element, then one top-level item
    /// per category whose children are that category's items sorted by title.
    /// </summary>
    public class Library
    {
        private readonly global::Circuit.AddElementViewModel cir1Library = new global::Circuit.AddElementViewModel ();
        readonly Utilities.Collection<LibraryItem> allItems;

        public Utilities.Collection<LibraryItem> Items {
            get;
        }

        /// <summary>
        /// Every item, whatever its category.
        /// </summary>
        public Utilities.Collection<LibraryItem> All => allItems;

        static readonly Lazy<Library> shared = new Lazy<Library> (() => new Library ());

        /// <summary>
        /// The library, built the first time it is asked for.
        /// </summary>
        public static Library Load () => shared.Value;

        public static Task<Library> LoadAsync () => Task.Run (Load);

        /// <summary>
        /// Where the library keeps what the user adds to it.
        /// </summary>
        public static NSUrl Directory => NSUrl.FromFilename (System.IO.Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.Personal), "Library"));

        public Library ()
        {
            // Picks this category's items out of the flat list and sorts them by title,
            // case-insensitive under English culture rules; it reads allItems, so it is only valid after
            // allItems is assigned below.
            Utilities.Collection<LibraryItem> Ensure(LibraryCategory category) {
                var a = new List<LibraryItem>(allItems.Where(x=> x.Category == category));
                a.Sort((x,y)=> StringComparer.Create (new System.Globalization.CultureInfo("en"), true).Compare (x.Title, y.Title));
                return new Utilities.Collection<LibraryItem>(a);
            }

            var a2 = new List<LibraryItem>();

            foreach (var i in cir1Library.Elements) {
                var t = i.Element.GetType();
                try {
                    var d = DefaultImages.ImageFromName(t.Name);
                    var zap = DefaultImages.FlavorFromImage(d);
                    // Elements whose image flavor starts with 'i' are skipped, except when the
                    // next two characters are "iC". Any flavor shorter than three characters that
                    // starts with 'i' will throw here and be caught below.
                    if (zap [0] == 'i' && (zap [1] != 'i' || zap[2] != 'C')) {
                        // ignore elements with images
                        continue;
                    }

                    // Elements that cannot be created by name are left out of the library.
                    var e = CircuitApp.TryCreate<Elements.Element>(t.Name);
                    if (e == null) {
                        continue;
                    }
                    // No primitive category means Physical. A category name missing from
                    // LibraryCategories.All makes First throw, and the catch below logs it and
                    // skips the element.
                    var lc = e.PrimitiveCategory == null ? LibraryCategories.Physical : LibraryCategories.All.First(x => x.Name == e.PrimitiveCategory);

                    // Postprocessing may veto the element or give it a different display title.
                    var (add, title) = LibraryPostprocessing.Apply(true, t, lc);
                    if (!add)
                    {
                        continue;
                    }
                    // The factory captures the type's name, not an instance, so each call makes a new
                    // element as the check above did.
                    a2.Add (new LibraryItem (lc, title, ()=> CircuitApp.TryCreate<Elements.Element> (t.Name)));
                }
                catch (MissingMethodException) {
                }
                catch (Exception ex) {
                    Console.WriteLine (ex);
                }
            }

            var ic4000 = (Foundation.NSObject)MainAppDelegate.SoleAppDelegate;

            // Every property the app delegate declares itself with a 4000-series chip type is
            // treated as a chip or board source; properties of other types are skipped.
            var ic4000Builders = ic4000.GetType().GetTypeInfo().DeclaredProperties.ToList();

            foreach (var i in ic4000Builders) {
                var t = i.PropertyType;
                try {
                    // A property typed exactly as the IC4000Elm base, or not as one of its types, is skipped.
                    if (t.Equals(typeof(Circuit.Elements.IC4000Elm)) || !typeof(Circuit.Elements.IC4000Elm).IsAssignableFrom(t))
                    {
                        continue;
                    }

                    // The value is read once here and shared by every element the factory below
                    // creates.
                    var icelm = (Circuit.Elements.IC4000Elm)i.GetValue(ic4000);
                    if (icelm is Circuit.Elements.NonSimulatedElm) {
                        // Boards are created from the base type of the property value, through a
                        // non-public constructor that takes that value.
                        var t2 = icelm.GetType ().GetTypeInfo ().BaseType;
                        a2.Add (new LibraryItem (LibraryCategories.Boards, i.Name, () => {
                            return (Circuit2.Elements.Element)Activator.CreateInstance (t2,
                            System.Reflection.BindingFlags.NonPublic |
                            System.Reflection.BindingFlags.Instance,
                            null, new object [] { icelm }, System.Globalization.CultureInfo.InvariantCulture);	
                        }));
                    } else {
                        // The chip title is the property name followed by the model and display
                        // names when they are present, e.g. "A B C".
                        var names = new List<string> {i.Name};
                        var c = icelm;
                        if (c.ICTypeName != null) {
                            names.Add(c.ICTypeName);
                        }
                        if (c.Title != null) {
                            names.Add(c.Title.ToString());
                        }
                        a2.Add (new LibraryItem (LibraryCategories.Chips,
                            string.Join (" ", names), () => {
                                return (Circuit2.Elements.Element)Activator.CreateInstance (t,
                                    System.Reflection.BindingFlags.NonPublic |
                                    System.Reflection.BindingFlags.Instance,
                                    null, new object [] { icelm }, System.Globalization.CultureInfo.InvariantCulture);
                            }));
                    }					
                }
                catch (Exception e2) {
                    // Unlike the first loop, a failure here aborts the whole library build,
                    // wrapped with the failing type's name.
                    throw new Exception ("Error: " + t.Name, e2);
                }
            }

            // This is the same delegate object again, so the same property list is walked a second
            // time, now as 7400-series chips.
            var ic7400 = (Foundation.NSObject)MainAppDelegate.SoleAppDelegate;

            var ic7400Builders = ic7400.GetType ().GetTypeInfo ().DeclaredProperties.ToList ();;

            foreach (var i in ic7400Builders) {
                var t = i.PropertyType;
                try {
                    if (t.Equals (typeof(Circuit.Elements.IC7400Elm)) || !typeof(Circuit.Elements.IC7400Elm).IsAssignableFrom (t)) {
                        continue;
                    }

                    // The property value is read each time the factory runs, not once when the
                    // library is built.
                    a2.Add (new LibraryItem (LibraryCategories.Chips, i.Name, () => {
                        return (Circuit2.Elements.Element)Activator.CreateInstance (t,
                            System.Reflection.BindingFlags.NonPublic |
                            System.Reflection.BindingFlags.Instance,
                            null, new object [] { (Circuit.Elements.IC7400Elm)i.GetValue (ic7400) }, System.Globalization.CultureInfo.InvariantCulture);
                    }));
                }
                catch (Exception e) {
                    throw new Exception ("Error: " + t.Name, e);
                }
            }

            // The boards of the app's own catalogue.
            a2.AddRange (Elements.Boards.BoardsLibrary.Boards);

            // allItems must be set before Items, because Ensure reads it.
            allItems = new Utilities.Collection<LibraryItem> (a2);

            // Categories that have no items are dropped, so an empty category never shows up as a
            // group.
            Items = new Utilities.Collection<LibraryItem> (
                LibraryCategories.All.Select (x => new LibraryItem (LibraryCategories.All.First (y => y == x), x.Name, null){
                    Children = Ensure (x)
            }).Where(x=> x.Children.Count > 0).ToArray ());
        }
    }

    public class LibraryCategory
    {
        public string Name;

        public LibraryCategory(string name)
        {
            Name = name;
        }
    }

    static class LibraryCategories
    {
        public static readonly LibraryCategory Physical = new LibraryCategory("Physical Elements");
        public static readonly LibraryCategory Symbols = new LibraryCategory("Symbols");
        public static readonly LibraryCategory Chips = new LibraryCategory("Chips");
        public static readonly LibraryCategory Controllers = new LibraryCategory("Controllers");
        public static readonly LibraryCategory Boards = new LibraryCategory("Boards");
        public static readonly LibraryCategory[] All = {Physical,Symbols,Chips,Controllers,Boards};
        public static readonly LibraryCategory[] Simulated = All;
        /// <summary>
        /// Only Physical is listed for non-simulated boards.
        /// </summary>
        public static readonly LibraryCategory[] NonSimulatedBoards = {Physical};
    }

    /// <summary>
    /// One library entry: a leaf holding a factory, or a category group with a null factory and
    /// children.
    /// </summary>
    public class LibraryItem : NSObject
    {
        public readonly string Title;
        public readonly LibraryCategory Category;
        private readonly Func<Elements.Element> ctor;

        public LibraryItem(LibraryCategory category, string title,
            Func<Elements.Element> ctor)
        {
            Category = category;
            Title = title;
            this.ctor = ctor;
        }

        /// <summary>
        /// A category's items; null for a leaf.
        /// </summary>
        public Utilities.Collection<LibraryItem> Children { get; set; }

        /// <summary>
        /// A new part of the item's kind; null for a category.
        /// </summary>
        public Elements.Element Create () => ctor?.Invoke ();
    }
}
