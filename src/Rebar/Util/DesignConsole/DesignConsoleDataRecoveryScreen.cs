using System;
using System.Collections.Generic;
using Rebar.Saving;
using Rebar.Saving.SerializationReflection;
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
	/// <summary>
	/// Support's screen for a player's saved data: takes the current game, or fetches a game by
	/// its recovery link (or bare recovery ID) from the transfer server, then shows the game's
	/// recovery controls (currencies and what the game adds) over the loaded game. A fetched game
	/// can then replace the current one.
	/// </summary>
	public abstract class DesignConsoleDataRecoveryScreen<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer> : DesignConsoleScreen
		where TMainData : MainDataBase<TGameData, TMergedTransactionData>
		where TSaveGame : SaveGameBase<TMainData, TGameData, TMergedTransactionData, TPromoCodeRedeemer>
		where TGameData : GameDataBase
		where TMergedTransactionData : MergedTransactionDataBase
		where TPromoCodeRedeemer : PromoCodeRedeemer, new()
	{
		private string Status = "";
		private byte[] FetchedData;

		protected DesignConsoleDataRecoveryScreen() : base( "Data Recovery" )
		{
			AddButton( "Load Current Game", parameters =>
			{
				var manager = SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer>.Instance;
				LoadedGame = manager != null ? manager.CurrentSaveGame : null;
				FetchedData = null;
				Status = LoadedGame != null ? "Current game loaded" : "No current game";
			} );
			AddTextField( "Recovery link or ID", "", Fetch );
			AddText( () => Status );

			var controls = new List<DesignConsoleControl>();
			AddRecoveryControls( controls );
			controls.Add( new DesignConsoleButtonControl( "Browse All Data", parameters => GotoBrowseAllDataScreen( parameters, LoadedGame ) ) );
			controls.Add( new DesignConsoleGroupControl( () => FetchedData != null,
				new DesignConsoleButtonControl( "Replace Current Game With This", UseFetchedGame ) ) );
			AddGroup( () => LoadedGame != null, controls.ToArray() );
		}

		/// <summary>
		/// The game the recovery controls show and edit; null until one is loaded.
		/// </summary>
		public TSaveGame LoadedGame { get; private set; }

		protected abstract void AddRecoveryControls( List<DesignConsoleControl> controls );

		/// <summary>
		/// The start of the game's recovery links, e.g. "game://recovery?"; the rest is the ID.
		/// </summary>
		protected abstract string GetRecoveryURLScheme();

		protected abstract TSaveGame CreateSaveGame( TMainData mainData );

		protected abstract void GotoBrowseAllDataScreen( DesignConsoleButtonControl.ButtonClickParameters parameters, TSaveGame saveGame );

		/// <summary>
		/// A balance field for each currency of the loaded game.
		/// </summary>
		protected void AddDefaultCurrencyControls( List<DesignConsoleControl> controls )
		{
			foreach ( CurrencyType type in (CurrencyType[])Enum.GetValues( typeof( CurrencyType ) ) )
			{
				string id = Currency.InventoryID( type );
				controls.Add( new DesignConsoleTextFieldControl( type + " Balance", () => LoadedGame.Inventory[id].ToString(), s =>
				{
					int value;
					if ( int.TryParse( s, out value ) && value >= 0 )
					{
						LoadedGame.Inventory.ResetToValue( id, value );
					}
				} ) );
			}
		}

		private void Fetch( string linkOrID )
		{
			string id = linkOrID.StartsWith( GetRecoveryURLScheme() ) ? linkOrID.Substring( GetRecoveryURLScheme().Length ) : linkOrID;
			if ( id.Length == 0 )
			{
				return;
			}
			Status = "Fetching " + id + "...";
			GameDataTransfer.Instance.TransferFromServer( id, ( data, error ) =>
			{
				if ( data == null )
				{
					Status = "Fetch failed: " + ( error != null ? error.Message : "no data" );
					return;
				}
				try
				{
					TMainData main = (TMainData)SaveDataFormatter.Deserialize( data );
					main.DeserializeAll();
					LoadedGame = CreateSaveGame( main );
					FetchedData = data;
					Status = "Fetched game loaded";
				}
				catch ( Exception e )
				{
					Debug.LogException( e );
					Status = "Not a saved game: " + e.Message;
				}
			} );
		}

		private void UseFetchedGame( DesignConsoleButtonControl.ButtonClickParameters parameters )
		{
			Error error = SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer>.Instance
				.LoadRecoveryData( Convert.ToBase64String( FetchedData ), true );
			Status = "Replaced: " + error.Code;
		}
	}
}
