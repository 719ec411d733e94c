/* Part of the macOS stand-in: CoreGraphics screen capture access, as on a new Mac (not granted). */
int CGPreflightScreenCaptureAccess(void) { return 0; }
int CGRequestScreenCaptureAccess(void) { return 0; }
