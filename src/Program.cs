/*
 * Turns a command-line word list into tagged pieces, and prints exceptions to the console.
 * ParseArgs walks the list recursively. Each plain word joins a run of operands, and each
 * recognised flag claims the run that follows it. Each result carries the claimed values plus the
 * unparsed remainder, so a caller can keep parsing from there. PrintException prints a chain of
 * exceptions innermost first, building a curried two-argument print call from the small function
 * classes below, while FailingFunc turns a message into a thrown exception.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

public static partial class Program {
  /// <summary>
  /// Returns one of seven cases. Each carries what was parsed and, except the seventh, the words
  /// left over: 1 is -render's files (also the empty-list result), 2 is -convert's name pair, 3 is
  /// -output's words, 4 is -resolution's pair, 5 is a run of plain words, 6 is -quality's single
  /// value and 7 is what follows -verbose. Each flag parses its whole tail and accepts only a
  /// case-5 result, so flags never nest. Calls chain to the list's end or a -verbose, so a bad flag
  /// anywhere before that throws even from an earlier call.
  /// </summary>
  [System.Runtime.CompilerServices.SpecialName]
  internal static FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>> ParseArgs(FSharpList<string> args) {
    int count = args.Length;
    if ((!(count == 0))) {
      string arg = args.Head;
      // Example: for [-render; a; b; -verbose] the tail parses to case 5 ([a; b], [-verbose]), and
      // this returns case 1 with the same two lists, leaving -verbose for the caller.
      if (arg == "-render") {
        FSharpList<string> tail = args.Tail;
        FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>> parsed = ParseArgs(tail);
        // Any other case means the next word is another flag or nothing at all, so there is no
        // file operand to claim.
        if (parsed.IsChoice5Of7) {
          Tuple<FSharpList<string>, FSharpList<string>> operands = ((FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>>.Choice5Of7)parsed).Item;
          FSharpList<string> rest = operands.Item2;
          FSharpList<string> files = operands.Item1;
          return FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>>.NewChoice1Of7(Tuple.Create(files, rest));
        } else {
          throw (new Exception("No file to render specified!"));
        }
      } else {
        if (arg == "-convert") {
          FSharpList<string> tail = args.Tail;
          FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>> parsed = ParseArgs(tail);
          if (parsed.IsChoice5Of7) {
            Tuple<FSharpList<string>, FSharpList<string>> operands = ((FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>>.Choice5Of7)parsed).Item;
            FSharpList<string> names;
            FSharpList<string> namesTail;
            string output;
            FSharpList<string> rest;
            // These three checks accept exactly two operands: the list is non-empty, it has a
            // second element, and that second element is the last. For [in; out] the result is
            // case 2 ((in, out), rest). One or three operands fall through to the throw below.
            if (null != operands.Item1.TailOrNull) {
              names = operands.Item1;
              if (null != names.TailOrNull.TailOrNull) {
                namesTail = names.TailOrNull;
                if (null == namesTail.TailOrNull.TailOrNull) {
                  output = namesTail.HeadOrDefault;
                  rest = operands.Item2;
                  return FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>>.NewChoice2Of7(Tuple.Create(Tuple.Create(names.HeadOrDefault, output), rest));
                }
              }
            }
            throw (new Exception("No file to output converted parameter to!"));
          } else {
            // Reached when -convert is the last word or is followed directly by another flag.
            throw (new Exception("No file to convert!"));
          }
        } else {
          // Unlike -convert, -output takes the whole run of one or more words without any count
          // check.
          if (arg == "-output") {
            FSharpList<string> tail = args.Tail;
            FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>> parsed = ParseArgs(tail);
            if (parsed.IsChoice5Of7) {
              Tuple<FSharpList<string>, FSharpList<string>> operands = ((FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>>.Choice5Of7)parsed).Item;
              FSharpList<string> rest = operands.Item2;
              FSharpList<string> outputs = operands.Item1;
              return FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>>.NewChoice3Of7(Tuple.Create(outputs, rest));
            } else {
              // Thrown when -output is the last word or is followed directly by another flag.
              throw (new Exception("No output file specified!"));
            }
          } else {
            if (arg == "-resolution") {
              FSharpList<string> tail = args.Tail;
              FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>> parsed = ParseArgs(tail);
              if (parsed.IsChoice5Of7) {
                Tuple<FSharpList<string>, FSharpList<string>> operands = ((FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>>.Choice5Of7)parsed).Item;
                FSharpList<string> values;
                FSharpList<string> valuesTail;
                string height;
                FSharpList<string> rest;
                // Same exactly-two test as -convert, with the first operand paired ahead of the
                // second, so [640; 480] gives ((640, 480), rest). The values stay strings and are
                // not converted to numbers here.
                if (null != operands.Item1.TailOrNull) {
                  values = operands.Item1;
                  if (null != values.TailOrNull.TailOrNull) {
                    valuesTail = values.TailOrNull;
                    if (null == valuesTail.TailOrNull.TailOrNull) {
                      height = valuesTail.HeadOrDefault;
                      rest = operands.Item2;
                      return FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>>.NewChoice4Of7(Tuple.Create(Tuple.Create(values.HeadOrDefault, height), rest));
                    }
                  }
                }
                throw (new Exception("Invalid resolution!"));
              } else {
                // Reached when no plain word follows -resolution.
                throw (new Exception("Invalid resolution!"));
              }
            } else {
              if (arg == "-quality") {
                FSharpList<string> tail = args.Tail;
                FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>> parsed = ParseArgs(tail);
                if (parsed.IsChoice5Of7) {
                  Tuple<FSharpList<string>, FSharpList<string>> operands = ((FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>>.Choice5Of7)parsed).Item;
                  FSharpList<string> values;
                  string quality;
                  FSharpList<string> rest;
                  // Accepts exactly one operand: [90] gives case 6 (90, rest), while [90; 100]
                  // falls through and throws below.
                  if (null != operands.Item1.TailOrNull) {
                    values = operands.Item1;
                    if (null == values.TailOrNull.TailOrNull) {
                      quality = values.HeadOrDefault;
                      rest = operands.Item2;
                      return FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>>.NewChoice6Of7(Tuple.Create(quality, rest));
                    }
                  }
                  throw (new Exception("Invalid quality!"));
                } else {
                  throw (new Exception("Invalid quality!"));
                }
              } else {
                // Returns the tail directly without recursing, so -verbose takes no operands and
                // the recursion that reached this word goes no deeper.
                if (arg == "-verbose") {
                  return FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>>.NewChoice7Of7(args.Tail);
                } else {
                  // A plain word, which becomes the head of a case-5 run.
                  FSharpList<string> tail = args.Tail;
                  FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>> parsed = ParseArgs(tail);
                  // The next word is also plain, so this word is prepended to its run and the same
                  // remainder is kept. For [a; b; c] this builds ([a; b; c], []) from the inside
                  // out.
                  if (parsed.IsChoice5Of7) {
                    Tuple<FSharpList<string>, FSharpList<string>> operands = ((FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>>.Choice5Of7)parsed).Item;
                    return FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>>.NewChoice5Of7(Tuple.Create(FSharpList<string>.Cons(args.Head, operands.Item1), operands.Item2));
                  } else {
                    // The next word is a flag or the list ends here, so the run is just this word
                    // and the remainder starts at the next word. An empty tail lands here too,
                    // because an empty list parses to case 1, not case 5.
                    return FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>>.NewChoice5Of7(Tuple.Create(FSharpList<string>.Cons(args.Head, FSharpList<string>.Empty), args.Tail));
                  }
                }
              }
            }
          }
        }
      }
    } else {
      // An empty list yields case 1 with two empty lists, the same shape -render returns.
      return FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>>.NewChoice1Of7(Tuple.Create(FSharpList<string>.Empty, FSharpList<string>.Empty));
    }
  }
  
  /// <summary>
  /// Recurses into InnerException before printing, so the innermost exception is written first and
  /// the outermost last.
  /// </summary>
  internal static void PrintException(Exception ex) {
    Exception inner = ex.InnerException;
    if (inner != null) {
      PrintException(inner);
    }
    // The message and stack trace fill the two %s slots in that order, and the line-printing call
    // adds a newline after the stack trace.
    PrintfFormat<FSharpFunc<string, FSharpFunc<string, Unit>>, System.IO.TextWriter, Unit, Unit, Tuple<string, string>> format = new PrintfFormat<FSharpFunc<string, FSharpFunc<string, Unit>>, System.IO.TextWriter, Unit, Unit, Tuple<string, string>>("\nError: %s\n\n%s");
    FSharpFunc<string, FSharpFunc<string, Unit>> printError = PrintfModule.PrintFormatLineToTextWriter(Console.Out, format);
    // InvokeFast finds no two-argument closure here. It calls the wrapper with the message, then
    // calls the returned function with the stack trace, and that second call runs the print.
    FSharpFunc<string, string>.InvokeFast<Unit>(new Program.CurryingFunc(printError), ex.Message, ex.StackTrace);
  }
  /// <summary>
  /// A function value whose Invoke always throws an Exception carrying the given message. Its
  /// declared tuple result is never produced, so it can stand wherever a function yielding that
  /// tuple is expected.
  /// </summary>
  [System.Serializable]internal class FailingFunc : FSharpFunc<string, Tuple<Tuple<int, int>, float, FSharpList<string>, FSharpList<string>, bool>> {
    internal FailingFunc() { }
    public override Tuple<Tuple<int, int>, float, FSharpList<string>, FSharpList<string>, bool> Invoke(string message) {
      throw (new Exception(message));
    }
  }
  
  /// <summary>
  /// Passes the stack trace through unchanged to the stored function, which performs the print
  /// started in PrintException.
  /// </summary>
  [System.Serializable]internal class ForwardingFunc : FSharpFunc<string, Unit> {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public FSharpFunc<string, Unit> Inner;
    internal ForwardingFunc(FSharpFunc<string, Unit> inner) {
      this.Inner = inner;
    }
    public override Unit Invoke(string stackTrace) {
      return Inner.Invoke(stackTrace);
    }
  }
  
  /// <summary>
  /// Applies the stored curried printer to the message and wraps the partly applied result in
  /// ForwardingFunc, so the later stack-trace argument reaches the printer unchanged.
  /// </summary>
  [System.Serializable]internal class CurryingFunc : FSharpFunc<string, FSharpFunc<string, Unit>> {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public FSharpFunc<string, FSharpFunc<string, Unit>> Inner;
    internal CurryingFunc(FSharpFunc<string, FSharpFunc<string, Unit>> inner) {
      this.Inner = inner;
    }
    public override FSharpFunc<string, Unit> Invoke(string message) {
      FSharpFunc<string, Unit> printStackTrace = Inner.Invoke(message);
      return new Program.ForwardingFunc(printStackTrace);
    }
  }
}
