/* Part of the macOS stand-in: ApplicationServices accessibility, as on a new Mac (this process is not trusted). */
int AXAPIEnabled(void) { return 0; }
int AXIsProcessTrustedWithOptions(void *options) { return 0; }
