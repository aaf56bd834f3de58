using System;
using System.Collections.Generic;
using System.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

public static partial class FlameData {
 internal static int nk(FlameData.Affine @this, FlameData.Affine obj, int num, global::Microsoft.FSharp.Core.Unit unitVar) {
  if(num>0) {
   return num;}
  IComparer comparer;
  float left;
  float right;
  int result;
  comparer=LanguagePrimitives.GenericComparer;
  left=@this.coefficientCValue;
  right=obj.coefficientCValue;
  if(left<right) {
   result=-1;}
  else if(left>right) {
   result=1;}
  else if(left==right) {
   result=0;}
  else {
   result=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comparer, left, right);}
  if(result<0) {
   return result;}
  if(result>0) {
   return result;}
  comparer=LanguagePrimitives.GenericComparer;
  left=@this.coefficientDValue;
  right=obj.coefficientDValue;
  if(left<right) {
   result=-1;}
  else if(left>right) {
   result=1;}
  else if(left==right) {
   result=0;}
  else {
   result=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comparer, left, right);}
  if(result<0) {
   return result;}
  if(result>0) {
   return result;}
  comparer=LanguagePrimitives.GenericComparer;
  left=@this.coefficientEValue;
  right=obj.coefficientEValue;
  if(left<right) {
   result=-1;}
  else if(left>right) {
   result=1;}
  else if(left==right) {
   result=0;}
  else {
   result=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comparer, left, right);}
  if(result<0) {
   return result;}
  if(result>0) {
   return result;}
  comparer=LanguagePrimitives.GenericComparer;
  left=@this.coefficientFValue;
  right=obj.coefficientFValue;
  if(left<right) {
   result=-1;}
  else if(left>right) {
   result=1;}
  else if(left==right) {
   result=0;}
  else {
   result=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comparer, left, right);}
  if(result<0) {
   return result;}
  if(result>0) {
   return result;}
  comparer=LanguagePrimitives.GenericComparer;
  left=@this.coefficientGValue;
  right=obj.coefficientGValue;
  if(left<right) {
   result=-1;}
  else if(left>right) {
   result=1;}
  else if(left==right) {
   result=0;}
  else {
   result=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comparer, left, right);}
  if(result<0) {
   return result;}
  if(result>0) {
   return result;}
  comparer=LanguagePrimitives.GenericComparer;
  left=@this.coefficientHValue;
  right=obj.coefficientHValue;
  if(left<right) {
   result=-1;}
  else if(left>right) {
   result=1;}
  else if(left==right) {
   result=0;}
  else {
   result=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comparer, left, right);}
  if(result<0) {
   return result;}
  if(result>0) {
   return result;}
  comparer=LanguagePrimitives.GenericComparer;
  left=@this.coefficientIValue;
  right=obj.coefficientIValue;
  if(left<right) {
   result=-1;}
  else if(left>right) {
   result=1;}
  else if(left==right) {
   result=0;}
  else {
   result=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comparer, left, right);}
  if(result<0) {
   return result;}
  if(result>0) {
   return result;}
  comparer=LanguagePrimitives.GenericComparer;
  left=@this.coefficientJValue;
  right=obj.coefficientJValue;
  if(left<right) {
   result=-1;}
  else if(left>right) {
   result=1;}
  else if(left==right) {
   result=0;}
  else {
   result=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comparer, left, right);}
  if(result<0) {
   return result;}
  if(result>0) {
   return result;}
  comparer=LanguagePrimitives.GenericComparer;
  left=@this.coefficientKValue;
  right=obj.coefficientKValue;
  if(left<right) {
   result=-1;}
  else if(left>right) {
   result=1;}
  else if(left==right) {
   result=0;}
  else {
   result=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comparer, left, right);}
  if(result<0) {
   return result;}
  if(result>0) {
   return result;}
  comparer=LanguagePrimitives.GenericComparer;
  left=@this.coefficientLValue;
  right=obj.coefficientLValue;
  if(left<right) {
   result=-1;}
  else if(left>right) {
   result=1;}
  else if(left==right) {
   result=0;}
  else {
   result=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comparer, left, right);}
  return result;}
 internal static int no(IComparer comp, FlameData.Affine @this, FlameData.Affine obj, int num, global::Microsoft.FSharp.Core.Unit unitVar) {
  if(num>0) {
   return num;}
  float left;
  float right;
  int result;
  left=@this.coefficientCValue;
  right=obj.coefficientCValue;
  if(left<right) {
   result=-1;}
  else if(left>right) {
   result=1;}
  else if(left==right) {
   result=0;}
  else {
   result=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, left, right);}
  if(result<0) {
   return result;}
  if(result>0) {
   return result;}
  left=@this.coefficientDValue;
  right=obj.coefficientDValue;
  if(left<right) {
   result=-1;}
  else if(left>right) {
   result=1;}
  else if(left==right) {
   result=0;}
  else {
   result=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, left, right);}
  if(result<0) {
   return result;}
  if(result>0) {
   return result;}
  left=@this.coefficientEValue;
  right=obj.coefficientEValue;
  if(left<right) {
   result=-1;}
  else if(left>right) {
   result=1;}
  else if(left==right) {
   result=0;}
  else {
   result=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, left, right);}
  if(result<0) {
   return result;}
  if(result>0) {
   return result;}
  left=@this.coefficientFValue;
  right=obj.coefficientFValue;
  if(left<right) {
   result=-1;}
  else if(left>right) {
   result=1;}
  else if(left==right) {
   result=0;}
  else {
   result=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, left, right);}
  if(result<0) {
   return result;}
  if(result>0) {
   return result;}
  left=@this.coefficientGValue;
  right=obj.coefficientGValue;
  if(left<right) {
   result=-1;}
  else if(left>right) {
   result=1;}
  else if(left==right) {
   result=0;}
  else {
   result=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, left, right);}
  if(result<0) {
   return result;}
  if(result>0) {
   return result;}
  left=@this.coefficientHValue;
  right=obj.coefficientHValue;
  if(left<right) {
   result=-1;}
  else if(left>right) {
   result=1;}
  else if(left==right) {
   result=0;}
  else {
   result=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, left, right);}
  if(result<0) {
   return result;}
  if(result>0) {
   return result;}
  left=@this.coefficientIValue;
  right=obj.coefficientIValue;
  if(left<right) {
   result=-1;}
  else if(left>right) {
   result=1;}
  else if(left==right) {
   result=0;}
  else {
   result=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, left, right);}
  if(result<0) {
   return result;}
  if(result>0) {
   return result;}
  left=@this.coefficientJValue;
  right=obj.coefficientJValue;
  if(left<right) {
   result=-1;}
  else if(left>right) {
   result=1;}
  else if(left==right) {
   result=0;}
  else {
   result=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, left, right);}
  if(result<0) {
   return result;}
  if(result>0) {
   return result;}
  left=@this.coefficientKValue;
  right=obj.coefficientKValue;
  if(left<right) {
   result=-1;}
  else if(left>right) {
   result=1;}
  else if(left==right) {
   result=0;}
  else {
   result=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, left, right);}
  if(result<0) {
   return result;}
  if(result>0) {
   return result;}
  left=@this.coefficientLValue;
  right=obj.coefficientLValue;
  if(left<right) {
   result=-1;}
  else if(left>right) {
   result=1;}
  else if(left==right) {
   result=0;}
  else {
   result=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, left, right);}
  return result;}
 internal static bool nq(FlameData.Affine @this, FlameData.Affine obj, global::Microsoft.FSharp.Core.Unit unitVar) {
  return @this.coefficientDValue==obj.coefficientDValue
   && @this.coefficientEValue==obj.coefficientEValue
   && @this.coefficientFValue==obj.coefficientFValue
   && @this.coefficientGValue==obj.coefficientGValue
   && @this.coefficientHValue==obj.coefficientHValue
   && @this.coefficientIValue==obj.coefficientIValue
   && @this.coefficientJValue==obj.coefficientJValue
   && @this.coefficientKValue==obj.coefficientKValue
   && @this.coefficientLValue==obj.coefficientLValue;}
 internal static bool nt(FlameData.Affine @this, FlameData.Affine obj, global::Microsoft.FSharp.Core.Unit unitVar) {
  float left;
  float right;
  left=@this.coefficientAValue;
  right=obj.coefficientAValue;
  if(!((left!=left && right!=right) || left==right)) {
   return false;}
  left=@this.coefficientBValue;
  right=obj.coefficientBValue;
  if(!((left!=left && right!=right) || left==right)) {
   return false;}
  left=@this.coefficientCValue;
  right=obj.coefficientCValue;
  if(!((left!=left && right!=right) || left==right)) {
   return false;}
  left=@this.coefficientDValue;
  right=obj.coefficientDValue;
  if(!((left!=left && right!=right) || left==right)) {
   return false;}
  left=@this.coefficientEValue;
  right=obj.coefficientEValue;
  if(!((left!=left && right!=right) || left==right)) {
   return false;}
  left=@this.coefficientFValue;
  right=obj.coefficientFValue;
  if(!((left!=left && right!=right) || left==right)) {
   return false;}
  left=@this.coefficientGValue;
  right=obj.coefficientGValue;
  if(!((left!=left && right!=right) || left==right)) {
   return false;}
  left=@this.coefficientHValue;
  right=obj.coefficientHValue;
  if(!((left!=left && right!=right) || left==right)) {
   return false;}
  left=@this.coefficientIValue;
  right=obj.coefficientIValue;
  if(!((left!=left && right!=right) || left==right)) {
   return false;}
  left=@this.coefficientJValue;
  right=obj.coefficientJValue;
  if(!((left!=left && right!=right) || left==right)) {
   return false;}
  left=@this.coefficientKValue;
  right=obj.coefficientKValue;
  if(!((left!=left && right!=right) || left==right)) {
   return false;}
  left=@this.coefficientLValue;
  right=obj.coefficientLValue;
  if(!((left!=left && right!=right) || left==right)) {
   return false;}
  return true;}
 internal static int nu(FlameData.Xform @this, FlameData.Xform obj, global::Microsoft.FSharp.Core.Unit unitVar) {
  IComparer comparer=LanguagePrimitives.GenericComparer;
  float left;
  float right;
  int num;
  left=@this.colorIndexValue;
  right=obj.colorIndexValue;
  if(left<right) {
   num=-1;}
  else if(left>right) {
   num=1;}
  else if(left==right) {
   num=0;}
  else {
   num=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comparer, left, right);}
  if(num<0) {
   return num;}
  if(num>0) {
   return num;}
  comparer=LanguagePrimitives.GenericComparer;
  int num2;
  left=@this.colorSpeedValue;
  right=obj.colorSpeedValue;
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
  if(num2>0) {
   return num2;}
  comparer=LanguagePrimitives.GenericComparer;
  return @this.varsValue.CompareTo((object)(obj.varsValue), comparer);}
 internal static int nv(IComparer comp, FlameData.Xform @this, FlameData.Xform obj, global::Microsoft.FSharp.Core.Unit unitVar) {
  float left;
  float right;
  int num;
  left=@this.colorIndexValue;
  right=obj.colorIndexValue;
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
  int num2;
  left=@this.colorSpeedValue;
  right=obj.colorSpeedValue;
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
  if(num2>0) {
   return num2;}
  return @this.varsValue.CompareTo((object)(obj.varsValue), comp);}
 internal static int nw(FlameData.XformNodeLink @this, FlameData.XformNodeLink obj, int num, global::Microsoft.FSharp.Core.Unit unitVar) {
  if(num>0) {
   return num;}
  IComparer comparer=LanguagePrimitives.GenericComparer;
  float left;
  float right;
  int num2;
  left=@this.opacityValue;
  right=obj.opacityValue;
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
  if(num2>0) {
   return num2;}
  int state=@this.stateValue;
  int otherState=obj.stateValue;
  int num3;
  if(state<otherState) {
   num3=-1;}
  else {
   num3=(state>otherState)?1:0;}
  if(num3<0) {
   return num3;}
  if(num3>0) {
   return num3;}
  int discard=@this.discardValue;
  int otherDiscard=obj.discardValue;
  if(discard<otherDiscard) {
   return -1;}
  return (discard>otherDiscard)?1:0;}
 internal static int nx(IComparer comp, FlameData.XformNodeLink @this, FlameData.XformNodeLink obj, int num, global::Microsoft.FSharp.Core.Unit unitVar) {
  if(num>0) {
   return num;}
  float left;
  float right;
  int num2;
  left=@this.opacityValue;
  right=obj.opacityValue;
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
  if(num2>0) {
   return num2;}
  int state=@this.stateValue;
  int otherState=obj.stateValue;
  int num3;
  if(state<otherState) {
   num3=-1;}
  else {
   num3=(state>otherState)?1:0;}
  if(num3<0) {
   return num3;}
  if(num3>0) {
   return num3;}
  int discard=@this.discardValue;
  int otherDiscard=obj.discardValue;
  if(discard<otherDiscard) {
   return -1;}
  return (discard>otherDiscard)?1:0;}
 internal static int ny(FlameData.Gamut @this, FlameData.Gamut obj, global::Microsoft.FSharp.Core.Unit unitVar) {
  IComparer comparer=LanguagePrimitives.GenericComparer;
  float left;
  float right;
  int num;
  left=@this.brightnessValue;
  right=obj.brightnessValue;
  if(left<right) {
   num=-1;}
  else if(left>right) {
   num=1;}
  else if(left==right) {
   num=0;}
  else {
   num=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comparer, left, right);}
  if(num<0) {
   return num;}
  if(num>0) {
   return num;}
  comparer=LanguagePrimitives.GenericComparer;
  left=@this.gammaValue;
  right=obj.gammaValue;
  if(left<right) {
   num=-1;}
  else if(left>right) {
   num=1;}
  else if(left==right) {
   num=0;}
  else {
   num=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comparer, left, right);}
  if(num<0) {
   return num;}
  if(num>0) {
   return num;}
  comparer=LanguagePrimitives.GenericComparer;
  left=@this.vibrancyValue;
  right=obj.vibrancyValue;
  if(left<right) {
   num=-1;}
  else if(left>right) {
   num=1;}
  else if(left==right) {
   num=0;}
  else {
   num=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comparer, left, right);}
  return num;}
 internal static int nz(IComparer comp, FlameData.Gamut @this, FlameData.Gamut obj, global::Microsoft.FSharp.Core.Unit unitVar) {
  float left;
  float right;
  int num;
  left=@this.brightnessValue;
  right=obj.brightnessValue;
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
  left=@this.gammaValue;
  right=obj.gammaValue;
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
  left=@this.vibrancyValue;
  right=obj.vibrancyValue;
  if(left<right) {
   num=-1;}
  else if(left>right) {
   num=1;}
  else if(left==right) {
   num=0;}
  else {
   num=LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, left, right);}
  return num;}
}
