// Stand-in for Unity IAP (UnityEngine.Purchasing): the store-listener API, with a billing stand-in that answers unpaid; only a test's BillingStandIn.PayNextPurchase() makes one purchase succeed.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Tests")]

namespace UnityEngine.Purchasing
{
	public enum ProductType { NonConsumable }
	public enum PurchaseProcessingResult { Complete }
	public enum PurchaseFailureReason { PaymentDeclined }
	public enum InitializationFailureReason { PurchasingUnavailable }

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
	}

	public interface IExtensionProvider { }
	public interface IPurchasingModule { }

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	public class ProductDefinition
	{
		public string id { get; private set; }
		internal ProductDefinition(string id) { this.id = id; }
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public bool availableToPurchase { get { return true; } }
		internal Product(string id) { definition = new ProductDefinition(id); }
	}

	public class ProductCollection
	{
		internal readonly Dictionary<string, Product> byId = new Dictionary<string, Product>();
		public Product WithID(string id) { return byId.TryGetValue(id, out var p) ? p : null; }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }
		internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<string> ids = new List<string>();
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }
		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			if (!ids.Contains(id)) ids.Add(id);
			return this;
		}
	}

	public static class UnityPurchasing
	{
		/// <summary>The billing stand-in knows every product it is given, and reports back at once.</summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var controller = new BillingStandIn(listener);
			foreach (var id in builder.ids) controller.products.byId[id] = new Product(id);
			listener.OnInitialized(controller, new Extensions());
		}
		class Extensions : IExtensionProvider { }
	}

	/// <summary>The billing service: every purchase is declined unless a test has paid for the next one.</summary>
	public sealed class BillingStandIn : IStoreController
	{
		static bool payNext;
		readonly IStoreListener listener;
		public ProductCollection products { get; } = new ProductCollection();
		internal BillingStandIn(IStoreListener listener) { this.listener = listener; }

		/// <summary>Test side only (internal, visible to the Tests assembly): the next purchase is paid.</summary>
		internal static void PayNextPurchase() { payNext = true; }
		/// <summary>Test side only: no purchase is paid (a test's shared setup, so no payment outlives its test).</summary>
		internal static void DeclineNextPurchase() { payNext = false; }

		public void InitiatePurchase(Product product)
		{
			if (payNext)
			{
				payNext = false;
				listener.ProcessPurchase(new PurchaseEventArgs(product));
			}
			else
			{
				listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
			}
		}
	}
}
