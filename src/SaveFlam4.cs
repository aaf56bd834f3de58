/*
 * Serializes parts of flame data into XML nodes and text. CreateCoefsNode writes twelve affine
 * coefficients as attributes a through l of a coefs element. The closures below are small F#
 * function objects for filtering variations and folding strings. They include a color formatter
 * that turns float channels into hex from their raw bit patterns.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;

/// <summary>
/// Contains code to save flame data as XML.
/// </summary>
[CompilationMapping(SourceConstructFlags.Module)]
public static class SaveFlam4
{
  // CreateCoefsNode coefs will generate a <coefs>
  internal static XmlNode CreateCoefsNode(XmlDocument outputXML, FlameData.Affine coefs) {
    XmlNode newCoefs = outputXML.CreateNode(System.Xml.XmlNodeType.Element, "coefs", null);
    Action<string, float> addCoef = (name, value) => {
      // InvariantCulture keeps '.' as the decimal separator whatever the machine locale, so 0.5 is
      // always written as "0.5".
      string text = Convert.ToString(value, CultureInfo.InvariantCulture);
      XmlAttribute atr = outputXML.CreateAttribute(name);
      atr.Value = text;
      // Each attribute is passed to Helper.op_LessPlus together with the coefs node, in the order
      // of the calls below.
      Helper.op_LessPlus(newCoefs, atr);
    };
    addCoef("a", coefs.coefficientAValue);
    addCoef("b", coefs.coefficientBValue);
    addCoef("c", coefs.coefficientCValue);
    addCoef("d", coefs.coefficientDValue);
    addCoef("e", coefs.coefficientEValue);
    addCoef("f", coefs.coefficientFValue);
    addCoef("g", coefs.coefficientGValue);
    addCoef("h", coefs.coefficientHValue);
    addCoef("i", coefs.coefficientIValue);
    addCoef("j", coefs.coefficientJValue);
    addCoef("k", coefs.coefficientKValue);
    addCoef("l", coefs.coefficientLValue);
    return newCoefs;
  }

  // Closures
  [Serializable]
  internal class IsActiveVariation : FSharpFunc<FlameData.VariationDef, bool> {
    internal IsActiveVariation() {
    }
    public override bool Invoke(FlameData.VariationDef x) {
        // Selects variations whose fromIncludeValue flag is false.
        return !x.fromIncludeValue;
    }
  }
  [Serializable]
  internal class JoinWithSpace : OptimizedClosures.FSharpFunc<string, string, string> {
    internal JoinWithSpace() {
    }
    public override string Invoke(string str, string next) {
        // Two-argument fold combiner that puts exactly one space between the accumulated string
        // and the next piece.
        return str + " " + next;
    }
  }
  
  [Serializable]
  internal class JoinWithNewline : OptimizedClosures.FSharpFunc<string, string, string> {
    internal JoinWithNewline() {
    }
    public override string Invoke(string palString, string next) {
        // Same shape as JoinWithSpace but separates pieces with a newline, so folded palette
        // entries end up one per line.
        return palString + "\n" + next;
    }
  }
  [Serializable]
  internal class AppendHexChannel : OptimizedClosures.FSharpFunc<string, float, string> {
    internal AppendHexChannel() {
    }
    public override string Invoke(string str, float channel) {
        // Uses the float's IEEE bit pattern, not its numeric value: 1.0f gives "3f800000" and 0.5f
        // gives "3f000000". Because hex digits are not padded, 0.0f gives just "0".
        return str + Convert.ToString(BitConverter.ToInt32(BitConverter.GetBytes(channel), 0), 16);
    }
  }
  [Serializable]
  internal class FormatHexColor : FSharpFunc<Tuple<float, float, float, float>, string> {
    internal FormatHexColor() {
    }
    public override string Invoke(Tuple<float, float, float, float> tupledArg) {
        float red = tupledArg.Item1;
        float green = tupledArg.Item2;
        float blue = tupledArg.Item3;
        float alpha = tupledArg.Item4;
        // Only red, green and blue are folded, starting from an empty string, and alpha is read
        // but not written. Example: (1, 0, 0.5, a) yields "3f800000" + "0" + "3f000000" =
        // "3f80000003f000000".
        return ListModule.Fold<float, string>(new AppendHexChannel(), "", FSharpList<float>.Cons(red, FSharpList<float>.Cons(green, FSharpList<float>.Cons(blue, FSharpList<float>.Empty))));
    }
  }
}
