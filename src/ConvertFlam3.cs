/*
 * Converts one flam3 xform element into a Flam4 xform_node subtree inside a target XmlDocument,
 * and also supplies small F# function objects (string joiners, attribute readers, a coordinate
 * scaler) for other conversion code. ConvertXform writes the node's name, color and coefficient
 * attributes, then forces a lazy VariationSequence into a list. For each attribute of the flam3
 * xform, VariationConverter looks up its alias in Flam3VarData, builds a var element, copies
 * matching parameters onto it through ParameterAliasCopier and ParameterCopier, and yields that
 * var. The vars are then appended to the new xform in attribute order. When the flam3 xform has a
 * post attribute, AddPostXform nests a second, linear-only xform carrying those coefficients, and
 * that nested node is returned instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Xml;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;

public static partial class ConvertFlam3
{
    /// <summary>
    /// Two-argument function object that joins two strings with one space between them, e.g.
    /// Invoke("1", "2") gives "1 2"; repeated folding builds a space-separated list.
    /// </summary>
    [Serializable]
    internal class SpaceJoiner : OptimizedClosures.FSharpFunc<string, string, string>
    {
        internal SpaceJoiner()
        {
        }

        public override string Invoke(string a, string b)
        {
            return a + " " + b;
        }
    }

    /// <summary>
    /// Two-argument function object that divides a numeric string by a fixed scale. When the index
    /// argument is 1 the result is also negated.
    /// </summary>
    [Serializable]
    internal class CoordinateScaler : OptimizedClosures.FSharpFunc<int, string, string>
    {
        /// <summary>
        /// Divisor applied to every parsed value; it is set once by the constructor.
        /// </summary>
        public float scale;

        internal CoordinateScaler(float scale)
        {
            this.scale = scale;
        }

        /// <summary>
        /// Example with scale 2: Invoke(0, "3") gives "1.5" and Invoke(1, "3") gives "-1.5". Both
        /// parsing and formatting use the invariant culture, so a decimal point is expected and
        /// produced whatever the machine's locale is. Text that is not a number makes float.Parse
        /// throw.
        /// </summary>
        public override string Invoke(int i, string d)
        {
            float value = (i == 1) ? (-float.Parse(d, NumberStyles.Float, CultureInfo.InvariantCulture) / this.scale) : (float.Parse(d, NumberStyles.Float, CultureInfo.InvariantCulture) / this.scale);
            return value.ToString(null, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Builds a second xform_node under currentXformNode that carries the flam3 post-transform
    /// coefficients, and returns that nested node. Both names reuse the parent's names with a
    /// "_post" suffix, so a parent named "x" yields "x_post". The parent must already have a child
    /// xform with a name attribute, because that child's name is read here.
    /// </summary>
    internal static XmlNode AddPostXform(XmlDocument Flam4XML, XmlNode currentXformNode, string post, XmlNode flam3Xform, Unit unitVar)
    {
        string nodeName = Helper.op_AtBangGreater(currentXformNode, "name") + "_post";
        // The inner name comes from the parent's xform child. ConvertXform creates that child
        // before it calls this method.
        string xformName = Helper.op_AtBangGreater(currentXformNode.SelectSingleNode("child::xform"), "name") + "_post";
        XmlNode postNode = Helper.op_LessPlus((currentXformNode), (Flam4XML.CreateNode(XmlNodeType.Element, "xform_node", null)));
        Helper.op_LessPlus(postNode, ((Func<XmlAttribute>)delegate
        {
            XmlAttribute xmlAttribute = Flam4XML.CreateAttribute("name");
            xmlAttribute.Value = nodeName;
            return xmlAttribute;
        })());
        Helper.op_LessPlus(postNode, ((Func<XmlAttribute>)delegate
        {
            XmlAttribute xmlAttribute = Flam4XML.CreateAttribute("weight");
            xmlAttribute.Value = "1";
            return xmlAttribute;
        })());
        Helper.op_LessPlus(postNode, ((Func<XmlAttribute>)delegate
        {
            XmlAttribute xmlAttribute = Flam4XML.CreateAttribute("opacity");
            // The mere presence of plotmode forces opacity "0", whatever its value; only without
            // it is the flam3 opacity copied, with "1" given as the default.
            string opacity = (flam3Xform.Attributes.GetNamedItem("plotmode") != null) ? "0" : Helper.op_AtQmarkGreater(flam3Xform, "opacity", "1");
            xmlAttribute.Value = opacity;
            return xmlAttribute;
        })());
        XmlNode xform = Helper.op_LessPlus(postNode, (Flam4XML.CreateNode(XmlNodeType.Element, "xform", null)));
        Helper.op_LessPlus(xform, ((Func<XmlAttribute>)delegate
        {
            XmlAttribute xmlAttribute = Flam4XML.CreateAttribute("name");
            xmlAttribute.Value = xformName;
            return xmlAttribute;
        })());
        Helper.op_LessPlus(xform, ((Func<XmlAttribute>)delegate
        {
            // Color index and speed are both fixed at zero for the post node, so it adds no color
            // blending of its own.
            XmlAttribute xmlAttribute = Flam4XML.CreateAttribute("color_index");
            xmlAttribute.Value = "0";
            return xmlAttribute;
        })());
        Helper.op_LessPlus(xform, ((Func<XmlAttribute>)delegate
        {
            XmlAttribute xmlAttribute = Flam4XML.CreateAttribute("color_speed");
            xmlAttribute.Value = "0";
            return xmlAttribute;
        })());
        XmlNode coefs = Helper.op_LessPlus(xform, (Flam4XML.CreateNode(XmlNodeType.Element, "coefs", null)));
        Helper.op_LessPlus(coefs, ((Func<XmlAttribute>)delegate
        {
            // The post string is copied verbatim, with no reordering or parsing, into the same
            // adbecf attribute that ConvertXform fills from coefs.
            XmlAttribute xmlAttribute = Flam4XML.CreateAttribute("adbecf");
            xmlAttribute.Value = post;
            return xmlAttribute;
        })());
        // A single linear variation with weight 1 makes the post node apply only its affine
        // coefficients.
        XmlNode linear = Helper.op_LessPlus((xform), (Flam4XML.CreateNode(XmlNodeType.Element, "var", null)));
        Helper.op_LessPlus(linear, ((Func<XmlAttribute>)delegate
        {
            XmlAttribute xmlAttribute = Flam4XML.CreateAttribute("name");
            xmlAttribute.Value = "linear";
            return xmlAttribute;
        })());
        Helper.op_LessPlus(linear, ((Func<XmlAttribute>)delegate
        {
            XmlAttribute xmlAttribute = Flam4XML.CreateAttribute("weight");
            xmlAttribute.Value = "1";
            return xmlAttribute;
        })());
        return postNode;
    }

    /// <summary>
    /// Reads a color element's index attribute as a float, with "0" passed as the default; the text
    /// is parsed with the invariant culture.
    /// </summary>
    [Serializable]
    internal class IndexParser : FSharpFunc<XmlNode, float>
    {
        internal IndexParser()
        {
        }

        public override float Invoke(XmlNode color)
        {
            return float.Parse(Helper.op_AtQmarkGreater(color, "index", "0"), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Copies one flam3 attribute onto a Flam4 var under the Flam4 parameter name. It always
    /// returns an empty sequence; its real work is the side effect on var. Because it runs inside a
    /// lazy Map and Concat, that attribute is only added when the surrounding sequence is
    /// enumerated.
    /// </summary>
    internal class ParameterCopier : FSharpFunc<string, IEnumerable<XmlNode>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public XmlDocument Flam4XML;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public XmlNode flam3Xform;
        public XmlNode @var;
        /// <summary>
        /// Name of the attribute written on var. The name passed to Invoke is the flam3 attribute
        /// it is read from.
        /// </summary>
        public string parameter;

        internal ParameterCopier(XmlDocument Flam4XML, XmlNode flam3Xform, XmlNode @var, string parameter)
        {
            this.Flam4XML = Flam4XML;
            this.flam3Xform = flam3Xform;
            this.@var = @var;
            this.parameter = parameter;
        }

        public override IEnumerable<XmlNode> Invoke(string name)
        {
            // An absent source attribute is skipped silently, so a parameter missing in the flam3
            // input is simply not written.
            if (flam3Xform.Attributes.GetNamedItem(name) != null)
            {
                XmlNode target = @var;
                Func<XmlAttribute> createAttribute = delegate
                {
                    XmlAttribute attribute = Flam4XML.CreateAttribute(this.parameter);
                    attribute.Value = Helper.op_AtBangGreater(this.flam3Xform, name);
                    return attribute;
                };

                Helper.op_LessPlus(target, createAttribute());
                return SeqModule.Empty<XmlNode>();
            }
            else
            {
                return SeqModule.Empty<XmlNode>();
            }
        }
    }

    /// <summary>
    /// Expands one Flam4 parameter name into its flam3 source names through
    /// Flam3VarData.deAliasParameterNames. It then runs a ParameterCopier for each source name. If
    /// several source names are present on the xform, each of them writes an attribute with the
    /// same parameter name onto var.
    /// </summary>
    internal class ParameterAliasCopier : FSharpFunc<string, IEnumerable<XmlNode>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public XmlDocument Flam4XML;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public XmlNode flam3Xform;
        public XmlNode @var;

        internal ParameterAliasCopier(XmlDocument Flam4XML, XmlNode flam3Xform, XmlNode @var)
        {
            this.Flam4XML = Flam4XML;
            this.flam3Xform = flam3Xform;
            this.@var = @var;
        }

        /// <summary>
        /// Returns a flattened sequence that holds no nodes; enumerating it performs the copies in
        /// source-name order.
        /// </summary>
        public override IEnumerable<XmlNode> Invoke(string parameter)
        {
            FSharpFunc<string, IEnumerable<XmlNode>> f =
                new ParameterCopier(Flam4XML, flam3Xform, @var, parameter);
            IEnumerable<string> sources = Flam3VarData.deAliasParameterNames(parameter);
            return SeqModule.Concat<IEnumerable<XmlNode>, XmlNode>(SeqModule.Map<string, IEnumerable<XmlNode>>(f, sources));
        }
    }

    /// <summary>
    /// Delays the creation of a one-element sequence holding var. Used with SeqModule.Delay, this
    /// makes var come out only after the parameter copies before it have been enumerated.
    /// </summary>
    internal class VariationYielder : FSharpFunc<Unit, IEnumerable<XmlNode>>
    {
        public XmlNode @var;

        internal VariationYielder(XmlNode @var)
        {
            this.@var = @var;
        }

        public override IEnumerable<XmlNode> Invoke(Unit unitVar)
        {
            return SeqModule.Singleton<XmlNode>(@var);
        }
    }

    /// <summary>
    /// Turns one attribute of the flam3 xform into a Flam4 var element, if its alias is a key in
    /// Flam3VarData.flam3Variations. Attributes whose alias is not a key, such as anything that is
    /// not a variation, yield an empty sequence.
    /// </summary>
    internal class VariationConverter : FSharpFunc<XmlNode, IEnumerable<XmlNode>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public XmlDocument Flam4XML;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public XmlNode flam3Xform;

        internal VariationConverter(XmlDocument Flam4XML, XmlNode flam3Xform)
        {
            this.Flam4XML = Flam4XML;
            this.flam3Xform = flam3Xform;
        }

        public override IEnumerable<XmlNode> Invoke(XmlNode attr)
        {
            string flam3Alias = Flam3VarData.getFlam3Alias(attr.Name);

            FSharpList<string> parameters = null;
            // TryGetValue fills parameters with the list of parameter names registered for this
            // variation. The tuple pairs the found flag with that list.
            var matchValue = new System.Tuple<bool, FSharpList<string>>(Flam3VarData.flam3Variations.TryGetValue(flam3Alias, out parameters), parameters);

            if (matchValue.Item1)
            {
                XmlNode @var = Flam4XML.CreateNode(XmlNodeType.Element, "var", null);

                Helper.op_LessPlus(@var,
                                                ((Func<XmlAttribute>)delegate
                {
                    XmlAttribute xmlAttribute = Flam4XML.CreateAttribute("name");
                    xmlAttribute.Value = flam3Alias;
                    return xmlAttribute;
                })());

                Helper.op_LessPlus(@var,
                                        ((Func<XmlAttribute>)delegate
                {
                    XmlAttribute xmlAttribute = Flam4XML.CreateAttribute("weight");
                    // The flam3 attribute's own value becomes the variation weight, unparsed; e.g.
                    // linear="0.7" becomes weight="0.7".
                    xmlAttribute.Value = attr.Value;
                    return xmlAttribute;
                })());

                FSharpFunc<string, IEnumerable<XmlNode>> f =
                    new ParameterAliasCopier(Flam4XML, flam3Xform, @var);
                IEnumerable<string> sources = matchValue.Item2;
                // Order matters here. The parameter-copying sequence comes first and the delayed
                // singleton holding var comes last. As a result var is yielded only once all its
                // parameter attributes have been added, and only if the sequence is enumerated at
                // all.
                return SeqModule.Append<XmlNode>(
                        SeqModule.Concat<IEnumerable<XmlNode>, XmlNode>(SeqModule.Map<string, IEnumerable<XmlNode>>(f, sources)),
                        SeqModule.Delay<XmlNode>(new VariationYielder(@var)));
            }
            else
            {
                return SeqModule.Empty<XmlNode>();
            }
        }
    }

    /// <summary>
    /// Supplies the enumerator factory for RuntimeHelpers.EnumerateFromFunctions. It is called once
    /// per enumeration, so each pass sees the attribute collection as it stands at that moment.
    /// </summary>
    internal class AttributeEnumeratorFactory : FSharpFunc<Unit, IEnumerator>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public XmlAttributeCollection inputSequence;

        internal AttributeEnumeratorFactory(XmlAttributeCollection inputSequence)
        {
            this.inputSequence = inputSequence;
        }

        public override IEnumerator Invoke(Unit unitVar)
        {
            return inputSequence.GetEnumerator();
        }
    }

    /// <summary>
    /// MoveNext step for the attribute enumeration built by EnumerateFromFunctions.
    /// </summary>
    [Serializable]
    internal class AttributeMoveNext : FSharpFunc<IEnumerator, bool>
    {
        internal AttributeMoveNext()
        {
        }

        public override bool Invoke(IEnumerator enumerator)
        {
            return (enumerator.MoveNext());
        }
    }

    /// <summary>
    /// Current step for the attribute enumeration. The cast works because XmlAttribute derives from
    /// XmlNode.
    /// </summary>
    [Serializable]
    internal class AttributeCurrent : FSharpFunc<IEnumerator, XmlNode>
    {
        internal AttributeCurrent()
        {
        }

        public override XmlNode Invoke(IEnumerator enumerator)
        {
            return ((XmlNode)enumerator.Current);
        }
    }

    /// <summary>
    /// Hand-written F# sequence state machine that yields every var produced by VariationConverter
    /// over the flam3 xform's attributes. GenerateNext returns 0 to stop and 2 to hand over to the
    /// sequence placed in next; it never returns 1 itself.
    /// </summary>
    internal sealed class VariationSequence : GeneratedSequenceBase<XmlNode>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public XmlDocument Flam4XML;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public XmlNode flam3Xform;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<XmlNode, IEnumerable<XmlNode>> f;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerable<XmlNode> sources;
        /// <summary>
        /// pc is the state: 0 means not started, 2 means the tail sequence has been handed over,
        /// and 3 means finished.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int pc;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public XmlNode current;

        public VariationSequence(XmlDocument Flam4XML, XmlNode flam3Xform, FSharpFunc<XmlNode, IEnumerable<XmlNode>> f, IEnumerable<XmlNode> sources, int pc, XmlNode current)
        {
            this.Flam4XML = Flam4XML;
            this.flam3Xform = flam3Xform;
            this.f = f;
            this.sources = sources;
            this.pc = pc;
            this.current = current;
        }

        /// <summary>
        /// First call (pc 0): builds the converter and the lazy attribute sequence, then returns
        /// the flattened mapped sequence as the tail. The next call (pc 2) clears the references
        /// and ends, and any later call (pc 3) keeps returning 0.
        /// </summary>
        public override int GenerateNext(ref IEnumerable<XmlNode> next)
        {
            switch (pc)
            {
                case 2:
                    this.sources = null;
                    this.f = null;
                    this.pc = 3;
                    this.current = null;
                    return 0;

                case 3:
                    this.current = null;
                    return 0;

                default:
                    f = new VariationConverter(this.Flam4XML, this.flam3Xform);
                    this.sources = RuntimeHelpers.EnumerateFromFunctions<IEnumerator, XmlNode>(new AttributeEnumeratorFactory(this.flam3Xform.Attributes), new AttributeMoveNext(), new AttributeCurrent());
                    this.pc = 2;
                    next = SeqModule.Concat<IEnumerable<XmlNode>, XmlNode>(SeqModule.Map<XmlNode, IEnumerable<XmlNode>>(this.f, this.sources));
                    return 2;
            }
        }

        /// <summary>
        /// Closing only marks the sequence finished; it holds no enumerator of its own to dispose.
        /// </summary>
        public override void Close()
        {
            this.pc = 3;
            this.current = null;
        }

        [DebuggerNonUserCode]
        public override XmlNode LastGenerated
        {
            get { return this.current; }
        }

        /// <summary>
        /// Each fresh enumerator starts again at pc 0 with the same document and xform, so the
        /// sequence can be enumerated more than once. Each pass creates new var elements.
        /// </summary>
        [DebuggerNonUserCode]
        public override IEnumerator<XmlNode> GetFreshEnumerator()
        {
            return new VariationSequence(this.Flam4XML, this.flam3Xform, null, null, 0, null);
        }

        /// <summary>
        /// Returns false, because there is no resource that needs Close to run.
        /// </summary>
        public override bool CheckClose
        {
            get { return false; }
        }
    }

    /// <summary>
    /// Appends a new xform_node named nodeName to flam4Keyframe, with one xform child named
    /// xformName that holds the color, coefficient and variation data. Returns either that node or,
    /// if a post attribute exists, the nested post node.
    /// </summary>
    internal static XmlNode ConvertXform(XmlDocument Flam4XML, XmlNode flam4Keyframe, XmlNode flam3Xform, bool xformFlag, string nodeName, string xformName)
    {
        XmlNode xformNode = Helper.op_LessPlus(flam4Keyframe,
                                Flam4XML.CreateNode(XmlNodeType.Element, "xform_node", null));

        Helper.op_LessPlus(xformNode, ((Func<XmlAttribute>)delegate
        {
            XmlAttribute xmlAttribute = Flam4XML.CreateAttribute("name");
            xmlAttribute.Value = nodeName;
            return xmlAttribute;
        })());

        XmlNode xform = Helper.op_LessPlus(xformNode, Flam4XML.CreateNode(XmlNodeType.Element, "xform", null));

        Helper.op_LessPlus(xform, ((Func<XmlAttribute>)delegate
        {
            XmlAttribute xmlAttribute = Flam4XML.CreateAttribute("name");
            xmlAttribute.Value = xformName;
            return xmlAttribute;
        })());

        Helper.op_LessPlus(xform, ((Func<XmlAttribute>)delegate
        {
            XmlAttribute xmlAttribute = Flam4XML.CreateAttribute("color_index");
            xmlAttribute.Value = Helper.op_AtQmarkGreater(flam3Xform, "color", "0");
            return xmlAttribute;
        })());

        Helper.op_LessPlus(xform, ((Func<XmlAttribute>)delegate
        {
            XmlAttribute xmlAttribute = Flam4XML.CreateAttribute("color_speed");
            // The fallback color speed comes from symmetry as 0.5 - 0.5 * symmetry. For example,
            // symmetry 0 gives 0.5, symmetry 1 gives 0, and symmetry -1 gives 1. An explicit
            // color_speed attribute is passed ahead of this computed value.
            float colorSpeed = 0.5f - 0.5f * float.Parse(Helper.op_AtQmarkGreater(flam3Xform, "symmetry", "0"), NumberStyles.Float, CultureInfo.InvariantCulture);
            string value = colorSpeed.ToString(null, CultureInfo.InvariantCulture);
            xmlAttribute.Value = Helper.op_AtQmarkGreater(flam3Xform, "color_speed", value);
            return xmlAttribute;
        })());

        XmlNode coefs = Helper.op_LessPlus(xform, Flam4XML.CreateNode(XmlNodeType.Element, "coefs", null));

        Helper.op_LessPlus(coefs, ((Func<XmlAttribute>)delegate
        {
            XmlAttribute xmlAttribute = Flam4XML.CreateAttribute("adbecf");
            // A missing coefs attribute falls back to six zeros, the six affine coefficients.
            xmlAttribute.Value = Helper.op_AtQmarkGreater(flam3Xform, "coefs", "0 0 0 0 0 0");
            return xmlAttribute;
        })());

        IEnumerable<XmlNode> source = new VariationSequence(Flam4XML, flam3Xform, null, null, 0, null);

        // ToList forces the lazy sequence here, so every var and its parameters exist before any
        // of them is attached. The vars keep the attribute order of the flam3 xform.
        FSharpList<XmlNode> variations = SeqModule.ToList<XmlNode>(source);

        ListModule.Iterate<XmlNode>(new XformAppender(xform), variations);

        string post = Helper.op_AtQmarkGreater(flam3Xform, "post", null);
        // A null post means no post attribute was read, so the plain node is returned. Otherwise
        // the caller receives the nested post node, not xformNode.
        if (string.Equals(post, null))
        {
            return xformNode;
        }
        else
        {
            return ConvertFlam3.AddPostXform(Flam4XML, xformNode, post, flam3Xform, null);
        }
    }

    /// <summary>
    /// Enumerator factory over an XmlNodeList, used with EnumerateFromFunctions by
    /// NodeListSequence.
    /// </summary>
    internal sealed class NodeListEnumeratorFactory : FSharpFunc<Unit, IEnumerator>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public XmlNodeList nodes;

        internal NodeListEnumeratorFactory(XmlNodeList nodes)
        {
            this.nodes = nodes;
        }

        public override IEnumerator Invoke(Unit unitVar)
        {
            return nodes.GetEnumerator();
        }
    }

    /// <summary>
    /// MoveNext step for the node-list enumeration.
    /// </summary>
    [Serializable]
    internal class NodeMoveNext : FSharpFunc<IEnumerator, bool>
    {
        internal NodeMoveNext()
        {
        }

        public override bool Invoke(IEnumerator enumerator)
        {
            return (enumerator.MoveNext());
        }
    }

    /// <summary>
    /// Current step for the node-list enumeration; each item is cast to XmlNode.
    /// </summary>
    [Serializable]
    internal class NodeCurrent : FSharpFunc<IEnumerator, XmlNode>
    {
        internal NodeCurrent()
        {
        }

        public override XmlNode Invoke(IEnumerator enumerator)
        {
            return ((XmlNode)enumerator.Current);
        }
    }

    /// <summary>
    /// F# sequence state machine that yields each node of an XmlNodeList in order. pc means: 0 or 1
    /// not started, 2 enumerator just created, 3 a node has just been yielded, 4 finished.
    /// </summary>
    internal sealed class NodeListSequence : GeneratedSequenceBase<XmlNode>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public XmlNodeList nodes;
        public XmlNode node;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerator<XmlNode> @enum;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int pc;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public XmlNode current;

        public NodeListSequence(XmlNodeList nodes, XmlNode node, IEnumerator<XmlNode> @enum, int pc, XmlNode current)
        {
            this.nodes = nodes;
            this.node = node;
            this.@enum = @enum;
            this.pc = pc;
            this.current = current;
        }

        /// <summary>
        /// Once finished (pc 4), every call returns 0. From pc 3, the previous node is dropped and
        /// the enumerator advances. From the initial state, the enumerator is created first. A
        /// successful MoveNext stores the node in current and returns 1 so it is yielded; running
        /// out falls through to the finishing step.
        /// </summary>
        public override int GenerateNext(ref IEnumerable<XmlNode> next)
        {
            if (this.pc == 4)
            {
                this.current = null;
                return 0;
            }

            if (this.pc != 2)
            {
                if (this.pc == 3)
                {
                    this.node = null;
                }
                else
                {
                    this.@enum = RuntimeHelpers.EnumerateFromFunctions<IEnumerator, XmlNode>(new NodeListEnumeratorFactory(this.nodes), new NodeMoveNext(), new NodeCurrent()).GetEnumerator();
                    this.pc = 2;
                }

                if (this.@enum.MoveNext())
                {
                    this.node = this.@enum.Current;
                    this.pc = 3;
                    this.current = this.node;
                    return 1;
                }
            }

            // Finishing disposes the enumerator and clears the references, so later calls take the
            // pc 4 branch.
            this.pc = 4;
            LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<XmlNode>>(this.@enum);
            this.@enum = null;
            this.current = null;
            return 0;
        }

        /// <summary>
        /// Disposes the enumerator only in states where one may be live, that is, anything other
        /// than pc 1 and pc 4.
        /// </summary>
        public override void Close()
        {
            if (this.pc != 1 && this.pc != 4)
            {
                this.pc = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<XmlNode>>(this.@enum);
            }
            this.pc = 4;
            this.current = null;
        }

        [DebuggerNonUserCode]
        public override XmlNode LastGenerated
        {
            get { return this.current; }
        }

        /// <summary>
        /// A fresh enumerator restarts from pc 0 over the same node list, so the list is read
        /// again.
        /// </summary>
        [DebuggerNonUserCode]
        public override IEnumerator<XmlNode> GetFreshEnumerator()
        {
            return new NodeListSequence(this.nodes, null, null, 0, null);
        }

        /// <summary>
        /// CheckClose reports that Close has work to do whenever the state is neither not-started
        /// pc 1 nor finished pc 4.
        /// </summary>
        public override bool CheckClose
        {
            get
            {
                switch (this.pc)
                {
                    case 1:
                    case 4:
                        return false;

                    default:
                        return true;
                }
            }
        }
    }

    /// <summary>
    /// Appends each var it is given to currentXform; ConvertXform drives it with
    /// ListModule.Iterate.
    /// </summary>
    internal class XformAppender : FSharpFunc<XmlNode, Unit>
    {
        public XmlNode currentXform;

        internal XformAppender(XmlNode currentXform)
        {
            this.currentXform = currentXform;
        }

        public override Unit Invoke(XmlNode @var)
        {
            Helper.op_LessPlus(currentXform, @var);
            // F# unit is represented as null, so returning null is the normal result of this
            // side-effect-only function.
            return null;
        }
    }

    /// <summary>
    /// Reads a color element's rgb attribute, with "0 0 0" passed as the default.
    /// </summary>
    [Serializable]
    internal class RgbSelector : FSharpFunc<XmlNode, string>
    {
        internal RgbSelector()
        {
        }

        public override string Invoke(XmlNode color)
        {
            return Helper.op_AtQmarkGreater(color, "rgb", "0 0 0");
        }
    }

    /// <summary>
    /// Joins two strings with a newline and two tabs, e.g. Invoke("a", "b") gives "a\n\t\tb".
    /// Folding a list with it puts each item on its own line, indented by two tabs.
    /// </summary>
    [Serializable]
    internal class NewlineTabJoiner : OptimizedClosures.FSharpFunc<string, string, string>
    {
        internal NewlineTabJoiner()
        {
        }

        public override string Invoke(string a, string b)
        {
            return a + "\n\t\t" + b;
        }
    }
}
