/*
 * Defines the data model of an animated flame as a set of record types. VariationDef and Variation
 * describe a named piece of code and one weighted use of it, Affine holds twelve coefficients, and
 * Xform combines these with colour settings. XformNode and XformNodeLink join transforms into a
 * graph of weighted links. FlameParameter gathers size, Viewport, Gamut, lookup dictionaries, the
 * node list and a Palette. TimeSpan pairs one FlameParameter and its XformSpan list with a start
 * and end time, Animation is a list of such segments, and getMotionSample uses
 * SegmentTimePredicate to pick the segment whose half-open time range holds a given time.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

[global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
public static partial class FlameData {
 /// <summary>
 /// Orders two VariationDef values by name, then code, then parameter list, then fromInclude, and
 /// returns at the first field that differs. The name and code results are whatever sign
 /// string.CompareOrdinal gives, not clamped to -1 or 1, so callers must test only the sign.
 /// VariationDef.CompareTo(VariationDef) is the only caller shown here. If obj is null the result
 /// is 1, so any value sorts after null.
 /// </summary>
 internal static int CompareVariationDefs(FlameData.VariationDef @this, FlameData.VariationDef obj, global::Microsoft.FSharp.Core.Unit unitVar) {
  if(obj!=null) {
   int num;
   IComparer comparer;
   comparer=LanguagePrimitives.GenericComparer;
   // Ordinal comparison works on UTF-16 code units, so "Spiral" sorts before "linear" because 'S'
   // is below 'l'. A null name sorts before any non-null name, and two null names tie.
   num=string.CompareOrdinal(@this.nameValue, obj.nameValue);
   if(num<0) {
    return num;}
   if(num>0) {
    return num;}
   comparer=LanguagePrimitives.GenericComparer;
   int num2=string.CompareOrdinal(@this.codeValue, obj.codeValue);
   if(num2<0) {
    return num2;}
   if(num2>0) {
    return num2;}
   comparer=LanguagePrimitives.GenericComparer;
   int num3;
   FSharpList<string> parameters;
   FSharpList<string> otherParameters;
   parameters=@this.parametersValue;otherParameters=obj.parametersValue;
   // The parameter-name lists are compared element by element with F#'s generic comparer, and the
   // first differing name decides. A list that is a prefix of the other sorts first, so ["x"]
   // comes before ["x"; "y"], and an empty list comes before any non-empty one.
   num3=parameters.CompareTo(otherParameters, comparer);
   if(num3<0) {
    return num3;}
   if(num3>0) {
    return num3;}
   comparer=LanguagePrimitives.GenericComparer;
   bool fromInclude=@this.fromIncludeValue;
   bool otherFromInclude=obj.fromIncludeValue;
   // false sorts before true: (false, true) gives -1, (true, false) gives 1, and equal flags give
   // 0.
   if(fromInclude==false) {
    if(otherFromInclude==true) {
     return -1;}
    return 0;}
   if(otherFromInclude==false) {
    return 1;}
   return 0;}
  else {
   // A null obj means this value sorts after null, in line with the null handling of the other
   // CompareTo overloads.
   return 1;}}
 /// <summary>
 /// Folds the twelve coefficient hashes into one int, starting from 0 and going from L back to A,
 /// so A is mixed in last. Each step adds the field's hash, the running value shifted left by 6 and
 /// the running value shifted right by 2 (an arithmetic shift that keeps the sign), plus the same
 /// fixed constant. After the first step num is just the constant plus the hash of L, because both
 /// shifts of 0 give 0. Overflow wraps in the default unchecked context. Equal affines must hash
 /// alike, so every coefficient that equality looks at has to be folded in here.
 /// </summary>
 internal static int HashAffine(IEqualityComparer comp, FlameData.Affine @this, global::Microsoft.FSharp.Core.Unit unitVar) {
  int num = 0;
  num=-1640531527+(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.coefficientLValue )+((num<<6)+((num>>2))));
  num=-1640531527+(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.coefficientKValue )+((num<<6)+((num>>2))));
  num=-1640531527+(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.coefficientJValue )+((num<<6)+((num>>2))));
  num=-1640531527+(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.coefficientIValue )+((num<<6)+((num>>2))));
  num=-1640531527+(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.coefficientHValue )+((num<<6)+((num>>2))));
  num=-1640531527+(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.coefficientGValue )+((num<<6)+((num>>2))));
  num=-1640531527+(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.coefficientFValue )+((num<<6)+((num>>2))));
  num=-1640531527+(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.coefficientEValue )+((num<<6)+((num>>2))));
  num=-1640531527+(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.coefficientDValue )+((num<<6)+((num>>2))));
  num=-1640531527+(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.coefficientCValue )+((num<<6)+((num>>2))));
  num=-1640531527+(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.coefficientBValue )+((num<<6)+((num>>2))));
  num=-1640531527+(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.coefficientAValue )+((num<<6)+((num>>2))));
  return num;}
 ///<summary>usage: getMotionSample time animation</summary>
 [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[]{1, 1})]
 public static TimeSpan getMotionSample(float time, FlameData.Animation animation)
 {
  // Keeps every segment whose start is at or before time and whose end is after it, in list order,
  // and returns the first. With segments [0,2) and [2,5), time 2 fails the first because 2 is not
  // below 2, and it matches the second. If no segment covers time (time 7 in that example, or
  // NaN), the filtered list is empty and indexing it throws. If ranges overlap, the earliest
  // matching segment wins. The whole list is filtered even when its first element already matches.
  // TimeSpan here is FlameData.TimeSpan.
  return ListModule.Filter<global::FlameData.TimeSpan>(new SegmentTimePredicate(time), animation.segmentsValue)[0];
 }
 /// <summary>
 /// Record describing a variation: a name, its code text, the names of its parameters and whether
 /// it came from an include. Ordering and equality use the four fields in declaration order, and
 /// hashing folds them in reverse order. Variation holds a reference to one of these, and equality
 /// between Variations compares these definitions by value, so two separate but identical
 /// definitions still count as equal.
 /// </summary>
 [Serializable]
 [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
 public sealed class VariationDef : IEquatable<VariationDef>, IStructuralEquatable, IComparable<VariationDef>, IComparable, IStructuralComparable {
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal string nameValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal string codeValue;
  /// <summary>
  /// Parameter names as an F# list. The list is compared as a whole, so the same names in a
  /// different order make two definitions unequal and can change their sort position.
  /// </summary>
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal FSharpList<string> parametersValue;
  /// <summary>
  /// Compared last in ordering, where false sorts before true, and hashed first as 0 or 1.
  /// </summary>
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal bool fromIncludeValue;
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
  public string name
  {
   get
   {return nameValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
  public string code
  {
   get
   {return codeValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
  public FSharpList<string> parameters
  {
   get{return parametersValue;}
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
  public bool fromInclude
  {
   get{return fromIncludeValue;}
  }
  /// <summary>
  /// Stores the arguments as given and checks nothing. A null name or code is tolerated by
  /// ordering, equality and hashing. parameters must not be null, because CompareTo, Equals and
  /// GetHashCode call methods on it.
  /// </summary>
  public VariationDef(string name, string code, FSharpList<string> parameters, bool fromInclude) {
   nameValue=name;
   codeValue=code;
   parametersValue=parameters;
   fromIncludeValue=fromInclude;
  }
  /// <summary>
  /// Passes straight to CompareVariationDefs, which returns 1 when obj is null.
  /// </summary>
  public int CompareTo(FlameData.VariationDef obj) {
   if(this!=null){
    return FlameData.CompareVariationDefs(this,obj,(null));}
   else {
    if(obj!=null) {
     return -1;}
    else {
     return 0;}}}
  /// <summary>
  /// Uses a direct cast, so a non-null object of another type throws InvalidCastException. A null
  /// obj casts to null and yields 1.
  /// </summary>
  public int CompareTo(object obj){
   return CompareTo((FlameData.VariationDef)obj); }
  /// <summary>
  /// Uses the same field order as CompareVariationDefs, written out again. The difference is that
  /// the parameter lists are compared with the supplied comparer instead of the generic one. This
  /// is the overload reached through IStructuralComparable when a VariationDef sits inside an F#
  /// list or tuple being compared. Any change to the field order must be made here and in
  /// CompareVariationDefs, or the two orderings will disagree.
  /// </summary>
  public int CompareTo(object obj, IComparer comp) {
   var other=(FlameData.VariationDef)obj;
   if(this!=null) {
    if((FlameData.VariationDef)obj!=null) {
     int num=string.CompareOrdinal(this.nameValue, other.nameValue);
     if(num<0) {
      return num;}
     if(num>0) {
      return num;}
     int num2=string.CompareOrdinal(this.codeValue, other.codeValue);
     if(num2<0) {
      return num2;}
     if(num2>0) {
      return num2;}
     int num3=this.parametersValue.CompareTo((object)(other.parametersValue), comp);
     if(num3<0) {
      return num3;}
     if(num3>0) {
      return num3;}
     bool fromInclude=fromIncludeValue;
     bool otherFromInclude=other.fromIncludeValue;
     if(fromInclude==false) {
      if(otherFromInclude==true) {
       return -1;}
      return 0;}
     if(otherFromInclude==false) {
      return 1;}
     return 0;}
    return 1;}
   if((FlameData.VariationDef)obj!=null) {
    return -1;}
   return 0;
  }
  /// <summary>
  /// Folds fromInclude as 0 or 1, then the parameter list through comp, then code, then name; name
  /// goes in last. For fromInclude true the first step gives the constant plus 1. Strings use
  /// string.GetHashCode, with null counting as 0, which matches Equals comparing them with
  /// string.Equals rather than through comp.
  /// </summary>
  public int GetHashCode(IEqualityComparer comp) {
   if(this!=null) {
    int num=0;
    num=-1640531527+(((fromIncludeValue)?1:0)+((num<<6)+((num>>2))));
    num=-1640531527+(parametersValue.GetHashCode(comp)+((num<<6)+((num>>2))));
    string item=codeValue;
    int codeHash;
    if(item!=null) {
     codeHash=item.GetHashCode();}
    else {
     codeHash=0;}
    num=-1640531527+(codeHash+((num<<6)+((num>>2))));
    item=nameValue;
    int nameHash;
    if(item!=null) {
     nameHash=item.GetHashCode();}
    else {
     nameHash=0;}
    num=-1640531527+(nameHash+((num<<6)+((num>>2))));
    return num;}
   return 0;}
  /// <summary>
  /// Uses the F# generic equality comparer, so plain .NET hashing agrees with the structural hash
  /// the same value gets inside F# collections.
  /// </summary>
  public override int GetHashCode() {
   return GetHashCode(LanguagePrimitives.GenericEqualityComparer);}
  /// <summary>
  /// Compares name and code with the static string.Equals, which is ordinal and case-sensitive,
  /// then the parameter lists through comp, then fromInclude. An obj of any other type, or null,
  /// gives false.
  /// </summary>
  public bool Equals(object obj, IEqualityComparer comp) {
   bool result;
   if(this!=null) {
    var other=obj as FlameData.VariationDef;
    if(other!=null) {
     if(string.Equals(this.nameValue, other.nameValue)==true) {
      if(string.Equals(this.codeValue, other.codeValue)==true) {
       FSharpList<string> item=this.parametersValue;
       if(item.Equals((object)(other.parametersValue), comp)==true) {
        result=this.fromIncludeValue == (other.fromIncludeValue);}
       else {
        result=false;}}
      else {
       result=false;}}
     else {
      result=false;}}
    else {
     result=false;}}
   else {
    result=(obj == null);}
   return result;}
  /// <summary>
  /// Runs the same field checks as the comparer overload. The parameter lists go through F# generic
  /// equality in its ER form instead of a supplied comparer.
  /// </summary>
  public bool Equals(FlameData.VariationDef obj) {
   bool result;
   if(this!=null) {
    if(obj!=null) {
     if(string.Equals(this.nameValue, obj.nameValue)==true) {
      if(string.Equals(this.codeValue, obj.codeValue)==true) {
       if(LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<string>>(this.parametersValue, obj.parametersValue)) {
        result=this.fromIncludeValue == (obj.fromIncludeValue);}
       else {
        result=false;}}
      else {
       result=false;}}
     else {
      result=false;}}
    else {
     result=false;}}
   else {
    result=(obj == null);}
   return result;}
  /// <summary>
  /// Any obj that is not a VariationDef, including null, is unequal; otherwise the typed Equals
  /// decides.
  /// </summary>
  public override bool Equals(object obj) {
   var other = obj as FlameData.VariationDef;
   if(other!=null) {
    return Equals(other); }
   else {
    return false; }}}
 /// <summary>
 /// One use of a VariationDef inside a transform, with a weight and a list of numeric parameter
 /// values. Ordering goes vardef, then weight, then parameters. Hashing folds parameters first and
 /// vardef last.
 /// </summary>
 [Serializable]
 [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
 public sealed class Variation : IEquatable<Variation>, IStructuralEquatable, IComparable<Variation>, IComparable, IStructuralComparable {
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal VariationDef vardefValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal float weightValue;
  /// <summary>
  /// Numeric values for this use of the variation. Nothing in this type checks that their count
  /// matches vardef.parameters.
  /// </summary>
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal FSharpList<float> parametersValue;
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
  public VariationDef vardef
  {
   get
   {return vardefValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
  public float weight
  {
   get
   {return weightValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
  public FSharpList<float> parameters
  {
   get{return parametersValue;}
  }
  /// <summary>
  /// vardef and parameters must be non-null, because comparison, equality and hashing call methods
  /// on both without checking.
  /// </summary>
  public Variation(VariationDef vardef, float weight, FSharpList<float> parameters) {
   vardefValue=vardef;
   weightValue=weight;
   parametersValue=parameters;
  }
  /// <summary>
  /// The definitions are compared first through their structural CompareTo. Weights are then tested
  /// with &lt;, &gt; and ==, and only when all three fail, which for floats means at least one side
  /// is NaN, is the generic comparer asked. For example, with equal definitions and weights 0.5 and
  /// 1.0 the result is -1, and the parameter lists are never read.
  /// </summary>
  public int CompareTo(Variation obj) {
   if(this!=null) {
    if(obj!=null) {
     IComparer comparer=LanguagePrimitives.GenericComparer;
     int num=this.vardefValue.CompareTo((object)(obj.vardefValue), comparer);
     if(num<0) {
      return num;}
     if(num>0) {
      return num;}
     comparer=LanguagePrimitives.GenericComparer;
     float weight=this.weightValue;
     float otherWeight=obj.weightValue;
     int num2;
     if(weight<otherWeight) {
      num2=-1;}
     else if(weight>otherWeight) {
      num2=1;}
     else if(weight==otherWeight) {
      num2=0;}
     else {
      num2=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comparer, weight, otherWeight);}
     if(num2<0) {
      return num2;}
     if(num2>0) {
      return num2;}
     comparer=LanguagePrimitives.GenericComparer;
     // Parameter lists are compared element by element. The first differing float decides, and a
     // list that is a prefix of the other sorts first.
     return this.parametersValue.CompareTo((object)(obj.parametersValue), comparer);}
    return 1;}
   if(obj!=null) {
    return -1;}
   return 0;
  }
  public int CompareTo(object obj){
   return CompareTo((Variation)obj); }
  /// <summary>
  /// Mirrors the typed overload but passes comp into the vardef comparison, the NaN fallback for
  /// weight and the parameter comparison, so an outer structural comparison uses one comparer
  /// throughout.
  /// </summary>
  public int CompareTo(object obj, IComparer comp) {
   var other=(Variation)obj;
   if(this!=null) {
    if((Variation)obj!=null) {
     int num=this.vardefValue.CompareTo((object)(other.vardefValue), comp);
     if(num<0) {
      return num;}
     if(num>0) {
      return num;}
     float weight=this.weightValue;
     float otherWeight=other.weightValue;
     int num2;
     if(weight<otherWeight) {
      num2=-1;}
     else if(weight>otherWeight) {
      num2=1;}
     else if(weight==otherWeight) {
      num2=0;}
     else {
      num2=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, weight, otherWeight);}
     if(num2<0) {
      return num2;}
     if(num2>0) {
      return num2;}
     return this.parametersValue.CompareTo((object)(other.parametersValue), comp);}
    return 1;}
   if((Variation)obj!=null) {
    return -1;}
   return 0;
  }
  /// <summary>
  /// Starts from 0 and folds in the parameter list, the weight and finally the vardef's own
  /// structural hash, each through comp. A separate but identical definition therefore contributes
  /// the same value.
  /// </summary>
  public int GetHashCode(IEqualityComparer comp) {
   int result;
   if(this!=null) {int num;num=0;
    num=-1640531527+(((parametersValue.GetHashCode(comp))+((num<<6)+((num>>2)))));
    num=-1640531527+(((LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, weightValue))+((num<<6)+((num>>2)))));
    num=-1640531527+(((vardefValue.GetHashCode(comp))+((num<<6)+((num>>2)))));
    result=num;}
   else {
    result=0;}
   return result;}
  public override int GetHashCode() {
   return GetHashCode(LanguagePrimitives.GenericEqualityComparer);}
  /// <summary>
  /// Weight is compared with ==, so under this overload a NaN weight never matches, not even
  /// another NaN. The typed Equals below treats two NaN weights as equal.
  /// </summary>
  public bool Equals(object obj, IEqualityComparer comp) {
   if(this!=null) {
    var other=obj as Variation;
    if(other!=null) {
     if(this.vardefValue.Equals((object)(other.vardefValue), comp)==true) {
      if(this.weightValue==other.weightValue) {
       return this.parametersValue.Equals((object)(other.parametersValue), comp);}
      return false;}
     return false;}
    return false;}
   return (obj == null);}
  public bool Equals(Variation obj) {
   if(this!=null) {
    if(obj!=null) {
     if(this.vardefValue.Equals(obj.vardefValue)) {
      float weight=this.weightValue;
      float otherWeight=obj.weightValue;
      // x != x is true only when x is NaN. This test therefore accepts two NaN weights as well as
      // any pair with x == y: NaN and NaN gives true, and NaN and 1 gives false.
      bool sameWeight=(weight!=weight && otherWeight!=otherWeight) || weight==otherWeight;
      if(sameWeight) {
       return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<float>>(this.parametersValue, obj.parametersValue);}
      return false;}
     return false;}
    return false;}
   return (obj == null);}
  public override bool Equals(object obj) {
   var other = obj as Variation;
   if(other!=null) {
    return Equals(other); }
   else {
    return false; }}}
 /// <summary>
 /// Twelve float coefficients, A to L, supplied by position in the constructor. Ordering starts
 /// with A and then B, and HashAffine builds the hash from L down to A. Xform keeps one as its
 /// coefficients, and Viewport keeps one as its minimum coverage.
 /// </summary>
 [Serializable]
 [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
 public sealed class Affine : IEquatable<Affine>, IStructuralEquatable, IComparable<Affine>, IComparable, IStructuralComparable {
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal float coefficientAValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal float coefficientBValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal float coefficientCValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal float coefficientDValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal float coefficientEValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal float coefficientFValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal float coefficientGValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal float coefficientHValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal float coefficientIValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal float coefficientJValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal float coefficientKValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal float coefficientLValue;
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
  public float CoefficientA
  {
   get
   {return coefficientAValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
  public float CoefficientB
  {
   get
   {return coefficientBValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
  public float CoefficientC
  {
   get
   {return coefficientCValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
  public float CoefficientD
  {
   get
   {return coefficientDValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
  public float CoefficientE
  {
   get
   {return coefficientEValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
  public float CoefficientF
  {
   get
   {return coefficientFValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
  public float CoefficientG
  {
   get
   {return coefficientGValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
  public float CoefficientH
  {
   get
   {return coefficientHValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 8)]
  public float CoefficientI
  {
   get
   {return coefficientIValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 9)]
  public float CoefficientJ
  {
   get
   {return coefficientJValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 10)]
  public float CoefficientK
  {
   get
   {return coefficientKValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 11)]
  public float CoefficientL
  {
   get
   {return coefficientLValue;
   }
  }
  /// <summary>
  /// Arguments map in order, a to A through l to L. All twelve are floats, so swapping two
  /// arguments compiles and quietly produces a different transform.
  /// </summary>
  public Affine(float a, float b, float c, float d, float e, float f, float g, float h, float i, float j, float k, float l) {
   coefficientAValue=a;
   coefficientBValue=b;
   coefficientCValue=c;
   coefficientDValue=d;
   coefficientEValue=e;
   coefficientFValue=f;
   coefficientGValue=g;
   coefficientHValue=h;
   coefficientIValue=i;
   coefficientJValue=j;
   coefficientKValue=k;
   coefficientLValue=l;
  }
  /// <summary>
  /// Compares A, then B, with the same three-way float test used elsewhere, and a difference in A
  /// decides at once. A negative B result returns immediately. A zero or positive B result is
  /// handed, with both affines, to CompareAffinesFromC.
  /// </summary>
  public int CompareTo(Affine obj) {
   if(this!=null) {
    if(obj!=null) {
     IComparer comparer=LanguagePrimitives.GenericComparer;
     float left=this.coefficientAValue;
     float right=obj.coefficientAValue;
     int num;
     if(left<right) {
      num=-1;}
     else if(left>right) {
      num=1;}
     else if(left==right) {
      num=0;}
     else {
      // Reached only when <, > and == all fail, which for floats means left or right is NaN. The
      // generic comparer decides that case.
      num=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comparer, left, right);}
     if(num<0) {
      return num;}
     if(num>0) {
      return num;}
     comparer=LanguagePrimitives.GenericComparer;
     left=this.coefficientBValue;
     right=obj.coefficientBValue;
     int num2;
     if(left<right) {
      num2=-1;}
     else if(left>right) {
      num2=1;}
     else if(left==right) {
      num2=0;}
     else {
      num2=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comparer, left, right);}
     if(num2<0) {
      return num2;}
     return FlameData.CompareAffinesFromC(this,obj,num2,(null));}
    return 1;}
   if(obj!=null) {
    return -1;}
   return 0;
  }
  public int CompareTo(object obj){
   return CompareTo((Affine)obj); }
  /// <summary>
  /// Runs the same A-then-B steps as the typed overload, using comp for the NaN case, then passes
  /// comp, both affines and the B result to CompareAffinesFromCWithComparer.
  /// </summary>
  public int CompareTo(object obj, IComparer comp) {
   var other=(Affine)obj;
   if(this!=null) {
    if((Affine)obj!=null) {
     float left=this.coefficientAValue;
     float right=other.coefficientAValue;
     int num;
     if(left<right) {
      num=-1;}
     else if(left>right) {
      num=1;}
     else if(left==right) {
      num=0;}
     else {
      num=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, left, right);}
     if(num<0) {
      return num;}
     if(num>0) {
      return num;}
     left=this.coefficientBValue;
     right=other.coefficientBValue;
     int num2;
     if(left<right) {
      num2=-1;}
     else if(left>right) {
      num2=1;}
     else if(left==right) {
      num2=0;}
     else {
      num2=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, left, right);}
     if(num2<0) {
      return num2;}
     return FlameData.CompareAffinesFromCWithComparer(comp,this,other,num2,(null));}
    return 1;}
   if((Affine)obj!=null) {
    return -1;}
   return 0;
  }
  /// <summary>
  /// Delegates to HashAffine with the given comparer.
  /// </summary>
  public int GetHashCode(IEqualityComparer comp) {
   int num;int result;
   if(this!=null) {num=FlameData.HashAffine(comp,this,(null));
    result=num;}
   else {
    result=0;}
   return result;}
  public override int GetHashCode() {
   return GetHashCode(LanguagePrimitives.GenericEqualityComparer);}
  /// <summary>
  /// Checks A, B and C with == and leaves the remaining checks to EqualAffinesFromD. Because of ==,
  /// a NaN in A, B or C fails here even against another NaN.
  /// </summary>
  public bool Equals(object obj, IEqualityComparer comp) {
   if(this!=null) {
    var other=obj as Affine;
    if(other!=null) {
     if(this.coefficientAValue==other.coefficientAValue) {
      if(this.coefficientBValue==other.coefficientBValue) {
       if(this.coefficientCValue==other.coefficientCValue) {
        return FlameData.EqualAffinesFromD(this,other,(null));}
       return false;}
      return false;}
     return false;}
    return false;}
   return (obj == null);}
  /// <summary>
  /// A null obj gives false; otherwise EqualAffines decides.
  /// </summary>
  public bool Equals(Affine obj) {
   bool result;if(this!=null) {if(obj!=null)
    {result=FlameData.EqualAffines(this,obj,(null));}
    else
    {
     result=false;}}
   else {
    result=(obj == null);}
   return result;}
  /// <summary>
  /// Any obj that is not an Affine, including null, is unequal; otherwise the typed Equals decides.
  /// </summary>
  public override bool Equals(object obj) {
   var other = obj as Affine;
   if(other!=null) {
    return Equals(other); }
   else {
    return false; }}}
 /// <summary>
 /// A named transform: an integer offset, its Affine coefficients, a colour index, a colour speed
 /// and the list of Variations it applies. Ordering goes name, offset and coefs, and ties are
 /// handed to CompareXformsFromColor. Equality checks all six fields in declaration order, and
 /// hashing folds them in reverse.
 /// </summary>
 [Serializable]
 [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
 public sealed class Xform : IEquatable<Xform>, IStructuralEquatable, IComparable<Xform>, IComparable, IStructuralComparable {
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal string nameValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal int offsetValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal Affine coefsValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal float colorIndexValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal float colorSpeedValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal FSharpList<Variation> varsValue;
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
  public string name
  {
   get
   {return nameValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
  public int offset
  {
   get
   {return offsetValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
  public Affine coefs
  {
   get
   {return coefsValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
  public float colorIndex
  {
   get
   {return colorIndexValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
  public float colorSpeed
  {
   get
   {return colorSpeedValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
  public FSharpList<Variation> vars
  {
   get{return varsValue;}
  }
  /// <summary>
  /// coefs and vars must be non-null, because comparison, equality and hashing call methods on
  /// them; name may be null.
  /// </summary>
  public Xform(string name, int offset, Affine coefs, float colorIndex, float colorSpeed, FSharpList<Variation> vars) {
   nameValue=name;
   offsetValue=offset;
   coefsValue=coefs;
   colorIndexValue=colorIndex;
   colorSpeedValue=colorSpeed;
   varsValue=vars;
  }
  /// <summary>
  /// The name is compared ordinally, then offset gives -1, 0 or 1, then the Affine is compared
  /// structurally. Ties on all three go to CompareXformsFromColor. For example, equal names with
  /// offsets 3 and 5 give -1 without reading coefs.
  /// </summary>
  public int CompareTo(Xform obj) {
   if(this!=null) {
    if(obj!=null) {
     IComparer comparer=LanguagePrimitives.GenericComparer;
     int num=string.CompareOrdinal(this.nameValue, obj.nameValue);
     if(num<0) {
      return num;}
     if(num>0) {
      return num;}
     comparer=LanguagePrimitives.GenericComparer;
     int offset=this.offsetValue;
     int otherOffset=obj.offsetValue;
     int num2;
     if(offset<otherOffset) {
      num2=-1;}
     else {
      num2=(offset>otherOffset)?1:0;}
     if(num2<0) {
      return num2;}
     if(num2>0) {
      return num2;}
     comparer=LanguagePrimitives.GenericComparer;
     int num3=this.coefsValue.CompareTo((object)(obj.coefsValue), comparer);
     if(num3<0) {
      return num3;}
     if(num3>0) {
      return num3;}
     return FlameData.CompareXformsFromColor(this,obj,(null));}
    return 1;}
   if(obj!=null) {
    return -1;}
   return 0;
  }
  public int CompareTo(object obj){
   return CompareTo((Xform)obj); }
  /// <summary>
  /// Follows the typed overload's steps but passes comp into the Affine comparison and into
  /// CompareXformsFromColorWithComparer.
  /// </summary>
  public int CompareTo(object obj, IComparer comp) {
   var other=(Xform)obj;
   if(this!=null) {
    if((Xform)obj!=null) {
     int num=string.CompareOrdinal(this.nameValue, other.nameValue);
     if(num<0) {
      return num;}
     if(num>0) {
      return num;}
     int offset=this.offsetValue;
     int otherOffset=other.offsetValue;
     int num2;
     if(offset<otherOffset) {
      num2=-1;}
     else {
      num2=(offset>otherOffset)?1:0;}
     if(num2<0) {
      return num2;}
     if(num2>0) {
      return num2;}
     int num3=this.coefsValue.CompareTo((object)(other.coefsValue), comp);
     if(num3<0) {
      return num3;}
     if(num3>0) {
      return num3;}
     return FlameData.CompareXformsFromColorWithComparer(comp,this,other,(null));}
    return 1;}
   if((Xform)obj!=null) {
    return -1;}
   return 0;
  }
  /// <summary>
  /// Folds vars, colorSpeed, colorIndex, coefs, offset and name, the reverse of the field order.
  /// offset enters as its raw int value, and a null name counts as 0.
  /// </summary>
  public int GetHashCode(IEqualityComparer comp) {
   if(this!=null) {
    int num=0;
    num=-1640531527+(((varsValue.GetHashCode(comp))+((num<<6)+((num>>2)))));
    num=-1640531527+(((LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, colorSpeedValue))+((num<<6)+((num>>2)))));
    num=-1640531527+(((LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, colorIndexValue))+((num<<6)+((num>>2)))));
    num=-1640531527+(((coefsValue.GetHashCode(comp))+((num<<6)+((num>>2)))));
    num=-1640531527+(((offsetValue)+((num<<6)+((num>>2)))));
    string item=nameValue;
    int nameHash;
    if(item!=null) {
     nameHash=item.GetHashCode();}
    else {
     nameHash=0;}
    num=-1640531527+(nameHash+((num<<6)+((num>>2))));
    return num;}
   return 0;}
  public override int GetHashCode() {
   return GetHashCode(LanguagePrimitives.GenericEqualityComparer);}
  /// <summary>
  /// Checks the fields in declaration order and stops at the first mismatch. The float fields use
  /// ==, so a NaN colour index or speed never matches here.
  /// </summary>
  public bool Equals(object obj, IEqualityComparer comp) {
   if(this!=null) {
    var other=obj as Xform;
    if(other!=null) {
     if(string.Equals(this.nameValue, other.nameValue)==true) {
      if(this.offsetValue==other.offsetValue) {
       if(this.coefsValue.Equals((object)(other.coefsValue), comp)==true) {
        if(this.colorIndexValue==other.colorIndexValue) {
         if(this.colorSpeedValue==other.colorSpeedValue) {
          return this.varsValue.Equals((object)(other.varsValue), comp);}
         return false;}
        return false;}
       return false;}
      return false;}
     return false;}
    return false;}
   return (obj == null);}
  /// <summary>
  /// Colour index and speed treat two NaN values as equal, as Variation does for weight. coefs goes
  /// through Affine's typed Equals, and vars through F# generic equality over the list.
  /// </summary>
  public bool Equals(Xform obj) {
   if(this!=null) {
    if(obj!=null) {
     if(string.Equals(this.nameValue, obj.nameValue)==true) {
      if(this.offsetValue==obj.offsetValue) {
       if(this.coefsValue.Equals(obj.coefsValue)) {
        float colorIndex=this.colorIndexValue;
        float otherColorIndex=obj.colorIndexValue;
        bool sameColorIndex=(colorIndex!=colorIndex && otherColorIndex!=otherColorIndex) || colorIndex==otherColorIndex;
        if(sameColorIndex) {
         float colorSpeed=this.colorSpeedValue;
         float otherColorSpeed=obj.colorSpeedValue;
         bool sameColorSpeed=(colorSpeed!=colorSpeed && otherColorSpeed!=otherColorSpeed) || colorSpeed==otherColorSpeed;
         if(sameColorSpeed) {
          return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<Variation>>(this.varsValue, obj.varsValue);}
         return false;}
        return false;}
       return false;}
      return false;}
     return false;}
    return false;}
   return (obj == null);}
  public override bool Equals(object obj) {
   var other = obj as Xform;
   if(other!=null) {
    return Equals(other); }
   else {
    return false; }}}
 /// <summary>
 /// A graph node: a name, the Xform it wraps, an index and its outgoing links. Unlike the other
 /// records, next can be written through both the property setter and the public NextLinks field,
 /// so links can be filled in after the node is built. Comparing, hashing or testing a node for
 /// equality walks into NextLinks and from each link into its target node, so the work grows with
 /// the graph reachable from the node.
 /// </summary>
 [Serializable]
 [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
 public sealed class XformNode : IEquatable<XformNode>, IStructuralEquatable, IComparable<XformNode>, IComparable, IStructuralComparable {
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal string nameValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal Xform selfValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal int indexValue;
  /// <summary>
  /// Public and mutable. A node's hash and equality change whenever this list is replaced, so a
  /// node must not be re-linked while it is a key in a hash-based collection or an element of a
  /// sorted one.
  /// </summary>
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  public FSharpList<XformNodeLink> NextLinks;
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
  public string name
  {
   get
   {return nameValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
  public Xform self
  {
   get
   {return selfValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
  public int index
  {
   get
   {return indexValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
  public FSharpList<XformNodeLink> next {
   get{return NextLinks;}
   set {NextLinks=value;}
  }
  /// <summary>
  /// Stores next as given; passing an empty list and setting next later is how a link to a node
  /// created afterwards can be added.
  /// </summary>
  public XformNode(string name, Xform self, int index, FSharpList<XformNodeLink> next) {
   nameValue=name;
   selfValue=self;
   indexValue=index;
   NextLinks=next;
  }
  /// <summary>
  /// Ordering goes name, then the wrapped Xform, then index, then the link lists element by
  /// element. Each link comparison compares its target node in turn.
  /// </summary>
  public int CompareTo(XformNode obj) {
   if(this!=null) {
    if(obj!=null) {
     IComparer comparer=LanguagePrimitives.GenericComparer;
     int num=string.CompareOrdinal(this.nameValue, obj.nameValue);
     if(num<0) {
      return num;}
     if(num>0) {
      return num;}
     comparer=LanguagePrimitives.GenericComparer;
     int num2=this.selfValue.CompareTo((object)(obj.selfValue), comparer);
     if(num2<0) {
      return num2;}
     if(num2>0) {
      return num2;}
     comparer=LanguagePrimitives.GenericComparer;
     int index=this.indexValue;
     int otherIndex=obj.indexValue;
     int num3;
     if(index<otherIndex) {
      num3=-1;}
     else {
      num3=(index>otherIndex)?1:0;}
     if(num3<0) {
      return num3;}
     if(num3>0) {
      return num3;}
     comparer=LanguagePrimitives.GenericComparer;
     return this.NextLinks.CompareTo((object)(obj.NextLinks), comparer);}
    return 1;}
   if(obj!=null) {
    return -1;}
   return 0;
  }
  public int CompareTo(object obj){
   return CompareTo((XformNode)obj); }
  /// <summary>
  /// Same steps as the typed overload, with comp passed into the Xform comparison and the link-list
  /// comparison.
  /// </summary>
  public int CompareTo(object obj, IComparer comp) {
   var other=(XformNode)obj;
   if(this!=null) {
    if((XformNode)obj!=null) {
     int num=string.CompareOrdinal(this.nameValue, other.nameValue);
     if(num<0) {
      return num;}
     if(num>0) {
      return num;}
     int num2=this.selfValue.CompareTo((object)(other.selfValue), comp);
     if(num2<0) {
      return num2;}
     if(num2>0) {
      return num2;}
     int index=this.indexValue;
     int otherIndex=other.indexValue;
     int num3;
     if(index<otherIndex) {
      num3=-1;}
     else {
      num3=(index>otherIndex)?1:0;}
     if(num3<0) {
      return num3;}
     if(num3>0) {
      return num3;}
     return this.NextLinks.CompareTo((object)(other.NextLinks), comp);}
    return 1;}
   if((XformNode)obj!=null) {
    return -1;}
   return 0;
  }
  /// <summary>
  /// Folds NextLinks first, which hashes every link and through it each target node, then index,
  /// then the wrapped Xform, then name, with null counting as 0.
  /// </summary>
  public int GetHashCode(IEqualityComparer comp) {
   if(this!=null) {
    int num=0;
    num=-1640531527+(((NextLinks.GetHashCode(comp))+((num<<6)+((num>>2)))));
    num=-1640531527+(((indexValue)+((num<<6)+((num>>2)))));
    num=-1640531527+(((selfValue.GetHashCode(comp))+((num<<6)+((num>>2)))));
    string item=nameValue;
    int nameHash;
    if(item!=null) {
     nameHash=item.GetHashCode();}
    else {
     nameHash=0;}
    num=-1640531527+(nameHash+((num<<6)+((num>>2))));
    return num;}
   return 0;}
  public override int GetHashCode() {
   return GetHashCode(LanguagePrimitives.GenericEqualityComparer);}
  /// <summary>
  /// Checks name, the wrapped Xform through comp and index, then the link lists through comp,
  /// stopping at the first mismatch.
  /// </summary>
  public bool Equals(object obj, IEqualityComparer comp) {
   if(this!=null) {
    var other=obj as XformNode;
    if(other!=null) {
     if(string.Equals(this.nameValue, other.nameValue)==true) {
      if(this.selfValue.Equals((object)(other.selfValue), comp)==true) {
       if(this.indexValue==other.indexValue) {
        return this.NextLinks.Equals((object)(other.NextLinks), comp);}
       return false;}
      return false;}
     return false;}
    return false;}
   return (obj == null);}
  /// <summary>
  /// Same checks as the comparer overload. self uses Xform's typed Equals, and the link lists use
  /// F# generic equality in its ER form.
  /// </summary>
  public bool Equals(XformNode obj) {
   bool result;if(this!=null) {if(obj!=null) {if(string.Equals(this.nameValue, obj.nameValue)==true) {if(this.selfValue.Equals(obj.selfValue))
       {result=(this.indexValue==obj.indexValue) && (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<XformNodeLink>>(this.NextLinks, obj.NextLinks));}
      else {
       result=false;}}
     else {
      result=false;}}
    else {
     result=false;}}
   else {
    result=(obj == null);}
   return result;}
  public override bool Equals(object obj) {
   var other = obj as XformNode;
   if(other!=null) {
    return Equals(other); }
   else {
    return false; }}}
 /// <summary>
 /// A directed, weighted edge to the node next, carrying an offset, a weight, an opacity and two
 /// ints named state and discard. Ordering goes offset, target node and weight, and then
 /// CompareLinksFromOpacity takes over. Equality checks all six fields.
 /// </summary>
 [Serializable]
 [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
 public sealed class XformNodeLink : IEquatable<XformNodeLink>, IStructuralEquatable, IComparable<XformNodeLink>, IComparable, IStructuralComparable {
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal int offsetValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal XformNode nextValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal float weightValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal float opacityValue;
  /// <summary>
  /// Plain ints, compared after opacity in equality and hashed as raw values. Nothing here
  /// restricts their range.
  /// </summary>
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal int stateValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal int discardValue;
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
  public int offset
  {
   get
   {return offsetValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
  public XformNode next
  {
   get
   {return nextValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
  public float weight
  {
   get
   {return weightValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
  public float opacity
  {
   get
   {return opacityValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
  public int state
  {
   get
   {return stateValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
  public int discard
  {
   get
   {return discardValue;
   }
  }
  /// <summary>
  /// next must be non-null, because comparison, equality and hashing call methods on it.
  /// </summary>
  public XformNodeLink(int offset, XformNode next, float weight, float opacity, int state, int discard) {
   offsetValue=offset;
   nextValue=next;
   weightValue=weight;
   opacityValue=opacity;
   stateValue=state;
   discardValue=discard;
  }
  /// <summary>
  /// Offset is compared as a plain int, then the target node structurally, then the weight with the
  /// NaN-aware float test. A negative weight result returns at once. A zero or positive result is
  /// handed, with both links, to CompareLinksFromOpacity.
  /// </summary>
  public int CompareTo(XformNodeLink obj) {
   if(this!=null) {
    if(obj!=null) {
     IComparer comparer=LanguagePrimitives.GenericComparer;
     int offset=this.offsetValue;
     int otherOffset=obj.offsetValue;
     int num;
     if(offset<otherOffset) {
      num=-1;}
     else {
      num=(offset>otherOffset)?1:0;}
     if(num<0) {
      return num;}
     if(num>0) {
      return num;}
     comparer=LanguagePrimitives.GenericComparer;
     int num2=this.nextValue.CompareTo((object)(obj.nextValue), comparer);
     if(num2<0) {
      return num2;}
     if(num2>0) {
      return num2;}
     comparer=LanguagePrimitives.GenericComparer;
     float weight=this.weightValue;
     float otherWeight=obj.weightValue;
     int num3;
     if(weight<otherWeight) {
      num3=-1;}
     else if(weight>otherWeight) {
      num3=1;}
     else if(weight==otherWeight) {
      num3=0;}
     else {
      num3=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comparer, weight, otherWeight);}
     if(num3<0) {
      return num3;}
     return FlameData.CompareLinksFromOpacity(this,obj,num3,(null));}
    return 1;}
   if(obj!=null) {
    return -1;}
   return 0;
  }
  public int CompareTo(object obj){
   return CompareTo((XformNodeLink)obj); }
  /// <summary>
  /// Same steps as the typed overload, with comp passed into the node comparison, the NaN fallback
  /// and CompareLinksFromOpacityWithComparer.
  /// </summary>
  public int CompareTo(object obj, IComparer comp) {
   var other=(XformNodeLink)obj;
   if(this!=null) {
    if((XformNodeLink)obj!=null) {
     int offset=this.offsetValue;
     int otherOffset=other.offsetValue;
     int num;
     if(offset<otherOffset) {
      num=-1;}
     else {
      num=(offset>otherOffset)?1:0;}
     if(num<0) {
      return num;}
     if(num>0) {
      return num;}
     int num2=this.nextValue.CompareTo((object)(other.nextValue), comp);
     if(num2<0) {
      return num2;}
     if(num2>0) {
      return num2;}
     float weight=this.weightValue;
     float otherWeight=other.weightValue;
     int num3;
     if(weight<otherWeight) {
      num3=-1;}
     else if(weight>otherWeight) {
      num3=1;}
     else if(weight==otherWeight) {
      num3=0;}
     else {
      num3=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, weight, otherWeight);}
     if(num3<0) {
      return num3;}
     return FlameData.CompareLinksFromOpacityWithComparer(comp,this,other,num3,(null));}
    return 1;}
   if((XformNodeLink)obj!=null) {
    return -1;}
   return 0;
  }
  /// <summary>
  /// discard and state enter as raw ints, then opacity and weight through comp, then the target
  /// node's full structural hash, and offset last.
  /// </summary>
  public int GetHashCode(IEqualityComparer comp) {
   int result;
   if(this!=null) {int num;num=0;
    num=-1640531527+(((discardValue)+((num<<6)+((num>>2)))));
    num=-1640531527+(((stateValue)+((num<<6)+((num>>2)))));
    num=-1640531527+(((LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, opacityValue))+((num<<6)+((num>>2)))));
    num=-1640531527+(((LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, weightValue))+((num<<6)+((num>>2)))));
    num=-1640531527+(((nextValue.GetHashCode(comp))+((num<<6)+((num>>2)))));
    num=-1640531527+(((offsetValue)+((num<<6)+((num>>2)))));
    result=num;}
   else {
    result=0;}
   return result;}
  public override int GetHashCode() {
   return GetHashCode(LanguagePrimitives.GenericEqualityComparer);}
  /// <summary>
  /// Checks offset, the target node through comp, weight, opacity, state and discard in that order.
  /// The floats use ==, so a NaN weight or opacity never matches.
  /// </summary>
  public bool Equals(object obj, IEqualityComparer comp) {
   if(this!=null) {
    var other=obj as XformNodeLink;
    if(other!=null) {
     if(this.offsetValue==other.offsetValue) {
      if(this.nextValue.Equals((object)(other.nextValue), comp)==true) {
       if(this.weightValue==other.weightValue) {
        if(this.opacityValue==other.opacityValue) {
         if(this.stateValue==other.stateValue) {
          return this.discardValue == (other.discardValue);}
         return false;}
        return false;}
       return false;}
      return false;}
     return false;}
    return false;}
   return (obj == null);}
  /// <summary>
  /// Weight and opacity accept two NaN values as equal, while offset, state and discard must match
  /// exactly.
  /// </summary>
  public bool Equals(XformNodeLink obj) {
   if(this!=null) {
    if(obj!=null) {
     if(this.offsetValue==obj.offsetValue) {
      if(this.nextValue.Equals(obj.nextValue)) {
       float weight=this.weightValue;
       float otherWeight=obj.weightValue;
       bool sameWeight=(weight!=weight && otherWeight!=otherWeight) || weight==otherWeight;
       if(sameWeight) {
        float opacity=this.opacityValue;
        float otherOpacity=obj.opacityValue;
        bool sameOpacity=(opacity!=opacity && otherOpacity!=otherOpacity) || opacity==otherOpacity;
        if(sameOpacity) {
         if(this.stateValue==obj.stateValue) {
          return this.discardValue == (obj.discardValue);}
         return false;}
        return false;}
       return false;}
      return false;}
     return false;}
    return false;}
   return (obj == null);}
  public override bool Equals(object obj) {
   var other = obj as XformNodeLink;
   if(other!=null) {
    return Equals(other); }
   else {
    return false; }}}
 /// <summary>
 /// Wraps a list of four-float tuples. Ordering, equality and hashing all defer to the F# list,
 /// which compares tuples item by item and lists element by element. An empty palette sorts before
 /// any non-empty one.
 /// </summary>
 [Serializable]
 [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
 public sealed class Palette : IEquatable<Palette>, IStructuralEquatable, IComparable<Palette>, IComparable, IStructuralComparable {
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal FSharpList<Tuple<float,float,float,float>> dataValue;
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
  public FSharpList<Tuple<float,float,float,float>> data
  {
   get{return dataValue;}
  }
  public Palette(FSharpList<Tuple<float,float,float,float>> data) {
   dataValue=data;
  }
  /// <summary>
  /// Compares the whole list with the generic comparer. For example, [(0,0,0,1)] sorts before
  /// [(0,0,0,2)] because the first tuples differ only in their fourth item.
  /// </summary>
  public int CompareTo(Palette obj) {
   int result;
   if(this!=null) {
    if(obj!=null) {
     IComparer comparer;
     comparer=LanguagePrimitives.GenericComparer;
     FSharpList<Tuple<float,float,float,float>> item;
     FSharpList<Tuple<float,float,float,float>> item2;
     item=this.dataValue;item2=obj.dataValue;
     result=item.CompareTo(item2, comparer);}
    else {
     result=1;}}
   else {
    if(obj!=null) {
     result=-1;}
    else {
     result=0;}}
   return result;
  }
  public int CompareTo(object obj){
   return CompareTo((Palette)obj); }
  /// <summary>
  /// Same as the typed overload, but the supplied comparer is used for the list.
  /// </summary>
  public int CompareTo(object obj, IComparer comp) {
   var other=(Palette)obj;
   int result;
   if(this!=null) {
    if((Palette)obj!=null) {
     FSharpList<Tuple<float,float,float,float>> item;
     FSharpList<Tuple<float,float,float,float>> item2;
     item=this.dataValue;item2=other.dataValue;
     result=item.CompareTo(item2, comp);}
    else {
     result=1;}}
   else {
    if((Palette)obj!=null)
    {
     result=-1;}
    else {
     result=0;}}
   return result;
  }
  /// <summary>
  /// With only one field, the result is the constant plus the list's structural hash.
  /// </summary>
  public int GetHashCode(IEqualityComparer comp) {
   int result;
   if(this!=null) {int num;num=0;
    num=-1640531527+(((dataValue.GetHashCode(comp))+((num<<6)+((num>>2)))));
    result=num;}
   else {
    result=0;}
   return result;}
  public override int GetHashCode() {
   return GetHashCode(LanguagePrimitives.GenericEqualityComparer);}
  /// <summary>
  /// Delegates to the list's structural equality with comp. Any other type, or null, gives false.
  /// </summary>
  public bool Equals(object obj, IEqualityComparer comp) {
   bool result;
   if(this!=null) {
    var other=obj as Palette;
    if(other!=null) {
     FSharpList<Tuple<float,float,float,float>> item;
     FSharpList<Tuple<float,float,float,float>> item2;
     item=this.dataValue;item2=other.dataValue;
     result=item.Equals((object)(item2), comp);}
    else {
     result=false;}}
   else {
    result=(obj == null);}
   return result;}
  public bool Equals(Palette obj) {
   bool result;if(this!=null) {if(obj!=null)
    {result=LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<Tuple<float,float,float,float>>>(this.dataValue, obj.dataValue);}
    else
    {
     result=false;}}
   else {
    result=(obj == null);}
   return result;}
  public override bool Equals(object obj) {
   var other = obj as Palette;
   if(other!=null) {
    return Equals(other); }
   else {
    return false; }}}
 /// <summary>
 /// Pairs an Affine giving the minimum coverage with an aspect ratio. Ordering and equality use
 /// coverage first and aspect second, and hashing folds aspect first and coverage last.
 /// </summary>
 [Serializable]
 [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
 public sealed class Viewport : IEquatable<Viewport>, IStructuralEquatable, IComparable<Viewport>, IComparable, IStructuralComparable {
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal Affine minimumCoverageValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal float aspectRatioValue;
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
  public Affine minimumCoverage
  {
   get
   {return minimumCoverageValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
  public float aspectRatio
  {
   get
   {return aspectRatioValue;
   }
  }
  public Viewport(Affine minimumCoverage, float aspectRatio) {
   minimumCoverageValue=minimumCoverage;
   aspectRatioValue=aspectRatio;
  }
  /// <summary>
  /// The coverage Affine decides first. On a tie the aspect result is returned directly: equal
  /// coverage with aspects 1.5 and 1.0 gives 1. The generic comparer is asked only when a NaN makes
  /// &lt;, &gt; and == all fail.
  /// </summary>
  public int CompareTo(Viewport obj) {
   if(this!=null) {
    if(obj!=null) {
     IComparer comparer=LanguagePrimitives.GenericComparer;
     int num=this.minimumCoverageValue.CompareTo((object)(obj.minimumCoverageValue), comparer);
     if(num<0) {
      return num;}
     if(num>0) {
      return num;}
     comparer=LanguagePrimitives.GenericComparer;
     float aspect=this.aspectRatioValue;
     float otherAspect=obj.aspectRatioValue;
     if(aspect<otherAspect) {
      return -1;}
     if(aspect>otherAspect) {
      return 1;}
     if(aspect==otherAspect) {
      return 0;}
     return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comparer, aspect, otherAspect);}
    return 1;}
   if(obj!=null) {
    return -1;}
   return 0;
  }
  public int CompareTo(object obj){
   return CompareTo((Viewport)obj); }
  public int CompareTo(object obj, IComparer comp) {
   var other=(Viewport)obj;
   if(this!=null) {
    if((Viewport)obj!=null) {
     int num=this.minimumCoverageValue.CompareTo((object)(other.minimumCoverageValue), comp);
     if(num<0) {
      return num;}
     if(num>0) {
      return num;}
     float aspect=this.aspectRatioValue;
     float otherAspect=other.aspectRatioValue;
     if(aspect<otherAspect) {
      return -1;}
     if(aspect>otherAspect) {
      return 1;}
     if(aspect==otherAspect) {
      return 0;}
     return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, aspect, otherAspect);}
    return 1;}
   if((Viewport)obj!=null) {
    return -1;}
   return 0;
  }
  /// <summary>
  /// Folds the aspect ratio through comp, then the coverage Affine's structural hash.
  /// </summary>
  public int GetHashCode(IEqualityComparer comp) {
   int result;
   if(this!=null) {int num;num=0;
    num=-1640531527+(((LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, aspectRatioValue))+((num<<6)+((num>>2)))));
    num=-1640531527+(((minimumCoverageValue.GetHashCode(comp))+((num<<6)+((num>>2)))));
    result=num;}
   else {
    result=0;}
   return result;}
  public override int GetHashCode() {
   return GetHashCode(LanguagePrimitives.GenericEqualityComparer);}
  public bool Equals(object obj, IEqualityComparer comp) {
   bool result;
   if(this!=null) {
    var other=obj as Viewport;
    if(other!=null) {
     Affine item;
     Affine item2;
     item=this.minimumCoverageValue;item2=other.minimumCoverageValue;
     if(item.Equals((object)(item2), comp)==true) {
      result=(this.aspectRatioValue==other.aspectRatioValue);}
     else {
      result=false;}}
    else {
     result=false;}}
   else {
    result=(obj == null);}
   return result;}
  /// <summary>
  /// Two NaN aspect ratios count as equal here, while Equals(object, comp) uses == and rejects
  /// them.
  /// </summary>
  public bool Equals(Viewport obj) {
   if(this!=null) {
    if(obj!=null) {
     if(this.minimumCoverageValue.Equals(obj.minimumCoverageValue)) {
      float aspect=this.aspectRatioValue;
      float otherAspect=obj.aspectRatioValue;
      if(aspect!=aspect && otherAspect!=otherAspect) {
       return true;}
      return aspect==otherAspect;}
     return false;}
    return false;}
   return (obj == null);}
  public override bool Equals(object obj) {
   var other = obj as Viewport;
   if(other!=null) {
    return Equals(other); }
   else {
    return false; }}}
 /// <summary>
 /// Three floats: brightness, gamma and vibrancy. Ordering is left to CompareGamuts and
 /// CompareGamutsWithComparer. Equality compares the three in declaration order, and hashing folds
 /// them in reverse.
 /// </summary>
 [Serializable]
 [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
 public sealed class Gamut : IEquatable<Gamut>, IStructuralEquatable, IComparable<Gamut>, IComparable, IStructuralComparable {
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal float brightnessValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal float gammaValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal float vibrancyValue;
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
  public float Brightness
  {
   get
   {return brightnessValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
  public float Gamma
  {
   get
   {return gammaValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
  public float Vibrancy
  {
   get
   {return vibrancyValue;
   }
  }
  public Gamut(float brightness, float gamma, float vibrancy) {
   brightnessValue=brightness;
   gammaValue=gamma;
   vibrancyValue=vibrancy;
  }
  /// <summary>
  /// Any Gamut compared with null gives 1; otherwise CompareGamuts supplies the result.
  /// </summary>
  public int CompareTo(Gamut obj) {
   int result;
   if(this!=null) {
    if(obj!=null) {
     int num=FlameData.CompareGamuts(this,obj,(null));
     result=num;}
    else {
     result=1;}}
   else {
    if(obj!=null) {
     result=-1;}
    else {
     result=0;}}
   return result;
  }
  public int CompareTo(object obj){
   return CompareTo((Gamut)obj); }
  public int CompareTo(object obj, IComparer comp) {
   var other=(Gamut)obj;
   int result;
   if(this!=null) {
    if((Gamut)obj!=null) {
     int num=FlameData.CompareGamutsWithComparer(comp,this,other,(null));
     result=num;}
    else {
     result=1;}}
   else {
    if((Gamut)obj!=null)
    {
     result=-1;}
    else {
     result=0;}}
   return result;
  }
  /// <summary>
  /// Folds vibrancy, gamma and brightness through comp, with brightness going in last.
  /// </summary>
  public int GetHashCode(IEqualityComparer comp) {
   int result;
   if(this!=null) {int num;num=0;
    num=-1640531527+(((LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, vibrancyValue))+((num<<6)+((num>>2)))));
    num=-1640531527+(((LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, gammaValue))+((num<<6)+((num>>2)))));
    num=-1640531527+(((LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, brightnessValue))+((num<<6)+((num>>2)))));
    result=num;}
   else {
    result=0;}
   return result;}
  public override int GetHashCode() {
   return GetHashCode(LanguagePrimitives.GenericEqualityComparer);}
  /// <summary>
  /// Uses == on all three floats, so a NaN in any of them makes the values unequal even to an
  /// identical copy.
  /// </summary>
  public bool Equals(object obj, IEqualityComparer comp) {
   bool result;
   if(this!=null) {
    var other=obj as Gamut;
    if(other!=null) {
     if(this.brightnessValue==other.brightnessValue) {
      if(this.gammaValue==other.gammaValue) {
       result=(this.vibrancyValue==other.vibrancyValue);}
      else {
       result=false;}}
     else {
      result=false;}}
    else {
     result=false;}}
   else {
    result=(obj == null);}
   return result;}
  /// <summary>
  /// Each float accepts two NaN values as equal, so a copy of a Gamut whose gamma is NaN still
  /// equals the original under this overload.
  /// </summary>
  public bool Equals(Gamut obj) {
   if(this!=null) {
    if(obj!=null) {
     float brightness=this.brightnessValue;
     float otherBrightness=obj.brightnessValue;
     bool sameBrightness=(brightness!=brightness && otherBrightness!=otherBrightness) || brightness==otherBrightness;
     if(sameBrightness) {
      float gamma=this.gammaValue;
      float otherGamma=obj.gammaValue;
      bool sameGamma=(gamma!=gamma && otherGamma!=otherGamma) || gamma==otherGamma;
      if(sameGamma) {
       float vibrancy=this.vibrancyValue;
       float otherVibrancy=obj.vibrancyValue;
       if(vibrancy!=vibrancy && otherVibrancy!=otherVibrancy) {
        return true;}
       return vibrancy==otherVibrancy;}
      return false;}
     return false;}
    return false;}
   return (obj == null);}
  public override bool Equals(object obj) {
   var other = obj as Gamut;
   if(other!=null) {
    return Equals(other); }
   else {
    return false; }}}
 /// <summary>
 /// Groups output size, Viewport, Gamut, two string-keyed dictionaries of nodes and transforms, the
 /// list of VariationDefs, the list of XformNodes and the Palette. It provides equality and hashing
 /// but no ordering. The dictionaries take part through F# generic equality and hashing, and
 /// because Dictionary does not override Equals or GetHashCode, they match only when they are the
 /// same instance, not when their contents agree.
 /// </summary>
 [Serializable]
 [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
 public  sealed class FlameParameter : IEquatable<FlameParameter>, IStructuralEquatable {
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal int sizeValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal Viewport viewportValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal Gamut gamutValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal Dictionary<string,XformNode> xformNodeRepoValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal Dictionary<string,Xform> xformRepoValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal FSharpList<VariationDef> varRepoValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal FSharpList<XformNode> xformsValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal Palette paletteValue;
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
  public int size
  {
   get
   {return sizeValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
  public Viewport viewport
  {
   get
   {return viewportValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
  public Gamut gamut
  {
   get
   {return gamutValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
  public Dictionary<string,XformNode> xformNodeRepo
  {
   get
   {return xformNodeRepoValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
  public Dictionary<string,Xform> xformRepo
  {
   get
   {return xformRepoValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
  public FSharpList<VariationDef> varRepo
  {
   get
   {return varRepoValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
  public FSharpList<XformNode> xforms
  {
   get
   {return xformsValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
  public Palette palette
  {
   get
   {return paletteValue;
   }
  }
  /// <summary>
  /// Viewport, gamut, varRepo, xforms and palette must be non-null, because equality and hashing
  /// call methods on them. The dictionaries are held by reference, so later changes to their
  /// contents show through this parameter.
  /// </summary>
  public FlameParameter(int size, Viewport viewport, Gamut gamut, Dictionary<string,XformNode> xformNodeRepo, Dictionary<string,Xform> xformRepo, FSharpList<VariationDef> varRepo, FSharpList<XformNode> xforms, Palette palette) {
   sizeValue=size;
   viewportValue=viewport;
   gamutValue=gamut;
   xformNodeRepoValue=xformNodeRepo;
   xformRepoValue=xformRepo;
   varRepoValue=varRepo;
   xformsValue=xforms;
   paletteValue=palette;
  }
  /// <summary>
  /// Folds eight fields from palette back to size, with size entering as its raw int. The
  /// dictionary hashes come from their default identity hash.
  /// </summary>
  public int GetHashCode(IEqualityComparer comp) {
   int result;
   if(this!=null) {int num;num=0;
    num=-1640531527+(((paletteValue.GetHashCode(comp))+((num<<6)+((num>>2)))));
    num=-1640531527+(((xformsValue.GetHashCode(comp))+((num<<6)+((num>>2)))));
    num=-1640531527+(((varRepoValue.GetHashCode(comp))+((num<<6)+((num>>2)))));
    num=-1640531527+(((LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Dictionary<string,Xform>>(comp, xformRepoValue))+((num<<6)+((num>>2)))));
    num=-1640531527+(((LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Dictionary<string,XformNode>>(comp, xformNodeRepoValue))+((num<<6)+((num>>2)))));
    num=-1640531527+(((gamutValue.GetHashCode(comp))+((num<<6)+((num>>2)))));
    num=-1640531527+(((viewportValue.GetHashCode(comp))+((num<<6)+((num>>2)))));
    num=-1640531527+(((sizeValue)+((num<<6)+((num>>2)))));
    result=num;}
   else {
    result=0;}
   return result;}
  public override int GetHashCode() {
   return GetHashCode(LanguagePrimitives.GenericEqualityComparer);}
  public bool Equals(object obj, IEqualityComparer comp) {
   if(this!=null) {
    var other=obj as FlameParameter;
    if(other!=null) {
     if(this.sizeValue==other.sizeValue) {
      if(this.viewportValue.Equals((object)(other.viewportValue), comp)==true) {
       if(this.gamutValue.Equals((object)(other.gamutValue), comp)==true) {
        // These two tests pass only when both parameters hold the same dictionary instances. Two
        // separate dictionaries with equal keys and values still make the parameters unequal.
        if(LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Dictionary<string,XformNode>>(comp, this.xformNodeRepoValue, other.xformNodeRepoValue)) {
         if(LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Dictionary<string,Xform>>(comp, this.xformRepoValue, other.xformRepoValue)) {
          if(this.varRepoValue.Equals((object)(other.varRepoValue), comp)==true) {
           if(this.xformsValue.Equals((object)(other.xformsValue), comp)==true) {
            return this.paletteValue.Equals((object)(other.paletteValue), comp);}
           return false;}
          return false;}
         return false;}
        return false;}
       return false;}
      return false;}
     return false;}
    return false;}
   return (obj == null);}
  /// <summary>
  /// Nested records use their typed Equals, so NaN floats inside Viewport or Gamut match each other
  /// here but not under Equals(object, comp).
  /// </summary>
  public bool Equals(FlameParameter obj) {
   if(this!=null) {
    if(obj!=null) {
     if(this.sizeValue==obj.sizeValue) {
      if(this.viewportValue.Equals(obj.viewportValue)) {
       if(this.gamutValue.Equals(obj.gamutValue)) {
        if(LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Dictionary<string,XformNode>>(this.xformNodeRepoValue, obj.xformNodeRepoValue)) {
         if(LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Dictionary<string,Xform>>(this.xformRepoValue, obj.xformRepoValue)) {
          if(LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<VariationDef>>(this.varRepoValue, obj.varRepoValue)) {
           if(LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<XformNode>>(this.xformsValue, obj.xformsValue)) {
            return this.paletteValue.Equals(obj.paletteValue);}
           return false;}
          return false;}
         return false;}
        return false;}
       return false;}
      return false;}
     return false;}
    return false;}
   return (obj == null);}
  public override bool Equals(object obj) {
   var other = obj as FlameParameter;
   if(other!=null) {
    return Equals(other); }
   else {
    return false; }}}
 /// <summary>
 /// Four (node, float) pairs named past, start, stop and future. Ordering compares each pair's node
 /// first and its float only when the nodes tie, pair by pair in that order. Equality checks the
 /// pairs in the same order, and hashing folds future first and past last.
 /// </summary>
 [Serializable]
 [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
 public sealed class XformSpan : IEquatable<XformSpan>, IStructuralEquatable, IComparable<XformSpan>, IComparable, IStructuralComparable {
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal Tuple<XformNode,float> pastValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal Tuple<XformNode,float> startValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal Tuple<XformNode,float> stopValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal Tuple<XformNode,float> futureValue;
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
  public Tuple<XformNode,float> past
  {
   get
   {return pastValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
  public Tuple<XformNode,float> start
  {
   get
   {return startValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
  public Tuple<XformNode,float> stop
  {
   get
   {return stopValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
  public Tuple<XformNode,float> future
  {
   get
   {return futureValue;
   }
  }
  /// <summary>
  /// The four tuples, and the nodes inside them, must be non-null, because comparison, equality and
  /// hashing read Item1 and call methods on it.
  /// </summary>
  public XformSpan(Tuple<XformNode,float> past, Tuple<XformNode,float> start, Tuple<XformNode,float> stop, Tuple<XformNode,float> future) {
   pastValue=past;
   startValue=start;
   stopValue=stop;
   futureValue=future;
  }
  /// <summary>
  /// Within each pair the node decides unless it ties, and then the float decides. For example,
  /// with equal past pairs and equal start nodes, start floats 0.25 and 0.75 give -1, and the stop
  /// and future pairs are never read. Each float falls back to the generic comparer only for NaN.
  /// </summary>
  public int CompareTo(XformSpan obj) {
   if(this!=null) {
    if(obj!=null) {
     IComparer comparer=LanguagePrimitives.GenericComparer;
     Tuple<XformNode,float> mine=this.pastValue;
     Tuple<XformNode,float> theirs=obj.pastValue;
     int num=mine.Item1.CompareTo((object)(theirs.Item1), comparer);
     if(num==0) {
      if(mine.Item2<theirs.Item2) {
       num=-1;}
      else if(mine.Item2>theirs.Item2) {
       num=1;}
      else if(mine.Item2==theirs.Item2) {
       num=0;}
      else {
       num=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comparer, mine.Item2, theirs.Item2);}}
     if(num<0) {
      return num;}
     if(num>0) {
      return num;}
     comparer=LanguagePrimitives.GenericComparer;
     mine=this.startValue;
     theirs=obj.startValue;
     int num2=mine.Item1.CompareTo((object)(theirs.Item1), comparer);
     if(num2==0) {
      if(mine.Item2<theirs.Item2) {
       num2=-1;}
      else if(mine.Item2>theirs.Item2) {
       num2=1;}
      else if(mine.Item2==theirs.Item2) {
       num2=0;}
      else {
       num2=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comparer, mine.Item2, theirs.Item2);}}
     if(num2<0) {
      return num2;}
     if(num2>0) {
      return num2;}
     comparer=LanguagePrimitives.GenericComparer;
     mine=this.stopValue;
     theirs=obj.stopValue;
     int num3=mine.Item1.CompareTo((object)(theirs.Item1), comparer);
     if(num3==0) {
      if(mine.Item2<theirs.Item2) {
       num3=-1;}
      else if(mine.Item2>theirs.Item2) {
       num3=1;}
      else if(mine.Item2==theirs.Item2) {
       num3=0;}
      else {
       num3=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comparer, mine.Item2, theirs.Item2);}}
     if(num3<0) {
      return num3;}
     if(num3>0) {
      return num3;}
     comparer=LanguagePrimitives.GenericComparer;
     mine=this.futureValue;
     theirs=obj.futureValue;
     int num4=mine.Item1.CompareTo((object)(theirs.Item1), comparer);
     // For the last pair, a non-zero node result returns at once. Otherwise the float result is
     // returned directly, since no later field remains.
     if(num4!=0) {
      return num4;}
     if(mine.Item2<theirs.Item2) {
      return -1;}
     if(mine.Item2>theirs.Item2) {
      return 1;}
     if(mine.Item2==theirs.Item2) {
      return 0;}
     return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comparer, mine.Item2, theirs.Item2);}
    return 1;}
   if(obj!=null) {
    return -1;}
   return 0;
  }
  public int CompareTo(object obj){
   return CompareTo((XformSpan)obj); }
  /// <summary>
  /// Same pair-by-pair steps as the typed overload, with comp passed into each node comparison and
  /// each NaN fallback.
  /// </summary>
  public int CompareTo(object obj, IComparer comp) {
   var other=(XformSpan)obj;
   if(this!=null) {
    if((XformSpan)obj!=null) {
     Tuple<XformNode,float> mine=this.pastValue;
     Tuple<XformNode,float> theirs=other.pastValue;
     int num=mine.Item1.CompareTo((object)(theirs.Item1), comp);
     if(num==0) {
      if(mine.Item2<theirs.Item2) {
       num=-1;}
      else if(mine.Item2>theirs.Item2) {
       num=1;}
      else if(mine.Item2==theirs.Item2) {
       num=0;}
      else {
       num=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, mine.Item2, theirs.Item2);}}
     if(num<0) {
      return num;}
     if(num>0) {
      return num;}
     mine=this.startValue;
     theirs=other.startValue;
     int num2=mine.Item1.CompareTo((object)(theirs.Item1), comp);
     if(num2==0) {
      if(mine.Item2<theirs.Item2) {
       num2=-1;}
      else if(mine.Item2>theirs.Item2) {
       num2=1;}
      else if(mine.Item2==theirs.Item2) {
       num2=0;}
      else {
       num2=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, mine.Item2, theirs.Item2);}}
     if(num2<0) {
      return num2;}
     if(num2>0) {
      return num2;}
     mine=this.stopValue;
     theirs=other.stopValue;
     int num3=mine.Item1.CompareTo((object)(theirs.Item1), comp);
     if(num3==0) {
      if(mine.Item2<theirs.Item2) {
       num3=-1;}
      else if(mine.Item2>theirs.Item2) {
       num3=1;}
      else if(mine.Item2==theirs.Item2) {
       num3=0;}
      else {
       num3=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, mine.Item2, theirs.Item2);}}
     if(num3<0) {
      return num3;}
     if(num3>0) {
      return num3;}
     mine=this.futureValue;
     theirs=other.futureValue;
     int num4=mine.Item1.CompareTo((object)(theirs.Item1), comp);
     if(num4!=0) {
      return num4;}
     if(mine.Item2<theirs.Item2) {
      return -1;}
     if(mine.Item2>theirs.Item2) {
      return 1;}
     if(mine.Item2==theirs.Item2) {
      return 0;}
     return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, mine.Item2, theirs.Item2);}
    return 1;}
   if((XformSpan)obj!=null) {
    return -1;}
   return 0;
  }
  /// <summary>
  /// Each pair is first reduced to (h &lt;&lt; 5) + h, which is 33 times the node hash h, XORed
  /// with the float's hash, and that value then enters the usual fold. For a node hash of 2 the
  /// left side is 64 + 2 = 66 before the XOR. Overflow wraps in the default unchecked context.
  /// </summary>
  public int GetHashCode(IEqualityComparer comp) {
   if(this!=null) {
    int num=0;
    int nodeHash=futureValue.Item1.GetHashCode(comp);
    num=-1640531527+((((nodeHash<<5)+nodeHash)^LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, futureValue.Item2))+((num<<6)+((num>>2))));
    nodeHash=stopValue.Item1.GetHashCode(comp);
    num=-1640531527+((((nodeHash<<5)+nodeHash)^LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, stopValue.Item2))+((num<<6)+((num>>2))));
    nodeHash=startValue.Item1.GetHashCode(comp);
    num=-1640531527+((((nodeHash<<5)+nodeHash)^LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, startValue.Item2))+((num<<6)+((num>>2))));
    nodeHash=pastValue.Item1.GetHashCode(comp);
    num=-1640531527+((((nodeHash<<5)+nodeHash)^LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, pastValue.Item2))+((num<<6)+((num>>2))));
    return num;}
   return 0;}
  public override int GetHashCode() {
   return GetHashCode(LanguagePrimitives.GenericEqualityComparer);}
  /// <summary>
  /// Each pair matches only if its nodes are equal through comp and its floats are equal by ==, so
  /// a NaN float never matches here.
  /// </summary>
  public bool Equals(object obj, IEqualityComparer comp) {
   if(this!=null) {
    var other=obj as XformSpan;
    if(other!=null) {
     bool samePast=this.pastValue.Item1.Equals((object)(other.pastValue.Item1), comp) && this.pastValue.Item2==other.pastValue.Item2;
     if(samePast) {
      bool sameStart=this.startValue.Item1.Equals((object)(other.startValue.Item1), comp) && this.startValue.Item2==other.startValue.Item2;
      if(sameStart) {
       bool sameStop=this.stopValue.Item1.Equals((object)(other.stopValue.Item1), comp) && this.stopValue.Item2==other.stopValue.Item2;
       if(sameStop) {
        if(this.futureValue.Item1.Equals((object)(other.futureValue.Item1), comp)) {
         return this.futureValue.Item2==other.futureValue.Item2;}
        return false;}
       return false;}
      return false;}
     return false;}
    return false;}
   return (obj == null);}
  /// <summary>
  /// Each whole tuple goes through F# generic equality in its ER form, pair by pair, stopping at
  /// the first mismatch.
  /// </summary>
  public bool Equals(XformSpan obj) {
   if(this!=null) {
    if(obj!=null) {
     if(LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Tuple<XformNode,float>>(this.pastValue, obj.pastValue)) {
      if(LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Tuple<XformNode,float>>(this.startValue, obj.startValue)) {
       if(LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Tuple<XformNode,float>>(this.stopValue, obj.stopValue)) {
        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Tuple<XformNode,float>>(this.futureValue, obj.futureValue);}
       return false;}
      return false;}
     return false;}
    return false;}
   return (obj == null);}
  public override bool Equals(object obj) {
   var other = obj as XformSpan;
   if(other!=null) {
    return Equals(other); }
   else {
    return false; }}}
 /// <summary>
 /// One animation segment: a start and end time, the FlameParameter in force and the XformSpans for
 /// the segment. Inside FlameData the simple name TimeSpan means this type rather than
 /// System.TimeSpan, because C# finds nested types before imported namespaces. Outside FlameData,
 /// with System imported, it has to be written FlameData.TimeSpan. It has equality and hashing but
 /// no ordering.
 /// </summary>
 [Serializable]
 [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
 public sealed class TimeSpan : IEquatable<TimeSpan>, IStructuralEquatable {
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal float startTimeValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal float endTimeValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal FlameParameter parameterRangeValue;
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal FSharpList<XformSpan> xformSpansValue;
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
  public float startTime
  {
   get
   {return startTimeValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
  public float endTime
  {
   get
   {return endTimeValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
  public FlameParameter parameterRange
  {
   get
   {return parameterRangeValue;
   }
  }
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
  public FSharpList<XformSpan> xformSpans
  {
   get{return xformSpansValue;}
  }
  /// <summary>
  /// getMotionSample treats the range as half-open, with the start included and the end excluded.
  /// Adjacent segments must therefore share their boundary, such as [0,2) followed by [2,5), for
  /// every time between them to be covered exactly once.
  /// </summary>
  public TimeSpan(float startTime, float endTime, FlameParameter parameterRange, FSharpList<XformSpan> xformSpans) {
   startTimeValue=startTime;
   endTimeValue=endTime;
   parameterRangeValue=parameterRange;
   xformSpansValue=xformSpans;
  }
  /// <summary>
  /// Folds the span list, the parameter record, then endTime and startTime through comp, with
  /// startTime going in last.
  /// </summary>
  public int GetHashCode(IEqualityComparer comp) {
   int result;
   if(this!=null) {int num;num=0;
    num=-1640531527+(((xformSpansValue.GetHashCode(comp))+((num<<6)+((num>>2)))));
    num=-1640531527+(((parameterRangeValue.GetHashCode(comp))+((num<<6)+((num>>2)))));
    num=-1640531527+(((LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, endTimeValue))+((num<<6)+((num>>2)))));
    num=-1640531527+(((LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, startTimeValue))+((num<<6)+((num>>2)))));
    result=num;}
   else {
    result=0;}
   return result;}
  public override int GetHashCode() {
   return GetHashCode(LanguagePrimitives.GenericEqualityComparer);}
  public bool Equals(object obj, IEqualityComparer comp) {
   if(this!=null) {
    var other=obj as TimeSpan;
    if(other!=null) {
     if(this.startTimeValue==other.startTimeValue) {
      if(this.endTimeValue==other.endTimeValue) {
       if(this.parameterRangeValue.Equals((object)(other.parameterRangeValue), comp)==true) {
        return this.xformSpansValue.Equals((object)(other.xformSpansValue), comp);}
       return false;}
      return false;}
     return false;}
    return false;}
   return (obj == null);}
  /// <summary>
  /// Start and end times accept two NaN values as equal. The parameters use FlameParameter's typed
  /// Equals, and the span lists use F# generic equality.
  /// </summary>
  public bool Equals(TimeSpan obj) {
   if(this!=null) {
    if(obj!=null) {
     float startTime=this.startTimeValue;
     float otherStartTime=obj.startTimeValue;
     bool sameStart=(startTime!=startTime && otherStartTime!=otherStartTime) || startTime==otherStartTime;
     if(sameStart) {
      float endTime=this.endTimeValue;
      float otherEndTime=obj.endTimeValue;
      bool sameEnd=(endTime!=endTime && otherEndTime!=otherEndTime) || endTime==otherEndTime;
      if(sameEnd) {
       if(this.parameterRangeValue.Equals(obj.parameterRangeValue)==true) {
        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<XformSpan>>(this.xformSpansValue, obj.xformSpansValue);}
       return false;}
      return false;}
     return false;}
    return false;}
   return (obj == null);}
  public override bool Equals(object obj) {
   var other = obj as TimeSpan;
   if(other!=null) {
    return Equals(other); }
   else {
    return false; }}}
 /// <summary>
 /// A list of TimeSpan segments. getMotionSample searches them in list order, so the position of a
 /// segment decides which one wins when ranges overlap.
 /// </summary>
 [Serializable]
 [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
 public sealed class Animation : IEquatable<Animation>, IStructuralEquatable {
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  internal FSharpList<TimeSpan> segmentsValue;
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
  public FSharpList<TimeSpan> segments
  {
   get{return segmentsValue;}
  }
  public Animation(FSharpList<TimeSpan> segments) {
   segmentsValue=segments;
  }
  /// <summary>
  /// One field, so the result is the constant plus the segment list's structural hash.
  /// </summary>
  public int GetHashCode(IEqualityComparer comp) {
   int result;
   if(this!=null) {int num;num=0;
    num=-1640531527+(((segmentsValue.GetHashCode(comp))+((num<<6)+((num>>2)))));
    result=num;}
   else {
    result=0;}
   return result;}
  public override int GetHashCode() {
   return GetHashCode(LanguagePrimitives.GenericEqualityComparer);}
  public bool Equals(object obj, IEqualityComparer comp) {
   bool result;
   if(this!=null) {
    var other=obj as Animation;
    if(other!=null) {
     FSharpList<TimeSpan> item;
     FSharpList<TimeSpan> item2;
     item=this.segmentsValue;item2=other.segmentsValue;
     result=item.Equals((object)(item2), comp);}
    else {
     result=false;}}
   else {
    result=(obj == null);}
   return result;}
  public bool Equals(Animation obj) {
   bool result;if(this!=null) {if(obj!=null) {result=LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<TimeSpan>>(this.segmentsValue, obj.segmentsValue);}
    else
    {
     result=false;}}
   else {
    result=(obj == null);}
   return result;}
  public override bool Equals(object obj) {
   var other = obj as Animation;
   if(other!=null) {
    return Equals(other); }
   else {
    return false; }}}
 /// <summary>
 /// F# function object passed to ListModule.Filter by getMotionSample. It holds the sample time and
 /// is invoked once per segment.
 /// </summary>
 [Serializable]
 internal class SegmentTimePredicate : FSharpFunc<TimeSpan,bool> {
  /// <summary>
  /// Set by the constructor. The field is public, so assigning it between calls changes which
  /// segments Invoke accepts.
  /// </summary>
  public float time;
  internal SegmentTimePredicate(float time)
  {
   this.time = time;
  }
  /// <summary>
  /// Returns true when startTime &lt;= time &lt; endTime. With start 1 and end 3: time 1 gives
  /// true, 2.9 gives true, 3 gives false and 0.5 gives false. A NaN in time, start or end makes the
  /// comparison false, so such a segment never matches.
  /// </summary>
  public override bool Invoke(TimeSpan segment) {
   float startTime=segment.startTimeValue;
   if(startTime<=time) {
    return segment.endTimeValue>time;
   }
   return false;}}
}
