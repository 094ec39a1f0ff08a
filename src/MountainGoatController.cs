/// <summary>
/// Numbers the mountain goats chunk by chunk, like CatCashController does coins, and remembers which
/// were collected at the current location.
/// </summary>
public class MountainGoatController : OneTimeCollectibleController
{
	private static MountainGoatController instance;

	public static MountainGoatController Instance
	{
		get
		{
			if(instance == null)
				instance = new MountainGoatController();
			return instance;
		}
	}

	public override void Reset(LocationData locationData)
	{
		base.Reset(locationData);
		collected = locationData.GoatsCollected;
	}
}
