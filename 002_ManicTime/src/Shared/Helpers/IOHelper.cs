namespace Oblatix.ManicTime.Shared.Helpers;

public static class IOHelper
{
    private const int Attempts = 5;

    public static void PerformIOActionWithRetry(Action action)
    {
        // Up to five attempts with waits of 100, 200, 300 and 400 ms. The fifth IOException
        // propagates.
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                action();
                return;
            }
            catch (IOException) when (attempt < Attempts)
            {
                Thread.Sleep(100 * attempt);
            }
        }
    }
}
