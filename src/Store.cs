using System.Collections;
using Lanroro;
using Soomla.Store;
using UnityEngine;
using SecurityFile = Lanroro.SecurityFile<System.Collections.Generic.Dictionary<string, int>>;

public class Store : MonoBehaviour {
    public AudioClip buyClip;

    private void Awake() {
        // Sets up the in-app store and moves any balances kept in the local "store.bin" file into
        // the store inventory, granting shuffle currency and the ad-removal item. It then listens
        // to purchase events and plays the buy sound when a purchase completes.
        SoomlaStore.Initialize(new IAPAssets());
        // The two converters either pass the dictionary through unchanged or rebuild a
        // string-to-int dictionary from the parsed data with `SerializeUtils`.
        var storeFile = new SecurityFile("store.bin", (obj) => { return obj; }, (obj) => {
            return SerializeUtils.DeserializeDictionary<int>(obj as IDictionary, SerializeUtils.JsonToInt);
        });
        if (storeFile.content != null) {
            var saved = false;
            if (storeFile.content.ContainsKey("Shuffles")) {
                Soomla.Store.StoreInventory.GiveItem("currency_shuffles", storeFile.content["Shuffles"]);
                saved = true;
            }
            if (storeFile.content.ContainsKey("zen.removeads")) {
                Soomla.Store.StoreInventory.GiveItem("zen.removeads", 1);
                saved = true;
            }
            // The file is emptied only after something has been granted. On the next launch
            // neither key is present, so nothing is granted twice.
            if (saved) {
                storeFile.content = new System.Collections.Generic.Dictionary<string, int>();
                storeFile.Save();
            }
        }
        bool purchasing = false;
        StoreEvents.OnMarketPurchaseStarted += (item) => {
            Debug.Log("OnMarketPurchaseStarted");
            purchasing = true;
        };
        StoreEvents.OnMarketPurchaseCancelled += (item) => {
            Debug.Log("OnMarketPurchaseCancelled");
            purchasing = false;
        };
        StoreEvents.OnMarketPurchase += (item, payload, extra) => {
            Debug.Log("OnMarketPurchase");
            this.audio.PlayOneShot(buyClip);
            purchasing = false;
        };
        StoreEvents.OnUnexpectedErrorInStore += (error) => {
            purchasing = false;
        };
        StoreEvents.OnRestoreTransactionsStarted += () => {
        };
        StoreEvents.OnRestoreTransactionsFinished += ret => {
        };
    }
}
