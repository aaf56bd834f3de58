using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Linq;
using Microsoft.FSharp.Collections;
using ProtoBuf;




[CompilationMapping(SourceConstructFlags.Module)]
public static partial class TcpCommands
{

  internal static int HashWithComparer( IEqualityComparer comp,  TcpCommands.command @this,  Unit unitVar)
{
  int num;
  var tag = @this.Tag;
  switch (tag)
  {
    case 0:
      num = 0;
      break;
    case 1:
      TcpCommands.command.Convert discriminatedUnion = (TcpCommands.command.Convert)@this;
      num = 1;
      num = ((int) LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Stream>(comp, discriminatedUnion.item) + (num << 6)) + ((int) num >> 2) + -1640531527;
      break;
    case 2:
      TcpCommands.command.Render discriminatedUnion1 = (TcpCommands.command.Render) @this;
      num = 2;
      num = -1640531527 + ((discriminatedUnion1.item5 != null ? discriminatedUnion1.item5.GetHashCode() : 0) + (num << 6)) + ((int) num >> 2);
      num = ((int)discriminatedUnion1.item4 + (num << 6)) + ((int) num >> 2) + -1640531527;
      num = ((int)discriminatedUnion1.item3 + (num << 6)) + ((int) num >> 2) + -1640531527;
      num = ((int) LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, discriminatedUnion1.item2) + (num << 6)) + ((int) num >> 2) + -1640531527;
      num = ((int) LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Stream>(comp, discriminatedUnion1.item1) + (num << 6)) + ((int) num >> 2) + -1640531527;
      break;
    case 3:
      TcpCommands.command.Open discriminatedUnion2 = (TcpCommands.command.Open)@this;
      num = 3;
      num = ((int) LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Stream>(comp, discriminatedUnion2.item) + (num << 6)) + ((int) num >> 2) + -1640531527;
      break;
    case 4:
      TcpCommands.command.SetQuality discriminatedUnion3 = (TcpCommands.command.SetQuality)@this;
      num = 4;
      num = ((int) LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, discriminatedUnion3.item) + (num << 6)) + ((int) num >> 2) + -1640531527;
      break;
    default:
      TcpCommands.command.SetResolution discriminatedUnion4 = (TcpCommands.command.SetResolution)@this;
      num = 5;
      num = ((int)discriminatedUnion4.item2 + (num << 6)) + ((int) num >> 2) + -1640531527;
      num = ((int)discriminatedUnion4.item1 + (num << 6)) + ((int) num >> 2) + -1640531527;
      break;
  }
  
  return num;
}

  internal static bool EqualsWithComparer( TcpCommands.command @this,  TcpCommands.command that,  IEqualityComparer comp,  Unit unitVar)
{
  var tag = @this.Tag;
  switch (tag)
  {
    case 0:
      return true;
    case 1:
      TcpCommands.command.Convert discriminatedUnion = (TcpCommands.command.Convert) @this;
      TcpCommands.command.Convert discriminatedUnion2 = (TcpCommands.command.Convert) that;
      return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Stream>(comp, discriminatedUnion.item, discriminatedUnion2.item);
    case 2:
      TcpCommands.command.Render discriminatedUnion3 = (TcpCommands.command.Render) @this;
      TcpCommands.command.Render discriminatedUnion4 = (TcpCommands.command.Render) that;
      return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Stream>(comp, discriminatedUnion3.item1, discriminatedUnion4.item1) ? (discriminatedUnion3.item2 == discriminatedUnion4.item2 ? (discriminatedUnion3.item3 == discriminatedUnion4.item3 ? (discriminatedUnion3.item4 == discriminatedUnion4.item4 ? string.Equals(discriminatedUnion3.item5, discriminatedUnion4.item5) : false) : false) : false) : false;
    case 3:
      TcpCommands.command.Open discriminatedUnion5 = (TcpCommands.command.Open) @this;
      TcpCommands.command.Open discriminatedUnion6 = (TcpCommands.command.Open) that;
      return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Stream>(comp, discriminatedUnion5.item, discriminatedUnion6.item);
    case 4:
      TcpCommands.command.SetQuality discriminatedUnion7 = (TcpCommands.command.SetQuality) @this;
      TcpCommands.command.SetQuality discriminatedUnion8 = (TcpCommands.command.SetQuality) that;
      return discriminatedUnion7.item == discriminatedUnion8.item;
    default:
      TcpCommands.command.SetResolution discriminatedUnion9 = (TcpCommands.command.SetResolution) @this;
      TcpCommands.command.SetResolution discriminatedUnion10 = (TcpCommands.command.SetResolution) that;
      return discriminatedUnion9.item1 == discriminatedUnion10.item1 ? discriminatedUnion9.item2 == discriminatedUnion10.item2 : false;
  }
}

  internal static bool EqualsCommand( TcpCommands.command @this,  TcpCommands.command obj,  Unit unitVar)
{
  var tag = @this.Tag;
  switch (tag)
  {
    case 0:
      return true;
    case 1:
      TcpCommands.command.Convert discriminatedUnion = (TcpCommands.command.Convert) @this;
      TcpCommands.command.Convert discriminatedUnion2 = (TcpCommands.command.Convert) obj;
      return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Stream>(discriminatedUnion.item, discriminatedUnion2.item);
    case 2:
      TcpCommands.command.Render discriminatedUnion3 = (TcpCommands.command.Render) @this;
      TcpCommands.command.Render discriminatedUnion4 = (TcpCommands.command.Render) obj;
      float num1 = discriminatedUnion3.item2;
      float num2 = discriminatedUnion4.item2;
      bool num3;
      if (num1 != num1 ? num2 != num2 : false)
        num3 = true;
      else
        num3 = num1 == num2;
      return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Stream>(discriminatedUnion3.item1, discriminatedUnion4.item1) ? (num3 ? (discriminatedUnion3.item3 == discriminatedUnion4.item3 ? (discriminatedUnion3.item4 == discriminatedUnion4.item4 ? string.Equals(discriminatedUnion3.item5, discriminatedUnion4.item5) : false) : false) : false) : false;
    case 3:
      TcpCommands.command.Open discriminatedUnion5 = (TcpCommands.command.Open) @this;
      TcpCommands.command.Open discriminatedUnion6 = (TcpCommands.command.Open) obj;
      return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Stream>(discriminatedUnion5.item, discriminatedUnion6.item);
    case 4:
      TcpCommands.command.SetQuality discriminatedUnion7 = (TcpCommands.command.SetQuality) @this;
      TcpCommands.command.SetQuality discriminatedUnion8 = (TcpCommands.command.SetQuality) obj;
      float num4 = discriminatedUnion7.item;
      float num5 = discriminatedUnion8.item;
      return num4 != num4 && num5 != num5 ? true : num4 == num5;
    default:
      TcpCommands.command.SetResolution discriminatedUnion9 = (TcpCommands.command.SetResolution) @this;
      TcpCommands.command.SetResolution discriminatedUnion10 = (TcpCommands.command.SetResolution) obj;
      return discriminatedUnion9.item1 == discriminatedUnion10.item1 ? discriminatedUnion9.item2 == discriminatedUnion10.item2 : false;
  }
}

  [Serializable]
  internal class ZeroAsyncFunction : FSharpFunc<Int32, FSharpAsync<Unit>>
{
  internal ZeroAsyncFunction () {}
  
  public override  FSharpAsync<Unit> Invoke( int _arg8)
{
  return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
}
}

  internal partial class StreamBufferFunction : FSharpFunc<Unit, FSharpAsync<Unit>>
{
    public Stream Source;
    public byte[] buf;
  internal StreamBufferFunction ( Stream source,  byte[] buf) {
    this.Source = source;
    this.buf = buf;
  }
}

  
  [Serializable]
  [CompilationMapping(SourceConstructFlags.SumType)]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public class command : IEquatable<TcpCommands.command>, IStructuralEquatable
{
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal readonly int _tag;
  
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly TcpCommands.command _unique_End = new TcpCommands.command(0);
  
  [DebuggerNonUserCode]
  internal command( int _tag)
{
  this._tag = _tag;
}
  
  [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
  public static  TcpCommands.command NewSetResolution( int item1,  int item2)
{
  return (TcpCommands.command) new TcpCommands.command.SetResolution(item1, item2);
}
  
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  public bool IsSetResolution
{
  [DebuggerNonUserCode]
  get
{
  return this.Tag == 5;
}
}
  
  [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
  public static  TcpCommands.command NewSetQuality( float item)
{
  return (TcpCommands.command) new TcpCommands.command.SetQuality(item);
}
  
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  public bool IsSetQuality
{
  [DebuggerNonUserCode]
  get
{
  return this.Tag == 4;
}
}
  
  [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
  public static  TcpCommands.command NewOpen( Stream item)
{
  return (TcpCommands.command) new TcpCommands.command.Open(item);
}
  
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  public bool IsOpen
{
  [DebuggerNonUserCode]
  get
{
  return this.Tag == 3;
}
}
  
  [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
  public static  TcpCommands.command NewRender( Stream item1,  float item2,  int item3,  int item4,  string item5)
{
  return (TcpCommands.command) new TcpCommands.command.Render(item1, item2, item3, item4, item5);
}
  
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  public bool IsRender
{
  [DebuggerNonUserCode]
  get
{
  return this.Tag == 2;
}
}
  
  [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
  public static  TcpCommands.command NewConvert( Stream item)
{
  return (TcpCommands.command) new TcpCommands.command.Convert(item);
}
  
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  public bool IsConvert
{
  [DebuggerNonUserCode]
  get
{
  return this.Tag == 1;
}
}
  
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  public static  TcpCommands.command End
{
  [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
  get
{
  return TcpCommands.command._unique_End;
}
}
  
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  public bool IsEnd
{
  [DebuggerNonUserCode]
  get
{
  return this.Tag == 0;
}
}
  
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  public int Tag
{
  [DebuggerNonUserCode]
  get
{
  return this._tag;
}
}
  
  
  [SpecialName]
  [DebuggerNonUserCode]
  internal 
  object __DebugDisplay()
{
  return (object) ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TcpCommands.command, string>>(new PrintfFormat<FSharpFunc<TcpCommands.command, string>, Unit, string, string, TcpCommands.command>("%+0.8A")).Invoke(this);
}
  
  public  int GetHashCode( IEqualityComparer comp)
{
  return TcpCommands.HashWithComparer(comp, this, (Unit) (object) null);
}
  public sealed override int GetHashCode()
{
  return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
}
  public 
  bool Equals( object obj,  IEqualityComparer comp)
{
  TcpCommands.command discriminatedUnion = obj as TcpCommands.command;
  if (discriminatedUnion == null || this._tag != discriminatedUnion._tag)
    return false;
  else
    return TcpCommands.EqualsWithComparer(this, discriminatedUnion, comp, (Unit) (object) null);
  
}
  public 
  bool Equals( TcpCommands.command obj)
{
  if (obj == null || this._tag != obj._tag)
    return false;
  else
    return TcpCommands.EqualsCommand(this, obj, (Unit) (object) null);
  
}
  public sealed override
  bool Equals( object obj)
{
  TcpCommands.command discriminatedUnion = obj as TcpCommands.command;
  if (discriminatedUnion != null)
    return this.Equals(discriminatedUnion);
  else
    return false;
}
  [Serializable]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  [DebuggerTypeProxy(typeof (TcpCommands.command.ConvertDebugView))]
  [SpecialName]
  public class Convert : TcpCommands.command
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly Stream item;
  
  [DebuggerNonUserCode]
  internal Convert( Stream item) : base(1)
{
  this.item = item;
}
  
  [DebuggerNonUserCode]
  [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
  public Stream Item
{
  [DebuggerNonUserCode]
  get
{
  return this.item;
}
}
}

  
  [Serializable]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  [DebuggerTypeProxy(typeof (TcpCommands.command.RenderDebugView))]
  [SpecialName]
  public class Render : TcpCommands.command
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly Stream item1;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly float item2;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly int item3;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly int item4;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly string item5;
  
  [DebuggerNonUserCode]
  internal Render( Stream item1,  float item2,  int item3,  int item4,  string item5) : base(2)
{
  this.item1 = item1;
  this.item2 = item2;
  this.item3 = item3;
  this.item4 = item4;
  this.item5 = item5;
}
  
  [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
  [DebuggerNonUserCode]
  public Stream Item1
{
  [DebuggerNonUserCode]
  get
{
  return this.item1;
}
}
  
  [CompilationMapping(SourceConstructFlags.Field, 2, 1)]
  [DebuggerNonUserCode]
  public float Item2
{
  [DebuggerNonUserCode]
  get
{
  return this.item2;
}
}
  
  [DebuggerNonUserCode]
  [CompilationMapping(SourceConstructFlags.Field, 2, 2)]
  public int Item3
{
  [DebuggerNonUserCode]
  get
{
  return this.item3;
}
}
  
  [CompilationMapping(SourceConstructFlags.Field, 2, 3)]
  [DebuggerNonUserCode]
  public int Item4
{
  [DebuggerNonUserCode]
  get
{
  return this.item4;
}
}
  
  [DebuggerNonUserCode]
  [CompilationMapping(SourceConstructFlags.Field, 2, 4)]
  public string Item5
{
  [DebuggerNonUserCode]
  get
{
  return this.item5;
}
}
}

  
  [Serializable]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  [DebuggerTypeProxy(typeof (TcpCommands.command.OpenDebugView))]
  [SpecialName]
  public class Open : TcpCommands.command
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly Stream item;
  
  [DebuggerNonUserCode]
  internal Open( Stream item) : base(3)
{
  this.item = item;
}
  
  [DebuggerNonUserCode]
  [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
  public Stream Item
{
  [DebuggerNonUserCode]
  get
{
  return this.item;
}
}
}

  
  [Serializable]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  [DebuggerTypeProxy(typeof (TcpCommands.command.SetQualityDebugView))]
  [SpecialName]
  public class SetQuality : TcpCommands.command
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly float item;
  
  [DebuggerNonUserCode]
  internal SetQuality( float item) : base(4)
{
  this.item = item;
}
  
  [DebuggerNonUserCode]
  [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
  public float Item
{
  [DebuggerNonUserCode]
  get
{
  return this.item;
}
}
}

  
  [Serializable]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  [DebuggerTypeProxy(typeof (TcpCommands.command.SetResolutionDebugView))]
  [SpecialName]
  public class SetResolution : TcpCommands.command
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly int item1;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly int item2;
  
  [DebuggerNonUserCode]
  internal SetResolution( int item1,  int item2) : base(5)
{
  this.item1 = item1;
  this.item2 = item2;
}
  
  [DebuggerNonUserCode]
  [CompilationMapping(SourceConstructFlags.Field, 5, 0)]
  public int Item1
{
  [DebuggerNonUserCode]
  get
{
  return this.item1;
}
}
  
  [DebuggerNonUserCode]
  [CompilationMapping(SourceConstructFlags.Field, 5, 1)]
  public int Item2
{
  [DebuggerNonUserCode]
  get
{
  return this.item2;
}
}
}

  [SpecialName]
  internal class ConvertDebugView
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal TcpCommands.command.Convert _obj;
  
  [DebuggerNonUserCode]
  public ConvertDebugView( TcpCommands.command.Convert obj)
{
  this._obj = obj;
}
  
  [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
  [DebuggerNonUserCode]
  public Stream Item
{
  [DebuggerNonUserCode]
  get
{
  return this._obj.item;
}
}
}

  [SpecialName]
  internal class RenderDebugView
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal TcpCommands.command.Render _obj;
  
  [DebuggerNonUserCode]
  public RenderDebugView( TcpCommands.command.Render obj)
{
  this._obj = obj;
}
  
  [DebuggerNonUserCode]
  [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
  public Stream Item1
{
  [DebuggerNonUserCode]
  get
{
  return this._obj.item1;
}
}
  
  [CompilationMapping(SourceConstructFlags.Field, 2, 1)]
  [DebuggerNonUserCode]
  public float Item2
{
  [DebuggerNonUserCode]
  get
{
  return this._obj.item2;
}
}
  
  [CompilationMapping(SourceConstructFlags.Field, 2, 2)]
  [DebuggerNonUserCode]
  public int Item3
{
  [DebuggerNonUserCode]
  get
{
  return this._obj.item3;
}
}
  
  [DebuggerNonUserCode]
  [CompilationMapping(SourceConstructFlags.Field, 2, 3)]
  public int Item4
{
  [DebuggerNonUserCode]
  get
{
  return this._obj.item4;
}
}
  
  [DebuggerNonUserCode]
  [CompilationMapping(SourceConstructFlags.Field, 2, 4)]
  public string Item5
{
  [DebuggerNonUserCode]
  get
{
  return this._obj.item5;
}
}
}

  [SpecialName]
  internal class OpenDebugView
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal TcpCommands.command.Open _obj;
  
  [DebuggerNonUserCode]
  public OpenDebugView( TcpCommands.command.Open obj)
{
  this._obj = obj;
}
  
  [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
  [DebuggerNonUserCode]
  public Stream Item
{
  [DebuggerNonUserCode]
  get
{
  return this._obj.item;
}
}
}

  [SpecialName]
  internal class SetQualityDebugView
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal TcpCommands.command.SetQuality _obj;
  
  [DebuggerNonUserCode]
  public SetQualityDebugView( TcpCommands.command.SetQuality obj)
{
  this._obj = obj;
}
  
  [DebuggerNonUserCode]
  [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
  public float Item
{
  [DebuggerNonUserCode]
  get
{
  return this._obj.item;
}
}
}

  [SpecialName]
  internal class SetResolutionDebugView
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal TcpCommands.command.SetResolution _obj;
  
  [DebuggerNonUserCode]
  public SetResolutionDebugView( TcpCommands.command.SetResolution obj)
{
  this._obj = obj;
}
  
  [DebuggerNonUserCode]
  [CompilationMapping(SourceConstructFlags.Field, 5, 0)]
  public int Item1
{
  [DebuggerNonUserCode]
  get
{
  return this._obj.item1;
}
}
  
  [DebuggerNonUserCode]
  [CompilationMapping(SourceConstructFlags.Field, 5, 1)]
  public int Item2
{
  [DebuggerNonUserCode]
  get
{
  return this._obj.item2;
}
}
}
}
  
  [Serializable]
  [ProtoContract]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public class Command
{
    internal int yDimension;
    internal int xDimension;
    internal byte[] _stream;
    internal float qualityValue;
    internal string _format;
    internal int _commandType;
  public 
  Command( TcpCommands.command command,  float q,  int x,  int y,  string format)
{
  Tuple<int, byte[], float, int, int, string> tuple;
  switch (command.Tag)
  {
    case 0:
      tuple = new Tuple<int, byte[], float, int, int, string>(0, (byte[]) null, 0.0f, 0, 0, "");
      break;
    case 1:
      TcpCommands.command.Convert discriminatedUnion1 = (TcpCommands.command.Convert) command;
      Stream stream1 = discriminatedUnion1.item;
      tuple = new Tuple<int, byte[], float, int, int, string>(1, TcpCommands.streamToBuf(stream1), q, x, y, format);
      break;
    case 2:
      TcpCommands.command.Render discriminatedUnion2 = (TcpCommands.command.Render) command;
      int num1 = discriminatedUnion2.item4;
      int num2 = discriminatedUnion2.item3;
      Stream stream2 = discriminatedUnion2.item1;
      float num3 = discriminatedUnion2.item2;
      string str1 = discriminatedUnion2.item5;
      tuple = new Tuple<int, byte[], float, int, int, string>(2, TcpCommands.streamToBuf(stream2), num3, num2, num1, str1);
      break;
    case 3:
      TcpCommands.command.Open discriminatedUnion3 = (TcpCommands.command.Open) command;
      Stream stream3 = discriminatedUnion3.item;
      tuple = new Tuple<int, byte[], float, int, int, string>(3, TcpCommands.streamToBuf(stream3), q, x, y, format);
      break;
    case 4:
      TcpCommands.command.SetQuality discriminatedUnion4 = (TcpCommands.command.SetQuality) command;
      tuple = new Tuple<int, byte[], float, int, int, string>(4, (byte[]) null, discriminatedUnion4.item, x, y, format);
      break;
    default:
      TcpCommands.command.SetResolution discriminatedUnion5 = (TcpCommands.command.SetResolution) command;
      tuple = new Tuple<int, byte[], float, int, int, string>(5, (byte[]) null, q, discriminatedUnion5.item1, discriminatedUnion5.item2, format);
      break;
  }
  Tuple<int, byte[], float, int, int, string> tuple1 = tuple;
  this.yDimension = tuple1.Item5;
  this.xDimension = tuple1.Item4;
  this._stream = tuple1.Item2;
  this.qualityValue = tuple1.Item3;
  this._format = tuple1.Item6;
  this._commandType = tuple1.Item1;
}
  public 
  Command( TcpCommands.command command) : this(command, 1000f, 800, 600, ".png")
{
}
  [ProtoMember(1)]
  public int commandType
{
  get
{
  return this._commandType;
}
  set
{
  this._commandType = value;
}
}
  [ProtoMember(2)]
  public byte[] stream
{
  get
{
  return this._stream;
}
  set
{
  this._stream = value;
}
}
  [ProtoMember(3)]
  public float quality
{
  get
{
  return this.qualityValue;
}
  set
{
  this.qualityValue = value;
}
}
  [ProtoMember(4)]
  public int xDim
{
  get
{
  return this.xDimension;
}
  set
{
  this.xDimension = value;
}
}
  [ProtoMember(5)]
  public int yDim
{
  get
{
  return this.yDimension;
}
  set
{
  this.yDimension = value;
}
}
  [ProtoMember(6)]
  public string format
{
  get
{
  return this._format;
}
  set
{
  this._format = value;
}
}
  public 
  Command() : this(TcpCommands.command.End)
{
}
  public 
  TcpCommands.command command
{
  get
{
  switch (this._commandType)
  {
    case 0:
      return TcpCommands.command.End;
    case 1:
      return TcpCommands.command.NewConvert((Stream) new MemoryStream(this._stream));
    case 2:
      return TcpCommands.command.NewRender((Stream) new MemoryStream(this._stream), this.qualityValue, this.xDimension, this.yDimension, this._format);
    case 3:
      return TcpCommands.command.NewOpen((Stream) new MemoryStream(this._stream));
    case 4:
      return TcpCommands.command.NewSetQuality(this.qualityValue);
    case 5:
      return TcpCommands.command.NewSetResolution(this.xDimension, this.yDimension);
    default:
      throw new Exception("Bad command");
  }
}
}
}
}
