/* Stand-in for the game's native plug-in hds: the machine id as the game's serial. */
#include <stdio.h>
#include <string.h>

/* Writes this machine's id (/etc/machine-id, 32 characters) into s; empty when unreadable. */
void CG_gethds(char *s)
{
    s[0] = '\0';
    FILE *f = fopen("/etc/machine-id", "r");
    if (!f)
        return;
    if (fgets(s, 33, f))
        s[strcspn(s, "\r\n")] = '\0';
    fclose(f);
}
