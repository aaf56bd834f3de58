/*
 * Runs flam3 flames through the converter and the flam4 loader, then renders them with
 * Render.traceFlam4. One test packs every entry of the variation table into one flame, so the
 * whole generated kernel must build. A theory renders one fixed point through a single variation
 * and checks the lit pixel against the flam3 formula computed in C#.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

public class VariationLibraryTests
{
    static FlameData.FlameParameter ConvertAndLoad(string flame)
    {
        MemoryStream flam4 = new MemoryStream();
        // The converter writes into flam4, which must be rewound before the loader reads it.
        ConvertFlam3.convertFlam3ToFlam4(new MemoryStream(Encoding.UTF8.GetBytes("<flames>" + flame + "</flames>")), flam4);
        flam4.Position = 0;
        return LoadFlam4.OpenFlam4(flam4);
    }

    const string Palette = "<color index='0' rgb='255 255 255'/><color index='1' rgb='255 255 255'/>";

    [Fact]
    public void EveryVariationOfTheTableConvertsLoadsAndBuilds()
    {
        // every variation of the table, ten to an xform (all in one iterates slowly on a CPU), each parameter 1
        StringBuilder xforms = new StringBuilder();
        int count = 0;
        foreach (KeyValuePair<string, Microsoft.FSharp.Collections.FSharpList<string>> v in Flam3VarData.flam3Variations)
        {
            // count++ % 10 tests the old value, so a new xform opens before the 1st, 11th, 21st
            // and later variations. Each new xform after the first closes the previous one with
            // />, and the /> after the loop closes the last.
            if (count++ % 10 == 0)
                xforms.Append((count == 1 ? "" : "/>") + "<xform weight='1' color='0' coefs='0.5 0 0 0.5 0.1 0.2'");
            xforms.Append(" " + v.Key + "='0.1'");
            // Each variation weighs 0.1, and every listed name other than the variation's own is
            // set to 1 as a parameter.
            foreach (string p in v.Value.Where(p => p != v.Key))
                xforms.Append(" " + p + "='1'");
        }
        FlameData.FlameParameter flame = ConvertAndLoad("<flame size='8 8' center='0 0' scale='4'>" + xforms + "/>" + Palette + "</flame>");
        // Both sides are sorted by ordinal comparison after unmangling, so the loaded set must
        // equal the table's keys whatever order the loader keeps.
        Assert.Equal(Flam3VarData.flam3Variations.Keys.OrderBy(n => n, StringComparer.Ordinal), flame.varRepo.Select(d => LoadFlam4.UnMangleName(d.name)).OrderBy(n => n, StringComparer.Ordinal));

        // the kernel holds every variation's code: a slip in any of them fails the OpenCL build
        MemoryStream png = new MemoryStream();
        // One render of 8 by 8 is enough to force the build of the kernel holding all the code.
        Render.traceFlam4(8, 8, 1f, png, ".png", false, flame);
        png.Position = 0;
        using (Bitmap image = new Bitmap(png))
            Assert.Equal(new Size(8, 8), image.Size);
    }

    // flam3's formulas (variations.c) at the point (x, y), times the weight
    static double[] Flam3(string variation, double x, double y)
    {
        double r2 = x * x + y * y, r = Math.Sqrt(r2);
        switch (variation)
        {
            // At (0.35, -0.6), r2 = 0.4825, so spherical gives about (0.7254, -1.2435).
            case "spherical": return new[] { x / r2, y / r2 };
            case "swirl": return new[] { Math.Sin(r2) * x - Math.Cos(r2) * y, Math.Cos(r2) * x + Math.Sin(r2) * y };
            // Atan2 takes x first here, so the angle is measured from the y axis and scaled by 1 /
            // pi into [-1, 1].
            case "polar": return new[] { Math.Atan2(x, y) / Math.PI, r - 1 };
            case "rings2":
                {
                    // dx is rings2_val squared, 0.49; nr folds r + dx into the band from -dx to dx
                    // with a truncating modulo and then adds r * (1 - dx).
                    double dx = 0.7 * 0.7, nr = r + dx - 2 * dx * Math.Truncate((r + dx) / (2 * dx)) - dx + r * (1 - dx);
                    return new[] { x / r * nr, y / r * nr };
                }
            default:
                {
                    double c1 = 0.5, c2 = 0.3, w = 0.8;
                    // Curl with c1 0.5, c2 0.3 and weight 0.8 divides the point, as a complex
                    // number, by 1 + c1*z + c2*z^2, with re and im the divisor's parts.
                    double re = 1 + c1 * x + c2 * (x * x - y * y), im = c1 * y + 2 * c2 * x * y, s = w / (re * re + im * im);
                    return new[] { (x * re + y * im) * s, (y * re - x * im) * s };
                }
        }
    }

    [Theory]
    [InlineData("spherical", "spherical='1'")]
    [InlineData("swirl", "swirl='1'")]
    [InlineData("polar", "polar='1'")]
    [InlineData("rings2", "rings2='1' rings2_val='0.7'")]
    [InlineData("curl", "curl='0.8' curl_c1='0.5' curl_c2='0.3'")]
    public void VariationMovesAKnownPointWhereFlam3PutsIt(string variation, string attributes)
    {
        // no linear part and an offset: every point goes to (0.35, -0.6) and then where the variation sends it;
        // the view (a pixel is 0.005 wide) is centred on flam3's spot, so only the middle pixel is lit
        double[] spot = Flam3(variation, 0.35, -0.6);
        // R keeps every digit and the invariant culture writes a point as separator, so the centre
        // is exactly flam3's spot on any machine.
        string center = spot[0].ToString("R", System.Globalization.CultureInfo.InvariantCulture) + " " + spot[1].ToString("R", System.Globalization.CultureInfo.InvariantCulture);
        FlameData.FlameParameter flame = ConvertAndLoad("<flame size='9 9' center='" + center + "' scale='200' brightness='4' gamma='1' vibrancy='1'>" +
            "<xform weight='1' color='0' coefs='0 0 0 0 0.35 -0.6' " + attributes + "/>" + Palette + "</flame>");
        MemoryStream png = new MemoryStream();
        Render.traceFlam4(9, 9, 1f, png, ".png", false, flame);
        png.Position = 0;
        List<Point> lit = new List<Point>();
        using (Bitmap image = new Bitmap(png))
            for (int y = 0; y < 9; y++)
                for (int x = 0; x < 9; x++)
                {
                    Color c = image.GetPixel(x, y);
                    if (c.R + c.G + c.B > 0)
                        lit.Add(new Point(x, y));
                }
        // Any kernel result off by more than about half a pixel, 0.0025, would light another pixel
        // instead of (4, 4).
        Assert.Equal(new[] { new Point(4, 4) }, lit);
    }
}
