/*
 * Sets up the catalog file screen. Reloading goes through Catalog.Reinitialize, the loader is the
 * catalog's own, and challenge and boost browsers are added after the base buttons.
 */
using Rebar;
using Rebar.Util;
using Rebar.Util.DesignConsole;
using UnityEngine;

public class DesignConsoleCatalogScreen : DesignConsoleConfigurationFileScreen<Catalog>
{
	private const string ConfigFileName = "catalog";

	public DesignConsoleCatalogScreen()
		: base( ConfigFileName, "catalog" ) { }
	
	protected override void Reinitialize()
	{
		Catalog.Reinitialize();
	}
	
	protected override void AddBrowseDatabaseButtons()
	{
		base.AddBrowseDatabaseButtons();
		AddBrowseDatabaseButton<Challenge>( Catalog.Instance.Challenges );
		// Boosts get a dedicated browse screen built from the current catalog instance.
		AddButton( "Browse Boosts", p => p.Displayer.PushScreen( new DesignConsoleBrowseBoostsScreen( Catalog.Instance.Boosts ) ) );
	}
	
	protected override Rebar.Config.ConfigurationFileLoader<Catalog> Loader
	{
		get	{ return Catalog.CatalogLoader; }
	}
}
