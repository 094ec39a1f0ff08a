/*
 * Promo codes are built from configuration dictionaries by PromoCodeDatabase, which lowercases
 * each id before creation so codes match regardless of case. When the base factory returns no
 * item, a plain PromoCode is made instead. Each code keeps its raw award dictionary and only
 * builds the award on first read.
 */
using Rebar.Saving;
using Rebar.Util;
using System.Collections.Generic;
using System;

namespace Rebar.Config
{
	public class PromoCode : Item
	{
		public readonly DateTime ActivationDate;
		public readonly DateTime ExpirationDate;
		public readonly string Category;

		Dictionary<string, object> AwardDict;
		AwardData ConstructedAward;

		public PromoCode( Dictionary<string, object> dict, int sortOrder )
			: base( dict, sortOrder )
		{
			AwardDict = dict.GetChildDictionary( "contents" );
			
			ActivationDate = dict.GetDateTime( "start", DateTime.MinValue, DateTime.MaxValue );
			ExpirationDate = dict.GetDateTime( "end", DateTime.MaxValue, DateTime.MinValue );
			Category = dict.Get( "category", "local" );
		}

		public AwardData Award
		{
			get
			{
				if( ConstructedAward == null )
				{
					// The award is parsed on the first read and the raw dictionary is then
					// dropped, so later reads return the cached object.
					ConstructedAward = AwardDataParser.Instance.ConstructFromDictionary( AwardDict );
					AwardDict = null;
				}

				return ConstructedAward;
			}
		}
	}

	public class PromoCodeDatabase : ItemDatabase<PromoCode>
	{
		public PromoCodeDatabase( List<object> list, ConfigurationFile config )
			: base( list, config )
		{
		}

		protected override PromoCode MakeItem( int index, string type, Dictionary<string, object> dict, ConfigurationFile config )
		{
			// Lowercase all promo-codes so these are case-insensitive
			if( dict.ContainsKey( "id" ) )
				dict[ "id" ] = dict[ "id" ].ToString().ToLower();

			var item = base.MakeItem( index, type, dict, config );

			// A null from the base factory falls back to a plain PromoCode with the same
			// dictionary and index.
			return item ?? new PromoCode( dict, index );
		}
	}
}
