/* Stand-in of the maker's libVPNNative.dylib, so that NativeLibLoader's dlopen succeeds;
 * its work is done by the managed VPNHelperClient stand-in (stubs/libVPNNative). */
int libVPNNative_stand_in;
