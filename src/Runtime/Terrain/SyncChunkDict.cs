/*
 * Mirror-synchronized dictionary type mapping string keys to string values, with no added members.
 */
using Mirror;
using alrilix.core;
using UnityEngine;

namespace alrilix.core
{
    public class SyncChunkDict : SyncDictionary<string, string> { }
}
