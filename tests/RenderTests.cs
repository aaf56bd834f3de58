using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using Xunit;

// Renders on the OpenCL devices found (PoCL's CPU device here).
public class RenderTests
{
  const string Head = @"<flam4>
  <code>
    <var name='linear' parameters=''>return pos;</var>
    <var name='shift' parameters='dx dy'>return (float4)(dx, dy, 0.0f, 0.0f);</var>
  </code>
  <keyframe>
    <viewport aspect_ratio='1'><coefs center='0 0' size='2 -2' rotation='0' skew='0'/></viewport>
    <gamut brightness='4' gamma='4' vibrancy='1'/>
    <palette format='rgb_255norm'>255 255 255 255 255 255</palette>
";

  // the pixels that are not black, as x,y
  static List<string> Render(string nodes, int xdim, int ydim) {
    FlameData.FlameParameter flame = LoadFlam4.OpenFlam4(new MemoryStream(Encoding.UTF8.GetBytes(Head + nodes + "</keyframe></flam4>")));
    MemoryStream png = new MemoryStream();
    global::Render.traceFlam4(xdim, ydim, 5f, png, ".png", false, flame);
    Assert.True(png.CanWrite); // left open
    png.Position = 0;
    List<string> lit = new List<string>();
    using (Bitmap bitmap = new Bitmap(png)) {
      Assert.Equal(xdim, bitmap.Width);
      Assert.Equal(ydim, bitmap.Height);
      // Pixels are listed row by row, so a result with several pixels comes in reading order.
      for (int y = 0; y < ydim; y++)
        for (int x = 0; x < xdim; x++) {
          Color c = bitmap.GetPixel(x, y);
          // Any non-zero channel counts as lit, however faint.
          if (c.R + c.G + c.B > 0)
            lit.Add(x + "," + y);
        }
    }
    return lit;
  }

  [Fact]
  public void OneSpotFlameLightsOnePixel() {
    // every point goes to (0.7, 0.5); the 2:1 image widens the view [-1,1]^2 to x in [-2,2]; y points down
    List<string> lit = Render(@"
    <xform_node name='n0'>
      <xform name='x0' color_index='0' color_speed='0.5'><coefs adbecf='0 0 0 0 0.7 0.5'/><var name='linear' weight='1'/></xform>
      <xform_node name='n0' weight='1' opacity='1'/>
    </xform_node>", 60, 30);
    // Column (0.7 + 2) / 4 * 60 = 40.5 gives 40, and row (0.5 + 1) / 2 * 30 = 22.5 gives 22.
    Assert.Equal(new[] { "40,22" }, lit);
  }

  [Fact]
  public void OnlyPointsOfOpaqueLinksAreDrawnAndParametersKeepTheirOrder() {
    // n0 sends every point to (dx, dy) = (-0.5, 0.3), reached through an opacity 0 link: not drawn;
    // n1 swaps x and y: (0.3, -0.5) is drawn
    List<string> lit = Render(@"
    <xform_node name='n0'>
      <xform name='x0' color_index='0' color_speed='0.5'><coefs adbecf='0 0 0 0 0 0'/><var name='shift' weight='1' dx='-0.5' dy='0.3'/></xform>
      <xform_node name='n1' weight='1' opacity='1'/>
    </xform_node>
    <xform_node name='n1'>
      <xform name='x1' color_index='1' color_speed='0.5'><coefs adbecf='0 1 1 0 0 0'/><var name='linear' weight='1'/></xform>
      <xform_node name='n0' weight='1' opacity='0'/>
    </xform_node>", 30, 30);
    // (0.3 + 1) / 2 * 30 = 19.5 gives 19 and (-0.5 + 1) / 2 * 30 = 7.5 gives 7; a drawn (-0.5,
    // 0.3) would show up as 7,19.
    Assert.Equal(new[] { "19,7" }, lit);
  }
}
