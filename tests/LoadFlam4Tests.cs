/*
 * Loads flam4 documents from in-memory XML and checks the layout the loader builds: xform and link
 * offsets in one float block, node indexes, and normalized link weights. It also checks palette
 * colours, the viewport and post affines, and variation code gathered from the document and its
 * include. A theory feeds one template four kinds of broken input and expects each to throw with a
 * telling message.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

public class LoadFlam4Tests
{
  static FlameData.FlameParameter Open(string xml) {
    return LoadFlam4.OpenFlam4(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
  }

  /// <summary>
  /// The include supplies lin, and mine is defined inline with parameters p and q. n0 nests its
  /// post node, which links on to n1, and n1 links back to n0.
  /// </summary>
  const string Flame = @"<flam4>
  <include file='loadflam4tests_vars.xml'/>
  <code><var name='mine' parameters='p q'>
    float4 d = (float4)(p*pos.x, q*pos.y, 0.0f, 0.0f);
    return d;
  </var></code>
  <keyframe>
    <viewport aspect_ratio='1'><coefs center='1 2' size='4 -2' rotation='90' skew='0'/></viewport>
    <gamut brightness='4' gamma='4' vibrancy='1'/>
    <palette format='rgb8_hex'>FF0000 00ff80</palette>
    <xform_node name='n0'>
      <xform name='x0' color_index='0' color_speed='0.5'><coefs adbecf='1 0 0 1 0 0'/><var name='lin' weight='1'/></xform>
      <xform_node name='n0 post' weight='3' opacity='1'>
        <xform name='x0 post' color_index='0' color_speed='0'><coefs xr='2' yr='1' ytheta='90' zr='1' zphi='90' cr='1'/><var name='mine' weight='0.5' p='1' q='2'/></xform>
        <xform_node name='n1' weight='2' opacity='0' state='-1' discard='1'/>
      </xform_node>
      <xform_node name='n1' weight='1' opacity='1'/>
    </xform_node>
    <xform_node name='n1'>
      <xform name='x1' color_index='1' color_speed='0.5'><coefs a='2' e='3' g='0.5'/><var name='lin' weight='1'/></xform>
      <xform_node name='n0' weight='1' opacity='1'/>
    </xform_node>
  </keyframe>
</flam4>";

  static void Near(float expected, float actual) {
    // Values from trigonometry and division are compared within 1e-5 rather than exactly.
    Assert.InRange(actual, expected - 1e-5f, expected + 1e-5f);
  }

  [Fact]
  public void OpenFlam4LoadsNodesLinksOffsetsPaletteAndCode() {
    string folder = AppDomain.CurrentDomain.BaseDirectory;
    // The include is written beside the test assembly before Flame is opened, holding only lin's
    // code.
    File.WriteAllText(Path.Combine(folder, "loadflam4tests_vars.xml"), "<flam4><code><var name='lin' parameters=''>\n    return pos;\n  </var></code></flam4>");
    FlameData.FlameParameter flame = Open(Flame);

    // xforms first (14 + per variation 1 + its parameters), then 4 floats per link, then the viewport's 12
    Assert.Equal(new[] { 0, 15, 32 }, new[] { "x0", "x0 post", "x1" }.Select(x => flame.xformRepo[x].offset));
    // Four links of 4 floats starting at 47, plus the viewport's 12, make 75 floats.
    Assert.Equal(47 + 4 * 4 + 12, flame.size);
    Assert.Equal(new[] { 0, 1, 2 }, new[] { "n0", "n0 post", "n1" }.Select(n => flame.xformNodeRepo[n].index));
    Assert.Same(flame.xformRepo["x0 post"], flame.xformNodeRepo["n0 post"].self);

    var n0 = flame.xformNodeRepo["n0"].NextLinks.ToArray();
    // Links keep document order: n0 to n0 post at 47 and to n1 at 51, then the post link at 55 and
    // n1's link at 59.
    Assert.Equal(new[] { 47, 51 }, n0.Select(l => l.offset));
    Assert.Equal(new[] { 1, 2 }, n0.Select(l => l.next.index));
    // Weights 3 and 1 are normalized over the node's links, giving 3 / 4 = 0.75 and 1 / 4 = 0.25;
    // a lone link's weight becomes 1.
    Assert.Equal(new[] { 0.75f, 0.25f }, n0.Select(l => l.weight));
    var post = flame.xformNodeRepo["n0 post"].NextLinks.Single();
    // The post link keeps opacity 0, state -1 and discard 1 as written, and its weight 2 alone
    // becomes 1.
    Assert.Equal(Tuple.Create(55, 2, 1f, 0f, -1, 1), Tuple.Create(post.offset, post.next.index, post.weight, post.opacity, post.state, post.discard));
    var n1 = flame.xformNodeRepo["n1"].NextLinks.Single();
    Assert.Equal(Tuple.Create(59, 0, 1f), Tuple.Create(n1.offset, n1.next.index, n1.weight));

    // Each six-digit hex value gives three bytes over 255 in either letter case: FF0000 is (1, 0,
    // 0) and 00ff80 is (0, 1, 128/255), each with alpha 1.
    Assert.Equal(new[] { Tuple.Create(1f, 0f, 0f, 1f), Tuple.Create(0f, 1f, 128f / 255f, 1f) }, flame.palette.data);

    // center/size maps [-1,1]^3 onto the region: x axis 2*(cos 90, sin 90), y axis -1*(cos 180, sin 180), centre (1, 2)
    FlameData.Affine v = flame.viewport.minimumCoverage;
    float[] expected = { 0, 1, 0, 1, 2, 0, 0, 2, 0, 0, 1, 0 };
    float[] actual = { v.CoefficientA, v.CoefficientB, v.CoefficientC, v.CoefficientD, v.CoefficientE, v.CoefficientF, v.CoefficientG, v.CoefficientH, v.CoefficientI, v.CoefficientJ, v.CoefficientK, v.CoefficientL };
    for (int i = 0; i < 12; i++) Near(expected[i], actual[i]);
    FlameData.Affine p = flame.xformRepo["x0 post"].coefs;
    // The post coefs are given as radii and angles rather than raw entries, and five of the
    // resulting coefficients are checked within the tolerance.
    foreach (var pair in new[] { Tuple.Create(2f, p.CoefficientA), Tuple.Create(1f, p.CoefficientF), Tuple.Create(1f, p.CoefficientK), Tuple.Create(1f, p.CoefficientD), Tuple.Create(0f, p.CoefficientH) }) Near(pair.Item1, pair.Item2);
    Assert.Equal(0.5f, flame.xformRepo["x1"].coefs.CoefficientG);

    // varRepo stores names in mangled form, and UnMangleName maps them back to the document's
    // names.
    var code = flame.varRepo.ToDictionary(d => LoadFlam4.UnMangleName(d.name), d => d);
    Assert.Equal("return pos;", code["lin"].code);
    // Code is trimmed at both ends but keeps its inner line break and indentation.
    Assert.Equal("float4 d = (float4)(p*pos.x, q*pos.y, 0.0f, 0.0f);\r\n    return d;", code["mine"].code);
    Assert.Equal(new[] { "p", "q" }, code["mine"].parameters);
  }

  /// <summary>
  /// A one-node template whose placeholders take the palette text, extra xform attributes, the
  /// coefs attributes and the variation name.
  /// </summary>
  const string Broken = @"<flam4><code><var name='lin' parameters=''>return pos;</var></code><keyframe>
    <viewport aspect_ratio='1'><coefs center='0 0' size='2 2' rotation='0' skew='0'/></viewport>
    <gamut brightness='4' gamma='4' vibrancy='1'/>
    <palette format='rgb_255norm'>{0}</palette>
    <xform_node name='n'><xform name='x' {1}><coefs {2}/><var name='{3}' weight='1'/></xform></xform_node>
  </keyframe></flam4>";

  [Theory]
  [InlineData("255 0 0", "color_index='0' color_speed='0'", "adbecf='1 0 0 1 0 0'", "spiral", "Missing code: Variation spiral")]
  [InlineData("255 0 0 0", "color_index='0' color_speed='0'", "adbecf='1 0 0 1 0 0'", "lin", "Invalid palette")]
  [InlineData("255 0 0", "color_index='0' color_speed='0'", "xy='1 0'", "lin", "Invalid affine parameters")]
  [InlineData("255 0 0", "color_index='0'", "adbecf='1 0 0 1 0 0'", "lin", "color_speed")]
  public void OpenFlam4RejectsBrokenDocuments(string palette, string xformAttributes, string coefs, string variation, string message) {
    // ThrowsAny accepts any exception type, and only the message text is checked. The cases are:
    // spiral has no code, four numbers make no whole rgb triple, xy alone is no complete affine,
    // and color_speed is missing.
    Exception e = Assert.ThrowsAny<Exception>(() => Open(string.Format(Broken, palette, xformAttributes, coefs, variation)));
    Assert.Contains(message, e.Message);
  }
}
