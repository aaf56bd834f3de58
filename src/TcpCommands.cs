/*
 * Defines a six-case command value (End, Convert, Render, Open, SetQuality, SetResolution) and a
 * protobuf-serializable Command class that carries one across the wire. Each case is a subclass of
 * command identified by an integer tag from 0 to 5, and End is one shared instance. Equality and
 * hashing switch on that tag, and the public Equals overloads check that both tags match before
 * the static helpers cast both sides to the same case. Command's constructor flattens a case into
 * six tagged fields, turning stream payloads into byte arrays. Its command property reverses this,
 * wrapping the bytes in a new MemoryStream.
 */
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

  /// <summary>
  /// Seeds the hash with the case tag, then folds in each field with num = field + (num &lt;&lt; 6)
  /// + (num &gt;&gt; 2) plus a fixed constant, in unchecked int arithmetic that wraps on overflow.
  /// Fields are folded last one first. End hashes to 0. For SetResolution(800, 600) the first step
  /// gives 600 + 320 + 1 - 1640531527 = -1640530606, and item1 is then folded in the same way.
  /// </summary>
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
      TcpCommands.command.Convert convert = (TcpCommands.command.Convert)@this;
      num = 1;
      num = (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Stream>(comp, convert.item) + (num << 6)) + (num >> 2) + -1640531527;
      break;
    case 2:
      TcpCommands.command.Render render = (TcpCommands.command.Render) @this;
      num = 2;
      // A null format string contributes 0 instead of calling GetHashCode, so Render cases without
      // a format can still be hashed.
      num = -1640531527 + ((render.item5 != null ? render.item5.GetHashCode() : 0) + (num << 6)) + (num >> 2);
      num = (render.item4 + (num << 6)) + (num >> 2) + -1640531527;
      num = (render.item3 + (num << 6)) + (num >> 2) + -1640531527;
      num = (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, render.item2) + (num << 6)) + (num >> 2) + -1640531527;
      num = (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Stream>(comp, render.item1) + (num << 6)) + (num >> 2) + -1640531527;
      break;
    case 3:
      TcpCommands.command.Open open = (TcpCommands.command.Open)@this;
      num = 3;
      num = (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Stream>(comp, open.item) + (num << 6)) + (num >> 2) + -1640531527;
      break;
    case 4:
      TcpCommands.command.SetQuality setQuality = (TcpCommands.command.SetQuality)@this;
      num = 4;
      num = (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, setQuality.item) + (num << 6)) + (num >> 2) + -1640531527;
      break;
    default:
      TcpCommands.command.SetResolution setResolution = (TcpCommands.command.SetResolution)@this;
      num = 5;
      num = (setResolution.item2 + (num << 6)) + (num >> 2) + -1640531527;
      num = (setResolution.item1 + (num << 6)) + (num >> 2) + -1640531527;
      break;
  }
  
  return num;
}

  /// <summary>
  /// Requires both values to have the same tag, which Equals(object, IEqualityComparer) checks
  /// first; otherwise the casts below throw InvalidCastException. Floats are compared with ==, so
  /// in this comparer-based path a NaN quality never equals another NaN.
  /// </summary>
  internal static bool EqualsWithComparer( TcpCommands.command @this,  TcpCommands.command that,  IEqualityComparer comp,  Unit unitVar)
{
  var tag = @this.Tag;
  switch (tag)
  {
    case 0:
      return true;
    case 1:
      TcpCommands.command.Convert convert = (TcpCommands.command.Convert) @this;
      TcpCommands.command.Convert thatConvert = (TcpCommands.command.Convert) that;
      return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Stream>(comp, convert.item, thatConvert.item);
    case 2:
      TcpCommands.command.Render render = (TcpCommands.command.Render) @this;
      TcpCommands.command.Render thatRender = (TcpCommands.command.Render) that;
      // Stops at the first mismatch: stream via the comparer, then quality, the two ints, and
      // finally the format by ordinal string.Equals, where two nulls count as equal.
      return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Stream>(comp, render.item1, thatRender.item1) ? (render.item2 == thatRender.item2 ? (render.item3 == thatRender.item3 ? (render.item4 == thatRender.item4 ? string.Equals(render.item5, thatRender.item5) : false) : false) : false) : false;
    case 3:
      TcpCommands.command.Open open = (TcpCommands.command.Open) @this;
      TcpCommands.command.Open thatOpen = (TcpCommands.command.Open) that;
      return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Stream>(comp, open.item, thatOpen.item);
    case 4:
      TcpCommands.command.SetQuality setQuality = (TcpCommands.command.SetQuality) @this;
      TcpCommands.command.SetQuality thatSetQuality = (TcpCommands.command.SetQuality) that;
      return setQuality.item == thatSetQuality.item;
    default:
      TcpCommands.command.SetResolution setResolution = (TcpCommands.command.SetResolution) @this;
      TcpCommands.command.SetResolution thatSetResolution = (TcpCommands.command.SetResolution) that;
      return setResolution.item1 == thatSetResolution.item1 ? setResolution.item2 == thatSetResolution.item2 : false;
  }
}

  /// <summary>
  /// Same case-by-case comparison as EqualsWithComparer, with two differences: streams use the
  /// generic equality intrinsic, and floats treat two NaNs as equal, so a value always equals
  /// itself. It also relies on the caller having already matched the tags.
  /// </summary>
  internal static bool EqualsCommand( TcpCommands.command @this,  TcpCommands.command obj,  Unit unitVar)
{
  var tag = @this.Tag;
  switch (tag)
  {
    case 0:
      return true;
    case 1:
      TcpCommands.command.Convert convert = (TcpCommands.command.Convert) @this;
      TcpCommands.command.Convert objConvert = (TcpCommands.command.Convert) obj;
      return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Stream>(convert.item, objConvert.item);
    case 2:
      TcpCommands.command.Render render = (TcpCommands.command.Render) @this;
      TcpCommands.command.Render objRender = (TcpCommands.command.Render) obj;
      float quality = render.item2;
      float objQuality = objRender.item2;
      bool sameQuality;
      // x != x holds only for NaN, so this branch fires only when both qualities are NaN. For
      // example, NaN vs NaN gives true, while 0.5 vs 0.5 falls through to == and gives true.
      if (quality != quality ? objQuality != objQuality : false)
        sameQuality = true;
      else
        sameQuality = quality == objQuality;
      return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Stream>(render.item1, objRender.item1) ? (sameQuality ? (render.item3 == objRender.item3 ? (render.item4 == objRender.item4 ? string.Equals(render.item5, objRender.item5) : false) : false) : false) : false;
    case 3:
      TcpCommands.command.Open open = (TcpCommands.command.Open) @this;
      TcpCommands.command.Open objOpen = (TcpCommands.command.Open) obj;
      return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Stream>(open.item, objOpen.item);
    case 4:
      TcpCommands.command.SetQuality setQuality = (TcpCommands.command.SetQuality) @this;
      TcpCommands.command.SetQuality objSetQuality = (TcpCommands.command.SetQuality) obj;
      float value = setQuality.item;
      float objValue = objSetQuality.item;
      // Applies the same NaN rule as the Render case to the single quality value.
      return value != value && objValue != objValue ? true : value == objValue;
    default:
      TcpCommands.command.SetResolution setResolution = (TcpCommands.command.SetResolution) @this;
      TcpCommands.command.SetResolution objSetResolution = (TcpCommands.command.SetResolution) obj;
      return setResolution.item1 == objSetResolution.item1 ? setResolution.item2 == objSetResolution.item2 : false;
  }
}

  /// <summary>
  /// Function that ignores its int argument and returns the default async builder's Zero, an async
  /// computation that completes with unit and does nothing else.
  /// </summary>
  [Serializable]
  internal class ZeroAsyncFunction : FSharpFunc<Int32, FSharpAsync<Unit>>
{
  internal ZeroAsyncFunction () {}
  
  public override  FSharpAsync<Unit> Invoke( int sent)
{
  return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
}
}

  internal partial class StreamBufferFunction : FSharpFunc<Unit, FSharpAsync<Unit>>
{
    /// <summary>
    /// Captures the stream and buffer exactly as passed to the constructor, in public mutable
    /// fields.
    /// </summary>
    public Stream Source;
    public byte[] buf;
  internal StreamBufferFunction ( Stream source,  byte[] buf) {
    this.Source = source;
    this.buf = buf;
  }
}

  
  /// <summary>
  /// Base type of all six cases. The tag fixes which subclass an instance is, so code switches on
  /// Tag and then downcasts. The equality methods here delegate to the static helpers above after
  /// checking the tag.
  /// </summary>
  [Serializable]
  [CompilationMapping(SourceConstructFlags.SumType)]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public class command : IEquatable<TcpCommands.command>, IStructuralEquatable
{
  /// <summary>
  /// Set only by the constructor. The subclasses pass fixed values 1 to 5, and 0 is used only for
  /// the shared End instance.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal readonly int _tag;
  
  /// <summary>
  /// The single End instance. End carries no data, so every End value is this object, and IsEnd is
  /// simply a tag check.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly TcpCommands.command _unique_End = new TcpCommands.command(0);
  
  /// <summary>
  /// Internal, so cases can only be created inside this assembly, through the New* factories or the
  /// End property.
  /// </summary>
  [DebuggerNonUserCode]
  internal command( int _tag)
{
  this._tag = _tag;
}
  
  /// <summary>
  /// In Command, item1 maps to xDimension and item2 to yDimension.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
  public static  TcpCommands.command NewSetResolution( int item1,  int item2)
{
  return new TcpCommands.command.SetResolution(item1, item2);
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
  return new TcpCommands.command.SetQuality(item);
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
  return new TcpCommands.command.Open(item);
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
  
  /// <summary>
  /// item1 is the stream, item2 the quality, item3 and item4 the x and y sizes, and item5 the
  /// format string, matching how Command stores them.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
  public static  TcpCommands.command NewRender( Stream item1,  float item2,  int item3,  int item4,  string item5)
{
  return new TcpCommands.command.Render(item1, item2, item3, item4, item5);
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
  return new TcpCommands.command.Convert(item);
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
  
  /// <summary>
  /// Returns the same shared instance on every call.
  /// </summary>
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
  
  
  /// <summary>
  /// Builds the debugger display text with F# structured formatting ("%+0.8A") applied to this
  /// value.
  /// </summary>
  [SpecialName]
  [DebuggerNonUserCode]
  internal 
  object __DebugDisplay()
{
  return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TcpCommands.command, string>>(new PrintfFormat<FSharpFunc<TcpCommands.command, string>, Unit, string, string, TcpCommands.command>("%+0.8A")).Invoke(this);
}
  
  /// <summary>
  /// Hashing uses the supplied comparer for the stream and float fields. The int and string fields
  /// are hashed directly.
  /// </summary>
  public  int GetHashCode( IEqualityComparer comp)
{
  return TcpCommands.HashWithComparer(comp, this, null);
}
  /// <summary>
  /// The parameterless hash uses F#'s generic equality comparer, which keeps it consistent with the
  /// structural equality below.
  /// </summary>
  public sealed override int GetHashCode()
{
  return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
}
  /// <summary>
  /// The null and tag check must come first, because EqualsWithComparer casts both sides to the
  /// same subclass without checking.
  /// </summary>
  public 
  bool Equals( object obj,  IEqualityComparer comp)
{
  TcpCommands.command other = obj as TcpCommands.command;
  if (other == null || this._tag != other._tag)
    return false;
  else
    return TcpCommands.EqualsWithComparer(this, other, comp, null);
  
}
  /// <summary>
  /// Strongly typed equality. It checks tags, then compares with NaN-equal semantics in
  /// EqualsCommand.
  /// </summary>
  public 
  bool Equals( TcpCommands.command obj)
{
  if (obj == null || this._tag != obj._tag)
    return false;
  else
    return TcpCommands.EqualsCommand(this, obj, null);
  
}
  /// <summary>
  /// Non-command objects, including null, are never equal.
  /// </summary>
  public sealed override
  bool Equals( object obj)
{
  TcpCommands.command other = obj as TcpCommands.command;
  if (other != null)
    return this.Equals(other);
  else
    return false;
}
  /// <summary>
  /// Case with tag 1 that holds one stream payload.
  /// </summary>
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

  
  /// <summary>
  /// Case with tag 2 that holds a stream, a quality, two int dimensions and a format string.
  /// </summary>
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

  
  /// <summary>
  /// Case with tag 3 that holds one stream payload.
  /// </summary>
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

  
  /// <summary>
  /// Case with tag 4 that holds only a quality value.
  /// </summary>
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

  
  /// <summary>
  /// Case with tag 5 that holds two int dimensions.
  /// </summary>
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

  /// <summary>
  /// Debugger proxy for Convert. The case's own field is hidden from the debugger, so this type
  /// exposes it as a property.
  /// </summary>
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

  /// <summary>
  /// Debugger proxy exposing the five hidden fields of a Render case.
  /// </summary>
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
  
  /// <summary>
  /// Flat wire form of a command. The ProtoMember numbers 1 to 6 are the protobuf field numbers, so
  /// changing them breaks reading data written with the old numbers.
  /// </summary>
  [Serializable]
  [ProtoContract]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public class Command
{
    /// <summary>
    /// Backing fields for the protobuf properties. A field that a case does not use still holds
    /// whatever the constructor defaulted it to.
    /// </summary>
    internal int yDimension;
    internal int xDimension;
    internal byte[] _stream;
    internal float qualityValue;
    internal string _format;
    internal int _commandType;
  /// <summary>
  /// Fields the case itself does not carry are taken from q, x, y and format. For example,
  /// Convert(s) with the one-argument constructor stores type 1, the buffer produced by
  /// streamToBuf(s), quality 1000, x 800, y 600 and ".png".
  /// </summary>
  public 
  Command( TcpCommands.command command,  float q,  int x,  int y,  string format)
{
  Tuple<int, byte[], float, int, int, string> tuple;
  // Each branch builds the full six-value tuple, so every field is assigned exactly once
  // afterwards, whichever case was passed.
  switch (command.Tag)
  {
    case 0:
      // End ignores all the arguments and stores type 0, no bytes, zero numbers and an empty
      // format.
      tuple = new Tuple<int, byte[], float, int, int, string>(0, null, 0.0f, 0, 0, "");
      break;
    case 1:
      TcpCommands.command.Convert convert = (TcpCommands.command.Convert) command;
      tuple = new Tuple<int, byte[], float, int, int, string>(1, TcpCommands.streamToBuf(convert.item), q, x, y, format);
      break;
    case 2:
      TcpCommands.command.Render render = (TcpCommands.command.Render) command;
      // Render overrides every argument with its own quality, sizes and format.
      tuple = new Tuple<int, byte[], float, int, int, string>(2, TcpCommands.streamToBuf(render.item1), render.item2, render.item3, render.item4, render.item5);
      break;
    case 3:
      TcpCommands.command.Open open = (TcpCommands.command.Open) command;
      tuple = new Tuple<int, byte[], float, int, int, string>(3, TcpCommands.streamToBuf(open.item), q, x, y, format);
      break;
    case 4:
      TcpCommands.command.SetQuality setQuality = (TcpCommands.command.SetQuality) command;
      // SetQuality carries no stream, so the byte array is null. Its own quality replaces q.
      tuple = new Tuple<int, byte[], float, int, int, string>(4, null, setQuality.item, x, y, format);
      break;
    default:
      TcpCommands.command.SetResolution setResolution = (TcpCommands.command.SetResolution) command;
      // SetResolution's item1 and item2 replace x and y. The stream stays null.
      tuple = new Tuple<int, byte[], float, int, int, string>(5, null, q, setResolution.item1, setResolution.item2, format);
      break;
  }
  this.yDimension = tuple.Item5;
  this.xDimension = tuple.Item4;
  this._stream = tuple.Item2;
  this.qualityValue = tuple.Item3;
  this._format = tuple.Item6;
  this._commandType = tuple.Item1;
}
  /// <summary>
  /// Uses quality 1000, an 800 by 600 size and ".png" for the fields the case does not supply.
  /// </summary>
  public 
  Command( TcpCommands.command command) : this(command, 1000f, 800, 600, ".png")
{
}
  /// <summary>
  /// Numeric case tag 0 to 5 that the command property switches on when rebuilding the value.
  /// </summary>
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
  /// <summary>
  /// Payload bytes. These are null for End, SetQuality and SetResolution.
  /// </summary>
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
  /// <summary>
  /// Starts as End with default fields. The protobuf setters can then overwrite each field during
  /// deserialization.
  /// </summary>
  public 
  Command() : this(TcpCommands.command.End)
{
}
  /// <summary>
  /// Rebuilds a new command value on every read; only End returns a shared instance. For example,
  /// type 5 with x 1024 and y 768 gives NewSetResolution(1024, 768).
  /// </summary>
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
      // A fresh MemoryStream over the stored bytes is created on each read, so each caller gets
      // its own stream starting at position 0. A null byte array here makes the MemoryStream
      // constructor throw ArgumentNullException.
      return TcpCommands.command.NewConvert(new MemoryStream(this._stream));
    case 2:
      return TcpCommands.command.NewRender(new MemoryStream(this._stream), this.qualityValue, this.xDimension, this.yDimension, this._format);
    case 3:
      return TcpCommands.command.NewOpen(new MemoryStream(this._stream));
    case 4:
      return TcpCommands.command.NewSetQuality(this.qualityValue);
    case 5:
      return TcpCommands.command.NewSetResolution(this.xDimension, this.yDimension);
    default:
      // Any type outside 0 to 5, for example from data written by another sender, ends in this
      // exception rather than a default case.
      throw new Exception("Bad command");
  }
}
}
}
}
