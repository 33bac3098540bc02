/*
 * A serializable shape for a sync response. game carries level, name, pet, decor and boost arrays
 * and two currencies (paw and crystal), each with real and gift amounts. billing carries a paid
 * amount. The nested types exist only to match the JSON structure.
 */
using System;

[Serializable]
public class SyncResponse
{
	public SyncGame game;
	public SyncBilling billing;

	[Serializable]
	public class SyncGame
	{
		public int level;

		[Serializable]
		public class SyncGameBoost
		{
			public int id;
			public int count;
		}

		[Serializable]
		public class SyncGamePets
		{
			public int id;
			public string petName;
		}

		public SyncGamePets[] animal;

		public int[] decor;

		public SyncGameBoost[] boost;

		public int[] animalAnim;

		public string name;

		public SyncGameCurrency currency;

		[Serializable]
		public class SyncGameCurrency
		{
			[Serializable]
			public class SyncGameCurrencyData
			{
				public int real;
				public int gift;
			}

			public SyncGameCurrencyData paw;
			public SyncGameCurrencyData crystal;
		}
	}

	[Serializable]
	public class SyncBilling
	{
		public float paid;
	}
}
