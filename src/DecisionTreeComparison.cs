/*
 * Structural ordering and equality for DecisionTree, treating each tree as a Branch (a float and
 * two subtrees) or a Leaf. Both methods compare case tags first, then fields in order, recursing
 * into subtrees. The comparer-taking Equals tests the float with ==, while Equals(DecisionTree)
 * counts two NaN values as equal.
 */
using static FlameData;
using System;
using Microsoft.FSharp.Core;

public static partial class GenerateKernel  {
  public abstract partial class DecisionTree
  {
    public int CompareTo(object obj, System.Collections.IComparer comp)
    {
      // An obj that is not a DecisionTree throws InvalidCastException here; a null obj sorts below
      // any tree.
      DecisionTree other = (DecisionTree)obj;
      if (this != null)
      {
        if (other != null)
        {
          // Branch gets tag 0 and Leaf 1, so a Branch sorts before a Leaf: Branch against Leaf
          // returns 0 - 1 = -1.
          int thisTag = this is DecisionTree.Leaf ? 1 : 0;
          int objTag = other is DecisionTree.Leaf ? 1 : 0;
          if (thisTag == objTag)
          {
            if (this is DecisionTree.Branch)
            {
              DecisionTree.Branch thisBranch = (DecisionTree.Branch)this;
              DecisionTree.Branch objBranch = (DecisionTree.Branch)other;
              // The order is lexicographic: the float through CompareFloats, then item2, then
              // item3, so item3 decides only when the rest is equal.
              int num = CompareFloats(comp, thisBranch.item1, objBranch.item1);
              if (num != 0)
              {
                return num;
              }
              int num2 = thisBranch.item2.CompareTo((object)objBranch.item2, comp);
              if (num2 != 0)
              {
                return num2;
              }
              return thisBranch.item3.CompareTo((object)objBranch.item3, comp);
            }
            DecisionTree.Leaf thisLeaf = (DecisionTree.Leaf)this;
            DecisionTree.Leaf objLeaf = (DecisionTree.Leaf)other;
            return thisLeaf.item.CompareTo((object)objLeaf.item, comp);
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
        if (other != null)
        {
          return -1;
        }
        else
        {
          return 0;
        }
      }
    }
    public bool Equals(object obj, System.Collections.IEqualityComparer comp)
    {
      if (this != null)
      {
        // as makes an obj of another type compare unequal instead of throwing.
        DecisionTree other = obj as DecisionTree;
        if (other != null)
        {
          int thisTag = this is DecisionTree.Leaf ? 1 : 0;
          int objTag = other is DecisionTree.Leaf ? 1 : 0;
          if (thisTag == objTag)
          {
            if (this is DecisionTree.Branch)
            {
              DecisionTree.Branch thisBranch = (DecisionTree.Branch)this;
              DecisionTree.Branch objBranch = (DecisionTree.Branch)other;
              // == is false for NaN, so under this overload a Branch holding NaN is not equal even
              // to itself.
              if (thisBranch.item1 == objBranch.item1)
              {
                if (thisBranch.item2.Equals((object)objBranch.item2, comp))
                {
                  return thisBranch.item3.Equals((object)objBranch.item3, comp);
                }
                return false;
              }
              return false;
            }
            DecisionTree.Leaf thisLeaf = (DecisionTree.Leaf)this;
            DecisionTree.Leaf objLeaf = (DecisionTree.Leaf)other;
            return thisLeaf.item.Equals((object)objLeaf.item, comp);
          }
          return false;
        }
        return false;
      }
      return obj == null;
    }
    public bool Equals(DecisionTree obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          int thisTag = this is DecisionTree.Leaf ? 1 : 0;
          int objTag = obj is DecisionTree.Leaf ? 1 : 0;
          if (thisTag == objTag)
          {
            if (this is DecisionTree.Branch)
            {
              DecisionTree.Branch thisBranch = (DecisionTree.Branch)this;
              DecisionTree.Branch objBranch = (DecisionTree.Branch)obj;
              float weight = thisBranch.item1;
              float objWeight = objBranch.item1;
              // weight != weight holds only for NaN, so two NaN weights count as equal here; 0.0
              // and -0.0 also match through ==.
              bool sameWeight = (weight != weight && objWeight != objWeight) || weight == objWeight;
              if (sameWeight)
              {
                if (thisBranch.item2.Equals(objBranch.item2))
                {
                  return thisBranch.item3.Equals(objBranch.item3);
                }
                return false;
              }
              return false;
            }
            DecisionTree.Leaf thisLeaf = (DecisionTree.Leaf)this;
            DecisionTree.Leaf objLeaf = (DecisionTree.Leaf)obj;
            return thisLeaf.item.Equals(objLeaf.item);
          }
          return false;
        }
        return false;
      }
      return obj == null;
    }
  }
}
