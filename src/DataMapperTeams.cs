/*
 * Translates team ids between two numbering schemes through a static dictionary built lazily from
 * "key=value" lines in an embedded resource, passing unmatched ids back unchanged.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;

namespace MyFootballData
{
	public class DataMapperTeams
	{
		private static Dictionary<string, string> Teams=null;

		private static void LoadTeams()
		{
			string[] Mapping = new string[0];

			string file = "team_map.txt";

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

			Teams = Mapping
			   .Select(l => (l.Split(new char[] { '=' })))
			   .ToDictionary(a => a[0], a => a[1]);
			
		}
	
		public static string GetDSGTeamId(string teamid)
		{
			if (Teams == null)
			{
				LoadTeams();
			}
			// Forward lookup: given a line "12=345", the id "12" returns "345", and any id not
			// listed returns itself.
			if (!Teams.ContainsKey(teamid))
			{
				return teamid;
			}
			return Teams[teamid];
		}


		public static string GetGSMTeamId(string teamid)
		{
			if (Teams == null)
			{
				LoadTeams();
			}
			try
			{
				// This reverse lookup is a linear scan; if several keys share the value, the first
				// one enumerated wins.
				var team = Teams.FirstOrDefault(x => x.Value == teamid).Key;
				if (team != null) 
					return team;
			}
			catch (Exception ex)
			{
				return teamid;
			}
			return teamid;
		}
	}
}
