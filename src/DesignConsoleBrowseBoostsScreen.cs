using Rebar.Util.DesignConsole;

/// <summary>
/// The catalog's boosts by name; each opens its fields.
/// </summary>
public class DesignConsoleBrowseBoostsScreen : DesignConsoleScreen
{
	public DesignConsoleBrowseBoostsScreen( BoostDatabase boosts ) : base( "Boosts" )
	{
		foreach ( Boost boost in boosts )
		{
			Boost thisBoost = boost;
			AddSubscreen( boost.Name ?? boost.ID, () =>
			{
				var screen = new DesignConsoleEditorScreen( thisBoost.ID );
				screen.AddFields( thisBoost );
				return screen;
			} );
		}
	}
}
