/*
 * Static purchase interface whose methods all have empty bodies: each call returns without doing
 * anything, and IsInitialized always returns false.
 */
using UnityEngine;

public class PurchaserManager
{
    static Purchaser purchaser;
    static PurchaserNew purchaserNew;

    static bool isNew = true;

    public PurchaserManager()
	{

	}

    public static void Init()
    {

    }

    public static void AddProduct(string productId, string productName)
	{

	}

	public static void InitializePurchasing()
	{

	}

	public static void BuyProductID(string productId, string orderId)
	{
		
	}

	public static void ConfirmProduct(string productId)
	{

	}

	public static bool IsInitialized()
	{
        return false;
  	}

	public static void ReSendProductToServer()
	{

	}

	public static void RestorePurchases()
	{


	}
}
