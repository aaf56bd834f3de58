/*
 * Builds OpenCL source text for the kernel by filling placeholders. One variation becomes a
 * function made from a fixed template, and a chain of code segments is spliced in at successive
 * next-node matches.
 */
using System;
using System.Text.RegularExpressions;
using static FlameData;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

public static partial class GenerateKernel
{
  internal sealed partial class NextNodeClosure
  {
    public override string Invoke(FSharpList<string> codeSegs, string code)
    {
      return GenerateKernel.ReplaceNextNodes(this.nextNodeRX, codeSegs, code);
    }
  }
  /// <summary>
  /// The OpenCL function of a variation (its code as the body), followed by @var@ for the next one.
  /// </summary>
  internal static string InsertVariation(Regex insideVarRX, Regex varCodeRX, Regex varParamRX, VariationDef varDef)
  {
    string template = "float4 @insideVar@(float4 pos@varParam@, float weight, float r2, float r, float r2D2, float r2D, float theta, float phi, float psi, local volatile unsigned int* randStates, constant float* flameBuffer, int offset)\r\n{\r\n    @varCode@\r\n}\r\n\r\n@var@";
    // @insideVar@ takes the variation's name and @varCode@ takes its code; @varParam@ is left for
    // the replacer built from the variation's parameters.
    string code = varCodeRX.Replace(insideVarRX.Replace(template, varDef.nameValue), varDef.codeValue);
    return GenerateKernel.CreateVarParamDeclReplacer(varParamRX, varDef.parametersValue).Invoke(code);
  }
  internal static string ReplaceNextNodes(Regex nextNodeRX, FSharpList<string> codeSegs, string code)
  {
    GenerateKernel.NextNodeClosure replacer = new GenerateKernel.NextNodeClosure(nextNodeRX);
    // On a non-empty list every match takes the head, and the recursion continues with the tail. A
    // later segment therefore lands only where an earlier one left a new match. With M a match of
    // nextNodeRX and segments "a M" and "b M", the code "x M" becomes "x a M", then "x a b M", and
    // finally "x a b " once the list is empty.
    if (codeSegs.TailOrNull != null)
    {
      string item = nextNodeRX.Replace(code, codeSegs.Head);
      return replacer.Invoke(codeSegs.Tail, item);
    }
    return nextNodeRX.Replace(code, "");
  }
}
