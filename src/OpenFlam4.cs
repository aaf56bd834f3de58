/*
 * Reads a Flam4 XML flame from a stream into a FlameParameter. The document and every file named
 * in an include element are loaded, and the viewport, gamut and palette come from the first
 * keyframe. Each xform is then read in document order while a running offset grows with it. Nodes
 * are made in a first pass and their links are filled in a second, so a link may name any node,
 * including a later one or its own. Each link adds 4 to the offset.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

public static partial class LoadFlam4
{
  // (r, theta, phi) -> cartesian: theta turns from x towards y, phi rises from the xy plane.
  internal static float PolarX(float r, float theta, float phi) {
    return (float)((double)r * Math.Cos((double)phi) * Math.Cos((double)theta));
  }
  internal static float PolarY(float r, float theta, float phi) {
    return (float)((double)r * Math.Cos((double)phi) * Math.Sin((double)theta));
  }
  internal static float PolarZ(float r, float theta, float phi) {
    return (float)((double)r * Math.Sin((double)phi));
  }

  // The affine whose columns (a,e,i), (b,f,j), (c,g,k), (d,h,l) are the x, y, z axes and the centre.
  internal static FlameData.Affine AffineFromPolarAxes(float xr, float xtheta, float xphi, float yr, float ytheta, float yphi, float zr, float ztheta, float zphi, float cr, float ctheta, float cphi) {
    return new FlameData.Affine(PolarX(xr, xtheta, xphi), PolarX(yr, ytheta, yphi), PolarX(zr, ztheta, zphi), PolarX(cr, ctheta, cphi), PolarY(xr, xtheta, xphi), PolarY(yr, ytheta, yphi), PolarY(zr, ztheta, zphi), PolarY(cr, ctheta, cphi), PolarZ(xr, xtheta, xphi), PolarZ(yr, ytheta, yphi), PolarZ(zr, ztheta, zphi), PolarZ(cr, ctheta, cphi));
  }

  // (theta, phi) of the direction (x, y, z)
  internal static Tuple<float, float> AnglesOfDirection(float x, float y, float z) {
    // Gives the angles that PolarX, PolarY and PolarZ take: theta = atan2(y, x), and phi =
    // atan2(z, sqrt(x²+y²)), which lies in [-π/2, π/2]. The direction (0, 0, 1) gives (0, π/2),
    // and the zero vector gives (0, 0). The squares are summed in float before the square root.
    return new Tuple<float, float>((float)Math.Atan2((double)y, (double)x), (float)Math.Atan2((double)z, Math.Sqrt((double)(x * x + y * y))));
  }

  internal static string ProcessCode(string code) {
    // Trims the code first, then turns every line break into CRLF. CRLF is listed before the lone
    // CR and LF so it stays one break: "a\nb\r" becomes "a\r\nb".
    return new Regex("\r\n|\r|\n").Replace(code.Trim(), "\r\n");
  }

  public static FlameData.FlameParameter OpenFlam4(Stream stream) {
    XmlDocument flam4XML = new XmlDocument();
    flam4XML.Load(stream);
    string programFolder = AppDomain.CurrentDomain.BaseDirectory;
    FSharpList<XmlDocument> includedXML = FSharpList<XmlDocument>.Cons(flam4XML, ListModule.OfSeq<XmlDocument>(flam4XML.SelectNodes("//include").Cast<XmlNode>().Select(inc => {
      XmlDocument included = new XmlDocument();
      // Included paths are taken relative to the program's base folder, not the flame file's
      // folder. The main document stays first in the list.
      included.Load(Path.Combine(programFolder, Helper.op_AtBangGreater(inc, "file")));
      return included;
    })));
    XmlNode keyframe = flam4XML.SelectSingleNode("//keyframe");
    FlameData.Viewport viewport = LoadFlam4.loadViewport(keyframe.SelectSingleNode("child::viewport"));
    FlameData.Gamut gamut = LoadFlam4.loadGamut(keyframe.SelectSingleNode("child::gamut"));
    FlameData.Palette palette = LoadFlam4.loadPalette(keyframe.SelectSingleNode("child::palette"));
    Dictionary<string, FlameData.VariationDef> codeRepo = new Dictionary<string, FlameData.VariationDef>();
    Dictionary<string, FlameData.Xform> xformRepo = new Dictionary<string, FlameData.Xform>();
    int offset = 0;
    // Each xform reads from and adds to codeRepo, and returns the offset that follows it. Add
    // throws on a repeated xform name.
    foreach (XmlNode xformXML in keyframe.SelectNodes("descendant::xform_node/xform")) {
      Tuple<FlameData.Xform, int> xformAndOffset = LoadFlam4.readXform(xformXML, codeRepo, includedXML, offset);
      xformRepo.Add(Helper.op_AtBangGreater(xformXML, "name"), xformAndOffset.Item1);
      offset = xformAndOffset.Item2;
    }
    // Only xform_node elements that hold an xform are nodes, and each is numbered by its position
    // in this array.
    XmlNode[] nodeXMLs = keyframe.SelectNodes("descendant::xform_node[xform]").Cast<XmlNode>().ToArray();
    Dictionary<string, FlameData.XformNode> xformNodeRepo = new Dictionary<string, FlameData.XformNode>();
    for (int index = 0; index < nodeXMLs.Length; index++) {
      xformNodeRepo.Add(Helper.op_AtBangGreater(nodeXMLs[index], "name"), LoadFlam4.CreateXformNode(xformRepo, nodeXMLs[index], index));
    }
    foreach (XmlNode nodeXML in nodeXMLs) {
      XmlNode[] linkXMLs = nodeXML.SelectNodes("child::xform_node").Cast<XmlNode>().ToArray();
      // Weights are divided by their sum, so link weights 1 and 3 become 0.25 and 0.75. A sum of 0
      // gives NaN or infinities, since float division does not throw.
      float totalWeight = linkXMLs.Sum(link => float.Parse(Helper.op_AtBangGreater(link, "weight"), NumberStyles.Float, CultureInfo.InvariantCulture));
      FSharpList<FlameData.XformNodeLink> links = FSharpList<FlameData.XformNodeLink>.Empty;
      foreach (XmlNode linkXML in linkXMLs) {
        // The named node must exist, or the indexer throws KeyNotFoundException.
        FlameData.XformNode next = xformNodeRepo[Helper.op_AtBangGreater(linkXML, "name")];
        // Each link takes the current offset, and the offset then moves on by 4 for the next link.
        links = FSharpList<FlameData.XformNodeLink>.Cons(new FlameData.XformNodeLink(offset, next, float.Parse(Helper.op_AtBangGreater(linkXML, "weight"), NumberStyles.Float, CultureInfo.InvariantCulture) / totalWeight, float.Parse(Helper.op_AtBangGreater(linkXML, "opacity"), NumberStyles.Float, CultureInfo.InvariantCulture), int.Parse(Helper.op_AtQmarkGreater(linkXML, "state", "0"), NumberStyles.Integer, CultureInfo.InvariantCulture), int.Parse(Helper.op_AtQmarkGreater(linkXML, "discard", "0"), NumberStyles.Integer, CultureInfo.InvariantCulture)), links);
        offset += 4;
      }
      // Cons built the list back to front; reversing it restores the links' document order.
      xformNodeRepo[Helper.op_AtBangGreater(nodeXML, "name")].next = ListModule.Reverse<FlameData.XformNodeLink>(links);
    }
    // The first argument is the offset after the last link plus 12. The variation list holds every
    // definition gathered into codeRepo while the xforms were read.
    return new FlameData.FlameParameter(offset + 12, viewport, gamut, xformNodeRepo, xformRepo, ListModule.OfSeq<FlameData.VariationDef>(codeRepo.Values), ListModule.OfSeq<FlameData.XformNode>(xformNodeRepo.Values), palette);
  }
}
