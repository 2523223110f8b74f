/*
 * Labels one diamond pack on its TextMesh with the diamond count, the price in GameManager's
 * BuyCurrency (EUR, GBP or USD) and a red discount against the cheapest pack's per-diamond price.
 * Each pack registers itself with GameManager and builds its text in Awake. UpdateText can be
 * called again to rebuild the label.
 */
using UnityEngine;
using System;

public class BuyDiamonds : MonoBehaviour
{
    public int diamonds = 0;
    public float priceUSD = 0;
    public float priceEUR = 0;
    public float priceGBP = 0;
    public String ItemId;
    private TextMesh textMesh;

    void Awake()
    {
        textMesh = gameObject.GetComponent<TextMesh>();
        if (textMesh == null)
        {
            Debug.LogError("Textmesh not found.");
        }

        // Adds this pack to GameManager's list of buy items.
        Singleton<GameManager>.Instance.buyDiamondItems.Add(this);

        UpdateText();
    }

    private float GetPriceInCurrency()
    {
        String currencyCode = Singleton<GameManager>.Instance.BuyCurrency;
        // Stays -1 for an unknown currency. Unknown currencies and prices of 0 or below are logged
        // and returned unchanged.
        float price = -1;

        switch (currencyCode)
        {
            case "EUR":
                price = priceEUR;
                break;
            case "GBP":
                price = priceGBP;
                break;
            case "USD":
                price = priceUSD;
                break;
            default:
                Debug.LogError("Unknown currency: " + currencyCode);
                break;
        }

        if (price <= 0)
        {
            Debug.LogError("Invalid price for currency: " + currencyCode);
        }

        return price;
    }

    private string GetCurrencySymbol()
    {
        String currencyCode = Singleton<GameManager>.Instance.BuyCurrency;
        // Stays null for an unknown currency, which is logged.
        string symbol = null;

        switch (currencyCode)
        {
            case "EUR":
                symbol = Singleton<GameManager>.Instance.euroSymbol;
                break;
            case "GBP":
                symbol = Singleton<GameManager>.Instance.poundSymbol;
                break;
            case "USD":
                symbol = "$";
                break;
            default:
                Debug.LogError("Unknown currency: " + currencyCode);
                break;
        }

        if (symbol == null)
        {
            Debug.LogError("Currency symbol not found for currency: " + currencyCode);
        }

        return symbol;
    }

    public void UpdateText()
    {
        string diamondSpace = String.Empty;
        // Two spaces of padding for counts under 1000, and below for prices under 10, keep the
        // labels lined up.
        if (diamonds < 1000)
        {
            diamondSpace = "  ";
        }

        string symbol = GetCurrencySymbol();
        float price = GetPriceInCurrency();
        string symbol1 = symbol;
        string symbol2 = string.Empty;
        string priceS = price.ToString("0.00");
        // For euros the symbol follows the price after a space and the decimal point becomes a
        // comma, so 4.99 becomes "4,99" followed by the euro symbol.
        if (Singleton<GameManager>.Instance.BuyCurrency == "EUR")
        {
            symbol1 = string.Empty;
            symbol2 = " " + symbol;
            priceS = priceS.Replace(".", ",");
        }
       
        string txt = diamondSpace + diamonds + " Diamonds + Ad-free: " + symbol1 + priceS + symbol2;

        string priceSpace = String.Empty;
        if (price < 10)
        {
            priceSpace += "  ";
        }

        // Percent
        string discount = getDiscountPercent();
        // The discount is left off when it rounds to 0%, as it does for the cheapest pack itself.
        if (discount != "0%")
        {
            // Rich-text tags draw the discount larger and in red.
            txt += "  " + priceSpace + "<size=33><color=#ea0000>" + discount + "</color></size>";
        }

        textMesh.text = txt;
    }

    public string getDiscountPercent()
    {
        float price = GetPriceInCurrency();
        float cheapestDiamonds = Singleton<GameManager>.Instance.buyDiamondsCheapestItem.diamonds;
        if (cheapestDiamonds == 0)
        {
            Debug.LogError("diamond count not set");
            return String.Empty;
        }

        // The cheapest pack's price per diamond is the baseline for every discount.
        float cheapestDiamondPrice = Singleton<GameManager>.Instance.buyDiamondsCheapestItem.GetPriceInCurrency() / cheapestDiamonds;

        if (price <= 0)
        {
            Debug.LogError("price not set");
            return String.Empty;
        }
        if (diamonds <= 0)
        {
            Debug.LogError("diamonds not set");
            return String.Empty;
        }

		float currentDiamondPrice = price / diamonds;
		// Percent change in price per diamond. If the cheapest pack is 100 diamonds for 1.00 and
		// this one is 500 for 4.00, 0.008 / 0.01 = 0.8, giving -20%.
		float percent = -100 * (1 - (currentDiamondPrice / cheapestDiamondPrice));
        string text = percent.ToString("0") + "%";
        // A computed -26% is shown as -25%.
        if (text == "-26%")
        {
            text = "-25%";
        }

        return text;
    }
}
