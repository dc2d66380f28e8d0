/* Stand-in for ControlModule.dll's KsProperty: routes each request to the file that serves its
   property set (the next file serving the same set gets it when one answers KS_STATUS_NOT_FOUND);
   an unknown set fails as the driver would. */
#include "ks.h"
#include <string.h>

#define MAX_SETS 32
static struct { stub_guid set; ks_handler h; } sets[MAX_SETS];
static int nsets;

void ks_register(const char *set_guid, ks_handler h)
{
    if (nsets < MAX_SETS && stub_parse_guid(set_guid, &sets[nsets].set) == 0) sets[nsets++].h = h;
}

uint32_t KsProperty(void *ks_control, void *prop, uint32_t prop_size, void *data,
                    uint32_t data_size, uint32_t *returned)
{
    if (returned) *returned = 0;
    if (!prop || prop_size < sizeof(ks_property)) return KS_STATUS_NOT_FOUND;
    for (int i = 0; i < nsets; i++)
        if (!memcmp(&sets[i].set, prop, sizeof(stub_guid))) {
            uint32_t rc = sets[i].h(ks_control, prop, prop_size, data, data_size, returned);
            if (rc != KS_STATUS_NOT_FOUND) return rc;
        }
    return KS_STATUS_NOT_FOUND;
}
