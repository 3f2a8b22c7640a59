/*
 * Builds an EagleFile from an EAGLE XML document held in memory with LINQ to XML. Read drives the
 * pass. It fills eagleFile and the layer tables through ReadLayers first, because ReadDrawing
 * turns every shape's LayerIndex into a Layer through layerIndex. Next it reads each library's
 * packages, and only after that the board's elements, so that PackageByName can find the packages.
 * ReadDrawing walks one element's children and dispatches on the tag. The layer tables persist on
 * the instance, so one reader serves a single Read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Linq;
using UIKit;
using CoreGraphics;
using static System.Boolean;

namespace Circuit2.FileFormats.Eagle {
	public class EagleXDocumentReader : EagleReader {
		private Library library;
		private Board board;
		private readonly XDocument document;
		/// <summary>
		/// The root's namespace, added to every lookup, so files with or without a namespace are
		/// read the same way.
		/// </summary>
		private readonly XNamespace ns;
		private readonly XElement drawing;
		private readonly List<Layer> layers = new List<Layer>();
		/// <summary>
		/// Maps a layer number to its Layer. ReadLayers fills it, and every shape branch in
		/// ReadDrawing reads from it.
		/// </summary>
		private readonly Dictionary<int, Layer> layerIndex = new Dictionary<int, Layer>();
		private EagleFile eagleFile;
		private readonly CultureInfo icult = CultureInfo.InvariantCulture;

		[MethodImpl (MethodImplOptions.NoInlining)]
		public EagleXDocumentReader (Stream stream)
		{
			// DTDs are ignored and nothing external is resolved while loading.
			document = XDocument.Load (XmlReader.Create (stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));
			ns = document.Root.Name.Namespace;
			drawing = document.Root.Element (ns + "drawing");
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public EagleXDocumentReader (XDocument document) {
			this.document = document;
			// A null document, or one with no root, leaves ns and drawing unset.
			if (document?.Root != null) {
				ns = document.Root.Name.Namespace;
				drawing = document.Root.Element (ns + "drawing");
			}
		}

		/// <summary>
		/// The layers first, then each library's packages, then a board's plain shapes, its
		/// placed elements and the pads its signals join.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public override EagleFile Read () {
			eagleFile = new EagleFile ();
			EagleProperties.SetProperties (document.Root, eagleFile, EagleProperties.eaglefile, icult);
			// eagleFile must exist before this call, because ReadLayers adds every layer to it.
			ReadLayers ();
			var xboard = drawing.Element (ns + "board");
			if (xboard != null) {
				eagleFile.Board = board = new Board ();
				EagleProperties.SetProperties (xboard, board, EagleProperties.board, icult);
			}
			// Descendants finds library elements at any depth under drawing, not only direct
			// children.
			foreach (var xlib in drawing.Descendants (ns + "library")) {
				library = eagleFile.LibraryByName (xlib.Attribute ("name")?.Value, true);
				foreach (var xp in xlib.Elements (ns + "packages").Elements (ns + "package")) {
					var package = new Package { Library = library };
					EagleProperties.SetProperties (xp, package, EagleProperties.package, icult);
					ReadDrawing (package, xp);
					library.Packages.Add (package);
				}
			}
			if (board == null)
				return eagleFile;
			// A board with no plain element gets an empty one, so ReadDrawing adds nothing.
			ReadDrawing (board.Plain, xboard.Element (ns + "plain") ?? new XElement (ns + "plain"));
			// Elements are read after every package, so PackageByName can resolve each
			// PackageName.
			foreach (var xe in xboard.Elements (ns + "elements").Elements (ns + "element")) {
				var instance = new Instance ();
				EagleProperties.SetProperties (xe, instance, EagleProperties.instance, icult);
				instance.Package = eagleFile.PackageByName (instance.PackageName);
				board.AddElement (instance);
			}
			foreach (var xs in xboard.Elements (ns + "signals").Elements (ns + "signal")) {
				var signal = new Signal ();
				EagleProperties.SetProperties (xs, signal, EagleProperties.signal, icult);
				// A missing element or pad attribute leaves that name null. This reader never sets
				// ElementIndex.
				foreach (var xc in xs.Elements (ns + "contactref"))
					signal.AddElement (new ContactRef { ElementName = xc.Attribute ("element")?.Value, PadName = xc.Attribute ("pad")?.Value });
				board.AddElement (signal);
			}
			return eagleFile;
		}

        /// <summary>
        /// Reads the children of one XML element into sheet in document order. Each shape copies
        /// sheet.DescriptionHtml at the moment it is read, so only shapes that come after a
        /// description element get its text. A LayerIndex with no declared layer throws
        /// KeyNotFoundException.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)]
		private void ReadDrawing (Drawing sheet, XElement symbol) {
			foreach (var draw in symbol.Elements()) {
				if (draw.Name == ns + "text") {
					var text = new Text ();
					EagleProperties.SetProperties(draw, text, EagleProperties.text, icult);
					text.Value = draw.Value;
					text.Layer = layerIndex[text.LayerIndex];
					sheet.AddElement (text);
				} else {
					if (draw.Name == ns + "pin") {
						var pin = new Pad ();
						EagleProperties.SetProperties(draw, pin, EagleProperties.pin, icult);
						// A pin copies its Name into Number, and a pad below does the reverse, so
						// both properties end up holding the same value.
						pin.Number = pin.Name;
						pin.Layer = layerIndex[pin.LayerIndex];
						sheet.AddElement (pin);
						pin.DescriptionHtml = sheet.DescriptionHtml;

                    } else
						if (draw.Name == ns + "pad") {
							var pin = new Pad ();
							EagleProperties.SetProperties(draw, pin, EagleProperties.pad, icult);
							pin.Layer = layerIndex[pin.LayerIndex];
							pin.Name = pin.Number;
							sheet.AddElement (pin);
							pin.DescriptionHtml = sheet.DescriptionHtml;
						} else {
						if (draw.Name == ns + "polygon") {
							var polygon = new Polygon ();
							EagleProperties.SetProperties (draw, polygon, EagleProperties.polygon, icult);
							EagleProperties.ParseVector(polygon, draw, ns, icult);
							polygon.Layer = layerIndex[polygon.LayerIndex];
							sheet.AddElement (polygon);
						} else {
							if (draw.Name == ns + "wire") {
								var wire = new Wire ();
								EagleProperties.SetProperties (draw, wire, EagleProperties.wire, icult);
								wire.Layer = layerIndex[wire.LayerIndex];
								sheet.AddElement (wire);
							} else {
								if (draw.Name == ns + "rectangle") {
									var rectangle = new Rectangle ();
									EagleProperties.SetProperties (draw, rectangle, EagleProperties.rectangle, icult);
									rectangle.Layer = layerIndex[rectangle.LayerIndex];
									sheet.AddElement (rectangle);
								} else {
									if (draw.Name == ns + "circle") {
										var circle = new Circle ();
										EagleProperties.SetProperties (draw, circle, EagleProperties.circle, icult);
										circle.Layer = layerIndex[circle.LayerIndex];
										sheet.AddElement (circle);
									} else {
										if (draw.Name == ns + "smd") {
											var smd = new Smd ();
											EagleProperties.SetProperties(draw, smd, EagleProperties.smd, icult);
											smd.Layer = layerIndex[smd.LayerIndex];
											sheet.AddElement (smd);
                                            smd.DescriptionHtml = sheet.DescriptionHtml;
                                        } else {
											if (draw.Name == ns + "via") {
												var via = new Via ();
												EagleProperties.SetProperties(draw, via, EagleProperties.via, icult);
												via.Layer = layerIndex[via.LayerIndex];
												sheet.AddElement (via);
                                                via.DescriptionHtml = sheet.DescriptionHtml;
                                            } else {
												if (draw.Name == ns + "description") {
													// Keeps only the first child node's markup; an empty
													// description yields an empty string.
													sheet.DescriptionHtml = draw.Nodes().FirstOrDefault()?.ToString() ?? "";
												} else {
													if (draw.Name == ns + "symbol") {
														// A symbol's children go into the same sheet, not
														// into a drawing of their own.
														ReadDrawing (sheet, draw);
                                                    } else {
														if (draw.Name == ns + "dimension") {
															var dimension = new Dimension ();
															EagleProperties.SetProperties(draw, dimension, EagleProperties.dimension, icult);
															dimension.Layer = layerIndex[dimension.LayerIndex];
															sheet.AddElement (dimension);
                                                            dimension.DescriptionHtml = sheet.DescriptionHtml;
                                                        } else {
															if (draw.Name == ns + "hole") {
																// Holes are the one shape here that is given no
																// Layer.
																var hole = new Hole ();
																EagleProperties.SetProperties(draw, hole, EagleProperties.hole, icult);
																sheet.AddElement (hole);
                                                                hole.DescriptionHtml = sheet.DescriptionHtml;
                                                            } else {
																if (draw.Name == ns + "frame") {
																	var frame = new Frame ();
																	EagleProperties.SetProperties(draw, frame, EagleProperties.frame, icult);
																	frame.Layer = layerIndex[frame.LayerIndex];
																	sheet.AddElement (frame);
                                                                    frame.DescriptionHtml = sheet.DescriptionHtml;
                                                                } else {
																	// Read handles elements and signals directly from
																	// the board element, so they are skipped here.
																	if (draw.Name == ns + "elements") {
																		//ignore
																	} else {
																		if (draw.Name == ns + "signals") {
																			//ignore
																		} else {
																			// Any other tag stops the whole read, so a new tag
																			// needs its own branch above.
																			throw new Exception ("Unknown element type: " + draw.Name);
																		}
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

        /// <summary>
        /// Works in two passes. The first records each layer and its other attribute, and the
        /// second links Other by name once all layers are known, so a layer may name one that comes
        /// later. layerIndex.Add throws on a repeated number, including a second Read on the same
        /// reader. Single throws when no layer, or more than one, has the named other.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)]
		private void ReadLayers () {
			var pendingOther = new List<Tuple<Layer, string>> ();
			foreach (var xl in document.Root.Element(ns + "drawing").Element(ns + "layers").Elements()) {
				var layer = new Layer ();
				EagleProperties.SetProperties(xl, layer, EagleProperties.layer, icult);
				var other = xl.Attribute ("other");
				if (other != null)
					pendingOther.Add (Tuple.Create (layer, other.Value));
				layers.Add (layer);
				layerIndex.Add (layer.Number, layer);
				// Example: layer 1 named Top with no description becomes "Layer <b>1/Top</b>: ",
				// since a null string concatenates as empty.
				layer.DescriptionHtml = "Layer <b>" + layer.Number + "/" + layer.Name + "</b>: " + layer.DescriptionHtml;
				eagleFile.AddElement(layer);
			}
			foreach (var p in pendingOther)
				p.Item1.Other = layers.Single (aa => aa.Name == p.Item2);
		}
	}
}
