/*
 * Checks a Google Play purchase, calling onFailure with a reason or onSuccess, and skips whichever
 * callback is null.
 */
using System;
using UnityEngine;
using Rebar.Config;

namespace Rebar
{
    public static class SignatureVerificator
    {
        public static void VerifyPurchase(IAPPurchase purchase, Action onSuccess, Action<string> onFailure)
        {
            string signedData = purchase.GoogleOriginalJSON;
            string signature = purchase.GoogleSignature;

            // All decoding runs before any check, so null data or bad Base64 throws here instead
            // of reaching onFailure.
            byte[] messageBytes = System.Text.Encoding.UTF8.GetBytes(signedData);
            byte[] signatureBytes = Convert.FromBase64String(signature);

            byte[] publicKey = Convert.FromBase64String(InAppPurchaseDatabase.PublicKey);

            // A receipt shorter than 100 characters fails before the signature is checked.
            if (purchase.Receipt.Length < 100)
            {
                if (onFailure != null)
                    onFailure.Invoke("Could not verify purchase from receipt");
                return;
            }
            else if (!Util.EncryptionUtil.VerifyGPGIABSignature(messageBytes, signatureBytes, publicKey))
            {
                if (onFailure != null)
                    onFailure.Invoke("Could not verify purchase from signature");
                return;
            }

            if (onSuccess != null)
                onSuccess();
        }
    }
}
