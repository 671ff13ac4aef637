// Stand-in for the game: its world, its world generator and its network, as far as this plugin uses them.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Imitates the game's world, biome flags, world generator and network inside one process: two ZRpc
/// ends are linked to each other, so Invoke runs the handler registered under that name on the
/// other end, and ZNet's peer list grows on connect and shrinks on disconnect.
/// </summary>
public class World
{
	public int m_seed;
	public bool m_menu;
}

public class Heightmap
{
	[Flags]
	public enum Biome
	{
		None = 0,
		Meadows = 1,
		Swamp = 2,
		Mountain = 4,
		BlackForest = 8,
		Plains = 16,
		AshLands = 32,
		DeepNorth = 64,
		Ocean = 256,
		Mistlands = 512
	}
}

public class WorldGenerator
{
	public readonly World m_world;
	public readonly float m_offset0, m_offset1, m_offset2, m_offset3, m_offset4;

	public WorldGenerator(World world)
	{
		m_world = world;
		var random = new Random(world.m_seed);
		m_offset0 = random.Next(-10000, 10000);
		m_offset1 = random.Next(-10000, 10000);
		m_offset2 = random.Next(-10000, 10000);
		m_offset3 = random.Next(-10000, 10000);
		m_offset4 = random.Next(-10000, 10000);
	}

	/// <summary>Menu terrain is the same for every seed.</summary>
	public float GetBaseHeight(float wx, float wy, bool menuTerrain)
	{
		float offset = menuTerrain ? 0f : m_offset3;
		return (Mathf.PerlinNoise((offset + wx) * 0.0013f, (offset + wy) * 0.0013f) - 0.4f) * 2f;
	}

	public float WorldAngle(float wx, float wy) => MathF.Sin(MathF.Atan2(wx, wy) * 20f);

	/// <summary>Stands for the game's own biome rule, which the plugin replaces.</summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public Heightmap.Biome GetBiome(float wx, float wy) => Heightmap.Biome.None;
}

public class ZPackage
{
	private readonly Queue<string> strings = new();

	public void Write(string value) => strings.Enqueue(value);

	public string ReadString() => strings.Dequeue();
}

/// <summary>One end of a connection; the other end is in the same process.</summary>
public class ZRpc
{
	private readonly Dictionary<string, Action<ZRpc, object>> functions = new();
	private ZRpc? other;

	public ZRpc(ZRpc? other = null)
	{
		if (other != null)
		{
			this.other = other;
			other.other = this;
		}
	}

	public void Register<T>(string name, Action<ZRpc, T> function) => functions[name] = (rpc, value) => function(rpc, (T)value);

	public void Invoke(string name, params object[] parameters)
	{
		if (other != null && other.functions.TryGetValue(name, out var function))
		{
			function(other, parameters[0]);
		}
	}
}

public class ZNetPeer
{
	public readonly ZRpc m_rpc;

	public ZNetPeer(ZRpc rpc) => m_rpc = rpc;
}

public class ZNet
{
	public readonly List<ZNetPeer> m_peers = new();
	private readonly bool isServer;

	public ZNet(bool isServer) => this.isServer = isServer;

	public bool IsServer() => isServer;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void OnNewConnection(ZNetPeer peer) => m_peers.Add(peer);

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Disconnect(ZNetPeer peer) => m_peers.Remove(peer);
}
