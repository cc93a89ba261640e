/* Stand-in of ServiceManagement's login items: SMLoginItemSetEnabled records the login item in the
 * stand-in state folder (~/.cyvinor-standin or $STANDIN_STATE_DIR)/loginitems; SMJobCopyDictionary reports it
 * (a copy of the item's path, which CFRelease frees).
 * The identifiers are native UTF-8 strings (the CFString stand-in's handle). */
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

static void item_path(char *path, const char *id)
{
    const char *dir = getenv("STANDIN_STATE_DIR");
    char base[PATH_MAX];
    if (dir == NULL) {
        snprintf(base, sizeof base, "%s/.cyvinor-standin", getenv("HOME"));
        dir = base;
    }
    mkdir(dir, 0755);
    snprintf(path, PATH_MAX, "%s/loginitems", dir);
    mkdir(path, 0755);
    snprintf(path, PATH_MAX, "%s/loginitems/%s", dir, id);
}

int SMLoginItemSetEnabled(const char *id, int enabled)
{
    char path[PATH_MAX];
    item_path(path, id);
    if (!enabled)
        return unlink(path) == 0 || access(path, F_OK) != 0;
    FILE *file = fopen(path, "w");
    if (file == NULL)
        return 0;
    fclose(file);
    return 1;
}

void *SMJobCopyDictionary(const char *domain, const char *id)
{
    char path[PATH_MAX];
    (void)domain;
    item_path(path, id);
    return access(path, F_OK) == 0 ? strdup(path) : NULL;
}
