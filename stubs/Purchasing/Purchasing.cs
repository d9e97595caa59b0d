// Stand-in for Unity IAP (UnityEngine.Purchasing; the billing service is not rebuilt): initializes with the configured products
// (no store metadata: price 0, empty price string and title); every purchase fails as unpaid unless a test sets storePays.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
	public enum PurchaseProcessingResult { Complete, Pending }

	public interface IPurchasingModule { }
	public interface IStoreExtension { }

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> m_products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			m_products.RemoveAll(p => p.id == id);
			m_products.Add(new ProductDefinition(id));
			return this;
		}
	}

	public class ProductDefinition
	{
		internal ProductDefinition(string id) { this.id = id; }
		public string id { get; }
	}

	public class ProductMetadata
	{
		public decimal localizedPrice { get { return 0m; } }
		public string localizedPriceString { get { return ""; } }
		public string localizedTitle { get { return ""; } }
	}

	public class Product
	{
		internal Product(ProductDefinition definition) { this.definition = definition; }
		public ProductDefinition definition { get; }
		public ProductMetadata metadata { get; } = new ProductMetadata();
		public bool availableToPurchase { get { return true; } }
	}

	public class ProductCollection
	{
		internal ProductCollection(Product[] products) { all = products; }
		public Product[] all { get; }
		public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
		public Product purchasedProduct { get; }
	}

	public static class UnityPurchasing
	{
		internal static bool storePays;

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			if (builder.m_products.Count == 0) { listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable); return; }
			var store = new Store(listener, new ProductCollection(builder.m_products.Select(d => new Product(d)).ToArray()));
			// OnInitialized is called from inside Initialize here, while in Unity IAP
			// initialization is asynchronous and the listener hears back later.
			listener.OnInitialized(store, store);
		}

		class Store : IStoreController, IExtensionProvider, IAppleExtensions
		{
			readonly IStoreListener m_listener;
			internal Store(IStoreListener listener, ProductCollection products) { m_listener = listener; this.products = products; }

			public ProductCollection products { get; }

			public void InitiatePurchase(Product product)
			{
				// The listener is answered from inside InitiatePurchase, and ProcessPurchase's
				// result is dropped. A Pending result leaves nothing outstanding here, whereas
				// Unity IAP keeps such a purchase until ConfirmPendingPurchase.
				if (product == null || !products.all.Contains(product)) m_listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
				else if (storePays) m_listener.ProcessPurchase(new PurchaseEventArgs(product));
				else m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
			}

			public T GetExtension<T>() where T : IStoreExtension { return this is T ? (T)(object)this : default(T); }
			/// <summary>
			/// Always reports failure, without asking a store as the real Apple extension does.
			/// </summary>
			public void RestoreTransactions(Action<bool> callback) { callback(false); }
		}
	}
}

namespace UnityEngine.Purchasing.Security
{
	internal class SecurityNamespace { }
}
