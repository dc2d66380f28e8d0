/* Stand-in helper (not a real library): the ACA2 configuration blob, as the ACA2 configuration
   library builds it and the ACA detector engine reads it: a count, then one entry per detector. */
#ifndef ACA2CONFIG_H
#define ACA2CONFIG_H
#include <stdint.h>

enum { ACA_KIND_EVENT = 0, ACA_KIND_SCENE = 1 };   /* Aca2ConfigTypes.DetectorType */

typedef struct __attribute__((packed)) {
    uint8_t id[16];    /* the detector's GUID */
    uint8_t kind;      /* ACA_KIND_* */
    int8_t level;      /* dBFS: an event begins at it; a scene applies from it up */
} aca_config_entry;

#endif
