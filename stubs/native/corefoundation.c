/* Stand-in of CoreFoundation's CFRelease: releases what a stand-in's Copy function handed out (malloc'd). */
#include <stdlib.h>

void CFRelease(void *object)
{
    free(object);
}
