// Stand-in for the app store's billing service: knows the products the game registers, answers prices, never takes money.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BillingStandIn : MonoBehaviour
{
    // Only a test sets this; then purchases are paid.
    public static bool PayForTesting;

    private static Dictionary<string, string> s_Prices = new Dictionary<string, string>();
    private static BillingStandIn s_Runner;

    public static void AddProduct(string lProductId, string lPrice)
    {
        s_Prices[lProductId] = lPrice;
    }

    // Answers the product's price text, or null for a product the store does not sell.
    public static void GetPrice(string lProductId, Action<string> lOnPrice)
    {
        string lPrice;
        if (lProductId == null || !s_Prices.TryGetValue(lProductId, out lPrice))
        {
            lPrice = null;
        }
        Later(delegate { lOnPrice(lPrice); });
    }

    public static void Purchase(string lProductId, Action<bool> lOnPaid)
    {
        bool lPaid = PayForTesting && lProductId != null && s_Prices.ContainsKey(lProductId);
        Debug.Log("Billing: " + lProductId + (lPaid ? " paid" : " not paid"));
        Later(delegate { lOnPaid(lPaid); });
    }

    private static void Later(Action lAction)
    {
        if (s_Runner == null)
        {
            GameObject lObject = new GameObject();
            lObject.name = "BillingStandIn";
            s_Runner = lObject.AddComponent<BillingStandIn>();
        }
        s_Runner.StartCoroutine(NextFrame(lAction));
    }

    private static IEnumerator NextFrame(Action lAction)
    {
        yield return null;
        lAction();
    }
}
