/*
 * Stand-in for the game's own native GameDll.dll, which can't be had here. It holds only the one
 * function that ApolloOBJManager imports, and prints what it was told.
 */
#include <stdint.h>
#include <stdio.h>

void RegApolloOBJ(uint64_t object_id, int type)
{
    printf("GameDll: registered object %llu of type %d\n", (unsigned long long)object_id, type);
    fflush(stdout);
}
