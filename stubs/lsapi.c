/*
 * Stand-in for the vendor's native licensing client library (liblsapi.so), which cannot be had
 * here. It exports only the entry points that src/Interface/LSAPI.cs declares, and does their work
 * on this machine: it reads the network interfaces and the DMI names, keeps what is set, calls the
 * registered callback and moves the usage log. It asks for and grants no licence.
 *
 * Environment variables that point it at other input:
 *   LSAPI_NET_DIR    folder of network interfaces (default /sys/class/net)
 *   LSAPI_DMI_DIR    folder holding sys_vendor and product_name (default /sys/class/dmi/id)
 *   LSAPI_USAGE_LOG  the license manager's usage log (default usage.log in the current folder)
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

#define LS_SUCCESS 0
#define LS_NO_MORE_IDS 211
#define LS_UNKNOWN_SERVER 1001
#define LS_NO_USAGE_LOG 1002
#define LS_BACKUP_FAILED 1003

/* Values of VLScreateUsageLogBackupFile's out parameter. */
#define USAGE_LOG_BACKUP_COMPLETE 1
#define USAGE_LOG_BACKUP_ERROR -1

/* Bits of the lock selectors: which fields of a machine ID are asked for and filled. */
#define LOCK_MAC_ADDRESS 1
#define LOCK_CUSTOM_EX 2

typedef struct
{
    int is_virtual;
    int num_manufacturers;
    int num_products;
    char **manufacturers;
    char **products;
} VLSVMInfo;

typedef struct
{
    char mac_address[18];
    char customEx[64];
} VLSmachineID;

typedef struct
{
    unsigned char cookie[128];
} VLScustomData;

typedef char *(*custom_ex_func)(void);

static int grace_request_flag;
static custom_ex_func custom_ex;
static VLScustomData custom_data;
static unsigned int minimum_signing_key_index;
static char vm_manufacturer[256], vm_product[256];
static char *vm_manufacturers[1] = { vm_manufacturer }, *vm_products[1] = { vm_product };

static const char *setting(const char *name, const char *fallback)
{
    const char *value = getenv(name);
    return value != NULL && *value != '\0' ? value : fallback;
}

/* Reads the first line of dir/name into text; 0 when there is none. */
static int read_line(const char *dir, const char *name, char *text, size_t size)
{
    char path[4096];
    FILE *file;
    snprintf(path, sizeof path, "%s/%s", dir, name);
    text[0] = '\0';
    if ((file = fopen(path, "r")) == NULL)
        return 0;
    if (fgets(text, (int)size, file) == NULL)
        text[0] = '\0';
    fclose(file);
    text[strcspn(text, "\r\n")] = '\0';
    return text[0] != '\0';
}

/* NULL, "", "localhost" or this host's name, each also as "port@host". */
static int is_this_machine(const char *server)
{
    char host[256];
    const char *at;
    if (server == NULL)
        return 1;
    if ((at = strchr(server, '@')) != NULL)
        server = at + 1;
    if (*server == '\0' || strcasecmp(server, "localhost") == 0)
        return 1;
    host[sizeof host - 1] = '\0';
    return gethostname(host, sizeof host - 1) == 0 && strcasecmp(server, host) == 0;
}

unsigned int VLSsetGraceRequestFlag(int state)
{
    if (state == 1 || state == 0)
        grace_request_flag = state;
    return state == -1 ? (unsigned int)grace_request_flag : LS_SUCCESS;
}

unsigned int VLSisVirtualMachine(VLSVMInfo *vm_info)
{
    static const char *makers[] = { "QEMU", "KVM", "VMware", "VirtualBox", "innotek", "Xen",
                                    "Virtual Machine", "Parallels", "Bochs", "Hyper-V", "BHYVE" };
    const char *dir = setting("LSAPI_DMI_DIR", "/sys/class/dmi/id");
    int has_manufacturer = read_line(dir, "sys_vendor", vm_manufacturer, sizeof vm_manufacturer);
    int has_product = read_line(dir, "product_name", vm_product, sizeof vm_product);
    size_t i;
    vm_info->is_virtual = 0;
    for (i = 0; i < sizeof makers / sizeof makers[0]; i++)
        if (strcasestr(vm_manufacturer, makers[i]) != NULL || strcasestr(vm_product, makers[i]) != NULL)
            vm_info->is_virtual = 1;
    vm_info->num_manufacturers = vm_info->is_virtual && has_manufacturer;
    vm_info->num_products = vm_info->is_virtual && has_product;
    vm_info->manufacturers = vm_manufacturers;
    vm_info->products = vm_products;
    return LS_SUCCESS;
}

unsigned int VLSgetNumberedMachineIDExt(const char *server_name, unsigned int lock_selector_in,
                                        VLSmachineID *machineID, unsigned int *lock_selector_out,
                                        int flag, int index, int reserved)
{
    const char *dir = setting("LSAPI_NET_DIR", "/sys/class/net");
    struct dirent **entries;
    char address[64] = "";
    int count, i, found = -1;
    (void)flag;
    (void)reserved;
    if (!is_this_machine(server_name))
        return LS_UNKNOWN_SERVER;
    if ((count = scandir(dir, &entries, NULL, alphasort)) < 0)
        count = 0;
    for (i = 0; i < count; i++)
    {
        char path[4096];
        snprintf(path, sizeof path, "%s/%s", dir, entries[i]->d_name);
        if (entries[i]->d_name[0] != '.' && found < index
            && read_line(path, "address", address, sizeof address)
            && strspn(address, "0:") < strlen(address))
            found++;
        free(entries[i]);
    }
    free(entries);
    if (index < 0 || found < index)
        return LS_NO_MORE_IDS;
    if (lock_selector_in == 0)
        lock_selector_in = LOCK_MAC_ADDRESS | LOCK_CUSTOM_EX;
    *lock_selector_out = 0;
    if (lock_selector_in & LOCK_MAC_ADDRESS)
    {
        snprintf(machineID->mac_address, sizeof machineID->mac_address, "%s", address);
        *lock_selector_out |= LOCK_MAC_ADDRESS;
    }
    if ((lock_selector_in & LOCK_CUSTOM_EX) && custom_ex != NULL)
    {
        char *text = custom_ex();
        snprintf(machineID->customEx, sizeof machineID->customEx, "%s", text != NULL ? text : "");
        free(text);
        *lock_selector_out |= LOCK_CUSTOM_EX;
    }
    return LS_SUCCESS;
}

unsigned int VLSsetCustomExFunc(custom_ex_func func)
{
    custom_ex = func;
    return LS_SUCCESS;
}

unsigned int VLSsetCustomData(const VLScustomData *customData)
{
    custom_data = *customData;
    return LS_SUCCESS;
}

unsigned int VLScreateUsageLogBackupFile(const char *hostname, int *backUpCreationStatus)
{
    const char *log = setting("LSAPI_USAGE_LOG", "usage.log");
    char backup[4096];
    int number = 0;
    FILE *fresh;
    *backUpCreationStatus = USAGE_LOG_BACKUP_ERROR;
    if (!is_this_machine(hostname))
        return LS_UNKNOWN_SERVER;
    if (access(log, F_OK) != 0)
        return LS_NO_USAGE_LOG;
    do
        snprintf(backup, sizeof backup, "%s.%02d", log, number++);
    while (access(backup, F_OK) == 0);
    if (rename(log, backup) != 0 || (fresh = fopen(log, "w")) == NULL)
        return LS_BACKUP_FAILED;
    fclose(fresh);
    *backUpCreationStatus = USAGE_LOG_BACKUP_COMPLETE;
    return LS_SUCCESS;
}

unsigned int VLSsetMinimumSigningKeyIndex(unsigned int uiMinimumSigningKeyIndex)
{
    minimum_signing_key_index = uiMinimumSigningKeyIndex;
    return LS_SUCCESS;
}

void VLSgetStatusText(unsigned int status, char *buffer, int size)
{
    switch (status)
    {
    case LS_SUCCESS: snprintf(buffer, size, "success"); break;
    case LS_NO_MORE_IDS: snprintf(buffer, size, "no machine ID at that index"); break;
    case LS_UNKNOWN_SERVER: snprintf(buffer, size, "the license server is not this machine"); break;
    case LS_NO_USAGE_LOG: snprintf(buffer, size, "no usage log to back up"); break;
    case LS_BACKUP_FAILED: snprintf(buffer, size, "the usage log could not be moved"); break;
    default: snprintf(buffer, size, "unknown status %u", status);
    }
}
