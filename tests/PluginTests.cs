/*
 * Checks, against the loaded plugin, the biome rules it applies to menu and normal worlds, the
 * server's rule that keeps only peers on the exact version, and the client's hand-over of config
 * authority to a server. Plugins are loaded once in the static constructor, so every test shares
 * that one plugin and its single registered ConfigSync. Each connection is two linked ZRpc ends,
 * and the test's calls on one end stand for messages to the ZNet holding the other.
 */
using BepInEx;
using BepInEx.Bootstrap;
using ServerSync;
using UnityEngine;
using Xunit;
using ZalveTro;
using static Heightmap.Biome;

public class PluginTests
{
	private static readonly BaseUnityPlugin[] Plugins;

	// Starts the plugin once, before the first test, as the loader does.
	static PluginTests() => Plugins = Chainloader.LoadPlugins(typeof(Mod).Assembly);

	/// <summary>
	/// Seed 3 is fixed so every test sees the same terrain, and menu selects the menu-world rules.
	/// </summary>
	private static WorldGenerator Generator(bool menu) => new(new World { m_seed = 3, m_menu = menu });

	/// <summary>
	/// Range(-44, 89) yields -44..44, so both coordinates run from -11000 to 11000 in steps of 250,
	/// giving 89 × 89 = 7921 points.
	/// </summary>
	private static IEnumerable<(float X, float Y)> Grid() =>
		from x in Enumerable.Range(-44, 89) from y in Enumerable.Range(-44, 89) select (x * 250f, y * 250f);

	/// <summary>Connects a peer to a server and returns whether the server keeps it after the peer's VersionCheck.</summary>
	private static bool Kept(string version)
	{
		ZNet server = new(true);
		ZRpc remote = new();
		ZNetPeer peer = new(new ZRpc(remote));
		server.OnNewConnection(peer);
		ZPackage package = new();
		package.Write(version);
		package.Write(version);
		// The package carries the version twice, and a peer still in m_peers afterwards is one the
		// server accepted.
		remote.Invoke("Symetix_Worldgen VersionCheck", package);
		return server.m_peers.Contains(peer);
	}

	[Fact]
	public void StartPatchesGetBiome()
	{
		Assert.IsType<Mod>(Assert.Single(Plugins));
		// The point (0, -10000) is 12700 from (0, 2700), the centre that the AshLands rule in the
		// next test measures from.
		Assert.Equal(AshLands, Generator(false).GetBiome(0, -10000));
	}

	[Fact]
	public void MenuWorldSplitsAtBaseHeight()
	{
		WorldGenerator generator = Generator(true);
		var seen = new HashSet<Heightmap.Biome>();
		foreach (var (x, y) in Grid())
		{
			Heightmap.Biome biome = generator.GetBiome(x, y);
			// The boundary is inclusive, so a base height of exactly 0.4 gives Mountain.
			Assert.Equal(generator.GetBaseHeight(x, y, true) >= 0.4f ? Mountain : BlackForest, biome);
			seen.Add(biome);
		}
		// Both biomes must occur, so a generator returning only one fails even when every point
		// passed.
		Assert.Equal(2, seen.Count);
	}

	[Fact]
	public void NormalWorldFollowsHeightAndDistanceRules()
	{
		WorldGenerator generator = Generator(false);
		var seen = new HashSet<Heightmap.Biome>();
		foreach (var (x, y) in Grid())
		{
			float height = generator.GetBaseHeight(x, y, false);
			float edge = 12000f + generator.WorldAngle(x, y) * 100f;
			Heightmap.Biome biome = generator.GetBiome(x, y);
			// The rules apply in this order, so AshLands wins over Ocean and Mountain; DeepNorth
			// measures from (0, -2700), the mirror of the AshLands centre, and a point no rule
			// covers is left unchecked.
			Heightmap.Biome? expected = new Vector2(x, y - 2700f).magnitude > edge ? AshLands
				: height <= 0.02 ? Ocean
				: height > 0.4f ? Mountain
				: new Vector2(x, y + 2700f).magnitude > edge ? DeepNorth
				: new Vector2(x, y).magnitude < 500f ? Meadows
				: null;
			if (expected != null)
			{
				Assert.Equal(expected, biome);
				seen.Add(biome);
			}
		}
		// All five expected biomes must appear somewhere on the grid.
		Assert.Equal(5, seen.Count);
	}

	[Fact]
	public void OnlyPeersOnTheExactVersionStay()
	{
		// An older patch and a newer minor version are both rejected; only the exact 0.1.5 stays.
		Assert.False(Kept("0.1.4"));
		Assert.False(Kept("0.2.0"));
		Assert.True(Kept("0.1.5"));
	}

	[Fact]
	public void ClientYieldsSourceOfTruthToAcceptedServer()
	{
		ConfigSync configSync = Assert.Single(ConfigSync.configSyncs);
		var changes = new List<bool>();
		configSync.SourceOfTruthChanged += changes.Add;
		ZNet client = new(false);
		ZRpc serverEnd = new();
		ZNetPeer clientPeer = new(new ZRpc(serverEnd));
		client.OnNewConnection(clientPeer);
		// The other end of the client's link connects to a server ZNet, after which the client
		// must no longer be the source of truth.
		new ZNet(true).OnNewConnection(new ZNetPeer(serverEnd));
		Assert.False(configSync.IsSourceOfTruth);
		client.Disconnect(clientPeer);
		Assert.True(configSync.IsSourceOfTruth);
		// The event fires once per change: false on acceptance, then true on disconnect.
		Assert.Equal(new[] { false, true }, changes);
	}
}
