/* Stand-in for the KsProperty export of ControlModule.dll: each feature file in this folder
   answers the KS property sets of its module with KS_SET. */
#ifndef KS_H
#define KS_H
#include "stub.h"

/* KSPROPERTY header: the set GUID, the property id and the get/set flags. */
typedef struct { stub_guid Set; uint32_t Id; uint32_t Flags; } ks_property;
#define KSPROPERTY_TYPE_GET 0x1
#define KSPROPERTY_TYPE_SET 0x2

#define KS_STATUS_NOT_FOUND 0xC0000225u   /* property set not served by the stand-in */
#define KS_STATUS_BUFFER_TOO_SMALL 0xC0000023u

/* Handles KsProperty for one property set; data may be NULL with data_size 0 (size query).
   Answering KS_STATUS_NOT_FOUND passes the request on to the next handler of the same set. */
typedef uint32_t (*ks_handler)(void *ks_control, const ks_property *prop, uint32_t prop_size,
                               void *data, uint32_t data_size, uint32_t *returned);
void ks_register(const char *set_guid, ks_handler h);

#define KS_SET(tag, set_guid, handler) \
    __attribute__((constructor)) static void ks_reg_##tag(void) { ks_register(set_guid, handler); }

/* Endpoint state of the one simulated array (endpoints.c): 1 while present and active. */
int endpoint_is_active(void);
#endif
