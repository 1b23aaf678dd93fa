/*
 * Translates league ids between two numbering schemes through a static dictionary built once from
 * an embedded resource of "key=value" lines. Both lookups load the dictionary on first use. One
 * reads by key and the other scans values, and each returns its input unchanged when nothing
 * matches.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;

namespace MyFootballData
{
	public class DataMapperLeagues
	{
		private static Dictionary<string, string> Leagues;

		private static void LoadLeagues()
		{
			string[] Mapping = new string[0];

			string file = "league_map.txt";

			Assembly currentAssem = Assembly.GetExecutingAssembly();
			string filename = @"MyFootballDataAndroid." + file.Replace("/", ".");
			filename = filename.Replace(" ", "_");
			Stream st = currentAssem.GetManifestResourceStream(filename);
			List<string> Maps = new List<string>();
			using (StreamReader sr = new StreamReader(st))
			{
				while (!sr.EndOfStream)
					Maps.Add(sr.ReadLine());
			}
			Mapping = Maps.ToArray();

			// A line without '=' makes a[1] throw, and a repeated key makes ToDictionary throw.
			Leagues = Mapping
			   .Select(l => (l.Split(new char[] { '=' })))
			   .ToDictionary(a => a[0], a => a[1]); 
			
		}

		public static string GetDSGLeagueId(string leagueid)
		{
			if (Leagues == null)
			{
				LoadLeagues();
			}
			if (!Leagues.ContainsKey(leagueid))
			{
				return leagueid;
			}
			return Leagues[leagueid];
		}


		public static string GetGSMLeagueId(string leagueid)
		{
			if (Leagues == null)
			{
				LoadLeagues();
			}
			try
			{
				// When no value matches, the default pair has a null Key, which sends control to
				// the fallback return.
				var comp = Leagues.FirstOrDefault(x => x.Value == leagueid).Key;
				if (comp != null)
					return comp;
			}
			catch (Exception ex)
			{
				return leagueid;
			}
			return leagueid;
		}
	}
}
