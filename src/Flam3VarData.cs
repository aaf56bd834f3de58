/*
 * Maps variation and parameter names to their alternative spellings and exposes the variation
 * parameter tables held in VariationTables. getFlam3Alias and deAliasParameterNames each rebuild a
 * small lookup dictionary on every call and fall back to the input name when it has no entry. The
 * properties return the plain, pre-transform and post-transform tables, each as a finished
 * dictionary, a builder dictionary and a list of name-and-parameter pairs. The three adder classes
 * are F# function objects whose Invoke inserts one pair into the matching builder dictionary, so
 * they can be passed wherever an F# function from a pair to unit is expected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.BitMasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Internals = App.BitMasks;
using AliasPair = System.Tuple<string, string>;
using NamedList = System.Tuple<string, Microsoft.FSharp.Collections.FSharpList<string>>;

public static class Flam3VarData
{
    /// <summary>
    /// Returns the prefixed name for a bare exponential, log, trigonometric, hyperbolic or cross
    /// variation, e.g. "sin" gives "v_sin"; any other name, such as "v_sin" itself or "julia",
    /// comes back unchanged. A null name makes TryGetValue throw.
    /// </summary>
    public static string getFlam3Alias(string name)
    {
        //Create dictionary of alias and name pairings
       var aliasDict = new Dictionary<string,string>(50);
       // Keys must stay distinct, since the Add loop below throws on a duplicate key.
       List<AliasPair> aliasList = new List<AliasPair>() { new AliasPair("exp", "v_exp"),  new AliasPair("log", "v_log"), new AliasPair("sin", "v_sin"),  new AliasPair("cos", "v_cos") ,
           new AliasPair("tan", "v_tan"), new AliasPair("sec", "v_sec") , new AliasPair("csc", "v_csc") , new AliasPair("cot", "v_cot"), new AliasPair("sinh", "v_sinh"), new AliasPair("cosh", "v_cosh"),
           new AliasPair("tanh", "v_tanh"), new AliasPair("sech", "v_sech"), new AliasPair("csch", "v_csch"), new AliasPair("coth", "v_coth"), new AliasPair("cross", "v_cross")};

        foreach(var tup in aliasList){aliasDict.Add(tup.Item1, tup.Item2);}

        //Get the value of the key from the dictionary or, if not present, the current named variation
        string variationName;
        return aliasDict.TryGetValue(name, out variationName) ? variationName : name;
    }

    /// <summary>
    /// The returned list always starts with name; for a long oscilloscope parameter the short form
    /// follows, e.g. "oscilloscope_damping" gives [oscilloscope_damping; oscope_damping]. The
    /// mapping runs one way only: "oscope_damping" gives just [oscope_damping].
    /// </summary>
    public static FSharpList<string> deAliasParameterNames(string name) //returns a list of equivalent parameter names, 1st is always base name.
    {
        var deAliasDictionary = new Dictionary<string, FSharpList<string>>();
        List<NamedList> deAliasList = new List<NamedList>() {
            new NamedList("oscilloscope_separation", FSharpList<string>.Cons("oscope_separation", FSharpList<string>.Empty) ),
            new NamedList("oscilloscope_frequency", FSharpList<string>.Cons("oscope_frequency", FSharpList<string>.Empty) ),
            new NamedList("oscilloscope_amplitude", FSharpList<string>.Cons("oscope_amplitude", FSharpList<string>.Empty) ),
            new NamedList("oscilloscope_damping", FSharpList<string>.Cons("oscope_damping", FSharpList<string>.Empty) )
        };
        foreach (var tup in deAliasList) { deAliasDictionary.Add(tup.Item1, tup.Item2); }
    
        FSharpList<string> alias;
        return deAliasDictionary.TryGetValue(name, out alias) ? FSharpList<string>.Cons(name, alias) : FSharpList<string>.Cons(name, FSharpList<string>.Empty);
    }

    /// <summary>
    /// The flam3 properties return the finished tables, while the Internal ones return the builder
    /// dictionaries that the adders fill and the pair lists.
    /// </summary>
    public static Dictionary<string, FSharpList<string>> flam3Variations
    {
        get { return Internals.VariationTables.VariationParams; }
    }
    internal static Dictionary<string, FSharpList<string>> InternalVariations
    {
        get { return Internals.VariationTables.VariationParamsBuilder; }
    }
    internal static FSharpList<NamedList> InternalVariationPairs {
        get { return Internals.VariationTables.VariationList; }
    }
    public static Dictionary<string, FSharpList<string>> flam3PreVariations{
       get { return Internals.VariationTables.PreTransformParams; }
    }
    internal static Dictionary<string, FSharpList<string>> InternalPreVariations { 
        get { return Internals.VariationTables.PreTransformParamsBuilder; }
    }
    internal static FSharpList<NamedList> InternalPreVariationPairs {
        get { return Internals.VariationTables.PreTransformList; }
    }
    public static Dictionary<string, FSharpList<string>> flam3PostVariations{
       get { return Internals.VariationTables.PostTransformParams; }
    }
    internal static Dictionary<string, FSharpList<string>> InternalPostVariations{ 
        get { return Internals.VariationTables.PostTransformParamsBuilder; }
    }
    internal static FSharpList<NamedList> InternalPostVariationPairs{
        get { return Internals.VariationTables.PostTransformList; }
    }

    /// <summary>
    /// Adding a variation name already in the builder makes Dictionary.Add throw ArgumentException,
    /// so each pair's name must be new to that table.
    /// </summary>
    [Serializable]
    internal class VariationTableAdder : FSharpFunc<NamedList, Unit>
    {
        internal VariationTableAdder()
        {
        }

        public override Unit Invoke(NamedList x)
        {
            InternalVariations.Add(x.Item1, x.Item2);
            // F# represents unit as null, so null is the normal return for a unit-valued function.
            return null;
        }
    }

    [Serializable]
    internal class PreVariationTableAdder : FSharpFunc<NamedList, Unit>
    {
        internal PreVariationTableAdder()
        {
        }

        public override Unit Invoke(NamedList x)
        {
            InternalPreVariations.Add(x.Item1, x.Item2);
            return null;
        }
    }

    [Serializable]
    internal class PostVariationTableAdder : FSharpFunc<NamedList, Unit>
    {
        internal PostVariationTableAdder()
        {
        }

        public override Unit Invoke(NamedList x)
        {
            // Fills the post-transform builder through InternalPostVariations; a duplicate name
            // throws here just as in the other adders.
            InternalPostVariations.Add(x.Item1, x.Item2);
            return null;
        }
    }
}
