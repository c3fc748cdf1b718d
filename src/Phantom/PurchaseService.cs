/*
 * Sends a purchase of hard currency or of a kit to the server as a message carrying the store
 * receipt and one fixed platform name. The server's reply is turned into a PurchaseServiceResult
 * for the caller.
 */
using System;
using WebSocketEvents;

namespace Phantom
{
    /// <summary>
    /// Has the server validate a store purchase by its receipt and grant it to the account.
    /// </summary>
    public static class PurchaseService
    {
        public const string PLATFORM = "GooglePlay";

        public static void PurchaseStoreProduct(HardCurrencyIapType type, string receipt, Action<PurchaseServiceResult> callback)
        {
            new BuyHardCurrencyMessage(type, PLATFORM, receipt, response => callback(GetResult(response))).Send();
        }

        public static void PurchaseStoreProduct(KitIapType type, string receipt, Action<PurchaseServiceResult> callback)
        {
            new BuyKitMessage(type, PLATFORM, receipt, response => callback(GetResult(response))).Send();
        }

        private static PurchaseServiceResult GetResult(ServerResponseMessage response)
        {
            if (response.Successful)
            {
                return PurchaseServiceResult.OK;
            }
            // Code 0, the timeout code and any 5xx status count as connection failures. Every
            // other unsuccessful code means the purchase was refused, so 503 gives
            // CONNECTION_FAILED and 400 gives FAILED.
            if (response.Code == 0 || response.Code == ServerResponseMessage.TIMEOUT_CODE || response.Code >= 500)
            {
                return PurchaseServiceResult.CONNECTION_FAILED;
            }
            return PurchaseServiceResult.FAILED;
        }
    }
}
