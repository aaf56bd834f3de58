/*
 * Provides XML shortcuts for attaching nodes and reading attributes, plus one worker thread that
 * runs queued functions one at a time. Work items are a two-case union: a Task that holds a
 * function, or a shared Done marker. Both kinds go onto a concurrent queue owned by a Serial. The
 * Serial's worker loop polls that queue, runs each task in enqueue order and stops when it
 * dequeues Done. safePrintfn sends console lines through one shared Serial, so lines from many
 * threads are each written whole and in enqueue order.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using Microsoft.FSharp.Core;
using App.BitMasks;

[CompilationMapping(SourceConstructFlags.Module)]
public static partial class Helper
{
    [SpecialName]
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    public static XmlNode op_LessPlus(XmlNode parent, XmlNode child)
    {
        // Attributes are not child nodes in the XML DOM, so an attribute goes into the parent's
        // attribute collection and any other node is appended as a child; either way the appended
        // node is returned.
        var a = child as XmlAttribute;
        if (a != null)
            return parent.Attributes.Append(a);
        return parent.AppendChild(child);
    }

    [SpecialName]
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    public static string op_AtBangGreater(XmlNode node, string attribute)
    {
        // Required lookup: a missing attribute raises an exception naming both the attribute and
        // the element instead of returning null.
        XmlAttribute a = node.Attributes[attribute];
        if (a == null)
            throw new Exception("Missing attribute " + attribute + " in element " + node.Name);
        return a.Value;
    }

    [SpecialName]
    [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
    public static string op_AtQmarkGreater(XmlNode node, string attribute, string defaultValue)
    {
        // Optional lookup: falls back to defaultValue only when the attribute is absent.
        XmlAttribute a = node.Attributes[attribute];
        if (a == null)
            return defaultValue;
        return a.Value;
    }

    /// <summary>
    /// Unit of work for the Serial queue: either Task, carrying a function to run, or Done, which
    /// tells the worker loop to stop.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class TaskUnion
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly TaskUnion _unique_Done = new TaskUnion._Done();

        [DebuggerNonUserCode]
        internal TaskUnion()
        {
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static TaskUnion Done
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            get
            {
                return TaskUnion._unique_Done;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsDone
        {
            [DebuggerNonUserCode]
            get
            {
                // Tags number the cases, 0 for Task and 1 for Done, matching the UnionCase numbers
                // on the constructors.
                return this.Tag == 1;
            }
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static TaskUnion NewTask(FSharpFunc<Unit, object> item)
        {
            return new TaskUnion.Task(item);
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsTask
        {
            [DebuggerNonUserCode]
            get
            {
                return this is TaskUnion.Task;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Tag
        {
            [DebuggerNonUserCode]
            get
            {
                return this is TaskUnion._Done ? 1 : 0;
            }
        }

        [DebuggerNonUserCode]
        [SpecialName]
        internal object __DebugDisplay()
        {
            // Feeds the DebuggerDisplay attribute through F#'s structured printf formatting.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TaskUnion, string>>(new PrintfFormat<FSharpFunc<TaskUnion, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
        }

        [Serializable]
        [DebuggerTypeProxy(typeof(TaskUnion.TaskDebugView))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [SpecialName]
        public class Task : TaskUnion
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpFunc<Unit, object> item;

            [DebuggerNonUserCode]
            internal Task(FSharpFunc<Unit, object> item)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            [DebuggerNonUserCode]
            public FSharpFunc<Unit, object> Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.item;
                }
            }
        }

        [Serializable]
        [DebuggerTypeProxy(typeof(TaskUnion.DoneDebugView))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [SpecialName]
        internal class _Done : TaskUnion
        {
            [DebuggerNonUserCode]
            internal _Done()
            {
            }
        }

        [SpecialName]
        internal class TaskDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal TaskUnion.Task _obj;

            [DebuggerNonUserCode]
            public TaskDebugView(TaskUnion.Task obj)
            {
                this._obj = obj;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            [DebuggerNonUserCode]
            public FSharpFunc<Unit, object> Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return this._obj.item;
                }
            }
        }

        [SpecialName]
        internal class DoneDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal TaskUnion._Done _obj;

            [DebuggerNonUserCode]
            public DoneDebugView(TaskUnion._Done obj)
            {
                this._obj = obj;
            }
        }
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class Serial : IDisposable
    {
        /// <summary>
        /// Callers enqueue from any thread and only the worker thread dequeues; ConcurrentQueue
        /// lets that hand-off happen without extra locking.
        /// </summary>
        internal ConcurrentQueue<TaskUnion> taskPool;

        public Serial()
        {
            this.taskPool = new ConcurrentQueue<TaskUnion>();
            // The worker starts here, before any task exists. It is a foreground thread, so it
            // keeps the process alive until it dequeues Done.
            Thread thread = new Thread(new ThreadStart(new TaskLoop(this).Invoke));
            thread.Start();
        }

        public void Execute(FSharpFunc<Unit, object> func)
        {
            // Returns at once; func runs later on the worker thread, after everything queued
            // before it.
            this.taskPool.Enqueue(TaskUnion.NewTask(func));
        }

        void IDisposable.Dispose()
        {
            // The worker does not stop at once: tasks queued earlier still run first, and anything
            // enqueued after Done is never run.
            this.taskPool.Enqueue(TaskUnion.Done);
        }
    }

    [CompilationMapping(SourceConstructFlags.Closure)]
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [SpecialName]
    internal sealed partial class TaskLoop
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public Serial @this;

        internal TaskLoop(Serial @this)
        {
            this.@this = @this;
        }

        internal void Invoke()
        {
            // The loop belongs to the worker thread, and done becomes true only after a Done case
            // is dequeued.
            bool done = false;
            while (!done)
            {
                TaskUnion dequeued = null;
                // TryDequeue returns false on an empty queue and leaves dequeued null.
                Tuple<bool, TaskUnion> tuple = new Tuple<bool, TaskUnion>(this.@this.taskPool.TryDequeue(out dequeued), dequeued);
                // On an empty queue the loop sleeps about a millisecond and polls again, so an
                // idle worker costs a short delay rather than a busy core.
                if (tuple.Item1)
                {
                    if (tuple.Item2 is TaskUnion._Done)
                        done = true;
                    else
                    {
                        TaskUnion.Task task = (TaskUnion.Task)tuple.Item2;
                        FSharpFunc<Unit, object> func = task.item;
                        // Tasks run one at a time in queue order. An exception thrown here is not
                        // caught, so it leaves the worker thread.
                        func.Invoke(null);
                    }
                }
                else if (tuple.Item2 is TaskUnion._Done)
                    done = true;
                else
                    Thread.Sleep(1);
            }
        }
    }

    [Serializable]
    internal class PrintLineFunc : FSharpFunc<Unit, object>
    {
        /// <summary>
        /// Holds the text passed to safePrintfn, so the queued task prints that value when it runs.
        /// </summary>
        public string output;

        internal PrintLineFunc(string output)
        {
            this.output = output;
        }

        public override object Invoke(Unit unitVar0)
        {
            PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string> fmt = new PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string>("%s");
            // Writes output and a line terminator to Console.Out with a plain %s format, so the
            // text is printed as given.
            return PrintfModule.PrintFormatLineToTextWriter<FSharpFunc<string, Unit>>(Console.Out, fmt).Invoke(this.output);
        }
    }

    [CompilationMapping(SourceConstructFlags.Value)]
    public static Serial serial
    {
        get
        {
            // The first access to SerialInstance, from here or from safePrintfn, runs
            // SerialHolder's static constructor, which creates the shared Serial and starts its
            // worker.
            return SerialHolder.SerialInstance;
        }
    }

    public static void safePrintfn(string output)
    {
        FSharpFunc<Unit, object> func = new PrintLineFunc(output);
        // Enqueues directly onto the shared queue, which works the same as serial.Execute. The
        // line is printed later on the worker thread, so the caller does not wait for console
        // output and lines from concurrent callers do not interleave.
        Helper.serial.taskPool.Enqueue(Helper.TaskUnion.NewTask(func));
    }
}

namespace App.BitMasks
{
    internal static class SerialHolder
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Helper.Serial SerialInstance;

        static SerialHolder()
        {
            // A static constructor runs once per process, so every caller shares this one Serial
            // and its single worker thread.
            SerialInstance = new Helper.Serial();
        }
    }

    internal static class MonoDetector
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly bool MonoRuntime = Type.GetType("Mono.Runtime") != null;
    }
}
