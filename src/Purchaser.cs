/*
 * Sets up Unity IAP at Start. It offers the no-ads product and, as non-consumables, the Id of
 * every LoadedObject prefab in the character and menu-vehicle resource folders. It then keeps the
 * store controller it is handed. Buy calls go through BuyProductID, which only logs until that
 * controller has arrived. Unity IAP calls ProcessPurchase for each completed purchase: no-ads goes
 * to AdController and to an open death menu, and any other id unlocks the matching prefabs and
 * refreshes a shown carousel.
 */
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Persistent Unity IAP store listener: the no-ads product and one product for each character and
/// vehicle, under the same id as its LoadedObject.
/// </summary>
public class Purchaser : MonoBehaviour, IStoreListener
{
	public const string noAdsProductId = "no_ads";

	private static Purchaser purchaser;

	private IStoreController storeController;

	public static Purchaser Instance()
	{
		return purchaser;
	}

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
		purchaser = this;
	}

	void Start()
	{
		ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		builder.AddProduct(noAdsProductId, ProductType.NonConsumable);
		AddUnlockables(builder, "Prefabs/Characters");
		AddUnlockables(builder, "Prefabs/Vehicles/Menu");
		UnityPurchasing.Initialize(this, builder);
	}

	private void AddUnlockables(ConfigurationBuilder builder, string path)
	{
		foreach (Object o in Resources.LoadAll(path, typeof(LoadedObject)))
		{
			builder.AddProduct(((LoadedObject)o).Id(), ProductType.NonConsumable);
		}
	}

	public void BuyNoAds()
	{
		BuyProductID(noAdsProductId);
	}

	public void BuyUnlockable(string id)
	{
		BuyProductID(id);
	}

	private void BuyProductID(string productId)
	{
		// This is null until OnInitialized has run, and stays null if initialization failed; a buy
		// then only logs.
		if (storeController == null)
		{
			Debug.Log("BuyProductID FAIL. Not initialized.");
			return;
		}
		Product product = storeController.products.WithID(productId);
		// WithID gives null for an id that was not added in Start.
		if (product != null && product.availableToPurchase)
		{
			storeController.InitiatePurchase(product);
		}
		else
		{
			Debug.Log("BuyProductID FAIL. Product not found or not available: " + productId);
		}
	}

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		storeController = controller;
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("Purchasing initialization failed: " + error);
	}

	/// <summary>
	/// The product carries the id of what was bought: that item is unlocked and saved, whatever the
	/// carousel shows by now, and an open carousel shows it.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		string id = args.purchasedProduct.definition.id;
		if (id == noAdsProductId)
		{
			AdController.Instance().BoughtNoAds();
			if (DeathMenu.Instance() != null)
			{
				DeathMenu.Instance().PurchasedNoAds();
			}
		}
		else
		{
			// These are the same two folders as in Start, so every id sold here can be found here;
			// each prefab whose Id matches is unlocked, duplicates included.
			foreach (string path in new[] { "Prefabs/Characters", "Prefabs/Vehicles/Menu" })
			{
				foreach (Object o in Resources.LoadAll(path, typeof(LoadedObject)))
				{
					if (((LoadedObject)o).Id() == id)
					{
						((LoadedObject)o).Unlock();
					}
				}
			}
			PlayerPrefs.Save();
			DynamicLoader carousel = DynamicLoader.GetActiveDynamicObjectLoader();
			// Only a shown carousel is redrawn, and only in that case is CharacterMenu.Instance()
			// used.
			if (carousel != null && carousel.isActiveAndEnabled)
			{
				foreach (LoaderEntry entry in carousel.GetComponentsInChildren<LoaderEntry>())
				{
					if (entry.obj != null && entry.obj.Id() == id)
					{
						entry.SetUIUnlocked();
					}
				}
				CharacterMenu.Instance().UpdateUnlockCount();
			}
		}
		// Complete tells Unity IAP the item has been delivered, so it does not send this purchase
		// again.
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		Debug.Log("Purchase failed: " + product.definition.id + ", " + failureReason);
	}
}
