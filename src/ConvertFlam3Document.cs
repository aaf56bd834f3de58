/*
 * Converts a flam3 XML document into a flam4 document. convertFlam3ToFlam4 loads the input,
 * creates the flam4 root with an include element, and runs FlameConverter once per flame element.
 * FlameConverter writes one keyframe with viewport, gamut and palette. It turns each xform into a
 * chain of nodes through ConvertXform, then links the chain ends either to one another
 * (ChaosLinker, weighted by chaos) or through the final node (FinalLinker plus links back out of
 * it). The small FSharpFunc classes are the per-xform selectors and callbacks these list
 * operations apply.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

public static partial class ConvertFlam3
{
    /// <summary>
    /// The attribute is created by Flam4XML, the document that owns node; XmlDocument rejects
    /// attributes created by another document.
    /// </summary>
    internal static XmlNode AddAttribute(XmlDocument Flam4XML, XmlNode node, string name, string value)
    {
        XmlAttribute xmlAttribute = Flam4XML.CreateAttribute(name);
        xmlAttribute.Value = value;
        return Helper.op_LessPlus(node, xmlAttribute);
    }

    // A nested xform_node without an xform child: a link to the node of that name (state and discard default to 0).
    internal static XmlNode AddLink(XmlDocument Flam4XML, XmlNode fromNode, string toNode, float weight, string opacity, string state, string discard)
    {
        // The new xform_node element goes under fromNode, and the node returned here receives the
        // attributes below.
        XmlNode link = Helper.op_LessPlus(fromNode, Flam4XML.CreateNode(XmlNodeType.Element, "xform_node", null));
        AddAttribute(Flam4XML, link, "name", toNode);
        // The invariant culture keeps a weight such as 1.5 written as "1.5" under locales that use
        // a decimal comma.
        AddAttribute(Flam4XML, link, "weight", weight.ToString(null, CultureInfo.InvariantCulture));
        AddAttribute(Flam4XML, link, "opacity", opacity);
        if (state != null)
        {
            AddAttribute(Flam4XML, link, "state", state);
        }
        if (discard != null)
        {
            AddAttribute(Flam4XML, link, "discard", discard);
        }
        return link;
    }

    /// <summary>
    /// Maps an xform's list position to its node name, e.g. 3 gives "n3"; ChaosLinker and the links
    /// out of the final use the same names to target xforms, so both sides must agree.
    /// </summary>
    internal static string NodeName(int i)
    {
        return "n" + i.ToString(CultureInfo.InvariantCulture);
    }

    [Serializable]
    internal class WeightParser : FSharpFunc<XmlNode, float>
    {
        internal WeightParser()
        {
        }

        /// <summary>
        /// A missing weight reads as "0", which keeps the xform out of every link because
        /// zero-weight links are skipped. Text that is not a number throws FormatException.
        /// </summary>
        public override float Invoke(XmlNode flam3Xform)
        {
            return float.Parse(Helper.op_AtQmarkGreater(flam3Xform, "weight", "0"), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }

    // The opacity AddPostXform gives the link into an xform's post node.
    [Serializable]
    internal class OpacitySelector : FSharpFunc<XmlNode, string>
    {
        internal OpacitySelector()
        {
        }

        /// <summary>
        /// A plotmode attribute forces "0" whatever its value; otherwise opacity falls back to "1".
        /// </summary>
        public override string Invoke(XmlNode flam3Xform)
        {
            return (flam3Xform.Attributes.GetNamedItem("plotmode") != null) ? "0" : Helper.op_AtQmarkGreater(flam3Xform, "opacity", "1");
        }
    }

    [Serializable]
    internal class PostSelector : FSharpFunc<XmlNode, bool>
    {
        internal PostSelector()
        {
        }

        public override bool Invoke(XmlNode flam3Xform)
        {
            return flam3Xform.Attributes.GetNamedItem("post") != null;
        }
    }

    internal class XformNodeConverter : OptimizedClosures.FSharpFunc<int, XmlNode, XmlNode>
    {
        public XmlDocument Flam4XML;
        public XmlNode flam4Keyframe;

        internal XformNodeConverter(XmlDocument Flam4XML, XmlNode flam4Keyframe)
        {
            this.Flam4XML = Flam4XML;
            this.flam4Keyframe = flam4Keyframe;
        }

        /// <summary>
        /// Index i names the chain "n{i}" and passes "x{i}" with the flag false; the final xform
        /// uses true with "nfinal" and "xfinal".
        /// </summary>
        public override XmlNode Invoke(int i, XmlNode flam3Xform)
        {
            return ConvertFlam3.ConvertXform(Flam4XML, flam4Keyframe, flam3Xform, false, NodeName(i), "x" + i.ToString(CultureInfo.InvariantCulture));
        }
    }

    // Without a final xform: the last node of xform i's chain links to every xform j's node with weight weight_j * chaos_i[j].
    internal class ChaosLinker : OptimizedClosures.FSharpFunc<int, XmlNode, Unit>
    {
        public XmlDocument Flam4XML;
        public FSharpList<XmlNode> xforms;
        public float[] weights;
        public string[] opacities;
        public bool[] posts;

        internal ChaosLinker(XmlDocument Flam4XML, FSharpList<XmlNode> xforms, float[] weights, string[] opacities, bool[] posts)
        {
            this.Flam4XML = Flam4XML;
            this.xforms = xforms;
            this.weights = weights;
            this.opacities = opacities;
            this.posts = posts;
        }

        public override Unit Invoke(int i, XmlNode lastNode)
        {
            // Splits chaos on any whitespace and drops empty entries. Extra entries beyond the
            // xform count are ignored, and xforms past the end of the list get factor 1.
            string[] chaos = Helper.op_AtQmarkGreater(ListModule.Get<XmlNode>(xforms, i), "chaos", "").Split(new char[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            for (int j = 0; j < weights.Length; j++)
            {
                // Example: weights [2, 0.5, 1] with chaos "0 3": j=0 gives 2*0 = 0 and is skipped,
                // j=1 gives 1.5, and j=2 has no entry and keeps 1. A link into a post xform gets
                // opacity "0".
                float weight = weights[j] * ((j < chaos.Length) ? float.Parse(chaos[j], NumberStyles.Float, CultureInfo.InvariantCulture) : 1f);
                if (weight != 0f)
                {
                    ConvertFlam3.AddLink(Flam4XML, lastNode, NodeName(j), weight, posts[j] ? "0" : opacities[j], null, null);
                }
            }
            return null;
        }
    }

    // With a final xform: the chain of xform i ends in one link into the final node, which draws with xform i's opacity.
    internal class FinalLinker : OptimizedClosures.FSharpFunc<int, XmlNode, Unit>
    {
        public XmlDocument Flam4XML;
        public string[] opacities;
        public bool[] posts;
        public bool finalPost;

        internal FinalLinker(XmlDocument Flam4XML, string[] opacities, bool[] posts, bool finalPost)
        {
            this.Flam4XML = Flam4XML;
            this.opacities = opacities;
            this.posts = posts;
            this.finalPost = finalPost;
        }

        public override Unit Invoke(int i, XmlNode lastNode)
        {
            // The chain's last node must already carry an opacity attribute; for a post xform it
            // is overwritten with "0" rather than added.
            if (posts[i])
            {
                lastNode.Attributes.GetNamedItem("opacity").Value = "0";
            }
            // The opacity is "0" when the final xform has a post attribute, else xform i's own.
            ConvertFlam3.AddLink(Flam4XML, lastNode, "nfinal", 1f, finalPost ? "0" : opacities[i], "1", null);
            return null;
        }
    }

    internal class FlameConverter : FSharpFunc<XmlNode, Unit>
    {
        public XmlDocument Flam4XML;
        public XmlNode flam4Root;

        internal FlameConverter(XmlDocument Flam4XML, XmlNode flam4Root)
        {
            this.Flam4XML = Flam4XML;
            this.flam4Root = flam4Root;
        }

        public override Unit Invoke(XmlNode flame)
        {
            XmlNode keyframe = Helper.op_LessPlus(flam4Root, Flam4XML.CreateNode(XmlNodeType.Element, "keyframe", null));

            XmlNode viewport = Helper.op_LessPlus(keyframe, Flam4XML.CreateNode(XmlNodeType.Element, "viewport", null));
            ConvertFlam3.AddAttribute(Flam4XML, viewport, "aspect_ratio", "1");
            // scale and size are read without a default; zoom defaults to 0 and multiplies scale
            // by 2^zoom, e.g. scale 100 with zoom 1 gives 200.
            float scale = float.Parse(Helper.op_AtBangGreater(flame, "scale"), NumberStyles.Float, CultureInfo.InvariantCulture) * (float)Math.Pow(2.0, double.Parse(Helper.op_AtQmarkGreater(flame, "zoom", "0"), NumberStyles.Float, CultureInfo.InvariantCulture));
            string[] size = Helper.op_AtBangGreater(flame, "size").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            XmlNode coefs = Helper.op_LessPlus(viewport, Flam4XML.CreateNode(XmlNodeType.Element, "coefs", null));
            ConvertFlam3.AddAttribute(Flam4XML, coefs, "center", Helper.op_AtBangGreater(flame, "center"));
            // Each space-separated size entry passes with its index through CoordinateScaler using
            // the combined scale, and the results are rejoined with spaces. An empty size makes
            // Reduce throw.
            ConvertFlam3.AddAttribute(Flam4XML, coefs, "size", ArrayModule.Reduce<string>(new SpaceJoiner(), ArrayModule.MapIndexed<string, string>(new CoordinateScaler(scale), size)));
            ConvertFlam3.AddAttribute(Flam4XML, coefs, "rotation", Helper.op_AtQmarkGreater(flame, "rotate", "0"));
            ConvertFlam3.AddAttribute(Flam4XML, coefs, "skew", "0");

            XmlNode gamut = Helper.op_LessPlus(keyframe, Flam4XML.CreateNode(XmlNodeType.Element, "gamut", null));
            ConvertFlam3.AddAttribute(Flam4XML, gamut, "brightness", Helper.op_AtQmarkGreater(flame, "brightness", "4"));
            ConvertFlam3.AddAttribute(Flam4XML, gamut, "gamma", Helper.op_AtQmarkGreater(flame, "gamma", "4"));
            ConvertFlam3.AddAttribute(Flam4XML, gamut, "vibrancy", Helper.op_AtQmarkGreater(flame, "vibrancy", "1"));

            XmlNode palette = Helper.op_LessPlus(keyframe, Flam4XML.CreateNode(XmlNodeType.Element, "palette", null));
            ConvertFlam3.AddAttribute(Flam4XML, palette, "format", "rgb_255norm");
            System.Collections.Generic.IEnumerable<XmlNode> colors = new NodeListSequence(flame.SelectNodes("child::color"), null, null, 0, null);
            // Color elements are ordered by IndexParser before their RGB text is joined. A flame
            // with no color element makes Reduce throw.
            palette.InnerText = SeqModule.Reduce<string>(new NewlineTabJoiner(), SeqModule.Map<XmlNode, string>(new RgbSelector(), SeqModule.SortBy<XmlNode, float>(new IndexParser(), colors)));

            // weights, opacities and posts are parallel arrays indexed like xforms and the names
            // n0, n1 and so on, so the linkers can address any target by position.
            FSharpList<XmlNode> xforms = SeqModule.ToList<XmlNode>(new NodeListSequence(flame.SelectNodes("child::xform"), null, null, 0, null));
            FSharpList<XmlNode> lastNodes = ListModule.MapIndexed<XmlNode, XmlNode>(new XformNodeConverter(Flam4XML, keyframe), xforms);
            float[] weights = ListModule.ToArray<float>(ListModule.Map<XmlNode, float>(new WeightParser(), xforms));
            string[] opacities = ListModule.ToArray<string>(ListModule.Map<XmlNode, string>(new OpacitySelector(), xforms));
            bool[] posts = ListModule.ToArray<bool>(ListModule.Map<XmlNode, bool>(new PostSelector(), xforms));

            XmlNode finalXform = flame.SelectSingleNode("child::finalxform");
            if (finalXform == null)
            {
                ListModule.IterateIndexed<XmlNode>(new ChaosLinker(Flam4XML, xforms, weights, opacities, posts), lastNodes);
            }
            else
            {
                // With a final xform, chaos is never read: every chain links into "nfinal" with
                // weight 1.
                XmlNode finalLast = ConvertFlam3.ConvertXform(Flam4XML, keyframe, finalXform, true, "nfinal", "xfinal");
                ListModule.IterateIndexed<XmlNode>(new FinalLinker(Flam4XML, opacities, posts, new PostSelector().Invoke(finalXform)), lastNodes);
                // The final goes back to every xform from the point the xform stored before the final (state -1, discard 1).
                for (int j = 0; j < weights.Length; j++)
                {
                    if (weights[j] != 0f)
                    {
                        ConvertFlam3.AddLink(Flam4XML, finalLast, NodeName(j), weights[j], "0", "-1", "1");
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// The input is loaded completely before conversion, and nothing reaches flam4 until every
    /// flame is converted, so a parse failure leaves the output untouched.
    /// </summary>
    public static void convertFlam3ToFlam4(Stream flam3, Stream flam4)
    {
        XmlDocument Flam3XML = new XmlDocument();
        Flam3XML.Load(flam3);
        XmlDocument Flam4XML = new XmlDocument();
        XmlNode root = Helper.op_LessPlus(Flam4XML, Flam4XML.CreateNode(XmlNodeType.Element, "flam4", null));
        XmlNode include = Helper.op_LessPlus(root, Flam4XML.CreateNode(XmlNodeType.Element, "include", null));
        ConvertFlam3.AddAttribute(Flam4XML, include, "file", "flam3variations.xml");
        // "//flame" matches flame elements at any depth, so every flame in the input yields its
        // own keyframe, in document order.
        SeqModule.Iterate<XmlNode>(new FlameConverter(Flam4XML, root), new NodeListSequence(Flam3XML.SelectNodes("//flame"), null, null, 0, null));
        // XmlDocument.Save(Stream) flushes its writer but leaves the stream open.
        Flam4XML.Save(flam4);
        flam4.Flush();
    }
}
