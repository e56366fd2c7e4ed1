// Stand-in for NGUI's EventDelegate (NGUI is not available here): a kept callback; lists of them are run in order.
using System.Collections.Generic;

public class EventDelegate
{
    public delegate void Callback();

    private readonly Callback callback;

    public EventDelegate(Callback call)
    {
        callback = call;
    }

    public static void Add(List<EventDelegate> list, Callback call)
    {
        foreach (EventDelegate existing in list)
        {
            if (existing.callback == call)
            {
                return;
            }
        }
        list.Add(new EventDelegate(call));
    }

    // Handlers may clear or extend the list while it runs; those added now wait for the next run.
    public static void Execute(List<EventDelegate> list)
    {
        int count = list.Count;
        for (int i = 0; i < count && i < list.Count; i++)
        {
            if (list[i].callback != null)
            {
                list[i].callback();
            }
        }
    }
}
