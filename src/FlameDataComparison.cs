/*
 * Orders and equates FlameData records one field at a time, in a fixed order of fields, with F#
 * generic comparison semantics: floats are compared with <, > and ==, and they go to the given
 * comparer only when none of these holds, that is when a NaN is involved. Each helper without a
 * comparer argument passes F#'s LanguagePrimitives.GenericComparer to its WithComparer twin. The
 * Affine and XformNodeLink helpers take a num already computed from their first fields, and a
 * positive num ends the comparison at once.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;

public static partial class FlameData {
 // F#'s structural comparison of two floats (NaN through the comparer)
 internal static int CompareFloats(IComparer comp, float left, float right) {
  if(left<right) {
   return -1;}
  if(left>right) {
   return 1;}
  if(left==right) {
   return 0;}
  // Reached only when a NaN is involved, since every ordered comparison with NaN is false and so
  // is ==. How a NaN then ranks is up to comp.
  return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, left, right);}
 // the first of the floats' comparisons that is not 0
 internal static int CompareFloatPairs(IComparer comp, float[] left, float[] right) {
  // The order is lexicographic: the first differing pair decides. For {1,2} against {1,3}, index 0
  // gives 0 and index 1 gives -1; two empty arrays give 0. The loop runs over the length of left,
  // so right must be at least as long.
  for(int index=0; index<left.Length; index++) {
   int result=CompareFloats(comp, left[index], right[index]);
   if(result!=0) {
    return result;}}
  return 0;}
 internal static float[] CoefficientsFromC(FlameData.Affine a) {
  // The order of this array is the order of priority in both comparison and equality: C first, L
  // last.
  return new float[] {a.coefficientCValue, a.coefficientDValue, a.coefficientEValue, a.coefficientFValue, a.coefficientGValue, a.coefficientHValue, a.coefficientIValue, a.coefficientJValue, a.coefficientKValue, a.coefficientLValue};}
 // Affine's comparison from coefficient C on; num is the comparison of A and B, known not to be negative
 internal static int CompareAffinesFromC(FlameData.Affine @this, FlameData.Affine obj, int num, global::Microsoft.FSharp.Core.Unit unitVar) {
  return FlameData.CompareAffinesFromCWithComparer(LanguagePrimitives.GenericComparer, @this, obj, num, unitVar);}
 internal static int CompareAffinesFromCWithComparer(IComparer comp, FlameData.Affine @this, FlameData.Affine obj, int num, global::Microsoft.FSharp.Core.Unit unitVar) {
  // A positive num from A and B decides the result; otherwise coefficients C to L decide, in
  // order.
  if(num>0) {
   return num;}
  return CompareFloatPairs(comp, CoefficientsFromC(@this), CoefficientsFromC(obj));}
 // Affine's equality from coefficient D on (NaN is not equal to NaN)
 internal static bool EqualAffinesFromD(FlameData.Affine @this, FlameData.Affine obj, global::Microsoft.FSharp.Core.Unit unitVar) {
  return @this.coefficientDValue==obj.coefficientDValue
   && @this.coefficientEValue==obj.coefficientEValue
   && @this.coefficientFValue==obj.coefficientFValue
   && @this.coefficientGValue==obj.coefficientGValue
   && @this.coefficientHValue==obj.coefficientHValue
   && @this.coefficientIValue==obj.coefficientIValue
   && @this.coefficientJValue==obj.coefficientJValue
   && @this.coefficientKValue==obj.coefficientKValue
   && @this.coefficientLValue==obj.coefficientLValue;}
 // Affine's equality of every coefficient (NaN equal to NaN)
 internal static bool EqualAffines(FlameData.Affine @this, FlameData.Affine obj, global::Microsoft.FSharp.Core.Unit unitVar) {
  float[] left=CoefficientsFromC(@this);
  float[] right=CoefficientsFromC(obj);
  // Here float.Equals is used instead of ==, so a NaN in the same place on both sides still counts
  // as equal. The arrays above are built even when A or B already differ.
  if(!(@this.coefficientAValue.Equals(obj.coefficientAValue) && @this.coefficientBValue.Equals(obj.coefficientBValue))) {
   return false;}
  for(int index=0; index<left.Length; index++) {
   if(!left[index].Equals(right[index])) {
    return false;}}
  return true;}
 // Xform's comparison after name, offset and coefs
 internal static int CompareXformsFromColor(FlameData.Xform @this, FlameData.Xform obj, global::Microsoft.FSharp.Core.Unit unitVar) {
  return FlameData.CompareXformsFromColorWithComparer(LanguagePrimitives.GenericComparer, @this, obj, unitVar);}
 internal static int CompareXformsFromColorWithComparer(IComparer comp, FlameData.Xform @this, FlameData.Xform obj, global::Microsoft.FSharp.Core.Unit unitVar) {
  // Colour index decides first, then colour speed, both through the NaN-aware CompareFloats.
  int num=CompareFloatPairs(comp, new float[] {@this.colorIndexValue, @this.colorSpeedValue}, new float[] {obj.colorIndexValue, obj.colorSpeedValue});
  if(num!=0) {
   return num;}
  // The variations decide last, with comp passed on to their own comparison.
  return @this.varsValue.CompareTo((object)(obj.varsValue), comp);}
 // XformNodeLink's comparison after offset, next and weight; num is theirs, known not to be negative
 internal static int CompareLinksFromOpacity(FlameData.XformNodeLink @this, FlameData.XformNodeLink obj, int num, global::Microsoft.FSharp.Core.Unit unitVar) {
  return FlameData.CompareLinksFromOpacityWithComparer(LanguagePrimitives.GenericComparer, @this, obj, num, unitVar);}
 internal static int CompareLinksFromOpacityWithComparer(IComparer comp, FlameData.XformNodeLink @this, FlameData.XformNodeLink obj, int num, global::Microsoft.FSharp.Core.Unit unitVar) {
  if(num>0) {
   return num;}
  // Opacity is a float and goes through CompareFloats; state and discard below are compared by
  // their own CompareTo.
  int num2=CompareFloats(comp, @this.opacityValue, obj.opacityValue);
  if(num2!=0) {
   return num2;}
  int num3=@this.stateValue.CompareTo(obj.stateValue);
  if(num3!=0) {
   return num3;}
  return @this.discardValue.CompareTo(obj.discardValue);}
 // the whole Gamut
 internal static int CompareGamuts(FlameData.Gamut @this, FlameData.Gamut obj, global::Microsoft.FSharp.Core.Unit unitVar) {
  return FlameData.CompareGamutsWithComparer(LanguagePrimitives.GenericComparer, @this, obj, unitVar);}
 internal static int CompareGamutsWithComparer(IComparer comp, FlameData.Gamut @this, FlameData.Gamut obj, global::Microsoft.FSharp.Core.Unit unitVar) {
  // Brightness outranks gamma, and gamma outranks vibrancy: two gamuts equal in brightness and
  // gamma are ordered by vibrancy alone.
  return CompareFloatPairs(comp, new float[] {@this.brightnessValue, @this.gammaValue, @this.vibrancyValue}, new float[] {obj.brightnessValue, obj.gammaValue, obj.vibrancyValue});}
}
