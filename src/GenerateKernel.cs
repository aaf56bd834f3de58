/*
 * Generates the OpenCL C source of the iterate kernel for a flame by filling placeholder markers
 * such as @branch@ or @var@ in text templates. generateIterateKernel builds the pieces: one OpenCL
 * function per xform, whose coefficients are read from flameBuffer slots, and two switch cases per
 * transform node. For each node's outgoing links, a weighted binary decision tree picks the next
 * node by testing a random number against cumulative weights. Lists of pieces are spliced in by
 * replacer closures. Each closure substitutes the head of its list at a marker, relies on that
 * piece ending with the same marker, recurses on the tail, and removes the marker when the list is
 * empty. The substitution order in generateIterateKernel matters, because each fragment must be
 * complete before it is spliced.
 */
using Cloo;
using static FlameData;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Microsoft.FSharp.Collections;

public static partial class GenerateKernel  {
  [Serializable]
  public abstract partial class DecisionTree : IEquatable<DecisionTree>, IComparable<DecisionTree>, IComparable, System.Collections.IStructuralEquatable, System.Collections.IStructuralComparable
  {
    /// <summary>
    /// A binary tree whose leaves carry an XformNodeLink and whose branches carry the summed weight
    /// of their two subtrees; IsLeaf tests which subclass the instance is.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsLeaf
    {
      [System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return (this is DecisionTree.Leaf);
      }
    }
    /// <summary>
    /// The Leaf and Branch constructors are internal, so code outside this class builds trees only
    /// through these two factories.
    /// </summary>
    public static DecisionTree NewLeaf(XformNodeLink item)
    {
      return new DecisionTree.Leaf(item);
    }
    /// <summary>
    /// item1 is the branch weight, item2 the left subtree and item3 the right one;
    /// CombineLightestNodes passes the sum of the children's weights with the lighter child on the
    /// left.
    /// </summary>
    public static DecisionTree NewBranch(float item1, DecisionTree item2, DecisionTree item3)
    {
      return new DecisionTree.Branch(item1, item2, item3);
    }
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsBranch
    {
      [System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return (this is DecisionTree.Branch);
      }
    }
    /// <summary>
    /// Numbers the two cases for ordering: Branch is 0 and Leaf is 1, so CompareTo puts every
    /// branch before every leaf.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public int Tag
    {
      [System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this is DecisionTree.Leaf?1: 0;
      }
    }
    /// <summary>
    /// Inner node of the tree; the left subtree (item2) covers the lower part of the random range
    /// and the right subtree (item3) the part above it, as laid out by BuildTreeKernelCode.
    /// </summary>
    [Serializable]
    public class Branch : DecisionTree
    {
      [System.Diagnostics.DebuggerNonUserCode]
      public float Item1
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.item1;
        }
      }
      [System.Diagnostics.DebuggerNonUserCode]
      public DecisionTree Item2
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.item2;
        }
      }
      [System.Diagnostics.DebuggerNonUserCode]
      public DecisionTree Item3
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.item3;
        }
      }
      /// <summary>
      /// The cumulative weight of both children, read back through GetWeight when a parent branch
      /// is built or a threshold is computed.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly float item1;
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly DecisionTree item2;
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly DecisionTree item3;
      [System.Diagnostics.DebuggerNonUserCode]
      internal Branch(float item1, DecisionTree item2, DecisionTree item3)
      {
        this.item1 = item1;
        this.item2 = item2;
        this.item3 = item3;
      }
    }
    /// <summary>
    /// Terminal node holding one link; its weight is the link's own weightValue.
    /// </summary>
    [Serializable]
    public class Leaf : DecisionTree
    {
      [System.Diagnostics.DebuggerNonUserCode]
      public XformNodeLink Item
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.item;
        }
      }
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly XformNodeLink item;
      [System.Diagnostics.DebuggerNonUserCode]
      internal Leaf(XformNodeLink item)
      {
        this.item = item;
      }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    internal DecisionTree()
    {
    }
    /// <summary>
    /// Two trees of different cases compare by tag difference, so a branch against a leaf gives 0 -
    /// 1 = -1. Trees of the same case go to CompareNodes, which compares weight, then left subtree,
    /// then right subtree for branches, or the links for leaves. A null argument makes this tree
    /// the greater one.
    /// </summary>
    public int CompareTo(DecisionTree obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          int thisTag = this is DecisionTree.Leaf ? 1 : 0;
          int objTag = obj is DecisionTree.Leaf ? 1 : 0;
          if (thisTag == objTag)
          {
            return GenerateKernel.CompareNodes(this, obj, null);
          }
          return thisTag - objTag;
        }
        else
        {
          return 1;
        }
      }
      else
      {
        if (obj != null)
        {
          return -1;
        }
        else
        {
          return 0;
        }
      }
    }
    public int CompareTo(object obj)
    {
      // The cast throws InvalidCastException when obj is not a DecisionTree; a null object passes
      // through and yields 1.
      return this.CompareTo((DecisionTree)obj);
    }
    /// <summary>
    /// Hashes the tree structurally. A branch folds in the right subtree, then the left subtree,
    /// then the weight, each step mixing the running value with two shifts and a fixed additive
    /// constant. A leaf starts from 1, its tag, and folds in its link's hash.
    /// </summary>
    public int GetHashCode(System.Collections.IEqualityComparer comp)
    {
      if (this != null)
      {
        int num = 0;
        DecisionTree.Branch branch;
        if (this is DecisionTree.Branch)
        {
          branch = (DecisionTree.Branch)this;
          num = 0;
          num = -1640531527 + (branch.item3.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (branch.item2.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, branch.item1) + ((num << 6) + (num >> 2)));
          return num;
        }
        DecisionTree.Leaf leaf = (DecisionTree.Leaf)this;
        num = 1;
        num = -1640531527 + (leaf.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        return num;
      }
      return 0;
    }
    public sealed override int GetHashCode()
    {
      // Uses F#'s generic equality comparer, so floats and links hash the way F# structural
      // equality compares them.
      return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }
    public sealed override bool Equals(object obj)
    {
      // Any argument that is not a DecisionTree, null included, is unequal; otherwise the typed
      // Equals overload decides.
      DecisionTree dt = obj as DecisionTree;
      if (dt != null)
      {
        return this.Equals(dt);
      }
      return false;
    }
  }
  /// <summary>
  /// Wraps GetWeight as an F# function value so that ListModule.SortBy can order trees by weight.
  /// </summary>
  [Serializable]
  internal sealed class NodeWeightFunction : FSharpFunc<DecisionTree, float>
  {
    internal NodeWeightFunction()
    {
    }
    public override float Invoke(DecisionTree decisionTree)
    {
      return GenerateKernel.GetWeight(decisionTree);
    }
  }
  /// <summary>
  /// Lazily yields one Leaf per link, in list order. pc holds the resume point: 0 means not
  /// started, 3 means a leaf was just yielded, and 4 means finished. The enumerator over links is
  /// disposed when it runs out or when Close is called early.
  /// </summary>
  internal sealed class LeafSequence : GeneratedSequenceBase<DecisionTree>
  {
    public FSharpList<XformNodeLink> links;
    public XformNodeLink link;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public IEnumerator<XformNodeLink> @enum;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public int pc;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public DecisionTree current;
    public LeafSequence(FSharpList<XformNodeLink> links, XformNodeLink link, IEnumerator<XformNodeLink> @enum, int pc, DecisionTree current)
    {
      this.links = links;
      this.link = link;
      this.@enum = @enum;
      this.pc = pc;
      this.current = current;
    }
    /// <summary>
    /// Returns 1 with current set when a leaf is produced and 0 at the end. For links [x, y],
    /// successive calls yield Leaf x, then Leaf y, then 0. Once pc is 4, every further call returns
    /// 0 without touching the enumerator.
    /// </summary>
    public override int GenerateNext(ref IEnumerable<DecisionTree> next)
    {
      bool advance = true;
      switch (pc)
      {
        case 2:
          advance = false;
          break;
        case 3:
          link = null;
          break;
        case 4:
          this.current = null;
          return 0;
        default:
          // The first call takes the enumerator and falls through to MoveNext in the same call, so
          // state 2 only lasts until that MoveNext settles it as 3 or 4.
          @enum = ((IEnumerable<XformNodeLink>)this.links).GetEnumerator();
          pc = 2;
          break;
      }
      if (advance && @enum.MoveNext())
      {
        link = @enum.Current;
        pc = 3;
        current = DecisionTree.NewLeaf(link);
        return 1;
      }
      pc = 4;
      LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<XformNodeLink>>(@enum);
      @enum = null;
      this.current = null;
      return 0;
    }
    public override void Close()
    {
      // Disposes only while still running, so a sequence that has already finished and nulled its
      // enumerator is not disposed a second time.
      if (pc != 1 && pc != 4)
      {
        pc = 4;
        LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<XformNodeLink>>(@enum);
      }
      pc = 4;
      current = null;
    }
    public override bool CheckClose
    {
      get
      {
        return pc != 1 && pc != 4;
      }
    }
    [System.Diagnostics.DebuggerNonUserCode]
    public override DecisionTree LastGenerated
    {
      get
      {
        return current;
      }
    }
    [System.Diagnostics.DebuggerNonUserCode]
    public override IEnumerator<DecisionTree> GetFreshEnumerator()
    {
      // Every enumeration gets a new state object starting at pc 0, so the same sequence can be
      // enumerated more than once.
      return new GenerateKernel.LeafSequence(links, null, null, 0, null);
    }
  }
  [Serializable]
  internal sealed class DecisionTreeKernelBuilder : FSharpFunc<string, Tuple<string, string>>
  {
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public Regex labelRX;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public Regex weightRX;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public Regex tabRX;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public Regex leftRX;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public Regex rightRX;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public Regex nodeIndexRX;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public Regex opacityRX;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public Regex stateRX;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public Regex discardRX;
    /// <summary>
    /// links are the outgoing links of one node and become the tree's leaves; initial chooses which
    /// leaf template BuildTreeKernelCode uses.
    /// </summary>
    public FSharpList<XformNodeLink> links;
    public bool initial;
    internal DecisionTreeKernelBuilder(Regex labelRX, Regex weightRX, Regex tabRX, Regex leftRX, Regex rightRX, Regex nodeIndexRX, Regex opacityRX, Regex stateRX, Regex discardRX, FSharpList<XformNodeLink> links, bool initial)
    {
      this.labelRX = labelRX;
      this.weightRX = weightRX;
      this.tabRX = tabRX;
      this.leftRX = leftRX;
      this.rightRX = rightRX;
      this.nodeIndexRX = nodeIndexRX;
      this.opacityRX = opacityRX;
      this.stateRX = stateRX;
      this.discardRX = discardRX;
      this.links = links;
      this.initial = initial;
    }
    public override Tuple<string, string> Invoke(string code)
    {
      FSharpFunc<DecisionTree, float> getWeight = new GenerateKernel.NodeWeightFunction();
      // CombineLightestNodes stops only at a one-element list, so Head is the root. links must
      // hold at least one link for a root to exist.
      DecisionTree head = GenerateKernel.BuildDecisionTree(getWeight, this.links).Head;
      // The if/else skeleton that every branch fills in: @weight@ becomes the cumulative
      // threshold, @left@ and @right@ the subtree code, and @TAB@ the indentation for that depth.
      string str = "if (rnd <= (float)@weight@)\r\n@TAB@{\r\n@TAB@\t@left@\r\n@TAB@}\r\n@TAB@" + "else\r\n@TAB@{\r\n@TAB@\t@right@\r\n@TAB@}";
      // The root starts one tab deep with a cumulative weight of 0, so its threshold equals the
      // weight of its left subtree.
      return new Tuple<string, string>(code, GenerateKernel.BuildTreeKernelCode(this.labelRX, this.weightRX, this.tabRX, this.leftRX, this.rightRX, this.nodeIndexRX, this.opacityRX, this.stateRX, this.discardRX, this.initial, head, str, 1, 0f));
    }
  }
  [Serializable]
  internal sealed class BranchReplacer : FSharpFunc<string, string>
  {
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public Regex branchRX;
    public FSharpList<string> codeSegs;
    internal BranchReplacer(Regex branchRX, FSharpList<string> codeSegs)
    {
      this.branchRX = branchRX;
      this.codeSegs = codeSegs;
    }
    public override string Invoke(string code)
    {
      // TailOrNull is null only for the empty list, so this branch runs for every element, the
      // last one included.
      if (this.codeSegs.TailOrNull != null)
      {
        // Regex.Replace rewrites every occurrence, so the code must hold exactly one @branch@ for
        // the pieces to land in sequence.
        string arg = this.branchRX.Replace(code, this.codeSegs.Head);
        return GenerateKernel.CreateBranchReplacer(this.branchRX, this.codeSegs.Tail).Invoke(arg);
      }
      return this.branchRX.Replace(code, "");
    }
  }
  [Serializable]
  internal sealed partial class NextNodeClosure : OptimizedClosures.FSharpFunc<FSharpList<string>, string, string>
  {
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public Regex nextNodeRX;
    internal NextNodeClosure(Regex nextNodeRX)
    {
      this.nextNodeRX = nextNodeRX;
    }
  }
  [Serializable]
  internal sealed class VarParamReplacerClosure : OptimizedClosures.FSharpFunc<FSharpList<float>, string, int, Tuple<string, int>>
  {
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public Regex varParamRX;
    internal VarParamReplacerClosure(Regex varParamRX)
    {
      this.varParamRX = varParamRX;
    }
    public override Tuple<string, int> Invoke(FSharpList<float> varParamVals, string code, int offset)
    {
      return GenerateKernel.ReplaceVarParams(this.varParamRX, varParamVals, code, offset);
    }
  }
  [Serializable]
  internal sealed class VariationReplacer : FSharpFunc<string, string>
  {
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public Regex weightRX;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public Regex varRX;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public Regex insideVarRX;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public Regex varParamRX;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public Regex offsetRX;
    public FSharpList<Variation> vars;
    public int varOffset;
    public int baseOffset;
    internal VariationReplacer(Regex weightRX, Regex varRX, Regex insideVarRX, Regex varParamRX, Regex offsetRX, FSharpList<Variation> vars, int varOffset, int baseOffset)
    {
      this.weightRX = weightRX;
      this.varRX = varRX;
      this.insideVarRX = insideVarRX;
      this.varParamRX = varParamRX;
      this.offsetRX = offsetRX;
      this.vars = vars;
      this.varOffset = varOffset;
      this.baseOffset = baseOffset;
    }
    public override string Invoke(string code)
    {
      string result;
      if (this.vars.TailOrNull != null)
      {
        // Builds one call: the variation's name goes into @insideVar@, and each parameter appends
        // ",flameBuffer[k]" with k starting at varOffset+1. item2 is the first slot after the
        // parameters. Only how many parameters there are affects the text, not their values.
        Tuple<string, int> codeAndOffset = GenerateKernel.ReplaceVarParams(this.varParamRX, this.vars.Head.parametersValue, this.insideVarRX.Replace("outpos+=((float)@weight@)*@insideVar@(pos@varParam@, @weight@, r2, r, r2D2, r2D, theta, phi, psi, randStates, flameBuffer,@offset@);\r\n    @var@", this.vars.Head.vardefValue.nameValue), this.varOffset + 1);
        string item = codeAndOffset.Item1;
        int item2 = codeAndOffset.Item2;
        // Both @weight@ occurrences, the multiplier and the argument, become
        // flameBuffer[varOffset]. Example: an xform at offset 10 starts its variations at 24. A
        // first variation with two parameters reads its weight at 24 and its parameters at 25 and
        // 26, and the next variation starts at 27.
        string weighted = this.weightRX.Replace(item, GenerateKernel.FormatBufferOffset(this.varOffset));
        string varCode = this.offsetRX.Replace(weighted, this.baseOffset.ToString(CultureInfo.InvariantCulture));
        // The call text ends with "@var@", so after this replacement the marker is back in place
        // for the next variation.
        string replaced = this.varRX.Replace(code, varCode);
        result = GenerateKernel.CreateVariationReplacer(this.weightRX, this.varRX, this.insideVarRX, this.varParamRX, this.offsetRX, this.vars.Tail, item2, this.baseOffset).Invoke(replaced);
      }
      else
      {
        // With no variation left, the marker is removed; an xform with an empty list therefore
        // keeps outpos at zero.
        result = this.varRX.Replace(code, "");
      }
      return result;
    }
  }
  [Serializable]
  internal sealed class NextXformReplacer : FSharpFunc<string, string>
  {
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public Regex nextXformRX;
    public FSharpList<string> codeSegs;
    internal NextXformReplacer(Regex nextXformRX, FSharpList<string> codeSegs)
    {
      this.nextXformRX = nextXformRX;
      this.codeSegs = codeSegs;
    }
    public override string Invoke(string code)
    {
      if (this.codeSegs.TailOrNull != null)
      {
        string arg = this.nextXformRX.Replace(code, this.codeSegs.Head);
        return GenerateKernel.CreateNextXformReplacer(this.nextXformRX, this.codeSegs.Tail).Invoke(arg);
      }
      return this.nextXformRX.Replace(code, "");
    }
  }
  [Serializable]
  internal sealed class VarParamDeclReplacer : FSharpFunc<string, string>
  {
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public Regex varParamRX;
    public FSharpList<string> parms;
    internal VarParamDeclReplacer(Regex varParamRX, FSharpList<string> parms)
    {
      this.varParamRX = varParamRX;
      this.parms = parms;
    }
    public override string Invoke(string code)
    {
      if (this.parms.TailOrNull != null)
      {
        string arg = this.varParamRX.Replace(code, ", float " + this.parms.Head + "@varParam@");
        return GenerateKernel.CreateVarParamDeclReplacer(this.varParamRX, this.parms.Tail).Invoke(arg);
      }
      return this.varParamRX.Replace(code, "");
    }
  }
  [Serializable]
  internal sealed class VariationDefReplacer : FSharpFunc<string, string>
  {
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public Regex varRX;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public Regex insideVarRX;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public Regex varCodeRX;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public Regex varParamRX;
    public FSharpList<VariationDef> vars;
    internal VariationDefReplacer(Regex varRX, Regex insideVarRX, Regex varCodeRX, Regex varParamRX, FSharpList<VariationDef> vars)
    {
      this.varRX = varRX;
      this.insideVarRX = insideVarRX;
      this.varCodeRX = varCodeRX;
      this.varParamRX = varParamRX;
      this.vars = vars;
    }
    public override string Invoke(string code)
    {
      if (this.vars.TailOrNull != null)
      {
        string arg = this.varRX.Replace(code, GenerateKernel.InsertVariation(this.insideVarRX, this.varCodeRX, this.varParamRX, this.vars.Head));
        return GenerateKernel.CreateVariationDefReplacer(this.varRX, this.insideVarRX, this.varCodeRX, this.varParamRX, this.vars.Tail).Invoke(arg);
      }
      return this.varRX.Replace(code, "");
    }
  }
  /// <summary>
  /// Lazily yields the values of the flame's node repository in dictionary enumeration order, using
  /// the same pc states as LeafSequence.
  /// </summary>
  internal sealed class XformNodeSequence : GeneratedSequenceBase<XformNode>
  {
    public FlameParameter flame;
    public XformNode node;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public IEnumerator<XformNode> @enum;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public int pc;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public XformNode current;
    public XformNodeSequence(FlameParameter flame, XformNode node, IEnumerator<XformNode> @enum, int pc, XformNode current)
    {
      this.flame = flame;
      this.node = node;
      this.@enum = @enum;
      this.pc = pc;
      this.current = current;
    }
    public override int GenerateNext(ref IEnumerable<XformNode> next)
    {
      bool advance = true;
      switch (pc)
      {
        case 2:
          advance = false;
          break;
        case 3:
          node = null;
          break;
        case 4:
          current = null;
          return 0;
        default:
          // The repository is read when enumeration starts, not when the sequence is built.
          @enum = ((IEnumerable<XformNode>)flame.xformNodeRepoValue.Values).GetEnumerator();
          pc = 2;
          break;
      }
      if (advance && @enum.MoveNext())
      {
        node = @enum.Current;
        pc = 3;
        current = node;
        return 1;
      }
      pc = 4;
      LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<XformNode>>(@enum);
      @enum = null;
      current = null;
      return 0;
    }
    public override void Close()
    {
      if (pc != 1 && pc != 4)
      {
        pc = 4;
        LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<XformNode>>(@enum);
      }
      pc = 4;
      current = null;
    }
    public override bool CheckClose
    {
      get
      {
        return pc != 1 && pc != 4;
      }
    }
    [System.Diagnostics.DebuggerNonUserCode]
    public override XformNode LastGenerated
    {
      get
      {
        return current;
      }
    }
    [System.Diagnostics.DebuggerNonUserCode]
    public override IEnumerator<XformNode> GetFreshEnumerator()
    {
      return new GenerateKernel.XformNodeSequence(flame, null, null, 0, null);
    }
  }
  /// <summary>
  /// Lazily yields one node's NextLinks, using the same pc states as LeafSequence.
  /// </summary>
  internal sealed class XformNodeLinkSequence : GeneratedSequenceBase<XformNodeLink>
  {
    public XformNode node;
    public XformNodeLink Link;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public IEnumerator<XformNodeLink> @enum;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public int pc;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public XformNodeLink current;
    public XformNodeLinkSequence(XformNode node, XformNodeLink link, IEnumerator<XformNodeLink> @enum, int pc, XformNodeLink current)
    {
      this.node = node;
      this.Link = link;
      this.@enum = @enum;
      this.pc = pc;
      this.current = current;
    }
    public override int GenerateNext(ref IEnumerable<XformNodeLink> next)
    {
      bool advance = true;
      switch (pc)
      {
        case 2:
          advance = false;
          break;
        case 3:
          Link = null;
          break;
        case 4:
          current = null;
          return 0;
        default:
          // NextLinks is read at the first GenerateNext, after construction.
          @enum = ((IEnumerable<XformNodeLink>)node.NextLinks).GetEnumerator();
          pc = 2;
          break;
      }
      if (advance && @enum.MoveNext())
      {
        Link = @enum.Current;
        pc = 3;
        current = Link;
        return 1;
      }
      pc = 4;
      LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<XformNodeLink>>(@enum);
      @enum = null;
      current = null;
      return 0;
    }
    public override void Close()
    {
      if (pc != 1 && pc != 4)
      {
        pc = 4;
        LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<XformNodeLink>>(@enum);
      }
      pc = 4;
      current = null;
    }
    public override bool CheckClose
    {
      get
      {
        return pc != 1 && pc != 4;
      }
    }
    [System.Diagnostics.DebuggerNonUserCode]
    public override XformNodeLink LastGenerated
    {
      get
      {
        return current;
      }
    }
    [System.Diagnostics.DebuggerNonUserCode]
    public override IEnumerator<XformNodeLink> GetFreshEnumerator()
    {
      return new GenerateKernel.XformNodeLinkSequence(node, null, null, 0, null);
    }
  }
  [Serializable]
  internal sealed class NodeCodeBuilder : FSharpFunc<XformNode, string>
  {
    public Regex labelRX;
    public Regex weightRX;
    public Regex tabRX;
    public Regex leftRX;
    public Regex rightRX;
    public Regex nodeIndexRX;
    public Regex opacityRX;
    public Regex stateRX;
    public Regex discardRX;
    public Regex continueRX;
    internal NodeCodeBuilder(Regex labelRX, Regex weightRX, Regex tabRX, Regex leftRX, Regex rightRX, Regex nodeIndexRX, Regex opacityRX, Regex stateRX, Regex discardRX, Regex continueRX)
    {
      this.labelRX = labelRX;
      this.weightRX = weightRX;
      this.tabRX = tabRX;
      this.leftRX = leftRX;
      this.rightRX = rightRX;
      this.nodeIndexRX = nodeIndexRX;
      this.opacityRX = opacityRX;
      this.stateRX = stateRX;
      this.discardRX = discardRX;
      this.continueRX = continueRX;
    }
    public override string Invoke(XformNode node)
    {
      string arg = "case @nodeIndex@:\r\n    {\r\n        oldPoint = loadPoint(@nodeIndex@,randStates,pointOffset,pointStage,pointPool);\r\n        @continue@\r\n    }break;\r\n    @branch@";
      // Every @nodeIndex@, the case label and the loadPoint argument, becomes the node's index,
      // formatted with the invariant culture.
      string caseCode = this.nodeIndexRX.Replace(arg, node.indexValue.ToString(CultureInfo.InvariantCulture));
      FSharpList<XformNodeLink> links = SeqModule.ToList<XformNodeLink>(new GenerateKernel.XformNodeLinkSequence(node, null, null, 0, null));
      // initial is false, so each tree leaf emits the block that sets state, opacity, discard and
      // nextState from that link's flameBuffer slots.
      Tuple<string, string> codeTuple = GenerateKernel.CreateNodeCodeReplacer(this.labelRX, this.weightRX, this.tabRX, this.leftRX, this.rightRX, this.nodeIndexRX, this.opacityRX, this.stateRX, this.discardRX, links, false).Invoke(caseCode);
      // The tree code goes into the @continue@ slot inside the case braces, after the point is
      // loaded.
      return this.continueRX.Replace(codeTuple.Item1, codeTuple.Item2);
    }
  }
  /// <summary>
  /// Yields the NextLinks of one repository entry's node; KernelCodeSequence creates one per entry.
  /// </summary>
  internal sealed class NodeLinkSequence : GeneratedSequenceBase<XformNodeLink>
  {
    public KeyValuePair<string, XformNode> Entry;
    public XformNodeLink link;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public IEnumerator<XformNodeLink> @enum;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public int pc;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public XformNodeLink current;
    public NodeLinkSequence(KeyValuePair<string, XformNode> entry, XformNodeLink link, IEnumerator<XformNodeLink> @enum, int pc, XformNodeLink current)
    {
      this.Entry = entry;
      this.link = link;
      this.@enum = @enum;
      this.pc = pc;
      this.current = current;
    }
    public override int GenerateNext(ref IEnumerable<XformNodeLink> next)
    {
      bool advance = true;
      switch (pc)
      {
        case 2:
          advance = false;
          break;
        case 3:
          link = null;
          break;
        case 4:
          current = null;
          return 0;
        default:
          @enum = ((IEnumerable<XformNodeLink>)Entry.Value.NextLinks).GetEnumerator();
          pc = 2;
          break;
      }
      if (advance && @enum.MoveNext())
      {
        link = @enum.Current;
        pc = 3;
        current = link;
        return 1;
      }
      pc = 4;
      LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<XformNodeLink>>(@enum);
      @enum = null;
      current = null;
      return 0;
    }
    public override void Close()
    {
      if (pc != 1 && pc != 4)
      {
        pc = 4;
        LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<XformNodeLink>>(@enum);
      }
      pc = 4;
      current = null;
    }
    public override bool CheckClose
    {
      get
      {
        return pc != 1 && pc != 4;
      }
    }
    [System.Diagnostics.DebuggerNonUserCode]
    public override XformNodeLink LastGenerated
    {
      get
      {
        return current;
      }
    }
    [System.Diagnostics.DebuggerNonUserCode]
    public override IEnumerator<XformNodeLink> GetFreshEnumerator()
    {
      return new GenerateKernel.NodeLinkSequence(Entry, null, null, 0, null);
    }
  }
  internal sealed class KernelCodeSequence : GeneratedSequenceBase<string>
  {
    public Dictionary<string, XformNode> codeRepo;
    public Regex labelRX;
    public Regex weightRX;
    public Regex tabRX;
    public Regex leftRX;
    public Regex rightRX;
    public Regex nodeIndexRX;
    public Regex opacityRX;
    public Regex stateRX;
    public Regex discardRX;
    public Regex xformRX;
    public Regex storePointRX;
    public Regex loadPointRX;
    public Regex continueRX;
    public KeyValuePair<string, XformNode> Entry;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public IEnumerator<KeyValuePair<string, XformNode>> @enum;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public int pc;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public string current;
    public KernelCodeSequence(Dictionary<string, XformNode> codeRepo, Regex labelRX, Regex weightRX, Regex tabRX, Regex leftRX, Regex rightRX, Regex nodeIndexRX, Regex opacityRX, Regex stateRX, Regex discardRX, Regex xformRX, Regex storePointRX, Regex loadPointRX, Regex continueRX, KeyValuePair<string, XformNode> entry, IEnumerator<KeyValuePair<string, XformNode>> @enum, int pc, string current)
    {
      this.codeRepo = codeRepo;
      this.labelRX = labelRX;
      this.weightRX = weightRX;
      this.tabRX = tabRX;
      this.leftRX = leftRX;
      this.rightRX = rightRX;
      this.nodeIndexRX = nodeIndexRX;
      this.opacityRX = opacityRX;
      this.stateRX = stateRX;
      this.discardRX = discardRX;
      this.xformRX = xformRX;
      this.storePointRX = storePointRX;
      this.loadPointRX = loadPointRX;
      this.continueRX = continueRX;
      this.Entry = entry;
      this.@enum = @enum;
      this.pc = pc;
      this.current = current;
    }
    public override int GenerateNext(ref IEnumerable<string> next)
    {
      bool advance = true;
      switch (pc)
      {
        case 2:
          advance = false;
          break;
        case 3:
          // Clears the previous entry before moving on.
          this.Entry = default(KeyValuePair<string, XformNode>);
          break;
        case 4:
          current = null;
          return 0;
        default:
          @enum = ((IEnumerable<KeyValuePair<string, XformNode>>)this.codeRepo).GetEnumerator();
          pc = 2;
          break;
      }
      if (advance && @enum.MoveNext())
      {
        Entry = @enum.Current;
        pc = 3;
        // The node index as invariant-culture text, used for the case label and the stateStack
        // entry.
        string nodeIndex = Entry.Value.indexValue.ToString(CultureInfo.InvariantCulture);
        // In the template, point.w packs an iteration counter in its top 9 bits and the colour in
        // its low 23 bits. The counter rises by 1<<23 per pass, and the point is drawn only once
        // the counter exceeds 100<<23. A non-finite point is reseeded with random values and its
        // counter reset to 95<<23, so it runs several more passes before it is drawn again.
        string xformCode = this.xformRX.Replace("case @nodeIndex@:\r\n        {\r\n            if (discard != 0)\r\n                @loadPoint@\r\n            iterCount = as_int(oldPoint.w)&0xFF800000;\r\n            colIndex = as_float((as_int(oldPoint.w)&0x007FFFFF)|0x3F800000) -1.0f;\r\n            oldPoint.w=colIndex;\r\n            point = @xform@(oldPoint, randStates, flameBuffer);\r\n            if (iterCount > (100<<23))\r\n            {\r\n                if (opacity!=0.0f)\r\n                    drawPoint(renderBuffer,palette,dimension,point,randStates,opacity,flameBuffer,palLength,pageLookupTable,numPages,pageSize);\r\n            }\r\n            else\r\n                iterCount += 1<<23;\r\n            if (isfinite(point.x+point.y+point.z)==0)\r\n            {\r\n                point.x=randFloat();\r\n                point.y=randFloat();\r\n                point.z=randFloat();\r\n                point.w=randFloat();\r\n                iterCount=95<<23;\r\n            }\r\n            point.w=as_float(iterCount|(as_int(point.w+1.0f)&0x007FFFFF));\r\n            stateStack[state+warpOffset]=@nodeIndex@;\r\n            @loadPoint@\r\n            @storePoint@\r\n            rnd = randFloatWarp();\r\n            @continue@\r\n        }break;\r\n\r\n    @nextNode@", Entry.Value.selfValue.nameValue);
        // @loadPoint@ appears twice, once under the discard test and once after the stack update,
        // and Regex.Replace fills both with the same call; that call reads from the node recorded
        // in stateStack for this warp.
        string arg = this.loadPointRX.Replace(this.storePointRX.Replace(this.labelRX.Replace(xformCode, nodeIndex), "storePoint(point,pointOffset,pointStage,pointPool);"), "oldPoint = loadPoint(stateStack[state+warpOffset],randStates,pointOffset,pointStage,pointPool);");
        // Every @nodeIndex@, the case label and the stateStack write, gets the same index.
        string caseCode = this.nodeIndexRX.Replace(arg, nodeIndex);
        // The outgoing links of this entry's node become the leaves of the tree that sets
        // nextState.
        FSharpList<XformNodeLink> links = SeqModule.ToList<XformNodeLink>(new GenerateKernel.NodeLinkSequence(Entry, null, null, 0, null));
        Tuple<string, string> tuple = GenerateKernel.CreateNodeCodeReplacer(this.labelRX, this.weightRX, this.tabRX, this.leftRX, this.rightRX, this.nodeIndexRX, this.opacityRX, this.stateRX, this.discardRX, links, false).Invoke(caseCode);
        // current holds the finished case with the tree code in the @continue@ slot.
        current = this.continueRX.Replace(tuple.Item1, tuple.Item2);
        return 1;
      }
      pc = 4;
      LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<KeyValuePair<string, XformNode>>>(@enum);
      @enum = null;
      current = null;
      return 0;
    }
    public override void Close()
    {
      if (pc != 1 && pc != 4)
      {
        pc = 4;
        LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<KeyValuePair<string, XformNode>>>(@enum);
      }
      pc = 4;
      current = null;
    }
    public override bool CheckClose
    {
      get
      {
        return pc != 1 && pc != 4;
      }
    }
    [System.Diagnostics.DebuggerNonUserCode]
    public override string LastGenerated
    {
      get
      {
        return current;
      }
    }
    [System.Diagnostics.DebuggerNonUserCode]
    public override IEnumerator<string> GetFreshEnumerator()
    {
      return new GenerateKernel.KernelCodeSequence(this.codeRepo, this.labelRX, this.weightRX, this.tabRX, this.leftRX, this.rightRX, this.nodeIndexRX, this.opacityRX, this.stateRX, this.discardRX, this.xformRX, this.storePointRX, this.loadPointRX, this.continueRX, default(KeyValuePair<string, XformNode>), null, 0, null);
    }
  }
  [Serializable]
  internal sealed class XformCodeFunction : FSharpFunc<KeyValuePair<string, Xform>, IEnumerable<string>>
  {
    public Regex weightRX;
    public Regex xformRX;
    public Regex varRX;
    public Regex insideVarRX;
    public Regex colIndexRX;
    public Regex colSpeedRX;
    public Regex varParamRX;
    public Regex offsetRX;
    public Regex aRX;
    public Regex bRX;
    public Regex cRX;
    public Regex dRX;
    public Regex eRX;
    public Regex fRX;
    public Regex gRX;
    public Regex hRX;
    public Regex iRX;
    public Regex jRX;
    public Regex kRX;
    public Regex lRX;
    internal XformCodeFunction(Regex weightRX, Regex xformRX, Regex varRX, Regex insideVarRX, Regex colIndexRX, Regex colSpeedRX, Regex varParamRX, Regex offsetRX, Regex aRX, Regex bRX, Regex cRX, Regex dRX, Regex eRX, Regex fRX, Regex gRX, Regex hRX, Regex iRX, Regex jRX, Regex kRX, Regex lRX)
    {
      this.weightRX = weightRX;
      this.xformRX = xformRX;
      this.varRX = varRX;
      this.insideVarRX = insideVarRX;
      this.colIndexRX = colIndexRX;
      this.colSpeedRX = colSpeedRX;
      this.varParamRX = varParamRX;
      this.offsetRX = offsetRX;
      this.aRX = aRX;
      this.bRX = bRX;
      this.cRX = cRX;
      this.dRX = dRX;
      this.eRX = eRX;
      this.fRX = fRX;
      this.gRX = gRX;
      this.hRX = hRX;
      this.iRX = iRX;
      this.jRX = jRX;
      this.kRX = kRX;
      this.lRX = lRX;
    }
    public override IEnumerable<string> Invoke(KeyValuePair<string, Xform> xformEntry)
    {
      int offset = xformEntry.Value.offsetValue;
      // In the template, pos.x = a*x + b*y + c*z + d, and the y and z rows use e to h and i to l
      // the same way. The function is named after the xform's nameValue, and the text ends with
      // @nextXform@ for NextXformReplacer.
      string code = this.xformRX.Replace("\r\nfloat4 @xform@(float4 point, local unsigned int * randStates, constant float* flameBuffer)\r\n{\r\n    float4 outpos = (float4)(0.0f,0.0f,0.0f,0.0f);\r\n    float4 pos = point.xxxx*(float4)(@a@,@e@,@i@,0.0f)+point.yyyy*(float4)(@b@,@f@,@j@,0.0f)+point.zzzz*(float4)(@c@,@g@,@k@,0.0f)+(float4)(@d@,@h@,@l@,0.0f);\r\n    float r2D2 = pos.x*pos.x+pos.y*pos.y;\r\n    float r2 = pos.x*pos.x+pos.y*pos.y+pos.z*pos.z;\r\n    float r2D = sqrt(r2D2);\r\n    float r = sqrt(r2);\r\n    float theta = atan2(pos.y,pos.x);\r\n    float phi = atan2(pos.z,r2D);\r\n    float psi = atan2(pos.x,pos.y);\r\n    @var@\r\n    float col = mix(point.w,@colIndex@,@colSpeed@);\r\n    return (float4)(outpos.x,outpos.y,outpos.z,col);\r\n}\r\n@nextXform@", xformEntry.Value.nameValue);
      code = this.aRX.Replace(code, GenerateKernel.FormatBufferOffset(offset));
      code = this.bRX.Replace(code, GenerateKernel.FormatBufferOffset(offset + 1));
      code = this.cRX.Replace(code, GenerateKernel.FormatBufferOffset(offset + 2));
      code = this.dRX.Replace(code, GenerateKernel.FormatBufferOffset(offset + 3));
      code = this.eRX.Replace(code, GenerateKernel.FormatBufferOffset(offset + 4));
      code = this.fRX.Replace(code, GenerateKernel.FormatBufferOffset(offset + 5));
      code = this.gRX.Replace(code, GenerateKernel.FormatBufferOffset(offset + 6));
      code = this.hRX.Replace(code, GenerateKernel.FormatBufferOffset(offset + 7));
      code = this.iRX.Replace(code, GenerateKernel.FormatBufferOffset(offset + 8));
      code = this.jRX.Replace(code, GenerateKernel.FormatBufferOffset(offset + 9));
      code = this.kRX.Replace(code, GenerateKernel.FormatBufferOffset(offset + 10));
      code = this.lRX.Replace(code, GenerateKernel.FormatBufferOffset(offset + 11));
      code = this.colIndexRX.Replace(code, GenerateKernel.FormatBufferOffset(offset + 12));
      code = this.colSpeedRX.Replace(code, GenerateKernel.FormatBufferOffset(offset + 13));
      // Each variation call receives the xform's own offset through @offset@. The single result is
      // wrapped as a one-element sequence for the concat in XformCodeSequence.
      return SeqModule.Singleton<string>(GenerateKernel.CreateVariationReplacer(this.weightRX, this.varRX, this.insideVarRX, this.varParamRX, this.offsetRX, xformEntry.Value.varsValue, offset + 14, offset).Invoke(code));
    }
  }
  /// <summary>
  /// Yields every xform function in the repository's order. Rather than yield items one by one, it
  /// maps XformCodeFunction over the repository and hands the concatenated result to the base class
  /// as the sequence to continue with.
  /// </summary>
  internal sealed class XformCodeSequence : GeneratedSequenceBase<string>
  {
    public Dictionary<string, Xform> xformRepo;
    public Regex weightRX;
    public Regex xformRX;
    public Regex varRX;
    public Regex insideVarRX;
    public Regex colIndexRX;
    public Regex colSpeedRX;
    public Regex varParamRX;
    public Regex offsetRX;
    public Regex aRX;
    public Regex bRX;
    public Regex cRX;
    public Regex dRX;
    public Regex eRX;
    public Regex fRX;
    public Regex gRX;
    public Regex hRX;
    public Regex iRX;
    public Regex jRX;
    public Regex kRX;
    public Regex lRX;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public FSharpFunc<KeyValuePair<string, Xform>, IEnumerable<string>> xformCodeFunction;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public IEnumerable<KeyValuePair<string, Xform>> sources;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public int pc;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public string current;
    public XformCodeSequence(Dictionary<string, Xform> xformRepo, Regex weightRX, Regex xformRX, Regex varRX, Regex insideVarRX, Regex colIndexRX, Regex colSpeedRX, Regex varParamRX, Regex offsetRX, Regex aRX, Regex bRX, Regex cRX, Regex dRX, Regex eRX, Regex fRX, Regex gRX, Regex hRX, Regex iRX, Regex jRX, Regex kRX, Regex lRX, FSharpFunc<KeyValuePair<string, Xform>, IEnumerable<string>> xformCodeFunction, IEnumerable<KeyValuePair<string, Xform>> sources, int pc, string current)
    {
      this.xformRepo = xformRepo;
      this.weightRX = weightRX;
      this.xformRX = xformRX;
      this.varRX = varRX;
      this.insideVarRX = insideVarRX;
      this.colIndexRX = colIndexRX;
      this.colSpeedRX = colSpeedRX;
      this.varParamRX = varParamRX;
      this.offsetRX = offsetRX;
      this.aRX = aRX;
      this.bRX = bRX;
      this.cRX = cRX;
      this.dRX = dRX;
      this.eRX = eRX;
      this.fRX = fRX;
      this.gRX = gRX;
      this.hRX = hRX;
      this.iRX = iRX;
      this.jRX = jRX;
      this.kRX = kRX;
      this.lRX = lRX;
      this.xformCodeFunction = xformCodeFunction;
      this.sources = sources;
      this.pc = pc;
      this.current = current;
    }
    public override int GenerateNext(ref IEnumerable<string> next)
    {
      // Reached when the handed-over sequence has finished: the references are dropped and the
      // sequence ends.
      if (pc == 2)
      {
        sources = null;
        xformCodeFunction = null;
        pc = 3;
      }
      else if (pc != 3)
      {
        // First call: builds the per-xform function and points it at the repository.
        xformCodeFunction = new GenerateKernel.XformCodeFunction(weightRX, xformRX, varRX, insideVarRX, colIndexRX, colSpeedRX, varParamRX, offsetRX, aRX, bRX, cRX, dRX, eRX, fRX, gRX, hRX, iRX, jRX, kRX, lRX);
        sources = xformRepo;
        pc = 2;
        next = SeqModule.Concat<IEnumerable<string>, string>(SeqModule.Map<KeyValuePair<string, Xform>, IEnumerable<string>>(xformCodeFunction, sources));
        // 2 tells the base class to continue with next instead of this object, so the concatenated
        // strings are enumerated in its place.
        return 2;
      }
      current = null;
      return 0;
    }
    public override void Close()
    {
      pc = 3;
      current = null;
    }
    public override bool CheckClose
    {
      get
      {
        // No enumerator of its own to dispose, so no Close is needed on early exit.
        return false;
      }
    }
    [System.Diagnostics.DebuggerNonUserCode]
    public override string LastGenerated
    {
      get
      {
        return current;
      }
    }
    [System.Diagnostics.DebuggerNonUserCode]
    public override IEnumerator<string> GetFreshEnumerator()
    {
      return new GenerateKernel.XformCodeSequence(xformRepo, weightRX, xformRX, varRX, insideVarRX, colIndexRX, colSpeedRX, varParamRX, offsetRX, aRX, bRX, cRX, dRX, eRX, fRX, gRX, hRX, iRX, jRX, kRX, lRX, null, null, 0, null);
    }
  }

  /// <summary>
  /// Precondition: both trees are the same case, because CompareTo checks tags first; a mismatched
  /// pair would fail the cast. Branches compare weights first, and the final else, reached for NaN,
  /// defers to F#'s generic comparer. Equal weights fall through to the left subtrees, then the
  /// right ones.
  /// </summary>
  internal static int CompareNodes(DecisionTree @this, DecisionTree obj, Unit unitVar)
  {
    System.Collections.IComparer genericComparer = LanguagePrimitives.GenericComparer;
    if (@this is DecisionTree.Branch)
    {
      DecisionTree.Branch thisBranch = (DecisionTree.Branch)@this;
      DecisionTree.Branch objBranch = (DecisionTree.Branch)obj;
      float weight = thisBranch.item1;
      float objWeight = objBranch.item1;
      int num;
      if (weight < objWeight)
      {
        num = -1;
      }
      else if (weight > objWeight)
      {
        num = 1;
      }
      else if (weight == objWeight)
      {
        num = 0;
      }
      else
      {
        num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(genericComparer, weight, objWeight);
      }
      if (num != 0)
      {
        return num;
      }
      int num2 = thisBranch.item2.CompareTo((object)objBranch.item2, genericComparer);
      if (num2 != 0)
      {
        return num2;
      }
      return thisBranch.item3.CompareTo((object)objBranch.item3, genericComparer);
    }
    DecisionTree.Leaf thisLeaf = (DecisionTree.Leaf)@this;
    DecisionTree.Leaf objLeaf = (DecisionTree.Leaf)obj;
    return thisLeaf.item.CompareTo((object)objLeaf.item, genericComparer);
  }
  /// <summary>
  /// Emits an OpenCL read of one flame buffer slot, such as "flameBuffer[12]" for 12; the invariant
  /// culture keeps the index as plain digits.
  /// </summary>
  internal static string FormatBufferOffset(int offset)
  {
    return "flameBuffer[" + offset.ToString(CultureInfo.InvariantCulture) + "]";
  }
  /// <summary>
  /// Reinterprets a slot's bits as an int in the kernel, so integer values such as state steps and
  /// discard flags are stored as bit patterns in the float buffer.
  /// </summary>
  internal static string FormatAsIntBufferOffset(int offset)
  {
    return "as_int(flameBuffer[" + offset.ToString(CultureInfo.InvariantCulture) + "])";
  }
  /// <summary>
  /// A branch returns its stored sum; a leaf returns its link's weightValue.
  /// </summary>
  internal static float GetWeight(DecisionTree decisionTree)
  {
    float result;
    if (decisionTree is DecisionTree.Branch)
    {
      result = ((DecisionTree.Branch)decisionTree).item1;
    }
    else
    {
      DecisionTree.Leaf leaf = (DecisionTree.Leaf)decisionTree;
      result = leaf.item.weightValue;
    }
    return result;
  }
  /// <summary>
  /// Repeatedly sorts the forest by weight and merges the two lightest trees into a branch, the
  /// lighter on the left, until a single tree is left in the list. Example: weights 0.2, 0.3 and
  /// 0.5 first merge into a 0.5 branch over 0.2 and 0.3, then into a 1.0 root over that branch and
  /// the 0.5 leaf.
  /// </summary>
  internal static FSharpList<DecisionTree> CombineLightestNodes(FSharpFunc<DecisionTree, float> getWeight, FSharpList<DecisionTree> decisionTree)
  {
      while(true)
      {
          // A one-element list is the only stopping point; each pass shortens the list by one.
          if (decisionTree.TailOrNull != null && decisionTree.TailOrNull.TailOrNull == null)
          {
              break;
          }
          // SortBy is stable, so trees of equal weight keep their order; in the example, the new
          // 0.5 branch stays ahead of the 0.5 leaf and becomes the root's left child.
          FSharpList<DecisionTree> sortedByWeight = ListModule.SortBy<DecisionTree, float>(getWeight, decisionTree);
          decisionTree = FSharpList<DecisionTree>.Cons(DecisionTree.NewBranch(GenerateKernel.GetWeight(sortedByWeight.Head) + GenerateKernel.GetWeight(sortedByWeight.Tail.Head), sortedByWeight.Head, sortedByWeight.Tail.Head), sortedByWeight.Tail.Tail);
      }
      return decisionTree;
  }
  internal static FSharpList<DecisionTree> BuildDecisionTree(FSharpFunc<DecisionTree, float> getWeight, FSharpList<XformNodeLink> links)
  {
    // Each link becomes a leaf first, and the merging then pairs them by weight.
    return GenerateKernel.CombineLightestNodes(getWeight, SeqModule.ToList<DecisionTree>(new GenerateKernel.LeafSequence(links, null, null, 0, null)));
  }
  /// <summary>
  /// Emits nested if/else code for the tree. weight is the total weight of everything left of this
  /// subtree, so a branch tests rnd against that total plus its own left subtree's weight. For the
  /// 0.2/0.3/0.5 tree, the root tests rnd &lt;= 0.5 and its left branch tests rnd &lt;= 0.2. Each
  /// link therefore owns a slice of rnd's range equal to its weight.
  /// </summary>
  internal static string BuildTreeKernelCode(Regex labelRX, Regex weightRX, Regex tabRX, Regex leftRX, Regex rightRX, Regex nodeIndexRX, Regex opacityRX, Regex stateRX, Regex discardRX, bool initial, DecisionTree decisionTree, string code, int tabStop, float weight)
  {
    string result;
    if (decisionTree is DecisionTree.Leaf)
    {
      XformNodeLink link = ((DecisionTree.Leaf)decisionTree).item;
      string template;
      // initial picks the entry-case text as the leaf; both callers here pass false, so leaves
      // emit the state-update block.
      if (initial)
      {
        template = "case @nodeIndex@:\r\n    {\r\n        oldPoint = loadPoint(@nodeIndex@,randStates,pointOffset,pointStage,pointPool);\r\n        @continue@\r\n    }break;\r\n    @branch@";
      }
      else
      {
        // The state-update block adds the link's step to state and keeps dstate as the step. It
        // masks state with WARP_SIZE-1, sets opacity and the discard flag, and names the target
        // node in nextState.
        template = "state += @state@;\r\n@TAB@dstate = @state@;\r\n@TAB@state &= (WARP_SIZE-1);\r\n@TAB@opacity = @opacity@;\r\n@TAB@discard = @discard@;\r\n@TAB@nextState = @nodeIndex@;";
      }
      // @TAB@ is resolved at this leaf's depth before the slot reads are inserted.
      string left = tabRX.Replace(labelRX.Replace(template, link.nextValue.nameValue), new string('\t', tabStop));
      // Link slot layout: offset+1 holds the state step and offset+3 the discard flag, both read
      // as ints, while offset+2 holds the opacity as a float. Example: a link at offset 60 reads
      // its state step from as_int(flameBuffer[61]).
      left = stateRX.Replace(left, GenerateKernel.FormatAsIntBufferOffset(link.offsetValue + 1));
      left = discardRX.Replace(left, GenerateKernel.FormatAsIntBufferOffset(link.offsetValue + 3));
      left = opacityRX.Replace(left, GenerateKernel.FormatBufferOffset(link.offsetValue + 2));
      // nextState gets the index of the node this link leads to.
      result = nodeIndexRX.Replace(left, link.nextValue.indexValue.ToString(CultureInfo.InvariantCulture));
    }
    else
    {
      DecisionTree.Branch branch = (DecisionTree.Branch)decisionTree;
      DecisionTree right = branch.item3;
      DecisionTree left = branch.item2;
      // The left subtree keeps the same cumulative start, and the right one starts after the
      // left's weight; both are indented one tab deeper.
      string leftCode = GenerateKernel.BuildTreeKernelCode(labelRX, weightRX, tabRX, leftRX, rightRX, nodeIndexRX, opacityRX, stateRX, discardRX, initial, left, code, tabStop + 1, weight);
      string rightCode = GenerateKernel.BuildTreeKernelCode(labelRX, weightRX, tabRX, leftRX, rightRX, nodeIndexRX, opacityRX, stateRX, discardRX, initial, right, code, tabStop + 1, weight + GenerateKernel.GetWeight(left));
      // Same value passed to the right subtree above; it becomes this branch's threshold text.
      float split = weight + GenerateKernel.GetWeight(left);
      string threshold = split.ToString(CultureInfo.InvariantCulture);
      // The children's @TAB@ markers are already resolved, so this replacement indents only this
      // level's braces and else.
      result = tabRX.Replace(rightRX.Replace(leftRX.Replace(weightRX.Replace(code, threshold), leftCode), rightCode), new string('\t', tabStop));
    }
    return result;
  }
  internal static FSharpFunc<string, Tuple<string, string>> CreateNodeCodeReplacer(Regex labelRX, Regex weightRX, Regex tabRX, Regex leftRX, Regex rightRX, Regex nodeIndexRX, Regex opacityRX, Regex stateRX, Regex discardRX, FSharpList<XformNodeLink> links, bool initial)
  {
    return new GenerateKernel.DecisionTreeKernelBuilder(labelRX, weightRX, tabRX, leftRX, rightRX, nodeIndexRX, opacityRX, stateRX, discardRX, links, initial);
  }
  internal static FSharpFunc<string, string> CreateBranchReplacer(Regex branchRX, FSharpList<string> codeSegs)
  {
    return new GenerateKernel.BranchReplacer(branchRX, codeSegs);
  }
  /// <summary>
  /// Appends ",flameBuffer[k]" for each value, counting k up from offset, then removes the marker,
  /// and returns the code with the first unused slot. Example: two values starting at offset 25
  /// give ",flameBuffer[25],flameBuffer[26]" and 27; an empty list returns the offset unchanged.
  /// </summary>
  internal static Tuple<string, int> ReplaceVarParams(Regex varParamRX, FSharpList<float> varParamVals, string code, int offset)
  {
      GenerateKernel.VarParamReplacerClosure replacer = new GenerateKernel.VarParamReplacerClosure(varParamRX);
      if (varParamVals.TailOrNull != null)
      {
          // The inserted text ends with @varParam@, so the recursive call appends after it.
          string item = varParamRX.Replace(code, "," + GenerateKernel.FormatBufferOffset(offset) + "@varParam@");
          return replacer.Invoke(varParamVals.Tail, item, offset + 1);
      }
      return new Tuple<string, int>(varParamRX.Replace(code, ""), offset);
  }
  internal static FSharpFunc<string, string> CreateVariationReplacer(Regex weightRX, Regex varRX, Regex insideVarRX, Regex varParamRX, Regex offsetRX, FSharpList<Variation> vars, int varOffset, int baseOffset)
  {
    return new GenerateKernel.VariationReplacer(weightRX, varRX, insideVarRX, varParamRX, offsetRX, vars, varOffset, baseOffset);
  }
  internal static FSharpFunc<string, string> CreateNextXformReplacer(Regex nextXformRX, FSharpList<string> codeSegs)
  {
    return new GenerateKernel.NextXformReplacer(nextXformRX, codeSegs);
  }
  internal static FSharpFunc<string, string> CreateVarParamDeclReplacer(Regex varParamRX, FSharpList<string> parms)
  {
    return new GenerateKernel.VarParamDeclReplacer(varParamRX, parms);
  }
  internal static FSharpFunc<string, string> CreateVariationDefReplacer(Regex varRX, Regex insideVarRX, Regex varCodeRX, Regex varParamRX, FSharpList<VariationDef> vars)
  {
    return new GenerateKernel.VariationDefReplacer(varRX, insideVarRX, varCodeRX, varParamRX, vars);
  }
  /// <summary>
  /// Generates OpenCL C code for an iterate kernel given a flame and the device that will compile and run it.
  /// </summary>
  public static string generateIterateKernel<a>(FlameParameter flame, ComputeDevice device, a numPages)
  {
    Dictionary<string, XformNode> xformNodeRepo = flame.xformNodeRepoValue;
    Dictionary<string, Xform> xformRepo = flame.xformRepoValue;
    FSharpList<VariationDef> variationRepo = flame.varRepoValue;
    string readPaletteFunc;
    // With image support, the palette is an image2d_t read through a sampler with normalized
    // coordinates, repeat addressing and linear filtering; otherwise it is a float buffer read by
    // the read_image helper defined below.
    if (device.ImageSupport)
    {
      readPaletteFunc = "read_imagef(palette, paletteSampler, (float2)(point.w,0.0f))";
    }
    else
    {
      readPaletteFunc = "read_image(palette,palLength,point.w)";
    }
    string paletteSampler;
    if (device.ImageSupport)
    {
      paletteSampler = "const sampler_t paletteSampler = CLK_NORMALIZED_COORDS_TRUE | CLK_ADDRESS_REPEAT | CLK_FILTER_LINEAR;";
    }
    else
    {
      // The fallback wraps the index into [0,1), scales it by the palette length and blends the
      // two neighbouring entries linearly. Example: length 256 and index 1.25 wrap to 0.25 and
      // scale to 64, reading entry 64 alone because the fraction is 0.
      paletteSampler = "float4 read_image(global float * image, int length, float index)\r\n{\r\n    float clampedIndex = index - floor(index);\r\n    float scaledIndex = clampedIndex*(float)length;\r\n    int iLow = floor(scaledIndex);\r\n    int iHigh = ceil(scaledIndex);\r\n    float iFract = scaledIndex - floor(scaledIndex);\r\n    float4 c0 = ((global float4 *) image)[iLow];\r\n    float4 c1 = ((global float4 *) image)[iHigh];\r\n    return iFract*c1+(1.0f-iFract)*c0;\r\n}";
    }
    string paletteArg;
    if (device.ImageSupport)
    {
      paletteArg = "read_only image2d_t palette";
    }
    else
    {
      paletteArg = "global float* palette";
    }
    // Each regex matches one literal @name@ marker in the templates; the same instances are shared
    // by all builders below.
    Regex labelRX = new Regex("@label@");
    Regex weightRX = new Regex("@weight@");
    Regex branchRX = new Regex("@branch@");
    Regex tabRX = new Regex("@TAB@");
    Regex leftRX = new Regex("@left@");
    Regex rightRX = new Regex("@right@");
    Regex nodeIndexRX = new Regex("@nodeIndex@");
    Regex opacityRX = new Regex("@opacity@");
    Regex stateRX = new Regex("@state@");
    Regex discardRX = new Regex("@discard@");
    Regex xformRX = new Regex("@xform@");
    Regex nextXformRX = new Regex("@nextXform@");
    Regex nextNodeRX = new Regex("@nextNode@");
    Regex varRX = new Regex("@var@");
    Regex insideVarRX = new Regex("@insideVar@");
    Regex varCodeRX = new Regex("@varCode@");
    Regex colIndexRX = new Regex("@colIndex@");
    Regex colSpeedRX = new Regex("@colSpeed@");
    Regex varParamRX = new Regex("@varParam@");
    Regex pointXchgRX = new Regex("@pointXchg@");
    Regex storePointRX = new Regex("@storePoint@");
    Regex loadPointRX = new Regex("@loadPoint@");
    Regex numNodesRX = new Regex("@numNodes@");
    Regex pragmasRX = new Regex("@pragmas@");
    Regex rasterizePointRX = new Regex("@rasterizePoint@");
    Regex offsetRX = new Regex("@offset@");
    Regex continueRX = new Regex("@continue@");
    Regex readPaletteRX = new Regex("@readPalette@");
    Regex paletteSamplerRX = new Regex("@paletteSampler@");
    Regex paletteRX = new Regex("@palette@");
    Regex aRX = new Regex("@a@");
    Regex bRX = new Regex("@b@");
    Regex cRX = new Regex("@c@");
    Regex dRX = new Regex("@d@");
    Regex eRX = new Regex("@e@");
    Regex fRX = new Regex("@f@");
    Regex gRX = new Regex("@g@");
    Regex hRX = new Regex("@h@");
    Regex iRX = new Regex("@i@");
    Regex jRX = new Regex("@j@");
    Regex kRX = new Regex("@k@");
    Regex lRX = new Regex("@l@");
    // Listed so that ListModule.Map can turn each node into its entry case for the @branch@ slot.
    FSharpList<XformNode> xformNodeList = SeqModule.ToList<XformNode>(new GenerateKernel.XformNodeSequence(flame, null, null, 0, null));
    FSharpList<string> branchCode = ListModule.Map<XformNode, string>(new GenerateKernel.NodeCodeBuilder(labelRX, weightRX, tabRX, leftRX, rightRX, nodeIndexRX, opacityRX, stateRX, discardRX, continueRX), xformNodeList);
    // One main-loop case per node, spliced later at @nextNode@.
    FSharpList<string> nextNodeCode = SeqModule.ToList<string>(new GenerateKernel.KernelCodeSequence(xformNodeRepo, labelRX, weightRX, tabRX, leftRX, rightRX, nodeIndexRX, opacityRX, stateRX, discardRX, xformRX, storePointRX, loadPointRX, continueRX, default(KeyValuePair<string, XformNode>), null, 0, null));
    // One OpenCL function per xform, with its variations already inlined and its @var@ cleared.
    FSharpList<string> nextXformCode = SeqModule.ToList<string>(new GenerateKernel.XformCodeSequence(xformRepo, weightRX, xformRX, varRX, insideVarRX, colIndexRX, colSpeedRX, varParamRX, offsetRX, aRX, bRX, cRX, dRX, eRX, fRX, gRX, hRX, iRX, jRX, kRX, lRX, null, null, 0, null));
    // The last 12 flameBuffer slots hold the coefficients used by rasterizePoint. Example:
    // sizeValue 100 puts @a@ at flameBuffer[88] and @l@ at flameBuffer[99].
    int numVarOffsets = flame.sizeValue - 12;
    // rasterizePoint adds the translation (d,h,l) before the 3x3 part, whereas the xform functions
    // add it after. x selects a slice among numPages plus the offset within it, y maps [-1,1] onto
    // [0,dim.y], and page stays -1 for slices outside the lookup table.
    string rasterizePointCode = "int4 rasterizePoint(float4 point, int2 dim, local volatile unsigned int* randStates, constant float* flameBuffer, local int* pageLookupTable, int numPages)\r\n{\r\n    point = point+(float4)(@d@,@h@,@l@,0.0f);\r\n    float4 pos = point.xxxx*(float4)(@a@,@e@,@i@,0.0f)+point.yyyy*(float4)(@b@,@f@,@j@,0.0f)+point.zzzz*(float4)(@c@,@g@,@k@,0.0f);\r\n    float xpos = /*@numSlices*pixelAdjust@*/((float)numPages)*(0.5f+0.5f*pos.x);\r\n    float slice = floor(xpos);\r\n    int page = -1;\r\n    if ((slice < numPages) && (slice >=0))\r\n        page = pageLookupTable[(int) slice];\r\n    float xd = (xpos-slice)*ceil(((float)dim.x)/((float)numPages));\r\n    float yd = ((0.5f+0.5f*pos.y))*(float)dim.y;\r\n    return (int4)((int)xd,(int)yd,page,0);\r\n}";
    rasterizePointCode = aRX.Replace(rasterizePointCode, GenerateKernel.FormatBufferOffset(numVarOffsets));
    rasterizePointCode = bRX.Replace(rasterizePointCode, GenerateKernel.FormatBufferOffset(numVarOffsets + 1));
    rasterizePointCode = cRX.Replace(rasterizePointCode, GenerateKernel.FormatBufferOffset(numVarOffsets + 2));
    rasterizePointCode = dRX.Replace(rasterizePointCode, GenerateKernel.FormatBufferOffset(numVarOffsets + 3));
    rasterizePointCode = eRX.Replace(rasterizePointCode, GenerateKernel.FormatBufferOffset(numVarOffsets + 4));
    rasterizePointCode = fRX.Replace(rasterizePointCode, GenerateKernel.FormatBufferOffset(numVarOffsets + 5));
    rasterizePointCode = gRX.Replace(rasterizePointCode, GenerateKernel.FormatBufferOffset(numVarOffsets + 6));
    rasterizePointCode = hRX.Replace(rasterizePointCode, GenerateKernel.FormatBufferOffset(numVarOffsets + 7));
    rasterizePointCode = iRX.Replace(rasterizePointCode, GenerateKernel.FormatBufferOffset(numVarOffsets + 8));
    rasterizePointCode = jRX.Replace(rasterizePointCode, GenerateKernel.FormatBufferOffset(numVarOffsets + 9));
    rasterizePointCode = kRX.Replace(rasterizePointCode, GenerateKernel.FormatBufferOffset(numVarOffsets + 10));
    rasterizePointCode = lRX.Replace(rasterizePointCode, GenerateKernel.FormatBufferOffset(numVarOffsets + 11));
    // The kernel template. It holds a TausStep-based random generator kept per lane in local
    // memory, point load and store through a per-node pool, and drawPoint, which adds palette
    // colour into a paged render buffer. renderBatch first runs the entry switch (@branch@) on
    // each lane's saved state, then MAX_ITERATIONS passes of the main switch (@nextNode@).
    // WARP_SIZE, BLOCK_SIZE, NUM_POINTS_PER_NODE, MAX_ITERATIONS and PAGE_LOOKUP_TABLE_LENGTH are
    // not defined in this text, so the OpenCL build must define them.
    string kernelTemplate = "@pragmas@\r\n#define PI 3.1415926536f\r\n\r\nconstant int shift1[4] = {6, 2, 13, 3};\r\nconstant int shift2[4] = {13, 27, 21, 12};\r\nconstant int shift3[4] = {18, 2, 7, 13};\r\nconstant unsigned int offset[4] = {4294967294, 4294967288, 4294967280, 4294967168};\r\n\r\n@paletteSampler@\r\n\r\nunsigned int TausStep(unsigned int z, int s1, int s2, int s3, unsigned int M)\r\n{\r\n    unsigned int b = ((z << s1) ^ z) >> s2;\r\n    return (((z & M) << s3) ^b);\r\n}\r\n\r\nunsigned int RAND_INT(local volatile unsigned int* randStates)\r\n{\r\n    unsigned int index = get_local_id(0);\r\n    unsigned int i2 = get_local_id(0)&~(WARP_SIZE-1);\r\n    randStates[index] = TausStep(randStates[index], shift1[index&3], shift2[index&3], shift3[index&3], offset[index&3]);\r\n    return (randStates[index&(WARP_SIZE-1)+i2]^randStates[(index+1)&(WARP_SIZE-1)+i2]^randStates[(index+2)&(WARP_SIZE-1)+i2]^randStates[(index+3)&(WARP_SIZE-1)+i2]);\r\n}\r\n\r\n#define randInt(void) RAND_INT(randStates)\r\n\r\nunsigned int RAND_INT_WARP(local volatile unsigned int* randStates)\r\n{\r\n    unsigned int index = get_local_id(0);\r\n    unsigned int i2 = get_local_id(0)&~(WARP_SIZE-1);\r\n    randStates[index] = TausStep(randStates[index], shift1[index&3], shift2[index&3], shift3[index&3], offset[index&3]);\r\n    return (randStates[i2]^randStates[i2+1]^randStates[i2+2]^randStates[i2+3]);\r\n}\r\n\r\n#define randIntWarp(void) RAND_INT(randStates)\r\n\r\nfloat RAND_FLOAT(local volatile unsigned int* randStates)\r\n{\r\n    unsigned int y = randInt();\r\n    return as_float((y&0x007FFFFF)|0x3F800000)-1.0f;\r\n}\r\n\r\n#define randFloat(void) RAND_FLOAT(randStates)\r\n\r\nfloat RAND_FLOAT_WARP(local volatile unsigned int* randStates)\r\n{\r\n    unsigned int y = randIntWarp();\r\n    return as_float((y&0x007FFFFF)|0x3F800000)-1.0f;\r\n}\r\n\r\n#define randFloatWarp(void) RAND_FLOAT_WARP(randStates)\r\n\r\nfloat4 loadPoint(int nodeIndex, local volatile unsigned int * randStates,local volatile unsigned int * pointOffset,local volatile float * pointStage, global volatile float* pointPool)\r\n{\r\n    unsigned int index = get_local_id(0);\r\n    pointOffset[index] = 4*(nodeIndex*NUM_POINTS_PER_NODE+randInt()%NUM_POINTS_PER_NODE);\r\n    return (float4)(pointPool[pointOffset[index]],pointPool[pointOffset[index]+1],pointPool[pointOffset[index]+2],pointPool[pointOffset[index]+3]);\r\n}\r\n\r\n@pointXchg@\r\n\r\n@rasterizePoint@\r\n\r\nvoid drawPoint(global volatile float4* renderBuffer, @palette@, int2 dim, float4 point, local volatile unsigned int* randStates, float opacity, constant float* flameBuffer, int palLength,local int * pageLookupTable, int numPages,int pageSize)\r\n{\r\n    int4 coords = rasterizePoint(point, dim, randStates,flameBuffer,pageLookupTable,numPages);\r\n    if ((coords.y >= 0.0f)&&(coords.y < dim.y)&&(coords.z != -1))\r\n    {\r\n        float4 color = opacity*@readPalette@;\r\n        renderBuffer[pageSize*coords.z/16+coords.y*(int)ceil(((float)dim.x)/((float)numPages))+coords.x]+=color;\r\n    }\r\n}\r\n\r\n@var@\r\n@nextXform@\r\n\r\nkernel void renderBatch(global volatile float *renderBuffer1,global unsigned int* randSeeds, global unsigned int* discardStates, global volatile float *pointPool, global int* stateStacks, global int* oldStateIndices, global int* pageLookups, constant float* flameBuffer, @palette@, int xdim, int ydim, int palLength, int numPages, int pageSize)\r\n{   \r\n    int2 dimension = (int2)(xdim,ydim);\r\n    local volatile unsigned int randStates[BLOCK_SIZE];\r\n    randStates[get_local_id(0)]=randSeeds[get_global_id(1)*get_global_size(0)+get_global_id(0)];\r\n    local volatile unsigned int pointOffset[BLOCK_SIZE];\r\n    local volatile float pointStage[BLOCK_SIZE*4];\r\n    local int stateStack[BLOCK_SIZE];\r\n    local int pageLookupTable[PAGE_LOOKUP_TABLE_LENGTH];\r\n    const int warpOffset = get_local_id(0)&~(WARP_SIZE-1);\r\n    global volatile float4 * renderBuffer = (global float4*) renderBuffer1;\r\n    float4 oldPoint;\r\n    int dstate = 0;\r\n    float rnd = 0.0f;\r\n    float4 point;\r\n    float colIndex;\r\n    float opacity;\r\n    for (int n = 0; n < PAGE_LOOKUP_TABLE_LENGTH; n += get_global_size(0))\r\n    {\r\n        int i = n+get_local_id(0);\r\n        if (i < PAGE_LOOKUP_TABLE_LENGTH)\r\n            pageLookupTable[i] = pageLookups[i];\r\n    }\r\n    barrier(CLK_LOCAL_MEM_FENCE);\r\n    unsigned int discard = discardStates[(get_global_id(1)*get_global_size(0)+get_global_id(0))>>5];\r\n    unsigned int iterCount;\r\n    stateStack[get_local_id(0)] = stateStacks[get_global_id(1)*get_global_size(0)+get_global_id(0)];\r\n    unsigned int state=oldStateIndices[(get_global_id(1)*get_global_size(0)+get_global_id(0))>>5];\r\n    unsigned int nextState=0;\r\n    rnd = randFloatWarp();\r\n    switch (stateStack[state+warpOffset])\r\n    {\r\n    @branch@\r\n    }\r\n    for (int iterations=0; iterations<MAX_ITERATIONS; iterations++)\r\n    {\r\n        switch (nextState)\r\n        {\r\n        @nextNode@\r\n        }\r\n    }\r\n    randSeeds[get_global_id(1)*get_global_size(0)+get_global_id(0)]=randStates[get_local_id(0)];\r\n    stateStacks[get_global_id(1)*get_global_size(0)+get_global_id(0)]=stateStack[get_local_id(0)];\r\n    oldStateIndices[(get_global_id(1)*get_global_size(0)+get_global_id(0))/WARP_SIZE] = state;\r\n    discardStates[(get_global_id(1)*get_global_size(0)+get_global_id(0))/WARP_SIZE] = discard;\r\n}";
    // The node cases are spliced first, then the xform functions at @nextXform@. The xform bodies
    // arrive with their own @var@ already cleared, so the variation-definition pass that follows
    // fills only the template's @var@ slot.
    string code = GenerateKernel.CreateNextXformReplacer(nextXformRX, nextXformCode).Invoke(GenerateKernel.ReplaceNextNodes(nextNodeRX, nextNodeCode, kernelTemplate));
    // Variation definitions go in at @var@, then storePoint at @pointXchg@; storePoint copies the
    // point through pointStage into the pool slot that loadPoint last chose for this lane.
    code = pointXchgRX.Replace(GenerateKernel.CreateVariationDefReplacer(varRX, insideVarRX, varCodeRX, varParamRX, variationRepo).Invoke(code), "void storePoint(float4 point, local volatile unsigned int * pointOffset,local volatile float * pointStage, global volatile float* pointPool)\r\n{\r\n    unsigned int index = get_local_id(0);\r\n    pointStage[index*4] = point.x;\r\n    pointStage[index*4+1]=point.y;\r\n    pointStage[index*4+2]=point.z;\r\n    pointStage[index*4+3]=point.w;\r\n    for (int n = 0; n < 4; n++)\r\n        pointPool[pointOffset[index]+n]=pointStage[index*4+n];\r\n}");
    // The node count, taken from the same repository that produced the node cases.
    code = numNodesRX.Replace(code, xformNodeRepo.Values.Count.ToString(CultureInfo.InvariantCulture));
    // Disables the double-precision extension in the generated source.
    code = pragmasRX.Replace(code, "#pragma OPENCL EXTENSION cl_khr_fp64 : disable");
    code = rasterizePointRX.Replace(code, rasterizePointCode);
    code = readPaletteRX.Replace(code, readPaletteFunc);
    code = paletteSamplerRX.Replace(code, paletteSampler);
    // @palette@ occurs in both the drawPoint and renderBatch parameter lists, and Regex.Replace
    // fills both with the same declaration.
    code = paletteRX.Replace(code, paletteArg);
    // The entry cases go in last, one per node, and the trailing @branch@ marker is removed.
    return GenerateKernel.CreateBranchReplacer(branchRX, branchCode).Invoke(code);
  }
}
