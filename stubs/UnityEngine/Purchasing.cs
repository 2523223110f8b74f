// Stand-in for Unity IAP (UnityEngine.Purchasing, billing): the store initializes and lists the configured products, every purchase is declined.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum PurchaseFailureReason { UserCancelled, PaymentDeclined }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

	public static class AppleAppStore { public const string Name = "AppleAppStore"; }
	public static class GooglePlay { public const string Name = "GooglePlay"; }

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
		T GetExtension<T>();
	}

	public interface IAppleExtensions
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		Dictionary<string, string> ids = new Dictionary<string, string>();

		public void Add(string id, params string[] stores) { foreach (string store in stores) ids[store] = id; }
		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return ids.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class StandardPurchasingModule
	{
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	public class ConfigurationBuilder
	{
		internal List<Product> products = new List<Product>();

		public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			string storeId = id;
			// Only the Google Play entry becomes the store-specific ID, whatever the platform,
			// while Unity uses the entry for the store in use; without a Google Play entry the
			// product ID is kept.
			foreach (KeyValuePair<string, string> e in storeIDs) if (e.Key == GooglePlay.Name) storeId = e.Value;
			products.Add(new Product(id, storeId));
			return this;
		}
	}

	public class ProductDefinition
	{
		public string id { get; internal set; }
		public string storeSpecificId { get; internal set; }
	}

	// The prices are those of Unity's own fake store in the editor.
	public class ProductMetadata
	{
		public string localizedPriceString { get { return "$0.01"; } }
		public decimal localizedPrice { get { return 0.01m; } }
		public string isoCurrencyCode { get { return "USD"; } }
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get { return true; } }
		public string receipt { get; private set; }

		public Product(string id, string storeSpecificId)
		{
			definition = new ProductDefinition { id = id, storeSpecificId = storeSpecificId };
			metadata = new ProductMetadata();
		}
	}

	public class ProductCollection
	{
		List<Product> all;

		internal ProductCollection(List<Product> all) { this.all = all; }

		public Product WithID(string id) { return all.Find(p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			Store store = new Store { listener = listener, products = new ProductCollection(builder.products) };
			// The listener is told at once, inside Initialize, while Unity's initialization
			// finishes later and calls OnInitialized afterwards.
			listener.OnInitialized(store, store);
		}

		class Store : IStoreController, IExtensionProvider, IAppleExtensions
		{
			public IStoreListener listener;
			public ProductCollection products { get; set; }

			public void InitiatePurchase(Product product)
			{
				Debug.Log("UnityPurchasing::InitiatePurchase - no store here, payment declined for " + product.definition.id);
				listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
			}

			public void ConfirmPendingPurchase(Product product) { }
			public T GetExtension<T>() { return (T)(object)this; }
			/// <summary>
			/// Reports success at once without replaying any purchase, while Unity's Apple
			/// extension asks the App Store first and can call ProcessPurchase for each restored
			/// item before the callback.
			/// </summary>
			public void RestoreTransactions(Action<bool> callback) { callback(true); }
		}
	}
}
