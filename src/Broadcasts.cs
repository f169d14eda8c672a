/*
 * Broadcast message types: a username, an empty spawn request, and two that carry a data string.
 */
using FishNet.Broadcast;

public struct NameAuthBroadcast : IBroadcast { public string username; }

public struct RequestSpawnBroadcast : IBroadcast { }

public struct GankBroadcast : IBroadcast { public string data; }

public struct LBBroadcast : IBroadcast { public string data; }
