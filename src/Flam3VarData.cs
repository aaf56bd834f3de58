using System;
using System.Collections.Generic;
using System.Linq;
using App.BitMasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Internals = App.BitMasks;
using Tupa = System.Tuple<string, string>;
using Tupa2 = System.Tuple<string, Microsoft.FSharp.Collections.FSharpList<string>>;

public static class Flam3VarData
{
    public static string getFlam3Alias(string name)
    {
        //Create dictionary of alias and name pairings
       var aliasDict = new Dictionary<string,string>(50);
       List<Tupa> aliasList = new List<Tupa>() { new Tupa("exp", "v_exp"),  new Tupa("log", "v_log"), new Tupa("sin", "v_sin"),  new Tupa("cos", "v_cos") ,
           new Tupa("tan", "v_tan"), new Tupa("sec", "v_sec") , new Tupa("csc", "v_csc") , new Tupa("cot", "v_cot"), new Tupa("sinh", "v_sinh"), new Tupa("cosh", "v_cosh"),
           new Tupa("tanh", "v_tanh"), new Tupa("sech", "v_sech"), new Tupa("csch", "v_csch"), new Tupa("coth", "v_coth"), new Tupa("cross", "v_cross")};

        foreach(var tup in aliasList){aliasDict.Add(tup.Item1, tup.Item2);}

        //Get the value of the key from the dictionary or, if not present, the current named variation
        string name2;
        return aliasDict.TryGetValue(name, out name2) ? name2 : name;
    }

    public static FSharpList<string> deAliasParameterNames(string name) //returns a list of equivalent parameter names, 1st is always base name.
    {
        var deAliasDictionary = new Dictionary<string, FSharpList<string>>();
        List<Tupa2> deAliasList = new List<Tupa2>() {
            new Tupa2("oscilloscope_separation", FSharpList<string>.Cons("oscope_separation", FSharpList<string>.Empty) ),
            new Tupa2("oscilloscope_frequency", FSharpList<string>.Cons("oscope_frequency", FSharpList<string>.Empty) ),
            new Tupa2("oscilloscope_amplitude", FSharpList<string>.Cons("oscope_amplitude", FSharpList<string>.Empty) ),
            new Tupa2("oscilloscope_damping", FSharpList<string>.Cons("oscope_damping", FSharpList<string>.Empty) )
        };
        foreach (var tup in deAliasList) { deAliasDictionary.Add(tup.Item1, tup.Item2); }
    
        FSharpList<string> alias;
        return deAliasDictionary.TryGetValue(name, out alias) ? FSharpList<string>.Cons(name, alias) : FSharpList<string>.Cons(name, FSharpList<string>.Empty);
    }

    public static Dictionary<string, FSharpList<string>> flam3Variations
    {
        get { return Internals.VariationTables.VariationParams; }
    }
    internal static Dictionary<string, FSharpList<string>> InternalVariations
    {
        get { return Internals.VariationTables.VariationParamsBuilder; }
    }
    internal static FSharpList<Tupa2> InternalVariationPairs {
        get { return Internals.VariationTables.VariationList; }
    }
    public static Dictionary<string, FSharpList<string>> flam3PreVariations{
       get { return Internals.VariationTables.PreTransformParams; }
    }
    internal static Dictionary<string, FSharpList<string>> InternalPreVariations { 
        get { return Internals.VariationTables.PreTransformParamsBuilder; }
    }
    internal static FSharpList<Tupa2> InternalPreVariationPairs {
        get { return Internals.VariationTables.PreTransformList; }
    }
    public static Dictionary<string, FSharpList<string>> flam3PostVariations{
       get { return Internals.VariationTables.PostTransformParams; }
    }
    internal static Dictionary<string, FSharpList<string>> InternalPostVariations{ 
        get { return Internals.VariationTables.PostTransformParamsBuilder; }
    }
    internal static FSharpList<Tupa2> InternalPostVariationPairs{
        get { return Internals.VariationTables.PostTransformList; }
    }

    [Serializable]
    internal class VariationTableAdder : FSharpFunc<Tupa2, Unit>
    {
        internal VariationTableAdder()
        {
        }

        public override Unit Invoke(Tupa2 x)
        {
            InternalVariations.Add(x.Item1, x.Item2);
            return null;
        }
    }

    [Serializable]
    internal class PreVariationTableAdder : FSharpFunc<Tupa2, Unit>
    {
        internal PreVariationTableAdder()
        {
        }

        public override Unit Invoke(Tupa2 x)
        {
            InternalPreVariations.Add(x.Item1, x.Item2);
            return null;
        }
    }

    [Serializable]
    internal class PostVariationTableAdder : FSharpFunc<Tupa2, Unit>
    {
        internal PostVariationTableAdder()
        {
        }

        public override Unit Invoke(Tupa2 x)
        {
            InternalPostVariations.Add(x.Item1, x.Item2);
            return null;
        }
    }
}
