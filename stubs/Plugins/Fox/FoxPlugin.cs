// Stand-in of the Fox ad-measurement SDK, not the SDK: a call logs itself and does nothing else.
using UnityEngine;

public static class FoxPlugin
{
    public static void sendConversion(string url, string buid) { Debug.Log("[Fox] sendConversion(" + url + ", " + buid + ")"); }

    public static void sendStartSession() { Debug.Log("[Fox] sendStartSession()"); }

    public static void addParameter(string name, string value) { Debug.Log("[Fox] addParameter(" + name + ", " + value + ")"); }

    public static void sendLtv(int conversionId, string buid) { Debug.Log("[Fox] sendLtv(" + conversionId + ", " + buid + ")"); }

    public static void sendEventPurchase(string eventName, string action, string label, string orderId, string sku, string itemName, double price, int quantity, string currency)
    {
        Debug.Log("[Fox] sendEventPurchase(" + eventName + ", " + sku + ", " + price + ", " + quantity + ")");
    }
}
