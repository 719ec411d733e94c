using System.Reactive.Concurrency;

namespace ManicTime.Client.Tracker;

public static class Schedulers
{
    public static IScheduler TaskPool => TaskPoolScheduler.Default;
}
