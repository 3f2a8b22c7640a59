/*
 * Presents the part library as a grid of SceneKit thumbnails drawn under a transparent scroll
 * view, with a search box that filters by title text and category. Scrolling never moves the
 * nodes: the scroll delegate moves an orthographic camera to follow the content offset. On each
 * rendered frame, the parts whose rows lie near the visible range are loaded and the rest
 * unloaded. A filter change unloads the current parts, builds new instances from the matching
 * items and lays them out in rows. A tap that finds an item raises ItemSelected and dismisses the
 * controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using CoreGraphics;
using EasyLayout;

using Foundation;
using UIKit;
using SceneKit;

using CircuitTouchLib;
using Circuit2.Views;
using Circuit2.Elements;

namespace Circuit2.UI
{
	public partial class LibraryViewController : UIViewController
	{
		public readonly Library library;
		/// <summary>
		/// The sidebar minimum from Editor; the preferred width never falls below it.
		/// </summary>
		static readonly float DefaultWidth = Editor.RequiredMinimumSidebarWidth;

		readonly LibrarySearchBox searchBox;
		readonly UIScrollView scrollView;

		readonly SCNScene scene;
		readonly Random random;

		ItemInstance[] lastVisibleItems;
		UIImage lightingImage;

		LibraryCategory lastCategory;

		string lastQuery;
		/// <summary>
		/// Scroll bounds saved per filter, keyed by the query text followed by the category's
		/// string, and restored when that same filter comes back.
		/// </summary>
		readonly Dictionary<string, CGRect> scrollPositions = new Dictionary<string, CGRect>();

		/// <summary>
		/// Target column width in points: the grid uses width / 160 columns, floored and clamped to
		/// 3–8.
		/// </summary>
		const float PreferredThumbnailSize = 160;

		float lastThumbSize;
		bool needsItemLayout;
		float lastUnitsPerPoint;
		float topPadding;
		float bottomPadding;

		public event Action<LibraryItem, Element> ItemSelected;

		UIView ContentView => scrollView;

		public UIImage LightingImage
		{
			set => lightingImage = value;
		}

		public LibraryViewController(Library library)
		{
			this.library = library;

			Title = "Library";

			PreferredContentSize = new CGSize(DefaultWidth, 400);

			searchBox = new LibrarySearchBox ();
			scrollView = new UIScrollView {
				ShowsVerticalScrollIndicator = false,
				ShowsHorizontalScrollIndicator = false,
				BackgroundColor = UIColor.Clear,
			};

			// The delegate holds this controller weakly and repositions the camera on every
			// scroll.
			scrollView.Delegate = new LibraryScrollDelegate (this);

			scene = new SCNScene();
			scene.FogColor = Theme.GroundColor;

			var cameraNode = new SCNNode { Camera = SCNCamera.Create() };
			cameraNode.Camera.UsesOrthographicProjection = true;
			cameraNode.Camera.ZFar = 1000;
			// Pitching -90° about X makes the camera look straight down -Y at the XZ plane where
			// items lie, with -Z toward the top of the screen. Increasing Z therefore runs down
			// the grid, as the content offset does.
			cameraNode.EulerAngles = new SCNVector3((float) (-Math.PI / 2), 0, 0);
			scene.RootNode.AddChildNode(cameraNode);

			random = new Random((int) DateTime.Now.Ticks);
		}

		public override async void ViewDidLoad()
		{
			base.ViewDidLoad();

			View.BackgroundColor = UIColor.White;

			// The scene view sits under the clear scroll view, which scrolls while the scene draws
			// the items.
			var sceneView = new SCNView {
				Scene = scene,
				PointOfView = scene.RootNode.ChildNodes.FirstOrDefault((node) => node.Camera != null),
				SceneRendererDelegate = new LibraryRendererDelegate (this),
				AutoenablesDefaultLighting = true,
				BackgroundColor = UIColor.White,
			};

			View.AddSubviews(sceneView, ContentView, searchBox);

			// The search box is pinned to the top at its fixed height, the scroll view fills the
			// rest, and the scene view matches the scroll view exactly.
			View.ConstrainLayout(() =>
				searchBox.Frame.Left == View.Frame.Left &&
				searchBox.Frame.Right == View.Frame.Right &&
				searchBox.Frame.Bottom == View.Frame.Top + LibrarySearchBox.Height &&

				ContentView.Frame.Left == View.Frame.Left &&
				ContentView.Frame.Right == View.Frame.Right &&
				ContentView.Frame.Bottom == View.Frame.Bottom &&
				ContentView.Frame.Height == View.Frame.Height - LibrarySearchBox.Height &&

				sceneView.Frame.Left == ContentView.Frame.Left &&
				sceneView.Frame.Right == ContentView.Frame.Right &&
				sceneView.Frame.Top == ContentView.Frame.Top &&
				sceneView.Frame.Bottom == ContentView.Frame.Bottom
			);

            UpdatePreferredContentSize();

			var tapGestureRecognizer = new UITapGestureRecognizer(HandleTap);
			View.AddGestureRecognizer(tapGestureRecognizer);

			searchBox.FilterChanged += (q, c) => HandleFilterChanged(q, c);
			// The first load uses empty text and the initial null category, which together match
			// every item.
			HandleFilterChanged(string.Empty, lastCategory);
		}

		public override void ViewWillAppear(bool animated)
		{
			base.ViewWillAppear(animated);

			UpdateTheme(TraitCollection.UserInterfaceStyle == UIUserInterfaceStyle.Dark);
		}

		public override void ViewDidAppear(bool animated)
		{
			base.ViewDidAppear(animated);

			var sceneView = View.Subviews.OfType<SCNView>().FirstOrDefault();
			if (sceneView != null)
				sceneView.Playing = true;
		}

		public override void ViewWillDisappear(bool animated)
		{
			base.ViewWillDisappear(animated);

			var sceneView = View.Subviews.OfType<SCNView>().FirstOrDefault();
			if (sceneView != null)
				sceneView.Playing = false;
		}

#pragma warning disable 1998
		public override async void ViewDidLayoutSubviews()
		{
			base.ViewDidLayoutSubviews();

			// A layout pass can change the scroll view's size, which UpdateCamera turns into a new
			// grid layout.
			UpdateCamera(false);
		}
#pragma warning restore 1998

		void HandleTap(UITapGestureRecognizer g)
		{
			if(g.State == UIGestureRecognizerState.Ended)
			{
				View.EndEditing(true);

				// A tap anywhere in an item's square of the grid picks the item.
				var sceneView = View.Subviews.OfType<SCNView>().FirstOrDefault();
				var picked = sceneView == null ? null : ItemAt(sceneView, g.LocationInView(sceneView));
				if (picked != null)
				{
					ItemSelected?.Invoke(picked.LibraryItem, null);
					DismissViewController(true, null);
				}
			}
		}

		async void HandleFilterChanged(string searchText, LibraryCategory category)
		{
			// The position is saved under the outgoing query and category before they are
			// replaced; on the first call the query is null, which concatenates as empty.
			SaveScrollPosition(lastCategory);
			lastQuery = searchText;
			lastCategory = category;

			// The spinner fades in as the grid fades out; the reload runs in the completion, after
			// the grid is hidden.
			var activeIndicator = new UIActivityIndicatorView(UIActivityIndicatorViewStyle.WhiteLarge);
			activeIndicator.Frame = ScrollBounds;
			activeIndicator.StartAnimating();
			activeIndicator.Alpha = 0;
			View.AddSubview(activeIndicator);

			UIView.Animate(0.125f, () => {
				activeIndicator.Alpha = 1;
				scrollView.Alpha = 0;
			}, async () =>
			{
				if (instances != null)
				{
					// Parts of the outgoing instances are unloaded first, since their replacements
					// are new objects.
					await instances.ForEachInArrayAsync((instance) => instance.Unload());
				}

				// The title test is a case-insensitive substring match, skipped for empty text; a
				// null category matches all. With "bat" and no category, every title containing
				// "BAT" in any case is kept.
				var matches = library.All.AsParallel().Where((item) =>
				{
					var match = true;
					if (searchText.Length > 0)
					{
						match = item.Title.ToLower().Contains(searchText.ToLower());
					}

					if(match)
					{
						if (category != null)
						{
							match = item.Category == category;
						}
					}

					return match;
				});

				instances = matches.Select((v) => new ItemInstance(v)).ToArray();
				// The flag must be set, or LayoutItemsIfNeeded returns at once.
				needsItemLayout = true;

				LayoutItemsIfNeeded();

				// Restores the offset saved under this same query and category, if any.
				if(scrollPositions.TryGetValue(searchText + CategoryToString(category), out var bounds))
				{
					scrollView.SetContentOffset(bounds.Location, false);
				}

				activeIndicator.RemoveFromSuperview();
				UIView.Animate(0.25, () => scrollView.Alpha = 1);
			});
		}

		void SaveScrollPosition(LibraryCategory c)
		{
			scrollPositions[lastQuery + CategoryToString(c)] = scrollView.Bounds;
		}

		CGRect ScrollBounds => new CGRect(scrollView.Bounds.Location, new CGSize(scrollView.Bounds.Width * scrollView.ZoomScale, scrollView.Bounds.Height * scrollView.ZoomScale));

		void UpdatePreferredContentSize()
		{
            // The width is the larger of DefaultWidth and the view's height; the height stays 400.
            PreferredContentSize = new CGSize(Math.Max(DefaultWidth, View.Bounds.Height), 400);
        }

		ItemInstance[] instances;
		/// <summary>
		/// The instances whose layout nodes were last added to the scene, so that the next layout
		/// can detach them even after a new filter has replaced instances.
		/// </summary>
		readonly List<ItemInstance> allinstances = new List<ItemInstance>();

		async void LayoutItemsIfNeeded()
		{
			if (!needsItemLayout || instances == null)
				return;

			needsItemLayout = false;

			foreach (var inst in allinstances)
			{
				inst.LayoutNode.RemoveFromParentNode();
			}

			allinstances.Clear();
			allinstances.AddRange(instances);

			var perfectColumns = scrollView.Frame.Width / PreferredThumbnailSize;
			// A 600-point width gives 3.75, floored to 3 columns of 200 points; 2000 points give
			// 12.5, floored to 12 and clamped to 8, making 250-point thumbnails. With 3 columns,
			// 10 items need 4 rows.
			var columns = (int) Math.Max(3, Math.Min(Math.Floor(perfectColumns), 8));
			var thumbSize = (float) (scrollView.Frame.Width / columns);
			var rows = (int) Math.Ceiling(instances.Length / (double) columns);
			// Scene units per point: screen scale divided by element spacing, so one thumbnail
			// spans thumbSize × unitsPerPoint units.
			var unitsPerPoint = (float) (UIScreen.MainScreen.Scale / Editor.Graphics.ElementSpacing);

			if(lastThumbSize != thumbSize)
			{
				// A changed thumbnail size unloads every part, so each reloads on its next visible
				// pass.
				await instances.ForEachInArrayAsync((instance) => instance.Unload());
			}

			lastThumbSize = thumbSize;
			lastUnitsPerPoint = unitsPerPoint;
			var thumbDim = (nfloat) thumbSize;

			BeginInvokeOnMainThread(() =>
			{
				var pos = default(CGPoint);
				for (int i = 0; i < instances.Length; i++)
				{
					var instance = instances[i];

					var item = instance.LibraryItem;
					if (item == null) continue;

					// Each item sits at the centre of its grid square. With unitsPerPoint 0.5 and
					// 200-point thumbnails, column 1, row 2 lands at X = 0.5·200·1.5 = 150 and Z =
					// 0.5·200·2.5 = 250. DidLayout is cleared so the part is recentred on its next
					// visible pass.
					instance.LayoutZ = unitsPerPoint * thumbDim * (pos.Y + 0.5f);
					instance.DidLayout = false;

					instance.LayoutNode.Position = new SCNVector3((float) (unitsPerPoint * thumbDim * (pos.X + 0.5f)), 0, (float) instance.LayoutZ);

					// Text geometry is measured in font points, so dividing by the font's size
					// scales the title's point size to one tenth of a thumbnail in scene units.
					// The title sits 0.4 thumbnails toward the bottom of its square.
					var titleScale = (float) (unitsPerPoint * thumbDim * 0.1f / ((SCNText) instance.TitleNode.Geometry).Font.PointSize);
					instance.TitleNode.Position = new SCNVector3(0, 0, (float) (unitsPerPoint * thumbDim * 0.4f));
					instance.TitleNode.Scale = new SCNVector3(titleScale, titleScale, titleScale);

					scene.RootNode.AddChildNode(instance.LayoutNode);

					// After every columns-th item, the next one starts a new row.
					if ((i + 1) % columns == 0)
					{
						pos.X = 0;
						pos.Y += 1;
					}
					else
					{
						pos.X += 1;
					}
				}

				// Content height is rows × thumbnail size, so the scroll range covers the whole
				// grid.
				scrollView.ContentSize = new CGSize(View.Frame.Width, thumbDim * rows);
				UpdateCamera(false);
			});
		}

		void UpdateElements(double renderTime)
		{
			// Marshals to the main thread because the renderer delegate calls in from SceneKit's
			// render loop, and this work reads UIKit views.
			BeginInvokeOnMainThread(() =>
			{
				var pov = View.Subviews.OfType<SCNView>().FirstOrDefault()?.PointOfView;
				if (pov == null || instances == null)
					return;

				// The window reaches one thumbnail beyond each visible edge, in scene units:
				// offset 400, height 600, thumbnail 200 and 0.5 units per point give 100 to 600.
				var visibleMinZ = lastUnitsPerPoint * (scrollView.ContentOffset.Y - lastThumbSize);
				var visibleMaxZ = lastUnitsPerPoint * (scrollView.ContentOffset.Y + scrollView.Bounds.Height + lastThumbSize);

				// While dragging or decelerating, parts still load but are not recentred.
				var isScrolling = scrollView.Dragging || scrollView.Decelerating;

				LoadVisibleItems(visibleMinZ, visibleMaxZ, pov, isScrolling);
			});
		}

		CGRect sceneViewBounds;

		void UpdateCamera(bool isScrolling)
		{
			var newBounds = scrollView.Bounds;
			// Only a size change re-lays out the grid; plain scrolling just moves the camera.
			if (newBounds.Size != sceneViewBounds.Size)
			{
				sceneViewBounds = newBounds;

				needsItemLayout = true;
				LayoutItemsIfNeeded();
			}

			var pov = View.Subviews.OfType<SCNView>().FirstOrDefault()?.PointOfView;
			if (pov == null)
				return;

			var width = (float) scrollView.Bounds.Width;
			var height = (float) scrollView.Bounds.Height;

			// The orthographic scale is half the visible height, so one scene unit matches
			// lastUnitsPerPoint points and the camera view lines up with the scroll view.
			pov.Camera.OrthographicScale = lastUnitsPerPoint * height / 2;
			// The camera centres on the visible region: half the width across, and the offset plus
			// half the height down, converted to scene units. Its height above the plane, 160
			// points' worth, does not change the size of the orthographic image.
			pov.Position = new SCNVector3(lastUnitsPerPoint * width / 2, PreferredThumbnailSize * lastUnitsPerPoint, lastUnitsPerPoint * ((float) scrollView.ContentOffset.Y + height / 2));
		}

		async void LoadVisibleItems(double visibleMinZ, double visibleMaxZ, SCNNode pov, bool isScrolling)
		{
			var visibleItems = new HashSet<ItemInstance>();
			var updateInfo = new Element.UpdateInfo(random, default(Utilities.ProjectionInfo), null);

			foreach (var instance in instances)
			{
				if (instance.LayoutZ >= visibleMinZ && instance.LayoutZ <= visibleMaxZ)
				{
					visibleItems.Add(instance);
					LoadVisibleItem(isScrolling, updateInfo, instance);
				}
			}

			// Loaded instances outside the window are unloaded. The visible ones that have an item
			// are kept in Z order for UnloadInvisible.
			var hidden = instances.Where((instance) => visibleItems.Contains(instance) == false && instance.IsLoaded).ToArray();
			await hidden.ForEachInArrayAsync((instance) => instance.Unload());
			lastVisibleItems = visibleItems.Where((instance) => instance.LibraryItem != null).AsParallel().OrderBy((instance) => instance.LayoutZ).ToArray();
		}

		void LoadVisibleItem(bool isScrolling, Element.UpdateInfo updateInfo, ItemInstance inst)
		{
			inst.Load();
			if (inst.Element != null)
			{
				// An element with no geometry yet gets only a graphics update; one that has
				// geometry gets a full update.
				if (inst.Element.Geometry == null)
					inst.Element.UpdateGraphics(updateInfo);
				else
					inst.Element.UpdateEverything(updateInfo, true);
			}

			// Unload detaches RotationNode, so its absence means the part and title nodes must be
			// attached again.
			if (!inst.LayoutNode.ChildNodes.Contains(inst.RotationNode))
			{
				inst.LayoutNode.AddChildNode(inst.RotationNode);
				inst.LayoutNode.AddChildNode(inst.TitleNode);
			}

			// The title shows only once the part is loaded; the placeholder box shows only until
			// then.
			inst.TitleNode.Hidden = !inst.IsLoaded;
			inst.LoadingNode.Hidden = inst.IsLoaded;

			if (!isScrolling && !inst.DidLayout && inst.Element != null)
			{
				inst.DidLayout = true;
				// The part's box, about the rotation node's place.
				var (Min, Max) = new Geometry.Box3(inst.Element.Bounds.Min - inst.RotationNode.WorldPosition, inst.Element.Bounds.Max - inst.RotationNode.WorldPosition);

				// The position is the negated box centre: a box from (0,0,0) to (4,2,6) gives
				// (-2,-1,-3). DidLayout limits this to once per layout.
				inst.RotationNode.Position = -(Min + Max) / 2;
			}
		}

		void UpdateTheme(bool dark)
		{
			if (instances == null)
				return;

			foreach (var instance in instances)
			{
				instance.UpdateTheme(dark);
			}
		}

		public override void DidReceiveMemoryWarning()
		{
			base.DidReceiveMemoryWarning();

			// Memory warnings free parts that lay outside the last visible set.
			UnloadInvisible();
		}

		void UnloadInvisible()
		{
			if (instances == null || lastVisibleItems == null)
				return;

			var vis = new HashSet<ItemInstance>(lastVisibleItems);
			foreach (var inst in instances.Where((instance) => !vis.Contains(instance) && instance.IsLoaded))
			{
				inst.Unload();
			}
		}

		/// <summary>
		/// Represents one library item in the grid. LayoutNode is placed at the item's grid square
		/// and holds the placeholder, the RotationNode that carries a loaded part, and the title. A
		/// part is built on Load and released on Unload, while the nodes and title stay.
		/// </summary>
		class ItemInstance
		{
			public readonly LibraryItem LibraryItem;
			public SCNNode LayoutNode, RotationNode, TitleNode;
			public SCNNode LoadingNode;

			public Element Element;

			public string Title => LibraryItem.Title;
			public LibraryCategory Category => LibraryItem.Category;

			static readonly float labelFontSize = 250;
			/// <summary>
			/// Titles are built at 250 points and scaled to thumbnail size at layout.
			/// </summary>
			static readonly UIFont labelFont = UIFont.FromName("Menlo-Bold", labelFontSize);

			public double LayoutZ;
			public bool DidLayout;

			/// <summary>
			/// Shared by every placeholder node, and built in the static constructor before any
			/// instance exists.
			/// </summary>
			static SCNGeometry loadingGeometry;

			bool loaded;
			public bool IsLoaded => loaded;

			CancellationTokenSource cts;

			public ItemInstance(LibraryItem i)
			{
				LibraryItem = i;

				LoadingNode = new SCNNode
				{
					Geometry = loadingGeometry
				};

				var titleStr = new NSString(Title);
				var size = titleStr.GetSizeUsingAttributes(new UIStringAttributes
				{
					Font = labelFont
				});

				var titleText = SCNText.Create(titleStr, 0);
				titleText.AlignmentMode = "center";
				titleText.Font = labelFont;
				// The text container is 10% wider than the title and two font sizes tall. The
				// pivot shifts by half that width, 0.55 × width, so the node's origin lies at the
				// text's horizontal centre.
				titleText.ContainerFrame = new CGRect(0, 0, size.Width * 1.1f, labelFontSize * 2);

				var titleMat = new SCNMaterial();
				titleMat.Diffuse.Contents = UIColor.Black;
				titleMat.DoubleSided = false;
				titleText.Materials = new []{titleMat};

				TitleNode = new SCNNode{Geometry = titleText};
				TitleNode.Pivot = SCNMatrix4.CreateTranslation((float) (size.Width * 0.55f), 0, 0);
				// Turned -90° about X, the text lies in the XZ plane facing up toward the camera,
				// with its top toward -Z, the top of the screen.
				TitleNode.EulerAngles = new SCNVector3((float) (-Math.PI / 2), 0, 0);
				RotationNode = new SCNNode();

				LayoutNode = new SCNNode();
				LayoutNode.AddChildNode(LoadingNode);
			}

			/// <summary>
			/// Makes the item's part, shown in RotationNode in place of any part shown before.
			/// </summary>
			public void Load()
			{
				if (loaded)
					return;
				foreach (var n in RotationNode.ChildNodes)
					n.RemoveFromParentNode();
				// When Create gives null, the instance stays unloaded and Load tries again on the
				// next visible pass.
				Element = LibraryItem.Create();
				if (Element != null)
					RotationNode.AddChildNode(Element.Node);
				loaded = Element != null;
			}

			public void Unload()
			{
				// Detaching RotationNode is what makes LoadVisibleItem attach it again on the next
				// load.
				RotationNode.RemoveFromParentNode();

				Element?.DisposeBuffersAndTextures();
				Element = null;

				loaded = false;
			}

			public void UpdateTheme(bool dark)
			{
				TitleNode.Geometry.FirstMaterial.Diffuse.Contents = dark ? UIColor.White : UIColor.Black;
			}

			static ItemInstance()
			{
				// SCNBox takes one material per face, in the order front, right, back, left, top
				// and bottom, so the icon image goes on the front and plain red on the other five.
				// The box is one element spacing wide and long and half as tall.
				var onoff = Resources.GetResourceImage(Assets.Icons.OnOff);
				var spacing = (nfloat) Editor.Graphics.ElementSpacing;
				loadingGeometry = new SCNBox{Width = spacing, Height = spacing / 2, Length = spacing, ChamferRadius = 5, Materials = new[]
				{
					new SCNMaterial
					{
						Diffuse = {Contents = onoff},
						Metalness = {Contents = onoff},
						Roughness = {Contents = onoff},
						DoubleSided = false,
						AmbientOcclusion = {Contents = CircuitOptimizations.GradientImg},
					},
					new SCNMaterial
					{
						Diffuse = {Contents = new UIColor(1, 0, 0, 1)},
						Metalness = {Contents = onoff},
						Roughness = {Contents = onoff},
						DoubleSided = false,
						AmbientOcclusion = {Contents = CircuitOptimizations.GradientImg},
					},
					new SCNMaterial
					{
						Diffuse = {Contents = new UIColor(1, 0, 0, 1)},
						Metalness = {Contents = onoff},
						Roughness = {Contents = onoff},
						DoubleSided = false,
						AmbientOcclusion = {Contents = CircuitOptimizations.GradientImg},
					},
					new SCNMaterial
					{
						Diffuse = {Contents = new UIColor(1, 0, 0, 1)},
						Metalness = {Contents = onoff},
						Roughness = {Contents = onoff},
						DoubleSided = false,
						AmbientOcclusion = {Contents = CircuitOptimizations.GradientImg},
					},
					new SCNMaterial
					{
						Diffuse = {Contents = new UIColor(1, 0, 0, 1)},
						Metalness = {Contents = onoff},
						Roughness = {Contents = onoff},
						DoubleSided = false,
						AmbientOcclusion = {Contents = CircuitOptimizations.GradientImg},
					},
					new SCNMaterial
					{
						Diffuse = {Contents = new UIColor(1, 0, 0, 1)},
						Metalness = {Contents = onoff},
						Roughness = {Contents = onoff},
						DoubleSided = false,
						AmbientOcclusion = {Contents = CircuitOptimizations.GradientImg},
					},
				}};
			}
		}

		class LibraryRendererDelegate : SCNSceneRendererDelegate
		{
			/// <summary>
			/// Held weakly so the view that keeps this delegate does not keep the controller alive;
			/// UpdateElements runs on each rendered frame.
			/// </summary>
			public readonly WeakReference<LibraryViewController> Controller;

			public LibraryRendererDelegate(LibraryViewController controller)
			{
				Controller = new WeakReference<LibraryViewController>(controller);
			}

			public override void Update(ISCNSceneRenderer renderer, double timeInSeconds)
			{
				if (Controller.TryGetTarget(out var controller))
					controller.UpdateElements(timeInSeconds);
			}
		}

		class LibraryScrollDelegate : UIScrollViewDelegate
		{
			public readonly WeakReference<LibraryViewController> Controller;

			public LibraryScrollDelegate(LibraryViewController controller)
			{
				Controller = new WeakReference<LibraryViewController>(controller);
			}

			public override void Scrolled(UIScrollView scrollView)
			{
				if (Controller.TryGetTarget(out var controller))
					controller.UpdateCamera(true);
			}
		}

		class LibrarySearchBox : UIView
		{
			public static readonly float Height = 48;

			public event Action<string, LibraryCategory> FilterChanged;

			readonly UITextField searchField;
			readonly UIStackView stackView;
			readonly UIVisualEffectView effectView;
			readonly UISegmentedControl segments, highSegs;

			bool showSpecific;

			public LibrarySearchBox()
			{
				Frame = new CGRect(0, 0, 0, Height);

				BackgroundColor = UIColor.Clear;
				Layer.MasksToBounds = false;

				searchField = new UITextField
				{
					Placeholder = "Search",
					AutocapitalizationType = UITextAutocapitalizationType.AllCharacters,
					BackgroundColor = UIColor.Clear,
				};

				// Both controls share titles built from Categories, so a segment index is a
				// category index.
				var categoryTitles = Categories.Select((c) => CategoryToString(c)).ToArray();
				segments = new UISegmentedControl(categoryTitles)
				{
					SelectedSegment = 0
				};
				
				highSegs = new UISegmentedControl(categoryTitles)
				{
					SelectedSegment = 0,
					Hidden = true
				};

				// A double tap swaps which control is shown, copying the selection across, and
				// focuses the search field.
				AddGestureRecognizer(new UITapGestureRecognizer(() =>
				{
					showSpecific = !showSpecific;
					searchField.BecomeFirstResponder();

					UIView.Animate(0.25, () =>
					{
						if(showSpecific)
						{
							highSegs.SelectedSegment = segments.SelectedSegment;
						}
						else
						{
							segments.SelectedSegment = highSegs.SelectedSegment;
						}

						segments.Hidden = showSpecific;
						highSegs.Hidden = !showSpecific;
					});
				})
				{
					NumberOfTapsRequired = 2
				});

				stackView = new UIStackView(new UIView[] {
					segments,
					highSegs,
					searchField
				})
				{
					Alignment = UIStackViewAlignment.Center,
					Axis = UILayoutConstraintAxis.Horizontal,
					Distribution = UIStackViewDistribution.FillProportionally,
					Spacing = 10,
				};

				effectView = new UIVisualEffectView(UIBlurEffect.FromStyle(UIBlurEffectStyle.ExtraLight));
				effectView.ContentView.AddSubview(stackView);
		   
				searchField.ShouldReturn = (tf) => { tf.ResignFirstResponder(); return false; };
				segments.ValueChanged += Segments_ValueChanged;
				highSegs.ValueChanged += Segments_ValueChanged;

				// Each edit raises FilterChanged with the current text and the selected category.
				searchField.EditingChanged += (sender, e) => Segments_ValueChanged(sender, e);
				searchField.ValueChanged += (sender, e) => Segments_ValueChanged(sender, e);

				AddSubview(effectView);

				// With 6 points of padding, the search field is (48 − 12) × 6 = 216 points wide
				// and 36 tall.
				const float padding = 6;

				this.ConstrainLayout(() =>
					effectView.Frame.GetCenterX() == Frame.GetCenterX() &&
					effectView.Frame.GetCenterY() == Frame.GetCenterY() &&
					effectView.Frame.Width == Frame.Width &&
					effectView.Frame.Height == Frame.Height &&

					stackView.Frame.Left == effectView.Frame.Left + padding &&
					stackView.Frame.Right == effectView.Frame.Right - padding &&
					stackView.Frame.Top == effectView.Frame.Top + padding &&
					stackView.Frame.Bottom == effectView.Frame.Bottom - padding &&

					searchField.Frame.Width == (Height - padding * 2) * 6 &&
					searchField.Frame.Height == Frame.Height - padding * 2
				);
			}

			void Segments_ValueChanged(object sender, EventArgs e)
			{
				// The segment index matches the order of Categories, from which the titles were
				// built. A missing selection (-1) sends no event.
				var index = (int) (showSpecific ? highSegs.SelectedSegment : segments.SelectedSegment);
				var categories = Categories;
				if(index >= 0 && index < categories.Length)
				{
					FilterChanged?.Invoke(searchField.Text, (LibraryCategory) categories.GetValue(index));
				}
			}
		}
	}
}
