/*
 * Builds lookup tables once, in the static constructor, for three groups: variations,
 * pre-transforms and post-transforms. Each group has three fields: an F# list of name and
 * parameter-name tuples written out here, a dictionary taken from Flam3VarData after that class's
 * adder function has run over its own pair list, and an empty builder dictionary. The groups are
 * set up one after another. Every readonly field is assigned before any member of the class can be
 * read, and all fields are hidden from debugger variable views.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Collections;

namespace App.BitMasks {
    /// <summary>
    /// The explicit static constructor makes the runtime run it before the first access to any
    /// member; if it throws, every later access throws a TypeInitializationException.
    /// </summary>
    internal static class VariationTables {
        /// <summary>
        /// Holds the same dictionary object as Flam3VarData.InternalVariations, not a copy, so a
        /// change made through either field is seen through both.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Dictionary<string, FSharpList<string>> VariationParams;

        /// <summary>
        /// Created empty in the static constructor and not filled by code here; readonly fixes only
        /// the reference, so entries can still be added to it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Dictionary<string, FSharpList<string>> VariationParamsBuilder;

        /// <summary>
        /// Keeps the order in which the entries are written; each tuple holds a name and its
        /// parameter names, such as ("fan2", ["fan2_x", "fan2_y"]) or ("linear", []) for a
        /// variation without parameters.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly FSharpList<Tuple<string, FSharpList<string>>> VariationList;

        /// <summary>
        /// Shares the dictionary object of Flam3VarData.InternalPreVariations, in the same way as
        /// VariationParams.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Dictionary<string, FSharpList<string>> PreTransformParams;

        /// <summary>
        /// Starts empty, like VariationParamsBuilder.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Dictionary<string, FSharpList<string>> PreTransformParamsBuilder;

        /// <summary>
        /// Same tuple shape as VariationList, for the pre_ names.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly FSharpList<Tuple<string, FSharpList<string>>> PreTransformList;

        /// <summary>
        /// Shares the dictionary object of Flam3VarData.InternalPostVariations.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Dictionary<string, FSharpList<string>> PostTransformParams;

        /// <summary>
        /// Starts empty, like the other builders.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Dictionary<string, FSharpList<string>> PostTransformParamsBuilder;

        /// <summary>
        /// Same tuple shape as VariationList, for the post_ names.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly FSharpList<Tuple<string, FSharpList<string>>> PostTransformList;

        /// <summary>
        /// Neither the constructor nor an initializer sets it, so it starts at 0; unlike the other
        /// fields it is not readonly.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int VariationIndex;

        /// <summary>
        /// Copies the params array into an immutable F# list in the same order; when called with
        /// only a name, the array and the list are both empty.
        /// </summary>
        private static Tuple<string, FSharpList<string>> Entry(string name, params string[] parameters) {
            return new Tuple<string, FSharpList<string>>(name, ListModule.OfArray(parameters));
        }

        /// <summary>
        /// Each group follows the same order: create the builder, build the list, run the
        /// Flam3VarData adder, then take the dictionary. Readonly static fields can only be
        /// assigned here or in initializers.
        /// </summary>
        static VariationTables() {
            VariationParamsBuilder = new Dictionary<string, FSharpList<string>>();
            // Several entries, mostly the 3D ones, give their own name as the first parameter, for
            // example "julia3D" with "julia3D" and "julia3D_power". String comparison is
            // case-sensitive, so "ZCone" and "zcone" are two separate entries.
            VariationList = ListModule.OfArray(new[] {
                Entry("linear"),
                Entry("sinusoidal"),
                Entry("spherical"),
                Entry("swirl"),
                Entry("horseshoe"),
                Entry("polar"),
                Entry("handkerchief"),
                Entry("heart"),
                Entry("disc"),
                Entry("spiral"),
                Entry("hyperbolic"),
                Entry("diamond"),
                Entry("ex"),
                Entry("julia"),
                Entry("bent"),
                Entry("waves"),
                Entry("fisheye"),
                Entry("popcorn"),
                Entry("exponential"),
                Entry("power"),
                Entry("cosine"),
                Entry("rings"),
                Entry("fan"),
                Entry("blob", "blob_high", "blob_low", "blob_waves"),
                Entry("pdj", "pdj_a", "pdj_b", "pdj_c", "pdj_d"),
                Entry("fan2", "fan2_x", "fan2_y"),
                Entry("rings2", "rings2_val"),
                Entry("eyefish"),
                Entry("bubble"),
                Entry("cylinder"),
                Entry("perspective", "perspective_angle", "perspective_dist"),
                Entry("noise"),
                Entry("julian", "julian_power", "julian_dist"),
                Entry("juliascope", "juliascope_power", "juliascope_dist"),
                Entry("blur"),
                Entry("gaussian_blur"),
                Entry("radial_blur", "radial_blur_angle"),
                Entry("pie", "pie_slices", "pie_rotation", "pie_thickness"),
                Entry("ngon", "ngon_power", "ngon_sides", "ngon_corners", "ngon_circle"),
                Entry("curl", "curl_c1", "curl_c2"),
                Entry("rectangles", "rectangles_x", "rectangles_y"),
                Entry("arch"),
                Entry("tangent"),
                Entry("square"),
                Entry("rays"),
                Entry("blade"),
                Entry("secant"),
                Entry("twintrian"),
                Entry("v_cross"),
                Entry("disc2", "disc2_rot", "disc2_twist"),
                Entry("super_shape", "super_shape_m", "super_shape_n1", "super_shape_n2", "super_shape_n3", "super_shape_holes", "super_shape_rnd"),
                Entry("flower", "flower_holes", "flower_petals"),
                Entry("conic", "conic_holes", "conic_eccentricity"),
                Entry("parabola", "parabola_height", "parabola_width"),
                Entry("bent2", "bent2_x", "bent2_y"),
                Entry("bipolar", "bipolar_shift"),
                Entry("boarders"),
                Entry("butterfly"),
                Entry("cell", "cell_size"),
                Entry("cpow", "cpow_r", "cpow_i", "cpow_power"),
                Entry("curve", "curve_xamp", "curve_yamp", "curve_xlength", "curve_ylength"),
                Entry("edisc"),
                Entry("elliptic"),
                Entry("escher", "escher_beta"),
                Entry("foci"),
                Entry("lazysusan", "lazysusan_space", "lazysusan_twist", "lazysusan_spin", "lazysusan_x", "lazysusan_y"),
                Entry("loonie"),
                Entry("modulus", "modulus_x", "modulus_y"),
                Entry("oscilloscope", "oscilloscope_separation", "oscilloscope_frequency", "oscilloscope_amplitude", "oscilloscope_damping"),
                Entry("polar2"),
                Entry("popcorn2", "popcorn2_c", "popcorn2_x", "popcorn2_y"),
                Entry("scry"),
                Entry("separation", "separation_x", "separation_xinside", "separation_y", "separation_yinside"),
                Entry("split", "split_xsize", "split_ysize"),
                Entry("splits", "splits_x", "splits_y"),
                Entry("stripes", "stripes_space", "stripes_warp"),
                Entry("wedge", "wedge_angle", "wedge_hole", "wedge_count", "wedge_swirl"),
                Entry("wedge_julia", "wedge_julia_power", "wedge_julia_dist", "wedge_julia_count", "wedge_julia_angle"),
                Entry("wedge_sph", "wedge_sph_angle", "wedge_sph_hole", "wedge_sph_count", "wedge_sph_swirl"),
                Entry("whorl", "whorl_inside", "whorl_outside"),
                Entry("waves2", "waves2_scalex", "waves2_scaley", "waves2_freqx", "waves2_freqy"),
                Entry("v_exp"),
                Entry("v_log"),
                Entry("v_sin"),
                Entry("v_cos"),
                Entry("v_tan"),
                Entry("v_sec"),
                Entry("v_csc"),
                Entry("v_cot"),
                Entry("v_sinh"),
                Entry("v_cosh"),
                Entry("v_tanh"),
                Entry("v_sech"),
                Entry("v_csch"),
                Entry("v_coth"),
                Entry("auger", "auger_weight", "auger_freq", "auger_scale", "auger_sym"),
                Entry("Linear3D", "Linear3D"),
                Entry("sinusoidal3d", "sinusoidal3d"),
                Entry("bubble3d", "bubble3d"),
                Entry("cylinder3d", "cylinder3d"),
                Entry("zscale", "zscale"),
                Entry("ZCone", "ZCone"),
                Entry("Spherical3D", "Spherical3D"),
                Entry("swirl3D", "swirl3D"),
                Entry("horseshoe3D", "horseshoe3D", "horseshoe3D_sc", "horseshoe3D_fZsc"),
                Entry("pdj3D", "pdj3D", "pdj3D_A", "pdj3D_B", "pdj3D_C", "pdj3D_D", "pdj3D_E", "pdj3D_F"),
                Entry("foci_3D", "foci_3D"),
                Entry("zblur", "zblur"),
                Entry("blur3D", "blur3D"),
                Entry("ztranslate", "ztranslate"),
                Entry("zcone", "zcone"),
                Entry("julia3D", "julia3D", "julia3D_power"),
                Entry("julia3Dz", "julia3Dz", "julia3Dz_power"),
                Entry("curl3D", "curl3D", "curl3D_cx", "curl3D_cy", "curl3D_cz"),
                Entry("hemisphere", "hemisphere")
            });
            // ListModule.Iterate applies the adder function to each pair of
            // Flam3VarData.InternalVariationPairs in order. It walks that list, not the
            // VariationList built just above.
            ListModule.Iterate<Tuple<string, FSharpList<string>>>(new Flam3VarData.VariationTableAdder(), Flam3VarData.InternalVariationPairs);
            // Read only after Iterate returns, so whatever the adder left in Flam3VarData is in
            // place when the reference is taken.
            VariationParams = Flam3VarData.InternalVariations;
            // The pre-transform group starts here and repeats the pattern of the variation group.
            PreTransformParamsBuilder = new Dictionary<string, FSharpList<string>>();
            // Five entries; each gives its own name as its only parameter, for example
            // ("pre_blur", ["pre_blur"]).
            PreTransformList = ListModule.OfArray(new[] {
                Entry("pre_blur", "pre_blur"),
                Entry("pre_zscale", "pre_zscale"),
                Entry("pre_ztranslate", "pre_ztranslate"),
                Entry("pre_rotate_x", "pre_rotate_x"),
                Entry("pre_rotate_y", "pre_rotate_y")
            });
            // Runs the pre-transform adder over Flam3VarData.InternalPreVariationPairs, front to
            // back.
            ListModule.Iterate<Tuple<string, FSharpList<string>>>(new Flam3VarData.PreVariationTableAdder(), Flam3VarData.InternalPreVariationPairs);
            // Taken after that call returns, as with VariationParams.
            PreTransformParams = Flam3VarData.InternalPreVariations;
            // The post-transform group starts here and repeats the same pattern.
            PostTransformParamsBuilder = new Dictionary<string, FSharpList<string>>();
            // Two entries, each naming itself as its only parameter.
            PostTransformList = ListModule.OfArray(new[] {
                Entry("post_rotate_x", "post_rotate_x"),
                Entry("post_rotate_y", "post_rotate_y")
            });
            // Runs the post-transform adder over Flam3VarData.InternalPostVariationPairs, front to
            // back.
            ListModule.Iterate<Tuple<string, FSharpList<string>>>(new Flam3VarData.PostVariationTableAdder(), Flam3VarData.InternalPostVariationPairs);
            // The last readonly assignment; after it the constructor ends and the class's members
            // can be read.
            PostTransformParams = Flam3VarData.InternalPostVariations;
        }
    }
}
