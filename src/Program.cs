using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

public static partial class Program {
  [System.Runtime.CompilerServices.SpecialName]
  internal static FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>> ParseArgs(FSharpList<string> args) {
    int _arg1 = args.Length;
    if ((!(_arg1 == 0))) {
      string _arg2 = args.Head;
      if (_arg2 == "-render") {
        FSharpList<string> tail_1 = args.Tail;
        FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>> _arg3 = ParseArgs(tail_1);
        if (_arg3.IsChoice5Of7) {
          Tuple<FSharpList<string>, FSharpList<string>> _files = ((FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>>.Choice5Of7)_arg3).Item;
          FSharpList<string> fp = _files.Item2;
          FSharpList<string> op = _files.Item1;
          return FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>>.NewChoice1Of7(Tuple.Create(op, fp));
        } else {
          throw (new Exception("No file to render specified!"));
        }
      } else {
        if (_arg2 == "-convert") {
          FSharpList<string> tail_1 = args.Tail;
          FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>> _arg3 = ParseArgs(tail_1);
          if (_arg3.IsChoice5Of7) {
            Tuple<FSharpList<string>, FSharpList<string>> _files = ((FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>>.Choice5Of7)_arg3).Item;
            FSharpList<string> _fp1;
            FSharpList<string> _arg5;
            string _arg6;
            FSharpList<string> _arg4;
            if (null != _files.Item1.TailOrNull) {
              _fp1 = _files.Item1;
              if (null != _fp1.TailOrNull.TailOrNull) {
                _arg5 = _fp1.TailOrNull;
                if (null == _arg5.TailOrNull.TailOrNull) {
                  _arg6 = _arg5.HeadOrDefault;
                  _arg4 = _files.Item2;
                  return FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>>.NewChoice2Of7(Tuple.Create(Tuple.Create(_fp1.HeadOrDefault, _arg6), _arg4));
                }
              }
            }
            throw (new Exception("No file to output converted parameter to!"));
          } else {
            throw (new Exception("No file to convert!"));
          }
        } else {
          if (_arg2 == "-output") {
            FSharpList<string> tail_1 = args.Tail;
            FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>> _arg3 = ParseArgs(tail_1);
            if (_arg3.IsChoice5Of7) {
              Tuple<FSharpList<string>, FSharpList<string>> _files = ((FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>>.Choice5Of7)_arg3).Item;
              FSharpList<string> fp_1 = _files.Item2;
              FSharpList<string> op_1 = _files.Item1;
              return FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>>.NewChoice3Of7(Tuple.Create(op_1, fp_1));
            } else {
              throw (new Exception("No output file specified!"));
            }
          } else {
            if (_arg2 == "-resolution") {
              FSharpList<string> tail_1 = args.Tail;
              FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>> _arg3 = ParseArgs(tail_1);
              if (_arg3.IsChoice5Of7) {
                Tuple<FSharpList<string>, FSharpList<string>> _files = ((FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>>.Choice5Of7)_arg3).Item;
                FSharpList<string> _fp1_1;
                FSharpList<string> _arg8;
                string _arg9;
                FSharpList<string> _arg11;
                if (null != _files.Item1.TailOrNull) {
                  _fp1_1 = _files.Item1;
                  if (null != _fp1_1.TailOrNull.TailOrNull) {
                    _arg8 = _fp1_1.TailOrNull;
                    if (null == _arg8.TailOrNull.TailOrNull) {
                      _arg9 = _arg8.HeadOrDefault;
                      _arg11 = _files.Item2;
                      return FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>>.NewChoice4Of7(Tuple.Create(Tuple.Create(_fp1_1.HeadOrDefault, _arg9), _arg11));
                    }
                  }
                }
                throw (new Exception("Invalid resolution!"));
              } else {
                throw (new Exception("Invalid resolution!"));
              }
            } else {
              if (_arg2 == "-quality") {
                FSharpList<string> tail_1 = args.Tail;
                FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>> _arg3 = ParseArgs(tail_1);
                if (_arg3.IsChoice5Of7) {
                  Tuple<FSharpList<string>, FSharpList<string>> _files = ((FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>>.Choice5Of7)_arg3).Item;
                  FSharpList<string> _fp1_2;
                  string _arg13;
                  FSharpList<string> _arg15;
                  if (null != _files.Item1.TailOrNull) {
                    _fp1_2 = _files.Item1;
                    if (null == _fp1_2.TailOrNull.TailOrNull) {
                      _arg13 = _fp1_2.HeadOrDefault;
                      _arg15 = _files.Item2;
                      return FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>>.NewChoice6Of7(Tuple.Create(_arg13, _arg15));
                    }
                  }
                  throw (new Exception("Invalid quality!"));
                } else {
                  throw (new Exception("Invalid quality!"));
                }
              } else {
                if (_arg2 == "-verbose") {
                  return FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>>.NewChoice7Of7(args.Tail);
                } else {
                  FSharpList<string> tail_1_1 = args.Tail;
                  FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>> _arg3_1 = ParseArgs(tail_1_1);
                  if (_arg3_1.IsChoice5Of7) {
                    Tuple<FSharpList<string>, FSharpList<string>> _files = ((FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>>.Choice5Of7)_arg3_1).Item;
                    return FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>>.NewChoice5Of7(Tuple.Create(FSharpList<string>.Cons(args.Head, _files.Item1), _files.Item2));
                  } else {
                    return FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>>.NewChoice5Of7(Tuple.Create(FSharpList<string>.Cons(args.Head, FSharpList<string>.Empty), args.Tail));
                  }
                }
              }
            }
          }
        }
      }
    } else {
      return FSharpChoice<Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<Tuple<string, string>, FSharpList<string>>, Tuple<FSharpList<string>, FSharpList<string>>, Tuple<string, FSharpList<string>>, FSharpList<string>>.NewChoice1Of7(Tuple.Create(FSharpList<string>.Empty, FSharpList<string>.Empty));
    }
  }
  
  internal static void PrintException(Exception ex) {
    Exception _arg1 = ex.InnerException;
    if (_arg1 != null) {
      Exception inner = _arg1;
      PrintException(inner);
    }
    PrintfFormat<FSharpFunc<string, FSharpFunc<string, Unit>>, System.IO.TextWriter, Unit, Unit, Tuple<string, string>> _fmt = new PrintfFormat<FSharpFunc<string, FSharpFunc<string, Unit>>, System.IO.TextWriter, Unit, Unit, Tuple<string, string>>("\nError: %s\n\n%s");
    FSharpFunc<string, FSharpFunc<string, Unit>> _clo1 = PrintfModule.PrintFormatLineToTextWriter(Console.Out, _fmt);
    FSharpFunc<string, string>.InvokeFast<Unit>(new Program.CurryingFunc(_clo1), ex.Message, ex.StackTrace);
  }
  [System.Serializable]internal class FailingFunc : FSharpFunc<string, Tuple<Tuple<int, int>, float, FSharpList<string>, FSharpList<string>, bool>> {
    internal FailingFunc() { }
    public override Tuple<Tuple<int, int>, float, FSharpList<string>, FSharpList<string>, bool> Invoke(string message) {
      throw (new Exception(message));
    }
  }
  
  [System.Serializable]internal class ForwardingFunc : FSharpFunc<string, Unit> {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public FSharpFunc<string, Unit> Inner;
    internal ForwardingFunc(FSharpFunc<string, Unit> inner) {
      this.Inner = inner;
    }
    public override Unit Invoke(string _arg20) {
      return Inner.Invoke(_arg20);
    }
  }
  
  [System.Serializable]internal class CurryingFunc : FSharpFunc<string, FSharpFunc<string, Unit>> {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public FSharpFunc<string, FSharpFunc<string, Unit>> Inner;
    internal CurryingFunc(FSharpFunc<string, FSharpFunc<string, Unit>> inner) {
      this.Inner = inner;
    }
    public override FSharpFunc<string, Unit> Invoke(string _arg10) {
      FSharpFunc<string, Unit> _clo2 = Inner.Invoke(_arg10);
      return new Program.ForwardingFunc(_clo2);
    }
  }
}
