/*
 * Converts flame description XML into FlameData values: affine transforms in several attribute
 * layouts, xforms with their variations, palettes, gamut and viewport settings. ReadAffineParams
 * picks a parser from the name of the first attribute on a coefs node, and the non-coefficient
 * layouts go through AffineFromPolarAxes. readXform loads variation code lazily into the shared
 * codeRepo dictionary, searching the included documents the first time each variation name is
 * seen. Names are mangled so that only letters, underscores and "$hhhh" escapes remain, and
 * UnMangleName turns those escapes back into characters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

public static partial class LoadFlam4
{
  /// <summary>
  /// Left-pads with '0' to at least four characters, so "31" becomes "0031"; strings of four or
  /// more characters are returned unchanged.
  /// </summary>
  internal static string PadWithZeros(string str) {
    while (str.Length < 4) {
      str = "0" + str;
    }
    return str;
  }
  /// <summary>
  /// Each character other than an ASCII letter or underscore, digits included, becomes "$" plus
  /// four lowercase hex digits of its code, so "a1 b" becomes "a$0031$0020b".
  /// </summary>
  public static string MangleName(string name) {
    Regex regex = new Regex("[^a-zA-Z_]");
    return regex.Replace(name, new MatchEvaluator(new LoadFlam4.MangleEvaluator().Invoke));
  }
  /// <summary>
  /// Each "$" and the four characters after it are replaced with the character whose hex code they
  /// spell. For example "$0031" becomes "1". Four characters that are not hex make Convert.ToInt16
  /// throw.
  /// </summary>
  public static string UnMangleName(string name) {
    Regex regex = new Regex("\\$....");
    return regex.Replace(name, new MatchEvaluator(new LoadFlam4.UnmangleEvaluator().Invoke));
  }

  /// <summary>
  /// Only the first attribute's name picks the layout. Each result has 12 slots, filled in the
  /// order a..l, and 2D layouts put 0 in slots 2, 6, 8, 9 and 11 and 1 in slot 10. Packed values
  /// must be separated by single spaces, because a double space yields an empty token that
  /// float.Parse rejects. Too few values throw IndexOutOfRangeException, and extra values are
  /// ignored.
  /// </summary>
  internal static FlameData.Affine ParseAffineCoefs(XmlNode affineXML, Unit unitVar) {
    string name = affineXML.Attributes.Item(0).Name;
    if (string.Equals(name, "abcdef")) {
      float[] values = Array.ConvertAll(Helper.op_AtBangGreater(affineXML, "abcdef").Split(' '), value => float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture));
      return new FlameData.Affine(values[0], values[1], 0f, values[2], values[3], values[4], 0f, values[5], 0f, 0f, 1f, 0f);
    }
    // The values are listed column by column. "a d b e c f" = "1 4 2 5 3 6" is reordered so a=1,
    // b=2, c=3, d=4, e=5, f=6.
    if (string.Equals(name, "adbecf")) {
      float[] values = Array.ConvertAll(Helper.op_AtBangGreater(affineXML, "adbecf").Split(' '), value => float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture));
      return new FlameData.Affine(values[0], values[2], 0f, values[4], values[1], values[3], 0f, values[5], 0f, 0f, 1f, 0f);
    }
    if (string.Equals(name, "abcdefghijkl")) {
      float[] values = Array.ConvertAll(Helper.op_AtBangGreater(affineXML, "abcdefghijkl").Split(' '), value => float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture));
      return new FlameData.Affine(values[0], values[1], values[2], values[3], values[4], values[5], values[6], values[7], values[8], values[9], values[10], values[11]);
    }
    // Twelve values listed column by column, a e i, b f j, c g k, d h l, are reordered into a..l
    // order.
    if (string.Equals(name, "aeibfjcgkdhl")) {
      float[] values = Array.ConvertAll(Helper.op_AtBangGreater(affineXML, "aeibfjcgkdhl").Split(' '), value => float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture));
      return new FlameData.Affine(values[0], values[3], values[6], values[9], values[1], values[4], values[7], values[10], values[2], values[5], values[8], values[11]);
    }
    // Separate attributes, each read through op_AtQmarkGreater with "0" as the fallback argument.
    // The presence of "g" alone decides between the 2D and 3D form.
    if ((string.Equals(name, "a") || string.Equals(name, "b") || string.Equals(name, "c") || string.Equals(name, "d") || string.Equals(name, "e") || string.Equals(name, "f") || string.Equals(name, "g") || string.Equals(name, "h") || string.Equals(name, "i") || string.Equals(name, "j") || string.Equals(name, "k") || string.Equals(name, "l"))) {
      // Without "g" the 2D layout is used, and any h..l attributes are ignored.
      if (affineXML.Attributes.GetNamedItem("g") == null) {
        return new FlameData.Affine(float.Parse(Helper.op_AtQmarkGreater(affineXML, "a", "0"), NumberStyles.Float, CultureInfo.InvariantCulture), float.Parse(Helper.op_AtQmarkGreater(affineXML, "b", "0"), NumberStyles.Float, CultureInfo.InvariantCulture), 0.0f, float.Parse(Helper.op_AtQmarkGreater(affineXML, "c", "0"), NumberStyles.Float, CultureInfo.InvariantCulture), float.Parse(Helper.op_AtQmarkGreater(affineXML, "d", "0"), NumberStyles.Float, CultureInfo.InvariantCulture), float.Parse(Helper.op_AtQmarkGreater(affineXML, "e", "0"), NumberStyles.Float, CultureInfo.InvariantCulture), 0.0f, float.Parse(Helper.op_AtQmarkGreater(affineXML, "f", "0"), NumberStyles.Float, CultureInfo.InvariantCulture), 0.0f, 0.0f, 1f, 0.0f);
      }
      return new FlameData.Affine(float.Parse(Helper.op_AtQmarkGreater(affineXML, "a", "0"), NumberStyles.Float, CultureInfo.InvariantCulture), float.Parse(Helper.op_AtQmarkGreater(affineXML, "b", "0"), NumberStyles.Float, CultureInfo.InvariantCulture), float.Parse(Helper.op_AtQmarkGreater(affineXML, "c", "0"), NumberStyles.Float, CultureInfo.InvariantCulture), float.Parse(Helper.op_AtQmarkGreater(affineXML, "d", "0"), NumberStyles.Float, CultureInfo.InvariantCulture), float.Parse(Helper.op_AtQmarkGreater(affineXML, "e", "0"), NumberStyles.Float, CultureInfo.InvariantCulture), float.Parse(Helper.op_AtQmarkGreater(affineXML, "f", "0"), NumberStyles.Float, CultureInfo.InvariantCulture), float.Parse(Helper.op_AtQmarkGreater(affineXML, "g", "0"), NumberStyles.Float, CultureInfo.InvariantCulture), float.Parse(Helper.op_AtQmarkGreater(affineXML, "h", "0"), NumberStyles.Float, CultureInfo.InvariantCulture), float.Parse(Helper.op_AtQmarkGreater(affineXML, "i", "0"), NumberStyles.Float, CultureInfo.InvariantCulture), float.Parse(Helper.op_AtQmarkGreater(affineXML, "j", "0"), NumberStyles.Float, CultureInfo.InvariantCulture), float.Parse(Helper.op_AtQmarkGreater(affineXML, "k", "0"), NumberStyles.Float, CultureInfo.InvariantCulture), float.Parse(Helper.op_AtQmarkGreater(affineXML, "l", "0"), NumberStyles.Float, CultureInfo.InvariantCulture));
    }
    string str = "Invalid affine parameters: \n" + affineXML.InnerXml;
    throw new Exception(str);
  }

  /// <summary>
  /// Builds axes from a rectangle. Each half-extent is an axis length, rotation is in degrees, and
  /// skew is stored as (skew + 1) * π/2, so skew 0 puts the second axis at rotation + π/2, which is
  /// perpendicular to the first. The center is passed in polar form. For center "3 4", distance is
  /// 5 and angle is atan2(4, 3) ≈ 0.927 rad. For size "2 1", the axis lengths are 1 and 0.5.
  /// </summary>
  internal static FlameData.Affine ParseAffineCenterSize(XmlNode affineXML, Unit unitVar) {
    float[] center = Array.ConvertAll(Helper.op_AtBangGreater(affineXML, "center").Split(' '), value => float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture));
    float centerX = center[0];
    float centerY = center[1];
    float[] size = Array.ConvertAll(Helper.op_AtBangGreater(affineXML, "size").Split(' '), value => float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture));
    float width = size[0];
    float height = size[1];
    float rotation = (float)(Math.PI / 180.0) * float.Parse(Helper.op_AtBangGreater(affineXML, "rotation"), NumberStyles.Float, CultureInfo.InvariantCulture);
    float skew = (float)(Math.PI / 2.0) * (float.Parse(Helper.op_AtBangGreater(affineXML, "skew"), NumberStyles.Float, CultureInfo.InvariantCulture) + 1f);
    float distanceSquared = centerX * centerX + centerY * centerY;
    float distance = (float)Math.Sqrt(distanceSquared);
    float angle = (float)Math.Atan2(centerY, centerX);
    // The arguments follow the order ReadAffineParams uses: radius, theta and phi for each of x, y
    // and z, then for the center.
    return AffineFromPolarAxes(width / 2f, rotation, 0.0f, height / 2f, rotation + skew, 0.0f, 1f, 0.0f, (float)Math.PI / 2f, distance, angle, 0.0f);
  }

  /// <summary>
  /// Builds a camera-like frame. The direction is lookat minus position, and its two angles orient
  /// the axes. The x axis lies at theta − π/2 in the horizontal plane, y at theta tilted by phi +
  /// π/2, and z along the view direction. Position and lookat need at least three values each.
  /// ArrayModule.Map2 throws if their lengths differ.
  /// </summary>
  internal static FlameData.Affine ParseAffineLookAt(XmlNode affineXML, Unit unitVar) {
    float[] position = Array.ConvertAll(Helper.op_AtBangGreater(affineXML, "position").Split(' '), value => float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture));
    float[] lookat = Array.ConvertAll(Helper.op_AtBangGreater(affineXML, "lookat").Split(' '), value => float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture));
    float[] direction = ArrayModule.Map2<float, float, float>(new LoadFlam4.DifferenceFunction(), position, lookat);
    Tuple<float, float> angles = AnglesOfDirection(direction[0], direction[1], direction[2]);
    float theta = angles.Item1;
    float phi = angles.Item2;
    float.Parse(Helper.op_AtBangGreater(affineXML, "roll"), NumberStyles.Float, CultureInfo.InvariantCulture);
    // Distance uses every component of position, while azimuth and elevation use only the first
    // three.
    float sumOfSquares = 0.0f;
    for (int index = 0; index < position.Length; index++) {
      sumOfSquares += position[index] * position[index];
    }
    float distance = (float)Math.Sqrt(sumOfSquares);
    float azimuth = (float)Math.Atan2(position[1], position[0]);
    float horizontalDistance = (float)Math.Sqrt(position[0] * position[0] + position[1] * position[1]);
    float elevation = (float)Math.Atan2(position[2], horizontalDistance);
    return AffineFromPolarAxes(1f, theta - (float) Math.PI / 2f, 0.0f, 1f, theta, phi + (float) Math.PI / 2f, 1f, theta, phi, distance, azimuth, elevation);
  }

  /// <summary>
  /// Dispatches on the first attribute's name only, so the attribute order in the XML decides which
  /// layout is read. An unknown name throws with the node's full markup in the message.
  /// </summary>
  public static FlameData.Affine ReadAffineParams(XmlNode affineXML) {
    string name = affineXML.Attributes.Item(0).Name;
    if (string.Equals(name, "abcdef") || string.Equals(name, "adbecf") || string.Equals(name, "abcdefghijkl") || string.Equals(name, "aeibfjcgkdhl") || (string.Equals(name, "a") || string.Equals(name, "b") || string.Equals(name, "c") || string.Equals(name, "d") || string.Equals(name, "e") || string.Equals(name, "f") || string.Equals(name, "g") || string.Equals(name, "h") || string.Equals(name, "i") || string.Equals(name, "j") || string.Equals(name, "k") || string.Equals(name, "l")))
      return LoadFlam4.ParseAffineCoefs(affineXML, null);
    // Polar form: any missing attribute counts as 0. Angles are given in degrees and converted to
    // radians, and radii are not converted, so xtheta="90" becomes π/2.
    if (string.Equals(name, "cr") || string.Equals(name, "xr") || (string.Equals(name, "yr") || string.Equals(name, "zr") || string.Equals(name, "ctheta")) || (string.Equals(name, "xtheta") || string.Equals(name, "ytheta") || (string.Equals(name, "ztheta") || string.Equals(name, "cphi"))) || (string.Equals(name, "xphi") || string.Equals(name, "yphi") || string.Equals(name, "zphi"))) {
      float cr = float.Parse(Helper.op_AtQmarkGreater(affineXML, "cr", "0"), NumberStyles.Float, CultureInfo.InvariantCulture);
      float ctheta = float.Parse(Helper.op_AtQmarkGreater(affineXML, "ctheta", "0"), NumberStyles.Float, CultureInfo.InvariantCulture) * (float) (Math.PI / 180.0);
      float cphi = float.Parse(Helper.op_AtQmarkGreater(affineXML, "cphi", "0"), NumberStyles.Float, CultureInfo.InvariantCulture) * (float) (Math.PI / 180.0);
      return AffineFromPolarAxes(float.Parse(Helper.op_AtQmarkGreater(affineXML, "xr", "0"), NumberStyles.Float, CultureInfo.InvariantCulture), float.Parse(Helper.op_AtQmarkGreater(affineXML, "xtheta", "0"), NumberStyles.Float, CultureInfo.InvariantCulture) * (float) (Math.PI / 180.0), float.Parse(Helper.op_AtQmarkGreater(affineXML, "xphi", "0"), NumberStyles.Float, CultureInfo.InvariantCulture) * (float) (Math.PI / 180.0), float.Parse(Helper.op_AtQmarkGreater(affineXML, "yr", "0"), NumberStyles.Float, CultureInfo.InvariantCulture), float.Parse(Helper.op_AtQmarkGreater(affineXML, "ytheta", "0"), NumberStyles.Float, CultureInfo.InvariantCulture) * (float) (Math.PI / 180.0), float.Parse(Helper.op_AtQmarkGreater(affineXML, "yphi", "0"), NumberStyles.Float, CultureInfo.InvariantCulture) * (float) (Math.PI / 180.0), float.Parse(Helper.op_AtQmarkGreater(affineXML, "zr", "0"), NumberStyles.Float, CultureInfo.InvariantCulture), float.Parse(Helper.op_AtQmarkGreater(affineXML, "ztheta", "0"), NumberStyles.Float, CultureInfo.InvariantCulture) * (float) (Math.PI / 180.0), float.Parse(Helper.op_AtQmarkGreater(affineXML, "zphi", "0"), NumberStyles.Float, CultureInfo.InvariantCulture) * (float) (Math.PI / 180.0), cr, ctheta, cphi);
    }
    if (string.Equals(name, "center") || string.Equals(name, "size") || (string.Equals(name, "rotation") || string.Equals(name, "skew")))
      return LoadFlam4.ParseAffineCenterSize(affineXML, null);
    if (string.Equals(name, "position") || string.Equals(name, "lookat") || string.Equals(name, "roll"))
      return LoadFlam4.ParseAffineLookAt(affineXML, null);
    string str = "Invalid affine parameters: \n" + affineXML.OuterXml;
    throw new Exception(str);
  }

  /// <summary>
  /// Searches every included document for "code/var" nodes whose name matches, and uses the first
  /// match in list order. It throws if there is none. The stored definition holds the mangled name,
  /// the ProcessCode result of the node text, and the parameter names, with repeated spaces dropped
  /// so that "  a  b" yields [a; b]. Dictionary.Add throws if the name is already present, so
  /// callers check the repository first.
  /// </summary>
  internal static void LoadVariationCode(Dictionary<string, FlameData.VariationDef> codeRepo, FSharpList<XmlDocument> includedXML, string name) {
    FSharpList<XmlNode> source = ListModule.Collect<XmlDocument, XmlNode>(new LoadFlam4.NamedCodeNodeFinder(name), includedXML);
    if (source.TailOrNull == null) {
      string str = "Missing code: Variation " + name;
      throw new Exception(str);
    }
    XmlNode head = source.Head;

    codeRepo.Add(name, new FlameData.VariationDef(LoadFlam4.MangleName(name), ProcessCode(head.InnerText), ArrayModule.ToList<string>(Helper.op_AtBangGreater(head, "parameters").Split(new char[1] { ' ' }, StringSplitOptions.RemoveEmptyEntries)), true));
  }

  /// <summary>
  /// The second tuple item is the running offset after this xform. It is inOffset plus, for each
  /// variation, 1 plus its parameter count, plus 14. For example, inOffset 0 with variations taking
  /// 0 and 2 parameters gives 0 + 1 + 3 + 14 = 18. The Xform itself stores inOffset, because
  /// offset.contents is read as an argument before the variation list is enumerated.
  /// </summary>
  public static Tuple<FlameData.Xform, int> readXform(XmlNode xformXML, Dictionary<string, FlameData.VariationDef> codeRepo, FSharpList<XmlDocument> includedXML, int inOffset) {
    FSharpRef<int> offset = new FSharpRef<int>(inOffset);

    return new Tuple<FlameData.Xform, int>(new FlameData.Xform(MangleName(Helper.op_AtBangGreater(xformXML, "name")), offset.contents, ReadAffineParams(xformXML.SelectSingleNode("child::coefs")), float.Parse(Helper.op_AtBangGreater(xformXML, "color_index"), NumberStyles.Float, CultureInfo.InvariantCulture), float.Parse(Helper.op_AtBangGreater(xformXML, "color_speed"), NumberStyles.Float, CultureInfo.InvariantCulture), ListModule.OfSeq<FlameData.Variation>(xformXML.SelectNodes("child::var").Cast<XmlNode>().Select(node => {
      string name = Helper.op_AtBangGreater(node, "name");
      FlameData.VariationDef vd;
      // A variation seen for the first time is loaded into codeRepo, which persists across calls.
      // LoadVariationCode either adds the entry or throws, so the second lookup finds it.
      if (!codeRepo.TryGetValue(name, out vd)) {
        LoadFlam4.LoadVariationCode(codeRepo, includedXML, name);
        codeRepo.TryGetValue(name, out vd);
      }
      // This runs as ListModule.OfSeq enumerates, so the offset grows once per var node, in
      // document order.
      offset.contents = offset.contents + 1 + vd.parametersValue.Length;
      // Each parameter value is read from the var node attribute of the same name, in the order
      // the definition lists its parameters.
      return new FlameData.Variation(vd, float.Parse(Helper.op_AtBangGreater(node, "weight"), NumberStyles.Float, CultureInfo.InvariantCulture), ListModule.OfSeq<float>(vd.parametersValue.Select(paramName => float.Parse(Helper.op_AtBangGreater(node, paramName), NumberStyles.Float, CultureInfo.InvariantCulture))));
    }))), offset.contents + 14);
  }

  /// <summary>
  /// Looks up the xform named by the node's child xform element. If codeRepo holds no such name,
  /// TryGetValue leaves xform null and the node is built with null. Links start empty, and ind is
  /// stored as given.
  /// </summary>
  internal static FlameData.XformNode CreateXformNode(Dictionary<string, FlameData.Xform> xFormRepo, XmlNode node, int ind) {
    string name = Helper.op_AtBangGreater(node.SelectSingleNode("child::xform"), "name");
    Tuple<bool, FlameData.Xform> tuple;
    FlameData.Xform xform = null;
    tuple = new Tuple<bool, FlameData.Xform>(xFormRepo.TryGetValue(name, out xform), xform);
    xform = tuple.Item2;
    return new FlameData.XformNode(LoadFlam4.MangleName(Helper.op_AtBangGreater(node, "name")), xform, ind, FSharpList<FlameData.XformNodeLink>.Empty);
  }

  /// <summary>
  /// Consumes the flat list three values at a time and prepends one RGBA tuple with alpha 1 for
  /// each triple, so the result is in reverse order. [r1 g1 b1 r2 g2 b2] gives [(r2,g2,b2,1);
  /// (r1,g1,b1,1)]. A length that is not a multiple of three throws "Invalid palette", and an empty
  /// list returns acc unchanged.
  /// </summary>
  internal static FSharpList<Tuple<float, float, float, float>> CollectPaletteColors(FSharpList<float> rawPalette, FSharpList<Tuple<float, float, float, float>> acc) {
    while (!rawPalette.IsEmpty) {
      FSharpList<float> greenAndRest = rawPalette.Tail;
      if (greenAndRest.IsEmpty) {
        throw new Exception("Invalid palette");
      }
      FSharpList<float> blueAndRest = greenAndRest.Tail;
      if (blueAndRest.IsEmpty) {
        throw new Exception("Invalid palette");
      }
      acc = FSharpList<Tuple<float, float, float, float>>.Cons(new Tuple<float, float, float, float>(rawPalette.Head, greenAndRest.Head, blueAndRest.Head, 1f), acc);
      rawPalette = blueAndRest.Tail;
    }
    return acc;
  }

  /// <summary>
  /// Decodes the palette text into a flat list of channel floats according to the format attribute,
  /// then groups them into colours. The text is upper-cased first, so lowercase hex is accepted,
  /// and characters that are not hex digits are skipped by the regex matching.
  /// </summary>
  public static FlameData.Palette loadPalette(XmlNode paletteNode) {
    FSharpList<float> rawPalette;
    string format = Helper.op_AtBangGreater(paletteNode, "format");
    if (string.Equals(format, "rgb8_hex")) {
      // Each byte is two hex digits, possibly with whitespace between them, divided by 255. "FF"
      // gives 1.0 and "80" gives about 0.502.
      MatchCollection matches = new Regex("(?<digit1>[0-9]|[A-F])\\s*?(?<digit2>[0-9]|[A-F])").Matches(paletteNode.InnerText.ToUpper());
      rawPalette = ListModule.OfSeq<float>(matches.Cast<Match>().Select(mat => (float)Convert.ToByte(mat.Result("${digit1}${digit2}"), 16) / 255f));
    }
    else if (string.Equals(format, "rgb32_unorm_hex")) {
      MatchCollection matches = new Regex("(?<digit1>[0-9]|[A-F])\\s*?(?<digit2>[0-9]|[A-F])\\s*?(?<digit3>[0-9]|[A-F])\\s*?(?<digit4>[0-9]|[A-F])\\s*?(?<digit5>[0-9]|[A-F])\\s*?(?<digit6>[0-9]|[A-F])\\s*?(?<digit7>[0-9]|[A-F])\\s*?(?<digit8>[0-9]|[A-F])").Matches(paletteNode.InnerText.ToUpper());
      rawPalette = ListModule.OfSeq<float>(matches.Cast<Match>().Select(mat => {
        // Eight hex digits are taken as the bit pattern of a 32-bit IEEE float. "3F800000" gives
        // 1.0. Patterns of 0x80000000 and above parse as negative ints but keep the same bits.
        int num = Convert.ToInt32(mat.Result("${digit1}${digit2}${digit3}${digit4}${digit5}${digit6}${digit7}${digit8}"), 16);
        return BitConverter.ToSingle(BitConverter.GetBytes(num), 0);
      }));
    }
    else if (string.Equals(format, "rgb32_255norm_hex")) {
      MatchCollection matches = new Regex("(?<digit1>[0-9]|[A-F])\\s*?(?<digit2>[0-9]|[A-F])\\s*?(?<digit3>[0-9]|[A-F])\\s*?(?<digit4>[0-9]|[A-F])\\s*?(?<digit5>[0-9]|[A-F])\\s*?(?<digit6>[0-9]|[A-F])\\s*?(?<digit7>[0-9]|[A-F])\\s*?(?<digit8>[0-9]|[A-F])").Matches(paletteNode.InnerText.ToUpper());
      rawPalette = ListModule.OfSeq<float>(matches.Cast<Match>().Select(mat => {
        int num = Convert.ToInt32(mat.Result("${digit1}${digit2}${digit3}${digit4}${digit5}${digit6}${digit7}${digit8}"), 16);
        // Same bit reinterpretation, then divided by 255, so "437F0000" (255.0) gives 1.0.
        return BitConverter.ToSingle(BitConverter.GetBytes(num), 0) / 255f;
      }));
    }
    else if (string.Equals(format, "rgb_unorm")) {
      // A null separator array splits on any whitespace, and empty entries are dropped.
      string[] tokens = paletteNode.InnerText.Split((string[]) null, StringSplitOptions.RemoveEmptyEntries);
      rawPalette = ListModule.OfArray<float>(Array.ConvertAll(tokens, token => float.Parse(token, NumberStyles.Float, CultureInfo.InvariantCulture)));
    }
    else if (string.Equals(format, "rgb_255norm")) {
      string[] tokens = paletteNode.InnerText.Split((string[]) null, StringSplitOptions.RemoveEmptyEntries);
      float[] values = Array.ConvertAll(tokens, token => float.Parse(token, NumberStyles.Float, CultureInfo.InvariantCulture));
      rawPalette = ListModule.OfArray<float>(Array.ConvertAll(values, value => value / 255f));
    } else {
      string message = "Invalid palette format: " + format;
      throw new Exception(message);
    }
    // The reversal restores the document order that CollectPaletteColors inverted.
    return new FlameData.Palette(ListModule.Reverse<Tuple<float, float, float, float>>(LoadFlam4.CollectPaletteColors(rawPalette, FSharpList<Tuple<float, float, float, float>>.Empty)));
  }

  public static FlameData.Gamut loadGamut(XmlNode gamutNode) {
    // Reads brightness, gamma and vibrancy, in that argument order, from attributes on the gamut
    // node.
    return new FlameData.Gamut(float.Parse(Helper.op_AtBangGreater(gamutNode, "brightness"), NumberStyles.Float, CultureInfo.InvariantCulture), float.Parse(Helper.op_AtBangGreater(gamutNode, "gamma"), NumberStyles.Float, CultureInfo.InvariantCulture), float.Parse(Helper.op_AtBangGreater(gamutNode, "vibrancy"), NumberStyles.Float, CultureInfo.InvariantCulture));
  }

  public static FlameData.Viewport loadViewport(XmlNode viewportNode) {
    // The coefs child can use any layout ReadAffineParams accepts.
    return new FlameData.Viewport(LoadFlam4.ReadAffineParams(viewportNode.SelectSingleNode("coefs")), float.Parse(Helper.op_AtBangGreater(viewportNode, "aspect_ratio"), NumberStyles.Float, CultureInfo.InvariantCulture));
  }

  /// <summary>
  /// The function passed to ListModule.Collect. For one document it returns every "code/var" node
  /// found anywhere in it whose name attribute equals the stored name, and Collect concatenates
  /// these results across documents in list order.
  /// </summary>
  private sealed class NamedCodeNodeFinder : FSharpFunc<XmlDocument, FSharpList<XmlNode>> {
    public string name;
    internal NamedCodeNodeFinder(string name) {
      this.name = name;
    }

    public override FSharpList<XmlNode> Invoke(XmlDocument inc) {
      return ListModule.OfSeq<XmlNode>(inc.SelectNodes("//code/var").Cast<XmlNode>().Where(node => string.Equals(Helper.op_AtBangGreater(node, "name"), this.name)));
    }
  }

  /// <summary>
  /// Used with Map2 to compute lookat minus position, element by element.
  /// </summary>
  private sealed class DifferenceFunction : OptimizedClosures.FSharpFunc<float, float, float> {
    internal DifferenceFunction() {
    }

    public override float Invoke(float pos, float look) {
      return look - pos;
    }
  }

  private sealed class UnmangleEvaluator {
    internal string Invoke(Match match) {
      // Parses the four characters after "$" as hex into a 16-bit value and turns it into that
      // single character.
      char ch = (char) Convert.ToInt16(match.Value.Substring(1), 16);
      object boxed = ch;
      if (boxed != null) {
        if (boxed is IFormattable)
          return ((IFormattable) boxed).ToString(null, CultureInfo.InvariantCulture);
        return boxed.ToString();
      }
      return "";
    }
  }

  private sealed class MangleEvaluator {
    internal string Invoke(Match match) {
      // Takes the code of the one matched character in hex and pads it to four digits, which keeps
      // each escape exactly the five characters that UnMangleName's pattern expects.
      return "$" + LoadFlam4.PadWithZeros(Convert.ToString((short) match.Value[0], 16));
    }
  }
}
