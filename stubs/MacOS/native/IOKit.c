/* Part of the macOS stand-in: IOKit, as on a machine without a platform expert device (no serial number). */
void *IOServiceMatching(const char *name) { return 0; }
unsigned int IOServiceGetMatchingService(unsigned int masterPort, void *matching) { return 0; }
void *IORegistryEntryCreateCFProperty(unsigned int entry, void *key, void *allocator, unsigned int options) { return 0; }
int IOObjectRelease(unsigned int object) { return 0; }
