/*
 * Queues purchase receipts and reports them one at a time to the game server through the
 * "billing.callback" method. Each AddPurchase appends a receipt and starts SendToServer. The
 * _isSending flag keeps a single request in flight, and the callback removes the head only on a
 * Ready status, then sends the next. The queue lives only in memory, with no PlayerPrefs copy.
 */
using System.Collections.Generic;
using Garmerel.Native.Crossplatform;
using Garmerel.Server;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace Log
{
	using GameServer = Garmerel.Server.GameServer;

	/// <summary>
	/// PaymentLog never sets platformId or hash. SendToServer reads the device id from SharedPrefs
	/// and sends purchaseToken under "hash".
	/// </summary>
	[System.Serializable]
	public class PurchaseData
	{
		public string platformId; //#(string, required) - идентификатор устройства 
		public int bankId; //#(int, required) - bankTypeId (distinct данных для PID android/iOS/... (строка))
		public string purchaseToken; //#(string, required) - receipt[0].purchaseToken
		public string hash; //#(string, required) - checkSum 
		public string packageName; //#(string, required) - receipt[0].packageName - android.package
		public string sku; //#(string, required) - receipt[0].productId - наш id в сторе

	}

	public class PaymentLog 
	{
		private readonly LogManager _manager;
		private bool _isSending;


		/// <summary>
		/// FIFO queue; the head entry is the one in flight.
		/// </summary>
		private readonly List<PurchaseData> _receiptList = new List<PurchaseData>(1);

		public PaymentLog(LogManager logManager)
		{
			_manager = logManager;
		}

		public void AddPurchase(int bankId, GooglePlayReceipt receipt)
		{
			var newReceipt = new PurchaseData
			{
				bankId = bankId,
				packageName = receipt.packageName,
				sku = receipt.productID,
				purchaseToken = receipt.purchaseToken,
			};
			_receiptList.Add(newReceipt);

			SendToServer();
		}

		public void AddPurchase(int bankId, string productStoreSpecificId, string packageName, string purchaseToken)
		{
			var newReceipt = new PurchaseData
			{
				bankId = bankId,
				packageName = packageName,
				sku = productStoreSpecificId,
				purchaseToken = purchaseToken,
			};
			_receiptList.Add(newReceipt);

			SendToServer();
		}

		public void SendToServer()
		{
			if (_isSending) return;
			// An empty queue sends nothing. A call made while a request is pending is dropped, and
			// the callback continues with the queue itself.
			if (_receiptList.Count <= 0) return;

			_isSending = true;
			var query = new Query
			{
				platform = DeviceInfo.Platform,
				method = "billing.callback"
			};

			var data = _receiptList[0];
			query.Add("platformId", SharedPrefs.UniqueId);
			query.Add("bankId", data.bankId.ToString());
			query.Add("packageName", data.packageName);
			query.Add("sku", data.sku);
			query.Add("hash", data.purchaseToken);

			query.Add("authvars", SharedPrefs.Authvars);

			// Requests from debug devices carry test=true.
			if (SharedPrefs.IsDebugDevice) query.Add("test", "true");

			GameServer.Instance.TrySendRequest<string>(query, (status, respose) =>
			{
				// On failure the head stays and the flag resets, so the receipt is retried only on
				// the next AddPurchase or SendToServer call. The count check keeps RemoveAt off an
				// empty list.
				if (status == GameServer.ResponseStatus.Ready && _receiptList.Count > 0)
				{
					_receiptList.RemoveAt(0);

					if (_receiptList.Count > 0)
					{
						// The flag must be cleared before the recursive call, because SendToServer
						// returns early while it is set.
						_isSending = false;
						SendToServer();
						return;
					}
				}

				_isSending = false;
				return;
			});
		}
	}
}
