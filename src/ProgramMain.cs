/*
 * Parses the command line into resolution, quality, output names, input files and a verbose flag,
 * converting Flam3 files to Flam4 as soon as their argument is met. Each input flame is then
 * loaded and rendered to its output image in turn. With no input files and no conversions, the
 * program instead starts its connection and socket policy servers and blocks for ever. Any
 * exception is printed and sets the exit code to 1.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using ParsedArgs = Microsoft.FSharp.Core.FSharpChoice<System.Tuple<Microsoft.FSharp.Collections.FSharpList<string>, Microsoft.FSharp.Collections.FSharpList<string>>, System.Tuple<System.Tuple<string, string>, Microsoft.FSharp.Collections.FSharpList<string>>, System.Tuple<Microsoft.FSharp.Collections.FSharpList<string>, Microsoft.FSharp.Collections.FSharpList<string>>, System.Tuple<System.Tuple<string, string>, Microsoft.FSharp.Collections.FSharpList<string>>, System.Tuple<Microsoft.FSharp.Collections.FSharpList<string>, Microsoft.FSharp.Collections.FSharpList<string>>, System.Tuple<string, Microsoft.FSharp.Collections.FSharpList<string>>, Microsoft.FSharp.Collections.FSharpList<string>>;
using Settings = System.Tuple<System.Tuple<int, int>, float, Microsoft.FSharp.Collections.FSharpList<string>, Microsoft.FSharp.Collections.FSharpList<string>, bool>;

public static partial class Program {
  /// <summary>
  /// Settings holds ((width, height), quality, outputs, files, verbose). Each call handles the one
  /// case ParseArgs finds at the front of args and recurses on what is left until args is empty.
  /// converted counts the conversions done across all calls.
  /// </summary>
  internal static Settings ReadArgs(FSharpList<string> args, Settings settings, FSharpRef<int> converted) {
    if (args.IsEmpty) {
      return settings;
    }
    ParsedArgs parsed = ParseArgs(args);
    Tuple<int, int> res = settings.Item1;
    float quality = settings.Item2;
    FSharpList<string> outputs = settings.Item3;
    FSharpList<string> files = settings.Item4;
    bool verbose = settings.Item5;
    FSharpList<string> rest;
    switch (parsed.Tag) {
      case 0: {
        Tuple<FSharpList<string>, FSharpList<string>> item = ((ParsedArgs.Choice1Of7)parsed).Item;
        // Repeated file and output arguments are appended, keeping command-line order, which main
        // uses to pair them.
        files = ListModule.Append<string>(files, item.Item1);
        rest = item.Item2;
        break;
      }
      case 1: {
        Tuple<Tuple<string, string>, FSharpList<string>> item = ((ParsedArgs.Choice2Of7)parsed).Item;
        // The conversion runs here, during parsing, and creates or overwrites the target file.
        using (FileStream flam3 = File.OpenRead(item.Item1.Item1)) {
          using (FileStream flam4 = File.Create(item.Item1.Item2)) {
            ConvertFlam3.convertFlam3ToFlam4(flam3, flam4);
          }
        }
        converted.contents = converted.contents + 1;
        rest = item.Item2;
        break;
      }
      case 2: {
        Tuple<FSharpList<string>, FSharpList<string>> item = ((ParsedArgs.Choice3Of7)parsed).Item;
        outputs = ListModule.Append<string>(outputs, item.Item1);
        rest = item.Item2;
        break;
      }
      case 3: {
        Tuple<Tuple<string, string>, FSharpList<string>> item = ((ParsedArgs.Choice4Of7)parsed).Item;
        // Invariant-culture parsing: a non-numeric size throws FormatException, which main
        // catches, prints and turns into a return value of 1.
        res = Tuple.Create(int.Parse(item.Item1.Item1, CultureInfo.InvariantCulture), int.Parse(item.Item1.Item2, CultureInfo.InvariantCulture));
        rest = item.Item2;
        break;
      }
      case 4: {
        Tuple<FSharpList<string>, FSharpList<string>> item = ((ParsedArgs.Choice5Of7)parsed).Item;
        // The message names every unknown argument, joined by spaces.
        return new Program.FailingFunc().Invoke("Unknown argument: " + String.Join(" ", item.Item1));
      }
      case 5: {
        Tuple<string, FSharpList<string>> item = ((ParsedArgs.Choice6Of7)parsed).Item;
        // With the invariant culture, "2.5" parses as 2.5 whatever the machine's locale.
        quality = float.Parse(item.Item1, NumberStyles.Float, CultureInfo.InvariantCulture);
        rest = item.Item2;
        break;
      }
      default:
        // The seventh case only sets verbose and then carries on with the rest.
        verbose = true;
        rest = ((ParsedArgs.Choice7Of7)parsed).Item;
        break;
    }
    return ReadArgs(rest, Tuple.Create(res, quality, outputs, files, verbose), converted);
  }

  public static int Main(string[] argv) {
    return main(argv);
  }

  [EntryPoint]
  public static int main(string[] argv) {
    int result = 0;
    try {
      FSharpRef<int> converted = new FSharpRef<int>(0);
      // The defaults are 800×600, quality 1000, no outputs, no files and not verbose.
      Settings settings = ReadArgs(ListModule.OfArray<string>(argv), Tuple.Create(Tuple.Create(800, 600), 1000f, FSharpList<string>.Empty, FSharpList<string>.Empty, false), converted);
      FSharpList<string> outputs = settings.Item3;
      for (FSharpList<string> files = settings.Item4; !files.IsEmpty; files = files.Tail) {
        // Files take output names in order; once the names run out, the image goes beside the
        // input with a .png extension. With files a.flam4 and b.flam4 and the single output x.bmp,
        // a renders to x.bmp and b to b.png. Extra outputs are ignored.
        string output = outputs.IsEmpty ? Path.ChangeExtension(files.Head, ".png") : outputs.Head;
        outputs = outputs.IsEmpty ? outputs : outputs.Tail;
        FlameData.FlameParameter flame;
        // The input file is closed before rendering begins.
        using (FileStream input = File.OpenRead(files.Head)) {
          flame = LoadFlam4.OpenFlam4(input);
        }
        using (FileStream image = File.Create(output)) {
          // The image format is taken from the output file's extension.
          Render.traceFlam4(settings.Item1.Item1, settings.Item1.Item2, settings.Item2, image, Path.GetExtension(output), settings.Item5, flame);
        }
      }
      // The servers start only when nothing was given to render or convert; the infinite sleep
      // keeps the process alive for them.
      if (settings.Item4.IsEmpty && converted.contents == 0) {
        Flam4Server.ConnectionServer server = new Flam4Server.ConnectionServer();
        Flam4Server.SocketPolicyServer policyServer = new Flam4Server.SocketPolicyServer();
        Thread.Sleep(Timeout.Infinite);
      }
    } catch (Exception ex) {
      PrintException(ex);
      result = 1;
    }
    ((IDisposable)Helper.serial).Dispose();
    return result;
  }
}
