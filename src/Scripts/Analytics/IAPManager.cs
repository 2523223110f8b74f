using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using ElriNex;

/// <summary>
/// Store listener for the five diamond packs. Each purchase goes from pendingPurchases through
/// server verification into succeededPurchases or failedPurchases.
/// </summary>
public class IAPManager : Singleton<IAPManager>, IStoreListener
{
	public const string iap100 = "com.selsaren.fenvizo.100diamonds";
	public const string iap500 = "com.selsaren.fenvizo.500diamonds";
	public const string iap1500 = "com.selsaren.fenvizo.1500diamonds";
	public const string iap3000 = "com.selsaren.fenvizo.3000diamonds";
	public const string iap5000 = "com.selsaren.fenvizo.5000diamonds";
	
	private static IStoreController m_StoreController;   
	private static IExtensionProvider m_StoreExtensionProvider;
	
	private bool initialized = false;
	public List<PurchaseDef> succeededPurchases = new List<PurchaseDef>();
	public List<PurchaseDef> failedPurchases = new List<PurchaseDef>();
	public List<PurchaseDef> pendingPurchases = new List<PurchaseDef>();
	public bool purchaseCancelled = false;
	
	public IAPManager ()
	{
	}
	
    // create the configuration and register products for sale,
    // then wait for OnInitialized callback before saving off references
    // to controller and store extension providers that allow us to 
    // purchase products or check purchase history etc
   public void InitializePurchasing()
    {	
		// The flag is only set in OnInitialized, so a second call made before that callback
		// arrives starts another initialization.
		if (initialized) {
			return;
		}
		
		ConfigurationBuilder builder = ConfigurationBuilder.Instance (StandardPurchasingModule.Instance ());

		// Each product statement builder code with platform specific ids since
		// every store has different ids for their products. You can find this
		// information in Unity Developer Portal's service tab on your project.
        builder.AddProduct(iap100, ProductType.Consumable, new IDs {
                {iap100, AppleAppStore.Name},
                {iap100, GooglePlay.Name}
            });

		builder.AddProduct(iap500, ProductType.Consumable, new IDs {
                {iap500, AppleAppStore.Name},
                {iap500, GooglePlay.Name}
            });

		builder.AddProduct(iap1500, ProductType.Consumable, new IDs {
                {iap1500, AppleAppStore.Name},
                {iap1500, GooglePlay.Name}
            });

		builder.AddProduct(iap3000, ProductType.Consumable, new IDs {
                {iap3000, AppleAppStore.Name},
                {iap3000, GooglePlay.Name}
            });

		builder.AddProduct(iap5000, ProductType.Consumable, new IDs {
                {iap5000, AppleAppStore.Name},
                {iap5000, GooglePlay.Name}
            });

        UnityPurchasing.Initialize(this, builder);
    }
   
	public bool IsInitialized()
    {
        return initialized;
    }

	public string GetProductName( string productId )
	{
		if(productId == IAPManager.iap100) return "100 Diamonds";
		if(productId == IAPManager.iap500) return "500 Diamonds";
		if(productId == IAPManager.iap1500) return "1500 Diamonds";
		if(productId == IAPManager.iap3000) return "3000 Diamonds";
		if(productId == IAPManager.iap5000) return "5000 Diamonds";
		// Unknown ids come back with a question mark appended, e.g. "abc" gives "abc?".
		return productId+"?";
	}


	public bool HasPurchaseResults()
	{
		// Pending purchases do not count as results.
		return (succeededPurchases.Count > 0 || failedPurchases.Count > 0);
	}
	
	public void Buy100Diamonds()
	{
		BuyProductID(iap100);
	}
	
	public void Buy500Diamonds()
	{
		BuyProductID(iap500);
	}
	
	public void Buy1500Diamonds()
	{
		BuyProductID(iap1500);
	}
	
	public void Buy3000Diamonds()
	{
		BuyProductID(iap3000);
	}
	
	public void Buy5000Diamonds()
	{
		BuyProductID(iap5000);
	}

	public string GetPriceString100()
	{
		return GetPriceString(iap100);
	}
	
	public string GetPriceString500()
	{
		return GetPriceString(iap500);
	}
	
	public string GetPriceString1500()
	{
		return GetPriceString(iap1500);
	}
	
	public string GetPriceString3000()
	{
		return GetPriceString(iap3000);
	}
	
	public string GetPriceString5000()
	{
		return GetPriceString(iap5000);
	}
	
	public decimal GetPrice100(){
		return GetPrice(iap100);
	}
	
	public decimal GetPrice500(){
		return GetPrice(iap500);
	}
	
	public decimal GetPrice1500(){
		return GetPrice(iap1500);
	}
	
	public decimal GetPrice3000(){
		return GetPrice(iap3000);
	}
	
	public decimal GetPrice5000(){
		return GetPrice(iap5000);
	}

    public string GetPriceString(string productId)
    {
        // Before initialization this returns null (GetPrice returns 0), so callers must handle a
        // missing price. The id should be one of the five registered above.
        if (!IsInitialized())
        {
            return null;
        }

        Product curr = m_StoreController.products.WithID(productId);
        return curr.metadata.localizedPriceString;
    }

    public decimal GetPrice(string productId)
    {
        if (!IsInitialized())
        {
            return 0;
        }
        
        Product curr = m_StoreController.products.WithID(productId);
        return curr.metadata.localizedPrice;
    }

    private void BuyProductID(string productId)
    {    
		// Cleared on every attempt, because OnPurchaseFailed only ever sets it.
		purchaseCancelled = false;

        try
        {
            // If the stores throw an unexpected exception, use try..catch to protect my logic here.
            if (IsInitialized())
            {
                Product product = m_StoreController.products.WithID(productId);
                
                // If the look up found a product for this device's store and that product is ready to be sold ... 
                if (product != null && product.availableToPurchase)
                {                    
                    Debug.Log(string.Format("IAPManager::BuyProductID - Purchasing product asychronously: '{0}'", product.definition.id));
                    // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
                    m_StoreController.InitiatePurchase(product);
                }
                else
                {
                    // ... report the product look-up failure situation  
                    Debug.Log("IAPManager::BuyProductID - BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                }
            }
            else
            {
                // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or retry initiailization.
                Debug.Log("IAPManager::BuyProductID - BuyProductID FAIL. Not initialized.");
            }
        }
        catch (Exception e)
        {
            // ... give a dire warning to the user
            Debug.Log("IAPManager::BuyProductID - BuyProductID: FAIL. Exception during purchase. " + e);
        }
    }
    
    
    // Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
    // Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
    public void RestorePurchases()
    {
        // If Purchasing has not yet been set up ...
        if (!IsInitialized())
        {
            // ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
            Debug.Log("IAPManager::RestorePurchases - FAIL. Not initialized.");
            return;
        }
        
        // If we are running on an Apple device ... 
        if (Application.platform == RuntimePlatform.IPhonePlayer || 
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            // ... begin restoring purchases
            Debug.Log("IAPManager::RestorePurchases - RestorePurchases started ...");
            
            // Fetch the Apple store-specific subsystem.
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
                // Begin the asynchronous process of restoring purchases. Expect a confirmation response in the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
            apple.RestoreTransactions((result) => {
                // The first phase of restoration. If no more responses are received on ProcessPurchase then no purchases are available to be restored.
                Debug.Log("IAPManager::RestorePurchases - RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        else
        {
            // We are not running on an Apple device. No work is necessary to restore purchases.
            Debug.Log("IAPManager::RestorePurchases - RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }
    
    
    //  
    // --- IStoreListener
    //
    
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Purchasing has succeeded initializing. Collect our Purchasing references.      
        Debug.Log("IAPManager::OnInitialized - starts");        
        
        // Overall Purchasing system, configured with products for this application.
        m_StoreController = controller;
        // Store specific subsystem, for accessing device-specific store features.
        m_StoreExtensionProvider = extensions;

		initialized = true;
    }


    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
        Debug.Log("IAPManager::OnInitializeFailed - InitializationFailureReason:" + error);
    }
    
    
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
		VerifyAndDeliver(args);

        // Return a flag indicating whether this product has completely been received, or if the application needs 
        // to be reminded of this purchase at next app launch. Is useful when saving purchased products to the cloud, and when that save is delayed. 
        return PurchaseProcessingResult.Pending;

    } 
	
	public void StartProcessingPendingPurchases()
	{
		// One new routine starts per entry, even for entries already being verified. Each routine
		// yields before doing anything, so no entry is removed while this loop runs.
		for(int i = 0; i < pendingPurchases.Count; ++i)
		{
			StartCoroutine(VerifyAndDeliverRoutine(pendingPurchases[i]));
		} 
	}


	private void DoDeliver(PurchaseDef pd)
	{
		// A consumable product has been purchased by this user ...
		
		if (string.Equals(pd.productId, iap100, StringComparison.Ordinal))
		{
			Debug.Log(string.Format("IAPManager::Deliver: PASS. Product: '{0}'", pd.productId));
		} 
		else if (string.Equals(pd.productId, iap500, StringComparison.Ordinal))
		{
			Debug.Log(string.Format("IAPManager::Deliver: PASS. Product: '{0}'", pd.productId));
		}
		else if (string.Equals(pd.productId, iap1500, StringComparison.Ordinal))
		{
			Debug.Log(string.Format("IAPManager::Deliver: PASS. Product: '{0}'", pd.productId));
		}
		else if (string.Equals(pd.productId, iap3000, StringComparison.Ordinal))
		{
			Debug.Log(string.Format("IAPManager::Deliver: PASS. Product: '{0}'", pd.productId));
		}
		else if (string.Equals(pd.productId, iap5000, StringComparison.Ordinal))
		{
			Debug.Log(string.Format("IAPManager::Deliver: PASS. Product: '{0}'", pd.productId));
		}
		// Or ... an unknown product has been purchased by this user.
		else
		{
			Debug.LogError(string.Format("IAPManager::Deliver: FAIL. Unrecognized product: '{0}'", pd.productId));
			pendingPurchases.Remove(pd);
			failedPurchases.Add(pd);
			Dir.gm.OnPlayerUpdated();
			return;
		}
		
		Dir.Player.PurchaseValue = UnityEngine.Random.Range (13371, 14842);
		// Confirming tells the store the consumable is delivered, so it will not be handed back
		// again.
		m_StoreController.ConfirmPendingPurchase (m_StoreController.products.WithID (pd.productId));
		pendingPurchases.Remove(pd);
		succeededPurchases.Add(pd);
		Dir.gm.OnPlayerUpdated();

		// The amount is in hundredths of the currency unit: a price of 4.99 gives 499. The cast
		// drops any further fraction.
		GameAnalyticsSDK.GameAnalytics.NewBusinessEvent (pd.isoCurrencyCode, (int)(100m * pd.localizedPrice), "Consumable", pd.productId, "Diamonds");
	}

	private void VerifyAndDeliver(PurchaseEventArgs args)
	{
		// Product data is copied now, so verification does not depend on the store product later.
		// purchaseTime is local time.
		PurchaseDef pd = new PurchaseDef{
			productId = args.purchasedProduct.definition.id, 
			receipt = args.purchasedProduct.receipt,
			purchaseTime = DateTime.Now,
			isoCurrencyCode = args.purchasedProduct.metadata.isoCurrencyCode,
			localizedPrice = args.purchasedProduct.metadata.localizedPrice
		};

		switch(pd.productId)
		{
		case IAPManager.iap100:
			pd.diamonds = 100;
			break;
		case IAPManager.iap500:
			pd.diamonds = 500;
			break;
		case IAPManager.iap1500:
			pd.diamonds = 1500;
			break;
		case IAPManager.iap3000:
			pd.diamonds = 3000;
			break;
		case IAPManager.iap5000:
			pd.diamonds = 5000;
			break;
		// An unknown product goes into no list and is never confirmed.
		default:
			Debug.LogError("IAPManager::VerifyAndDeliver - trying to verify and deliver unknown product '"+pd.productId+"'. Can't deliver, not adding this one to pending purchases.");
			return;
		}
		
		// It is listed as pending and announced before verification, so the player can see it
		// while the server check runs.
		pendingPurchases.Add (pd);
		Dir.gm.OnPlayerUpdated ();
		StartCoroutine(VerifyAndDeliverRoutine(pd));
	}

    private IEnumerator VerifyAndDeliverRoutine(PurchaseDef pd)
	{
		// The first yield pushes all work at least one frame past the caller.
		yield return true;

		string itemId = pd.productId;
		string receipt = pd.receipt;

		string url = "http://services.example/verify-transaction.php?gid=fenvizo&ver="+Dir.gm.GameVersion+"&os="+Dir.gm.GetOS()+"&sysinfo_os="+WWW.EscapeURL(SystemInfo.operatingSystem);
		string store = "unknown";

		store = "GooglePlay";

		// Time parts are not zero-padded: 9:05:03 becomes "9:5:3". The checksum covers this exact
		// text, so changing the format changes the checksum.
		string timeStr = Times.FormatAsDate(DateTime.Now) + " " + DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second;
		// Checksum input order: appKey, then item, store, receipt and time. The reply check below
		// uses a different order.
		string tamperingSHA1 = Crypt.sha1(Singleton<WebAccounts>.Instance.appKey+":"+itemId+","+store+","+receipt+","+timeStr);

		WWWForm form = new WWWForm();
		form.AddField("item", itemId);
		form.AddField("pid", Dir.Player.PublicId);
		form.AddField("store", store);
		form.AddField("receipt", receipt);
		form.AddField("ctime", timeStr);
		form.AddField("cs", tamperingSHA1);

		string googlePlayPurchaseCode = "restore";
		form.AddField("gppc", googlePlayPurchaseCode);

		bool checkServerResponse = true;
		if(checkServerResponse){
			WWW request = null;
			// Any error other than 403/forbidden is retried every 30 seconds with no limit, and
			// the purchase stays pending the whole time.
			while(true){
				request = new WWW(url, form);
				yield return request;
				if(!string.IsNullOrEmpty(request.error)){
					if(request.error.StartsWith("403") || request.error.StartsWith("forbidden")){
						GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Purchase:Failed:VerificationDenied");
						failedPurchases.Add(pd);
						pendingPurchases.Remove(pd);
						// A refused purchase is confirmed to the store, so it is not delivered
						// again on the next launch.
						m_StoreController.ConfirmPendingPurchase (m_StoreController.products.WithID (pd.productId));
						yield break;
					}
					SLogger.e("IAPManager::VerifyAndDeliver - error '"+request.error+"' while trying to verify purchase with server. Retrying in 30 seconds.");
					yield return new WaitForSeconds(30);
					GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Purchase:Failed:VerificationRequestError:"+request.error);
				}else{
					break;
				}
			}

			string response = request.text;
			// The reply must equal SHA1 of the checksum, store and item plus appKey. On a mismatch
			// the purchase moves to failed but stays unconfirmed at the store.
			string expectedResponse = Crypt.sha1(tamperingSHA1+","+store+","+itemId+":"+Singleton<WebAccounts>.Instance.appKey);
			if(response != expectedResponse){
				SLogger.e("IAPManager::VerifyAndDeliver - Unexpected response from server '"+response+"'");
				GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Purchase:Failed:InvalidVerifyAnswer");
				failedPurchases.Add(pd);
				pendingPurchases.Remove(pd);
				yield break;
			}
		}

		DoDeliver(pd);


		yield break;
	}


  	public void OnPurchaseFailed (Product product, PurchaseFailureReason failureReason)
    {	
		// A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
        // this reason with the user to guide their troubleshooting actions.
		Debug.Log(string.Format("IAPManager::OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Purchase:OnPurchaseFailed:failureReason");
		// A cancellation only raises the flag. Other failures are listed without receipt, price or
		// diamonds.
		if(failureReason == PurchaseFailureReason.UserCancelled)
			purchaseCancelled = true;
		else
			failedPurchases.Add(new PurchaseDef{ productId = product.definition.id, purchaseTime = DateTime.Now });
    }
}

public class PurchaseDef
{
    public string productId;
	public DateTime purchaseTime;
	public string receipt;
	public string isoCurrencyCode;
	public decimal localizedPrice;
	public AntiRenletecInt diamonds;
	
	public override string ToString() {
		return "[PurchaseDef productId=" + productId + " purchaseTime=" + purchaseTime + " isoCurrencyCode=" + isoCurrencyCode + " localizedPrice=" + localizedPrice + " receipt=" + receipt + "]";
	}
}
