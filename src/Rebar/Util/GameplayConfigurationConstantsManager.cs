using System;

using UnityEngine;

namespace Rebar.Util
{
	/// <summary>
	/// Holds the game's tuning constants (a DefaultGameplayConfigurationConstants subclass) and the
	/// debug overrides the design console sets: the clock GameTime reads and the network
	/// reachability ApplicationUtils reports.
	/// </summary>
	public class GameplayConfigurationConstantsManager
	{
		public interface IConstants
		{
			IConstants ResetToDefaults();
			IConstants LoadFromInstance( IConstants value );
		}

		private static readonly GameplayConfigurationConstantsManager instance = new GameplayConfigurationConstantsManager();

		public static GameplayConfigurationConstantsManager Instance
		{
			get { return instance; }
		}

		public IConstants Constants { get; private set; }

		/// <summary>
		/// When set, reported by ApplicationUtils.InternetReachability in place of the platform's.
		/// </summary>
		public NetworkReachability? OverrideReachability { get; set; }

		/// <summary>
		/// Makes the constants of type T with their defaults and keeps them. Saved slots are not
		/// kept by this build, so every slot (and -1, none) starts from the defaults.
		/// </summary>
		public static T Initialize<T>( int saveSlot ) where T : IConstants, new()
		{
			T constants = (T)new T().ResetToDefaults();
			instance.Constants = constants;
			return constants;
		}

		/// <summary>
		/// The game's current time: the best known time (server time when there is some), or the
		/// device clock when the constants say UseLocalTime; moved by LocalTimeDayOffset days.
		/// </summary>
		public DateTime Now
		{
			get
			{
				DefaultGameplayConfigurationConstants constants = Constants as DefaultGameplayConfigurationConstants;
				if ( constants == null )
				{
					return TimeUtil.BestGuessCurrentDateTime;
				}
				DateTime now = constants.UseLocalTime ? DateTime.UtcNow : TimeUtil.BestGuessCurrentDateTime;
				return now.AddDays( constants.LocalTimeDayOffset );
			}
		}
	}

	[Serializable]
	public class DefaultGameplayConfigurationConstants : GameplayConfigurationConstantsManager.IConstants
	{
		public bool UseLocalTime = false;
		public int LocalTimeDayOffset = 0;

		public virtual GameplayConfigurationConstantsManager.IConstants ResetToDefaults()
		{
			return new DefaultGameplayConfigurationConstants();
		}

		public virtual GameplayConfigurationConstantsManager.IConstants LoadFromInstance( GameplayConfigurationConstantsManager.IConstants value )
		{
			return ( value as DefaultGameplayConfigurationConstants ) ?? new DefaultGameplayConfigurationConstants();
		}
	}
}
