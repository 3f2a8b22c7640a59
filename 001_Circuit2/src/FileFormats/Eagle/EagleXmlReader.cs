/*
 * Builds an EagleFile by moving forward through an XmlReader, with one method per nesting level.
 * Each method loops on reader.Read and acts on the current node's name. All but ReadDrawing(sheet)
 * break on a name they do not handle and return to their caller, whose next Read moves past the
 * node that stopped the inner loop. Names are compared regardless of node type, so an end tag
 * matches the same branch as its start tag. The methods share the reader position, eagleFile,
 * board and the layer tables, and an eagle node must create eagleFile before anything is added to
 * it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using UIKit;

namespace Circuit2.FileFormats.Eagle
{
	public class EagleXmlReader : EagleReader
	{
		private Library library;
		private Board board;
		/// <summary>
		/// The shared forward-only cursor. Every method advances it, so the order of calls decides
		/// which nodes each method sees.
		/// </summary>
		private readonly XmlReader reader;
		private readonly List<Layer> layers = new List<Layer>();
		private readonly Dictionary<int, Layer> layerIndex = new Dictionary<int, Layer>();
		private EagleFile eagleFile;
		private readonly CultureInfo icult = CultureInfo.InvariantCulture;

		[MethodImpl (MethodImplOptions.NoInlining)]
		public EagleXmlReader(Stream stream)
		{
			// Under default settings, whitespace and the XML declaration come through as nodes,
			// and each is checked by name like any element.
			reader = XmlReader.Create (stream);
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public EagleXmlReader(XmlReader reader)
		{
			this.reader = reader;
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public override EagleFile Read()
		{
			// Returns whatever eagleFile holds, which stays null if no eagle node is reached.
			ReadEagle ();
			return eagleFile;
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		private void ReadEagle()
		{
			while (reader.Read ())
			{
				// An eagle node creates the result and a drawing node hands over to ReadDrawing.
				// Any other name ends the read.
				if (reader.Name == "eagle")
				{
					eagleFile = new EagleFile ();
					EagleProperties.SetProperties(reader, eagleFile, EagleProperties.eaglefile, icult);
				}
				else
				{
					if (reader.Name == "drawing")
					{
						ReadDrawing ();
					}
					else
					{
						break;
					}
				}
			}
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		private void ReadDrawing()
		{
			while (reader.Read ())
			{
				if (reader.Name == "grid")
				{
					// Grid settings are written into eagleFile.Grid, so an eagle node must come
					// first.
					EagleProperties.SetProperties(reader, eagleFile.Grid, EagleProperties.grid, icult);
				}
				else
				{
					if (reader.Name == "layers")
					{
						ReadLayers ();
					}
					else
					{
						if (reader.Name == "library")
						{
							var libName = reader.GetAttribute ("name");
							var lib = eagleFile.LibraryByName (libName, false);
							// The node after <library> supplies the library's properties and also
							// becomes the one package created here, which ReadDrawing(package)
							// then fills.
							reader.Read ();
							EagleProperties.SetProperties(reader, lib, EagleProperties.library);
							var packageName = reader.GetAttribute ("name");
							var package = new Package ();
							EagleProperties.SetProperties(reader, package, EagleProperties.package, icult);
							package.Library = lib;
							lib.Packages.Add (package);
							ReadDrawing (package);
						}
						else
						{
							if (reader.Name == "board")
							{
								// The board's properties come from the node after <board>. board
								// must be set before any element or signal node, since those add
								// to it.
								board = new Board ();
								reader.Read ();
								EagleProperties.SetProperties(reader, board, EagleProperties.board);
								ReadDrawing (board.Plain);
							}
							else
							{
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Fills one sheet until the reader runs out. Unlike the other loops it never breaks at
		/// this level and hands unknown names to ReadDrawingElement instead. symbol and schematic
		/// recurse into the same sheet.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		private void ReadDrawing(Drawing sheet)
		{
			while (reader.Read ())
			{
				if (reader.Name == "plain")
				{
					ReadDrawingElement (sheet);
				}
				else
				{
					if (reader.Name == "elements")
					{
						while (reader.Read ())
						{
							if (reader.Name == "element")
							{
								// Inside a package the instance is stored on Package.Element, so a
								// later one replaces an earlier one. Elsewhere it goes on the
								// board, with its package looked up by name, which works only if
								// that package was read already.
								var package = sheet as Package;
								if (package != null)
								{
									var instance = new Instance ();
									// Properties come from the node after <element>, not from
									// <element> itself.
									reader.Read ();
									EagleProperties.SetProperties(reader, instance, EagleProperties.instance, icult);
									package.Element = instance;
								}
								else
								{
									var instance = new Instance ();
									reader.Read ();
									EagleProperties.SetProperties(reader, instance, EagleProperties.instance, icult);
									instance.Package = eagleFile.PackageByName (instance.PackageName);
									board.Elements.Add (instance);
								}
							}
							else
							{
								break;
							}
						}
					}
					else
					{
						if (reader.Name == "symbol")
						{
							ReadDrawing (sheet);
						}
						else
						{
							if (reader.Name == "schematic")
							{
								ReadDrawing (sheet);
							}
							else
							{
								// Description nodes are skipped at this level; ReadDrawingElement
								// is where a description's text is read.
								if (reader.Name == "description")
								{
								}
								else
								{	
									if (reader.Name == "deviceset")
									{
										var set = new DeviceSet ();
										EagleProperties.SetProperties(reader, set, EagleProperties.deviceset, icult);
										((Library)(EagleElement)sheet).DeviceSets.Add (set);
									}
									else
									{
										if (reader.Name == "device")
										{
											var device = new Device ();
											var packageName = reader.GetAttribute ("package");
											device.Package = eagleFile.PackageByName (packageName);
											EagleProperties.SetProperties(reader, device, EagleProperties.device, icult);
											var set = ((DeviceSet)(EagleElement)sheet);
											set.Devices.Add (device);
											device.DescriptionHtml = set.DescriptionHtml;
										}
										else
										{
											if (reader.Name == "signal")
											{
												var drawing = new Signal ();
												EagleProperties.SetProperties(reader, drawing, EagleProperties.signal, icult);
												board.AddElement (drawing);
                                                // Reads contactref nodes until another name appears,
                                                // and the outer loop's next Read then passes over
                                                // that node.
                                                while (reader.Read())
                                                {
                                                    if (reader.Name == "contactref")
                                                    {
                                                        var bb = new ContactRef();
                                                        bb.ElementName = reader.GetAttribute("element");
                                                        object o;
                                                        // A ref gets ElementIndex when ParseIntegerAttribute
                                                        // accepts the element attribute, and PadName
                                                        // otherwise, never both.
                                                        if (EagleProperties.ParseIntegerAttribute(reader, "element", out o))
                                                        {
                                                            bb.ElementIndex = (int)o;
                                                        }
                                                        else
                                                        {
                                                            bb.PadName = reader.GetAttribute("pad");
                                                        }
                                                        drawing.AddElement(bb);
                                                    }
                                                    else
                                                    {
                                                        break;
                                                    }
                                                }
                                            }
											else
											{
												// Any other name, end tags included, starts a run of
												// shape reading on the same sheet.
												ReadDrawingElement (sheet);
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
        /// Reads consecutive shape nodes into sheet and resolves each LayerIndex through
        /// layerIndex, which throws KeyNotFoundException for an undeclared layer. Shapes copy
        /// sheet.DescriptionHtml when they are read, so only those after a description get it.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)]
		private void ReadDrawingElement(Drawing sheet)
		{
			while (reader.Read ())
			{
				if (reader.Name == "wire")
				{
					var wire = new Wire ();
                    EagleProperties.SetProperties(reader, wire, EagleProperties.wire, icult);
                    wire.Layer = layerIndex[wire.LayerIndex];
					sheet.AddElement (wire);
				}
				else
				{
					if (reader.Name == "text")
					{
						var text = new Text ();
						EagleProperties.SetProperties(reader, text, EagleProperties.text, icult);
						// ReadElementContentAsString consumes the text and its end tag and leaves
						// the reader on the following node, which the loop's next Read then moves
						// past.
						text.Value = reader.ReadElementContentAsString();
						text.Layer = layerIndex[text.LayerIndex];
						sheet.AddElement (text);
					}
					else
					{
						if (reader.Name == "pad")
						{
							var pad = new Pad ();
							EagleProperties.SetProperties(reader, pad, EagleProperties.pad, icult);
							pad.Layer = layerIndex[pad.LayerIndex];
							sheet.AddElement (pad);
							pad.DescriptionHtml = sheet.DescriptionHtml;
						}
						else
						{
							if (reader.Name == "polygon")
							{
								var pol = new Polygon ();
								// This branch gives the polygon no Layer.
								EagleProperties.SetProperties(reader, pol, EagleProperties.polygon, icult);
							    EagleProperties.ParseVector(pol, reader, icult);
							    sheet.AddElement (pol);
							}
							else
							{
								if (reader.Name == "rectangle")
								{
									var rec = new Rectangle ();
									EagleProperties.SetProperties(reader, rec, EagleProperties.rectangle, icult);
									rec.Layer = layerIndex[rec.LayerIndex];
									sheet.AddElement (rec);
								}
								else
								{
									// frame and dimension nodes are passed over without creating
									// any object.
									if (reader.Name == "frame")
									{
									}
									else
									{
										if (reader.Name == "dimension")
										{
										}
										else
										{
											if (reader.Name == "smd")
											{
												var smd = new Smd ();
												EagleProperties.SetProperties(reader, smd, EagleProperties.smd, icult);
												smd.Layer = layerIndex[smd.LayerIndex];
												sheet.AddElement (smd);
                                                smd.DescriptionHtml = sheet.DescriptionHtml;
                                            }
                                            else
                                            {
                                                if (reader.Name == "via")
                                                {
                                                    var via = new Via();
                                                    EagleProperties.SetProperties(reader, via, EagleProperties.via, icult);
                                                    via.Layer = layerIndex[via.LayerIndex];
                                                    sheet.AddElement(via);
                                                }
                                                else
                                                {
                                                    if (reader.Name == "circle")
                                                    {
                                                        var cir = new Circle();
                                                        EagleProperties.SetProperties(reader, cir, EagleProperties.circle, icult);
                                                        cir.Layer = layerIndex[cir.LayerIndex];
                                                        sheet.AddElement(cir);
                                                    }
                                                    else
                                                    {
                                                        if (reader.Name == "description")
                                                        {
                                                            // Read moves onto the description's content, and
                                                            // ReadContentAsString collects the text there.
                                                            reader.Read();
                                                            sheet.DescriptionHtml = reader.ReadContentAsString();
                                                        }
                                                        else
                                                        {
                                                            break;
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
        /// Reads consecutive layer nodes. Other is resolved at once by name, so it must name a
        /// layer read earlier, and Single throws when none, or more than one, matches.
        /// layerIndex.Add throws on a repeated number.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		private void ReadLayers() {
			while (reader.Read ()) {
				if (reader.Name == "layer") {
					var layer = new Layer ();
					EagleProperties.SetProperties(reader, layer, EagleProperties.layer, icult);
					var other = reader.GetAttribute("other");
					if (other != null)
						layer.Other = layers.Single(aa => aa.Name == other);
					layers.Add (layer);
					layerIndex.Add (layer.Number, layer);
					// Example: layer 16 named Bottom with description Back becomes "Layer
					// <b>16/Bottom</b>: Back".
					layer.DescriptionHtml = "Layer <b>" + layer.Number + "/" + layer.Name + "</b>: " + layer.DescriptionHtml;
					eagleFile.AddElement(layer);
				} else {
					break;
				}
			}
		}

	}
}
