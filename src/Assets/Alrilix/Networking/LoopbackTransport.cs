/*
 * Runs Mirror traffic inside one process with no sockets and a single fixed connection id of 1:
 * each send is copied into a queue and passed to the other side's receive callback in LateUpdate.
 * Connecting the client or starting the server raises the connect callbacks for both sides, and
 * any stop, disconnect or shutdown raises both disconnect callbacks. The same file supplies Mirror
 * writer and reader extensions for float grids, item slots and world object data.
 */
using Mirror;
using alrilix.core;
using alrilix.economy;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace alrilix.networking {
    public class LoopbackTransport : Transport {
        private bool clientConnected;
        private bool serverActive;
        /// <summary>
        /// Pending packets for each direction; each queue is emptied completely on the next
        /// LateUpdate, in send order.
        /// </summary>
        private readonly Queue<Packet> clientToServer = new Queue<Packet>();
        private readonly Queue<Packet> serverToClient = new Queue<Packet>();

        private struct Packet {
            public int channel;
            public byte[] data;
        }

        public override bool ClientConnected() => clientConnected;

    // --- Client ---
    public override void ClientConnect(string address)
    {
        // Only the two loopback names are accepted; any other address throws before any state
        // changes.
        if (address != "localhost" && address != "127.0.0.1")
            throw new ArgumentException("LoopbackTransport accepts only localhost");
        StartLoop();
    }

    public override void ClientDisconnect() => StopLoop();

    public override void ClientSend(ArraySegment<byte> data, int channel)
    {
        // The bytes are copied because delivery waits until LateUpdate, so the queued packet must
        // not depend on the caller's buffer after this call returns.
        clientToServer.Enqueue(new Packet
        {
            channel = channel,
            data    = data.ToArray()
        });
    }

    // --- Server ---
    public override bool ServerActive() => serverActive;
    public override void ServerStart()   => StartLoop();
    public override void ServerStop()    => StopLoop();

    public override void ServerSend(int connectionId, ArraySegment<byte> data, int channel)
    {
        // в этом примере только один «клиент»
        serverToClient.Enqueue(new Packet
        {
            channel = channel,
            data    = data.ToArray()
        });
    }

    public override string ServerGetClientAddress(int connectionId) => "local";
    public override void ServerDisconnect(int connectionId) => StopLoop();

    // --- Общие внутренние колбэки ---
    private void StartLoop()
    {
        // Both flags are raised together, so ClientConnected and ServerActive both report true
        // after either ClientConnect or ServerStart.
        clientConnected = true;
        serverActive    = true;

        // Сервер «видит» подключение
        OnServerConnectedWithAddress?.Invoke(1, "loopback");
        // Клиент тоже получает сигнал
        OnClientConnected?.Invoke();
    }

    private void StopLoop()
    {
        OnClientDisconnected?.Invoke();
        // фиктивный connectionId = 1
        OnServerDisconnected?.Invoke(1);
        // The flags are cleared only after both disconnect callbacks have run.
        clientConnected = serverActive = false;
    }

    /// <summary>
    /// Client-to-server packets go first; replies the server sends while handling them land in
    /// serverToClient and reach the client in the second loop of this same call, while anything the
    /// client sends during its own handling waits for the next LateUpdate.
    /// </summary>
    private void LateUpdate()
    {
        // === Клиент → Сервер ===
        while (clientToServer.Count > 0)
        {
            var pkt = clientToServer.Dequeue();
            OnServerDataReceived?.Invoke(
                1,                     // одна включённая пара (клиент → сервер-1)
                new ArraySegment<byte>(pkt.data),
                pkt.channel
            );
        }

        // === Сервер → Клиент ===
        while (serverToClient.Count > 0)
        {
            var pkt = serverToClient.Dequeue();
            OnClientDataReceived?.Invoke(
                new ArraySegment<byte>(pkt.data),
                pkt.channel
            );
        }
    }

    // --- Транспортные утилиты ---
    public override int GetMaxPacketSize(int channelId = 0) => 1024 * 16;
    public override void Shutdown() => StopLoop();
    public override bool Available()  => true;                     // всегда ОК
    public override Uri ServerUri()   => new Uri("loopback");
        }

/// <summary>
/// Preserve keeps these extension classes from being removed by Unity's code stripping.
/// </summary>
[UnityEngine.Scripting.Preserve]
public static class Float2DArrayDataSerializers {

    /// <summary>
    /// Writes the row count, then the column count, then every element row by row; a 3x4 grid is
    /// followed by 12 floats, 48 bytes.
    /// </summary>
    public static void WriteFloat2DArray(this Mirror.NetworkWriter w, float[,] arr){
        w.WriteInt(arr.GetLength(0));
        w.WriteInt(arr.GetLength(1));
        for (int x = 0; x < arr.GetLength(0); x++){
            for (int y = 0; y < arr.GetLength(1); y++){
                w.WriteFloat(arr[x,y]);
            }
        }
        UnityEngine.Debug.Log(w.ToString());
    }
    public static float[,] ReadFloat2DArray(this Mirror.NetworkReader r){
        var row=r.ReadInt();
        var column=r.ReadInt();
        // The header is checked before allocation: negative sizes, or a grid needing more float
        // bytes than remain, throw; the long multiplication keeps large sizes from overflowing.
        // For 3x4, 48 bytes must remain.
        if (row < 0 || column < 0 || (long)row * column * sizeof(float) > r.Remaining)
            throw new System.IO.EndOfStreamException($"ReadFloat2DArray: {row}x{column} array does not fit in the {r.Remaining} remaining bytes");
        float[,] arr=new float[row,column];
        for (int x = 0; x < arr.GetLength(0); x++){
            for (int y = 0; y < arr.GetLength(1); y++){
                    arr[x,y]=r.ReadFloat();
            }
        }
        return arr;
    }
}
[UnityEngine.Scripting.Preserve]
public static class ItemSlotDataSerializers {
    /// <summary>
    /// A slot travels as its item key and amount; the reader looks the key up in WorldCMS, so both
    /// ends need the same item catalogue.
    /// </summary>
    public static void WriteItemSlot(this Mirror.NetworkWriter w, ItemSlot v){
        w.WriteString(v.item.Key);
        w.WriteInt(v.amount);
    }
    public static ItemSlot ReadItemSlot(this Mirror.NetworkReader r){
        string key=r.ReadString();
        int amount=r.ReadInt();
        var item=alrilix.core.WorldCMS.Instance.GetItem(key);
        return new ItemSlot(){
            item=item,
            amount=amount
        };
    }
}

[UnityEngine.Scripting.Preserve]
public static class WorldObjectDataSerializers {
    /// <summary>
    /// The data travels as one JSON string built with JSONSettings.fsmStates, and the reader uses
    /// the same settings to rebuild it.
    /// </summary>
    public static void WriteWorldObjectData(this Mirror.NetworkWriter w, WorldObjectData v){
        string json=Newtonsoft.Json.JsonConvert.SerializeObject(v,JSONSettings.fsmStates);
        w.Write(json);
    }
    public static WorldObjectData ReadWorldObjectData(this Mirror.NetworkReader r){
        return Newtonsoft.Json.JsonConvert.DeserializeObject<WorldObjectData>(r.ReadString(),JSONSettings.fsmStates);
    }
}
}
