// Does the host's part: starts the plugin, then prints biomes of a world, or checks a peer's version.
using BepInEx.Bootstrap;
using ZalveTro;

Chainloader.LoadPlugins(typeof(Mod).Assembly);
if (args[0] == "--peer")
{
	// A peer running the plugin at the given version connects to a server and sends its VersionCheck.
	ZNet server = new(true);
	ZRpc remote = new();
	ZNetPeer peer = new(new ZRpc(remote));
	server.OnNewConnection(peer);
	ZPackage package = new();
	package.Write(args[1]);
	package.Write(args[1]);
	remote.Invoke("Symetix_Worldgen VersionCheck", package);
	Console.WriteLine(server.m_peers.Contains(peer) ? "kept" : "disconnected");
	return;
}

bool menu = args.Length > 1 && args[1] == "menu";
WorldGenerator generator = new(new World { m_seed = int.Parse(args[0]), m_menu = menu });
foreach (string point in args.Skip(menu ? 2 : 1))
{
	string[] xy = point.Split(',');
	Console.WriteLine($"{point} {generator.GetBiome(float.Parse(xy[0]), float.Parse(xy[1]))}");
}
