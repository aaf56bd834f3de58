/*
 * Constructors for the per-device and random sequence objects that Flam4BackEnd.loadFlame
 * enumerates into lists; each copies its arguments into the field of the same name. loadFlame
 * passes null for the enumerator and current value and 0 for pc, so every sequence starts at its
 * beginning, and @this is the back end that built it.
 */
using System;
using System.Collections.Generic;
using Cloo;
using static FlameData;
using static GPUMem;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

public static partial class Core
{
    internal partial class PageRedirectionBufferFactory
    {
        internal PageRedirectionBufferFactory(Core.Flam4BackEnd @this)
        {
            this.@this = @this;
        }
    }
    internal sealed partial class PointBufferSequence
    {
        public PointBufferSequence(Core.Flam4BackEnd @this, CLDevice device, IEnumerator<CLDevice> @enum, int pc, ComputeBuffer<float> current)
        {
            this.@this = @this;
            this.device = device;
            this.@enum = @enum;
            this.pc = pc;
            this.current = current;
        }
    }
    internal sealed partial class FlatFlameBufferSequence
    {
        public FlatFlameBufferSequence(Core.Flam4BackEnd @this, FlameParameter flame, CLDevice device, IEnumerator<CLDevice> @enum, int pc, ComputeBuffer<float> current)
        {
            this.@this = @this;
            this.flame = flame;
            this.device = device;
            this.@enum = @enum;
            this.pc = pc;
            this.current = current;
        }
    }
    internal sealed partial class RandomFloatSequence
    {
        /// <summary>
        /// rnd stays one Random, created in loadFlame, for the whole sequence; loadFlame passes 0
        /// for x.
        /// </summary>
        public RandomFloatSequence(Core.Flam4BackEnd @this, Random rnd, int x, IEnumerator<int> @enum, int pc, float current)
        {
            this.@this = @this;
            this.rnd = rnd;
            this.x = x;
            this.@enum = @enum;
            this.pc = pc;
            this.current = current;
        }
    }
    internal sealed partial class PaletteImageSequence
    {
        /// <summary>
        /// current is typed ComputeMemory because loadFlame later tests each element for
        /// ComputeImage and otherwise writes it as a float buffer.
        /// </summary>
        public PaletteImageSequence(Core.Flam4BackEnd @this, FlameParameter flame, CLDevice device, IEnumerator<CLDevice> @enum, int pc, ComputeMemory current)
        {
            this.@this = @this;
            this.flame = flame;
            this.device = device;
            this.@enum = @enum;
            this.pc = pc;
            this.current = current;
        }
    }
    internal sealed partial class RenderBatchKernelSequence
    {
        public RenderBatchKernelSequence(Core.Flam4BackEnd @this, ComputeProgram program, IEnumerator<ComputeProgram> @enum, int pc, ComputeKernel current)
        {
            this.@this = @this;
            this.program = program;
            this.@enum = @enum;
            this.pc = pc;
            this.current = current;
        }
    }
}
