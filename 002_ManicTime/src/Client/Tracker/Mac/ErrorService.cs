/*
 * Shows an exception to the user in one of two error windows. If the exception carries error-code
 * information and the cache has English help for that code, filtered by the current system and
 * license, a NiceErrorViewController is created, initialized and opened on top. Otherwise a
 * SendErrorViewController is used. Both controllers come from factory delegates, so each call gets
 * whatever instance the factory returns.
 */
using System;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.SystemInformation;
using ManicTime.Client.ErrorCodeHandling;
using ManicTime.Client.Licensing;
using ManicTime.Mac.SendErrorView;

namespace ManicTime.Client.Tracker.Mac
{
    public class ErrorService
    {
        private readonly Func<SendErrorViewController> _sendErrorViewController;
        private readonly Func<NiceErrorViewController> _niceErrorViewController;
        private readonly ErrorCodeResourceCache _errorCodeResourceCache;

        public ErrorService(
            Func<SendErrorViewController> sendErrorViewController,
            Func<NiceErrorViewController> niceErrorViewController,
            ErrorCodeResourceCache errorCodeResourceCache
            )
        {
            _sendErrorViewController = sendErrorViewController;
            _niceErrorViewController = niceErrorViewController;
            _errorCodeResourceCache = errorCodeResourceCache;
        }

        public void ShowError(Exception exception, bool closeOnExit)
        {
            var exceptionInfo = ExceptionInfo.Create(exception);
            if (exceptionInfo.ErrorCodeInfo != null) {
                var filter = ErrorCodeFilter.CreateFromErrorCodeAndClientInfo(exceptionInfo.ErrorCodeInfo, SystemInfo.Current, License.Current);
                // A null cache makes the resource null, so the code falls through to the
                // send-error window.
                var errorCodeResource = _errorCodeResourceCache?.GetHelp(filter, "en");
                if (errorCodeResource != null) {
                    var controller = _niceErrorViewController();
                    controller.Init(exception, errorCodeResource, closeOnExit);
                    ManicTime.Mac.WindowHelper.OpenTopWindow(controller);
                    // Returning here stops the send-error window from also opening.
                    return;
                }
            }
            var oldController = _sendErrorViewController();
            oldController.Init(exception, closeOnExit);
            ManicTime.Mac.WindowHelper.OpenTopWindow(oldController);
        }

    }
}
