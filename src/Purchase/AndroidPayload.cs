/*
 * Serializable record of store, transaction ID and payload strings, each initialised empty rather
 * than null.
 */
using System;
using UnityEngine;

namespace Metal.Purchase
{
	[Serializable]
	public class AndroidPayload
	{
		public string Store = String.Empty;

		public string TransactionID = String.Empty;

		public string Payload = String.Empty;
	}
}
