/*
 * Holds the game's configuration catalog as a lazily created singleton. The static constructor
 * builds the loader with a gzipped JSON reader, a primary and a mirror URL template, and a dialog
 * callback. It then registers the game's inventory item factory and purchase result factory, so
 * both hooks are in place before any catalog loads. Load reads the base data first, then the
 * challenges, boosts and achievements lists into their databases.
 */
using Rebar.Config;
using Rebar.Util;
using System.Collections.Generic;
using System;
using Rebar;
using UnityEngine;

public class Catalog : ConfigurationFile
{
	public static readonly ConfigurationFileLoader<Catalog> CatalogLoader;
	static Catalog()
	{
		CatalogLoader = new ConfigurationFileLoader<Catalog>(
			"catalog",
			new GZippedConfigurationFileReader(new JSONConfigurationFileReader()),
			"https://config.example/configuration/catalog_{0}.json.gz",
			"https://s3.amazonaws.com/config-mirror/configuration/catalog_{0}.json.gz",
			dict => new Catalog(dict),
			(string message, string title, string ok, string cancel, Action<bool> onClose) =>
			{
				// The loader's callback receives true only for a Yes result; any other result
				// passes false.
				MessageQueue.SystemMessages.QueueMessage(new DialogMessage(message, title, ok, cancel), result => { onClose(result.Result == DialogResult.Yes);});
			});
		
		ObleViaInventoryItems.Setup();
		
		StoreItem.PurchaseResultFactory = new ObleViaPurchaseResultFactory();
	}
	
	public static void Reinitialize()
	{
		CatalogLoader.InitializeConfigurationFile();
		// Also publishes the new catalog as the base class's shared instance.
		ConfigurationFile.Instance = CatalogLoader.Instance;
	}
	
	private Catalog(Dictionary<string, object> root) : base(root)
	{

	}
	
	public static Catalog Instance
	{
		get
		{
			// The first access runs Reinitialize, which also replaces ConfigurationFile.Instance.
			if(CatalogLoader.Instance == null)
			{
				Reinitialize();
			}
			return CatalogLoader.Instance;
		}
	}

	// Note: we should never load one of these async. They get loaded as part of the dict
	public ChallengeDatabase Challenges
	{
		get;
		private set;
	}
	
	public AchievementsDatabase Achievements
	{
		get;
		private set;
	}
	
	public BoostDatabase Boosts
	{
		get;
		private set;
	}
	
	/// <summary>
	/// For each stat, computes the largest max value across all sleds in the inventory. Outputs
	/// start at 0, so with no sleds every output is 0 and negative stats are reported as 0.
	/// </summary>
	public void GetAllMaxSledStats(out float acceleration, out float maxSpeed, out float torque, out float maxSpin, out float treadSize, out float angleFactor, out float fuelCapacity)
	{
		acceleration = 0.0f;
		maxSpeed = 0.0f;
		torque = 0.0f;
		maxSpin = 0.0f;
		treadSize = 0.0f;
		angleFactor = 0.0f;
		fuelCapacity = 0.0f;
		
		float tempAcceleration, tempMaxSpeed, tempTorque, tempMaxSpin, tempTreadSize, tempAngleFactor, tempFuelCapacity;
		
		var sleds = Inventory.GetItems<Sled>();
		foreach(Sled sled in sleds)
		{
			sled.GetMaxStats(out tempAcceleration, out tempMaxSpeed, out tempTorque, out tempMaxSpin, out tempTreadSize, out tempAngleFactor, out tempFuelCapacity);
			
			acceleration = Mathf.Max(acceleration, tempAcceleration);
			maxSpeed = Mathf.Max(maxSpeed, tempMaxSpeed);
			torque = Mathf.Max(torque, tempTorque);
			maxSpin = Mathf.Max(maxSpin, tempMaxSpin);
			treadSize = Mathf.Max(treadSize, tempTreadSize);
			angleFactor = Mathf.Max(angleFactor, tempAngleFactor);
			fuelCapacity = Mathf.Max(fuelCapacity, tempFuelCapacity);
		}
	}
    protected override void Load(System.Collections.Generic.Dictionary<string, object> root)
    {
        // Base data loads first, and each database receives this catalog as its config.
        base.Load(root);
		Challenges = new ChallengeDatabase(root.Get<List<object>, string, object>("challenges", null), this);
        Boosts = new BoostDatabase(root.Get<List<object>, string, object>("boosts", null), this);
        Achievements = new AchievementsDatabase(root.Get<List<object>, string, object>("achievements", null), this);
    }

	public override void Unload()
	{
		Challenges.Unload();
	}
}
