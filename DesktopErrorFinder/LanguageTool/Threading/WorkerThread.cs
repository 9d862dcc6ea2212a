using System.Collections.Concurrent;

namespace LanguageTool.Threading;

public interface IWorkerThread
{
    /// <summary>
    /// Queues the action; it runs later on the worker thread, after those queued before it.
    /// </summary>
    void Run(Action action);
}

/// <summary>
/// One background thread of the given name and apartment that runs the queued actions one after another.
/// </summary>
public class WorkerThread : IWorkerThread
{
    private readonly BlockingCollection<Action> _actions = new();

    public WorkerThread(string name, ApartmentState apartmentState)
    {
        var thread = new Thread(() =>
        {
            foreach (var action in _actions.GetConsumingEnumerable())
            {
                action();
            }
        })
        {
            Name = name,
            IsBackground = true
        };
        thread.SetApartmentState(apartmentState);
        thread.Start();
    }

    public void Run(Action action)
    {
        _actions.Add(action);
    }
}
