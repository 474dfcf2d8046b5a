/*
 * Stand-in for Windows' iphlpapi.dll, built on Linux as libiphlpapi.so so that Mono finds it
 * for "iphlpapi.dll". It exports GetIfTable2 and FreeMibTable with the MIB_IF_TABLE2 layout that
 * MibIFSingleton reads, one row per interface of this machine: each address from getifaddrs'
 * AF_PACKET entries, the permanent address from the kernel (ETHTOOL_GPERMADDR), or the current
 * one where the kernel reports none. All other fields of a row stay zero.
 */
#include <ifaddrs.h>
#include <linux/ethtool.h>
#include <linux/sockios.h>
#include <net/if.h>
#include <netpacket/packet.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/socket.h>
#include <unistd.h>

#define ROW_OFFSET 8
#define ROW_SIZE 1352
#define LENGTH_OFFSET 1056
#define ADDRESS_OFFSET 1060
#define PERMANENT_ADDRESS_OFFSET 1092
#define ADDRESS_SIZE 32

/* Copies the kernel's permanent address of the named interface into out; returns 0 when it
 * reports none (the call fails, or the address is empty or all zero). */
static int permanent_address(int fd, const char *name, unsigned char *out)
{
    struct { struct ethtool_perm_addr head; unsigned char data[ADDRESS_SIZE]; } request;
    struct ifreq ifr;
    unsigned i;

    memset(&request, 0, sizeof request);
    memset(&ifr, 0, sizeof ifr);
    request.head.cmd = ETHTOOL_GPERMADDR;
    request.head.size = ADDRESS_SIZE;
    strncpy(ifr.ifr_name, name, IFNAMSIZ - 1);
    ifr.ifr_data = (char *)&request;
    if (fd < 0 || ioctl(fd, SIOCETHTOOL, &ifr) != 0)
        return 0;
    for (i = 0; i < request.head.size; i++) {
        if (request.data[i] != 0) {
            memcpy(out, request.data, request.head.size);
            return 1;
        }
    }
    return 0;
}

uint32_t GetIfTable2(void **table)
{
    struct ifaddrs *addresses, *entry;
    uint32_t count = 0;
    unsigned char *buffer, *row;
    int fd;

    if (getifaddrs(&addresses) != 0)
        return 8; /* ERROR_NOT_ENOUGH_MEMORY */
    for (entry = addresses; entry; entry = entry->ifa_next)
        if (entry->ifa_addr && entry->ifa_addr->sa_family == AF_PACKET)
            count++;
    buffer = calloc(1, ROW_OFFSET + (size_t)count * ROW_SIZE);
    if (!buffer) {
        freeifaddrs(addresses);
        return 8;
    }
    *(uint32_t *)buffer = count;
    fd = socket(AF_INET, SOCK_DGRAM, 0);
    row = buffer + ROW_OFFSET;
    for (entry = addresses; entry; entry = entry->ifa_next) {
        struct sockaddr_ll *link = (struct sockaddr_ll *)entry->ifa_addr;
        uint32_t length;
        if (!link || link->sll_family != AF_PACKET)
            continue;
        length = link->sll_halen < sizeof link->sll_addr ? link->sll_halen : sizeof link->sll_addr;
        memcpy(row + LENGTH_OFFSET, &length, sizeof length);
        memcpy(row + ADDRESS_OFFSET, link->sll_addr, length);
        if (!permanent_address(fd, entry->ifa_name, row + PERMANENT_ADDRESS_OFFSET))
            memcpy(row + PERMANENT_ADDRESS_OFFSET, link->sll_addr, length);
        row += ROW_SIZE;
    }
    if (fd >= 0)
        close(fd);
    freeifaddrs(addresses);
    *table = buffer;
    return 0;
}

void FreeMibTable(void *memory)
{
    free(memory);
}
