/*
 * Converts a two-flame flam3 document to flam4 in memory and reads the result back with XPath. It
 * checks each keyframe's include, viewport, gamut and palette, and how xform attributes become
 * variations. It also checks the node and link graph built from weights, chaos, post transforms,
 * opacity and a final xform.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Xunit;

public class ConvertFlam3Tests
{
    /// <summary>
    /// The weights 0.5, 0.25 and 0.125 differ, so each link's target shows in its weight. The
    /// colors come unordered (10, 0, 2), and foo is an attribute no variation uses.
    /// </summary>
    const string Xforms =
        "<xform weight='0.5' coefs='1 0 0 1 0 0' post='0.5 0 0 0.5 0.1 0.2' opacity='0.4' linear='1' foo='7'/>" +
        "<xform weight='0.25' coefs='0 1 1 0 0 0' chaos='1 0' opacity='0.7' oscilloscope='0.5' oscope_separation='2' oscilloscope_frequency='3'/>" +
        "<xform weight='0.125' coefs='1 0 0 1 1 1' plotmode='off' spherical='1'/>" +
        "<color index='10' rgb='7 8 9'/><color index='0' rgb='1 2 3'/><color index='2' rgb='4 5 6'/>";

    // The links of a node: its xform_node children without an xform child.
    static string Links(XmlNode keyframe, string node)
    {
        // The named node is the one holding an xform, its definition; a child xform_node without
        // an xform is a link to the node it names.
        XmlNode n = keyframe.SelectSingleNode(".//xform_node[@name='" + node + "' and xform]");
        // Each link prints as name:weight:opacity:state:discard, and an absent attribute leaves
        // its field blank.
        return string.Join(" ", n.SelectNodes("xform_node[not(xform)]").Cast<XmlElement>().Select(l =>
            l.GetAttribute("name") + ":" + l.GetAttribute("weight") + ":" + l.GetAttribute("opacity") + ":" + l.GetAttribute("state") + ":" + l.GetAttribute("discard")));
    }

    [Fact]
    public void ConvertWritesViewportPaletteNodesAndLinks()
    {
        string flam3 = "<flames><flame size='800 600' center='0.5 -0.25' scale='100' zoom='1' rotate='30' brightness='3' gamma='2.5' vibrancy='0.8'>" + Xforms + "</flame>" +
            "<flame size='800 600' center='0 0' scale='100'>" + Xforms + "<finalxform coefs='1 0 0 1 0 0' julia='1'/></flame></flames>";
        MemoryStream output = new MemoryStream();
        ConvertFlam3.convertFlam3ToFlam4(new MemoryStream(Encoding.UTF8.GetBytes(flam3)), output);
        // The stream is still readable after conversion, so the converter leaves its output open.
        Assert.True(output.CanRead);
        output.Position = 0;
        XmlDocument doc = new XmlDocument();
        doc.Load(output);

        Assert.Equal("flam3variations.xml", doc.SelectSingleNode("/flam4/include/@file").Value);
        XmlNodeList keyframes = doc.SelectNodes("/flam4/keyframe");
        Assert.Equal(2, keyframes.Count);
        XmlNode k = keyframes[0];
        XmlElement coefs = (XmlElement)k.SelectSingleNode("viewport[@aspect_ratio='1']/coefs");
        // The 800 by 600 image at scale 100 and zoom 1 yields a size of 4 by -3, with y negative,
        // and rotate 30 passes through.
        Assert.Equal("center=0.5 -0.25|size=4 -3|rotation=30|skew=0", string.Join("|", coefs.Attributes.Cast<XmlAttribute>().Select(a => a.Name + "=" + a.Value)));
        XmlElement gamut = (XmlElement)k.SelectSingleNode("gamut");
        Assert.Equal("3 2.5 0.8", gamut.GetAttribute("brightness") + " " + gamut.GetAttribute("gamma") + " " + gamut.GetAttribute("vibrancy"));
        XmlElement palette = (XmlElement)k.SelectSingleNode("palette");
        Assert.Equal("rgb_255norm", palette.GetAttribute("format"));
        // The palette text is split on any whitespace, so only the order counts: the entries come
        // out sorted by index 0, 2, 10.
        Assert.Equal("1 2 3 4 5 6 7 8 9", string.Join(" ", palette.InnerText.Split(new char[] { ' ', '\n', '\t' }, System.StringSplitOptions.RemoveEmptyEntries)));

        // Variations and their parameters (one under its alias); attributes that are no variation are left out.
        Assert.Equal("linear:1", string.Join(" ", k.SelectNodes(".//xform[@name='x0']/var").Cast<XmlElement>().Select(v => v.GetAttribute("name") + ":" + v.GetAttribute("weight"))));
        Assert.Null(doc.SelectSingleNode("//*[@foo or @name='foo']"));
        XmlElement osc = (XmlElement)k.SelectSingleNode(".//xform[@name='x1']/var");
        // x1 keeps weight 0.5, and oscope_separation reappears under the full name
        // oscilloscope_separation beside oscilloscope_frequency.
        Assert.Equal("oscilloscope 0.5 2 3", osc.GetAttribute("name") + " " + osc.GetAttribute("weight") + " " + osc.GetAttribute("oscilloscope_separation") + " " + osc.GetAttribute("oscilloscope_frequency"));

        // The post node: nested in n0, the link into it carries x0's opacity; the chain's links go out of it.
        XmlElement post = (XmlElement)k.SelectSingleNode("xform_node[@name='n0']/xform_node[@name='n0_post']");
        Assert.Equal("1 0.4 0.5 0 0 0.5 0.1 0.2", post.GetAttribute("weight") + " " + post.GetAttribute("opacity") + " " + post.SelectSingleNode("xform[@name='x0_post']/coefs/@adbecf").Value);
        // Link weights are the target xforms' weights. The link into n1 carries x1's 0.7, the link
        // into n0 carries 0 because x0's 0.4 sits on its post link, and the link into n2 carries 0
        // because plotmode is off.
        Assert.Equal("n0:0.5:0:: n1:0.25:0.7:: n2:0.125:0::", Links(k, "n0_post"));
        // x1's chaos row "1 0" keeps the link to x0 and drops the one to x1; x2 has no entry and
        // stays linked.
        Assert.Equal("n0:0.5:0:: n2:0.125:0::", Links(k, "n1"));
        Assert.Equal("n0:0.5:0:: n1:0.25:0.7:: n2:0.125:0::", Links(k, "n2"));
        // n0 has no links of its own, because its chain continues from the post node.
        Assert.Equal("", Links(k, "n0"));

        // With a final xform every chain ends in one link into it, and the final goes back to every xform.
        k = keyframes[1];
        // With a final xform, the post node's opacity drops to 0 and x0's 0.4 moves to the chain's
        // link into nfinal.
        Assert.Equal("0", k.SelectSingleNode(".//xform_node[@name='n0_post']/@opacity").Value);
        Assert.Equal("nfinal:1:0.4:1:", Links(k, "n0_post"));
        Assert.Equal("nfinal:1:0.7:1:", Links(k, "n1"));
        Assert.Equal("nfinal:1:0:1:", Links(k, "n2"));
        // Links back from the final carry the xform weights, opacity 0, state -1 and discard 1,
        // while links into it have state 1.
        Assert.Equal("n0:0.5:0:-1:1 n1:0.25:0:-1:1 n2:0.125:0:-1:1", Links(k, "nfinal"));
        Assert.Equal("julia", k.SelectSingleNode("xform_node[@name='nfinal']/xform[@name='xfinal']/var/@name").Value);
    }
}
