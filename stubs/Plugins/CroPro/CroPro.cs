// Stand-in of the CroPro ad SDK, not the SDK: a call logs itself and does nothing else.
using UnityEngine;

public static class CroPro
{
    public static void SendEvent() { Debug.Log("[CroPro] SendEvent()"); }

    public static void SendConfig(string uid) { Debug.Log("[CroPro] SendConfig(" + uid + ")"); }

    public static void SendPurchase(double price, string currency) { Debug.Log("[CroPro] SendPurchase(" + price + ", " + currency + ")"); }
}
