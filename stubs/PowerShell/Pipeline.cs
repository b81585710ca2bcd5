// Stand-in for Runspace.CreatePipeline and Pipeline, which the PowerShell Standard reference library leaves out:
// the same calls, run through the PowerShell class on the given runspace. Part of the stand-in assembly here, and
// compiled into the cmdlet module against PowerShell Standard.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Management.Automation.Runspaces
{
    public static class PipelineExtensions
    {
        public static Pipeline CreatePipeline(this Runspace runspace) { return new Pipeline(runspace); }
    }

    public class PipelineBuffer
    {
        readonly Queue<object> items = new Queue<object>();
        public int Count { get { return items.Count; } }
        public object Read() { return items.Count > 0 ? items.Dequeue() : null; }
        public void Write(object value) { items.Enqueue(value); }
        internal object[] ReadAll() { var all = items.ToArray(); items.Clear(); return all; }
    }

    public class Pipeline : IDisposable
    {
        readonly PowerShell shell = PowerShell.Create();
        public PipelineBuffer Input { get; } = new PipelineBuffer();
        public PipelineBuffer Error { get; } = new PipelineBuffer();

        public Pipeline(Runspace runspace) { shell.Runspace = runspace; }

        public CommandCollection Commands { get { return shell.Commands.Commands; } }

        public Collection<PSObject> Invoke()
        {
            object[] input = Input.ReadAll();
            Collection<PSObject> results = input.Length > 0 ? shell.Invoke(input) : shell.Invoke();
            foreach (ErrorRecord record in shell.Streams.Error) Error.Write(record);
            return results;
        }

        public void Stop() { shell.Stop(); }
        public void Dispose() { shell.Dispose(); }
    }
}
