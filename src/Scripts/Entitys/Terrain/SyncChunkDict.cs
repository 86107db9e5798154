/*
 * Mirror-synchronised string-to-string dictionary, used to replicate Base64 heightmap chunks keyed
 * by "cx,cz".
 */
using Mirror;

namespace alrilix.networking
{
    public class SyncChunkDict : SyncDictionary<string, string> { }
}
