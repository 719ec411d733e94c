namespace Oblatix.ManicTime.Shared.AsyncHelpers;

public partial class AsyncLock
{
}
