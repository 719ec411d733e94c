namespace ManicTime.Mac;

public static class ShButtonEarlyActivationHack
{
    public static void Do()
    {
        // The stand-in host needs no early activation.
    }
}
