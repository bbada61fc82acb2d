// Plain stand-ins for hosts that can't be had here: the command-line options they share.
namespace Infinity.Stubs;

/// <summary>`--name value` pairs from the command line; a `--name` with no value is "true".</summary>
public class Options
{
	private readonly Dictionary<string, string> values = new(StringComparer.OrdinalIgnoreCase);

	public static Options Parse(IEnumerable<string> args)
	{
		var options = new Options();
		string? name = null;

		foreach (string arg in args)
		{
			if (arg.StartsWith("--"))
			{
				if (name != null)
				{
					options.values[name] = "true";
				}

				name = arg[2..];
			}
			else if (name != null)
			{
				options.values[name] = arg;
				name = null;
			}
		}

		if (name != null)
		{
			options.values[name] = "true";
		}

		return options;
	}

	public string Get(string name, string fallback) => values.TryGetValue(name, out var value) ? value : fallback;

	public string? Get(string name) => values.GetValueOrDefault(name);

	public int Get(string name, int fallback) => values.TryGetValue(name, out var value) ? int.Parse(value) : fallback;

	public bool Has(string name) => values.ContainsKey(name);
}
