// Stand-in for Unity IAP, a billing service: it initialises with the products the game adds and
// answers every purchase unpaid through OnPurchaseFailed. Only a test may choose the reason.
using System.Linq;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending,
	}

	public enum PurchaseFailureReason
	{
		UserCancelled,
		PaymentDeclined,
	}

	public enum InitializationFailureReason
	{
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);

		void OnInitializeFailed(InitializationFailureReason error);

		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);

		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }

		void InitiatePurchase(Product product);

		void ConfirmPendingPurchase(Product product);
	}

	public interface IExtensionProvider
	{
	}

	public interface IPurchasingModule
	{
	}

	public interface IGooglePlayConfiguration
	{
		void SetPublicKey(string key);
	}

	public class ProductDefinition
	{
		public string id { get; internal set; }
	}

	public class ProductMetadata
	{
		public decimal localizedPrice { get; internal set; }
	}

	public class Product
	{
		public ProductDefinition definition { get; internal set; }

		public ProductMetadata metadata { get; internal set; }

		public bool availableToPurchase
		{
			// Always true here; in Unity IAP it reflects whether the store offers the product.
			get { return true; }
		}

		public string transactionID { get; internal set; }

		public string receipt { get; internal set; }

		public bool hasReceipt
		{
			get { return !string.IsNullOrEmpty(receipt); }
		}
	}

	public class ProductCollection
	{
		public Product[] all { get; internal set; }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; internal set; }
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance()
		{
			return new StandardPurchasingModule();
		}
	}

	public class ConfigurationBuilder : IGooglePlayConfiguration
	{
		internal readonly List<string> ids = new List<string>();

		public static ConfigurationBuilder Instance(IPurchasingModule module)
		{
			return new ConfigurationBuilder();
		}

		public T Configure<T>()
		{
			// Hands back the builder itself, so only IGooglePlayConfiguration works as T and any
			// other type throws InvalidCastException; Unity IAP returns the module's extension for
			// T.
			return (T)(object)this;
		}

		public void SetPublicKey(string key)
		{
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			ids.Add(id);
			return this;
		}
	}

	public static class UnityPurchasing
	{
		/// <summary>
		/// The reason every purchase fails with; a test may set another.
		/// </summary>
		public static PurchaseFailureReason failureReason = PurchaseFailureReason.PaymentDeclined;

		/// <summary>
		/// Every product of this stand-in's catalogue costs 120 (yen).
		/// </summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var products = builder.ids.Select(id => new Product
			{
				definition = new ProductDefinition { id = id },
				metadata = new ProductMetadata { localizedPrice = 120m },
			}).ToArray();
			// OnInitialized runs before Initialize returns; Unity IAP calls it later, once the
			// store has answered.
			listener.OnInitialized(new Store(listener, products), new Store(listener, products));
		}

		private class Store : IStoreController, IExtensionProvider
		{
			private readonly IStoreListener listener;

			public Store(IStoreListener listener, Product[] products)
			{
				this.listener = listener;
				this.products = new ProductCollection { all = products };
			}

			public ProductCollection products { get; private set; }

			public void InitiatePurchase(Product product)
			{
				listener.OnPurchaseFailed(product, failureReason);
			}

			/// <summary>
			/// Does nothing here; in Unity IAP it completes a purchase that ProcessPurchase left
			/// Pending.
			/// </summary>
			public void ConfirmPendingPurchase(Product product)
			{
			}
		}
	}
}

namespace UnityEngine.Purchasing.Security
{
	public interface IPurchaseReceipt
	{
		string productID { get; }

		string transactionID { get; }
	}

	public class IAPSecurityException : System.Exception
	{
	}

	/// <summary>
	/// Refuses every receipt: this stand-in has no keys to check one with.
	/// </summary>
	public class CrossPlatformValidator
	{
		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
		{
		}

		public IPurchaseReceipt[] Validate(string unityIAPReceipt)
		{
			throw new IAPSecurityException();
		}
	}

	public static class GooglePlayTangle
	{
		public static byte[] Data()
		{
			return new byte[0];
		}
	}

	public static class AppleTangle
	{
		public static byte[] Data()
		{
			return new byte[0];
		}
	}
}
