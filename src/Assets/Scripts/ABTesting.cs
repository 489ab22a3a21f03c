using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyvibex.Common;

/// <summary>
/// A/B experiments from the features json ("ab_experiments": {"name": "exposure;buckets of group 1,buckets of group 2,..."}).
/// A user takes part with the exposure's percent of chance and then falls in one bucket; both are kept for the device.
/// </summary>
public class ABTesting
{
	public struct Group
	{
		public int bucketsCount;
	}

	public class Experiment
	{
		public string name;
		public string exposure;
		public Group[] groups;
		public int userBucketNum = -1;	// -1: the user is not exposed to the experiment
	}

	public static Experiment[] expirements;
	public static string abExpBucket = "";
	public static string abExpExposure = "";
	public static string abExpNewNav = "";

	const string newNavExpName = "NewNav";
	const string userRandKey = "abTestingUserRand";

	/// <summary>The device's own number 0..9999 that puts it in the experiments' buckets</summary>
	static int UserRand
	{
		get
		{
			if (!PlayerPrefs.HasKey(userRandKey))
			{
				PlayerPrefs.SetInt(userRandKey, Random.Range(0, 10000));
			}
			return PlayerPrefs.GetInt(userRandKey);
		}
	}

	public static void SetABtestingExperiments()
	{
		abExpBucket = "";
		abExpExposure = "";
		abExpNewNav = "";
		if (Features.tABexperiment == null)
		{
			expirements = new Experiment[0];
			return;
		}

		List<Experiment> list = new List<Experiment>();
		List<string> names = new List<string>();
		foreach (DictionaryEntry entry in Features.tABexperiment)
		{
			names.Add((string)entry.Key);
		}
		names.Sort();

		int rand = UserRand;
		foreach (string name in names)
		{
			Experiment exp = Parse(name, Features.tABexperiment[name] as string);
			if (exp == null)
			{
				continue;
			}
			int exposurePc;
			int.TryParse(exp.exposure, out exposurePc);
			int totalBuckets = 0;
			foreach (Group g in exp.groups)
			{
				totalBuckets += g.bucketsCount;
			}
			if (totalBuckets > 0 && rand % 100 < exposurePc)
			{
				exp.userBucketNum = (rand / 100 + name.Length) % totalBuckets;
				string bucket = name + ":" + exp.userBucketNum;
				abExpBucket += (abExpBucket.Length > 0 ? ";" : "") + bucket;
				abExpExposure += (abExpExposure.Length > 0 ? ";" : "") + exp.exposure;
				if (name == newNavExpName)
				{
					abExpNewNav = exp.userBucketNum.ToString();
				}
			}
			list.Add(exp);
		}
		expirements = list.ToArray();
	}

	static Experiment Parse(string name, string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			return null;
		}
		string[] parts = value.Split(';');
		Experiment exp = new Experiment();
		exp.name = name;
		exp.exposure = parts[0].Trim();
		List<Group> groups = new List<Group>();
		if (parts.Length > 1)
		{
			foreach (string s in parts[1].Split(','))
			{
				int count;
				if (int.TryParse(s.Trim(), out count) && count > 0)
				{
					groups.Add(new Group { bucketsCount = count });
				}
			}
		}
		if (groups.Count == 0)
		{
			groups.Add(new Group { bucketsCount = 1 });
			groups.Add(new Group { bucketsCount = 1 });
		}
		exp.groups = groups.ToArray();
		return exp;
	}
}
