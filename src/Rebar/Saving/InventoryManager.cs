/*
 * Tracks how many of each item id the player has by combining two sources: counts from merged
 * transactions and per-id fields in the game data's inventory (an owned flag, an earned count and
 * a spent count). The current count is transactions plus one for the owned flag plus earned minus
 * spent. Changes go only into the inventory fields; transaction counts are read and never written.
 * Before any spend or award that needs arithmetic, the owned flag is first turned into an earned
 * count of 1.
 */
using Rebar.Util;

namespace Rebar.Saving {
    public class InventoryManager {

        MergedTransactionDataBase transactions;
        InventoryData inventory;

        public InventoryManager(ISaveGameBase saveGame) {
            this.transactions = saveGame.TransactionsBase;
            this.inventory = saveGame.GameDataBase.Inventory;
        }

        public int this[string id] {
            get {
                // Example: transactions 2, owned, earned 0, spent 1 gives 2 + 1 + 0 - 1 = 2.
                return transactions.GetInventory(id) + (inventory.GetOwned(id) ? 1 : 0) + inventory.GetEarned(id) - inventory.GetSpent(id);
            }
        }

        public bool OwnAny(string id) {
            // Unlike the indexer, the owned flag alone is enough here, and it is not added into
            // the sum.
            return inventory.GetOwned(id) || (transactions.GetInventory(id) + inventory.GetEarned(id)) > inventory.GetSpent(id);
        }

        public bool Spend(string id, int amount = 1) {
            // Folds the owned flag into earned first, so the spent counter is the only field that
            // has to change.
            ConvertOwnedToEarned(id);
            int existing = this[id];
            if (existing < amount) {
                return false;
            }
            // Spending raises the spent count; earned and transaction counts stay as they are.
            inventory.SetSpent(id, inventory.GetSpent(id) + amount);
            return true;
        }

        private void ConvertOwnedToEarned(string id) {
            if (inventory.GetOwned(id)) {
                inventory.SetOwned(id, false);
                inventory.SetEarned(id, 1);
            }
        }

        public void ResetToValue(string id, int amount) {
            inventory.ResetInventory(id);
            // A single item is stored as the owned flag and larger amounts as earned; zero or less
            // leaves the id in its reset state.
            if (amount == 1) {
                inventory.SetOwned(id, true);
            }
            else if (amount > 0) {
                inventory.SetEarned(id, amount);
            }
        }

        public void Subtract(string id, int amount) {
            ConvertOwnedToEarned(id);
            int existing = this[id];
            // Clamped to the current count. For example, a count of 3 and an amount of 5 adds only
            // 3 to spent.
            if (amount > existing) {
                amount = existing;
            }
            inventory.SetSpent(id, inventory.GetSpent(id) + amount);
        }

        public void AwardInGame(string id, int amount = 1) {
            // The first single award of an item that is not held from any source sets only the
            // owned flag.
            if (amount == 1 && inventory.GetEarned(id) == 0 && !inventory.GetOwned(id) && transactions.GetInventory(id) == 0) {
                inventory.SetOwned(id, true);
            }
            else {
                // Example: owned with earned 0, awarding 2 converts to earned 1, then stores 3.
                ConvertOwnedToEarned(id);
                int existing = inventory.GetEarned(id);
                int total = amount + existing;
                inventory.SetEarned(id, total);
            }
        }

        public void OverrideCurrentValue(string id, int amount) {
            ConvertOwnedToEarned(id);
            inventory.SetEarned(id, amount);
            // Setting spent equal to the transaction count cancels it, so the indexer returns
            // exactly amount.
            inventory.SetSpent(id, transactions.GetInventory(id));
        }

        public static void Initialize() {
            // Registration is guarded by the "@Inventory" name only, so calling this more than
            // once registers all three functions once.
            if (!EvaluatorFunctions.HasFunction("@Inventory")) {
                EvaluatorFunctions.AddFunction("@Inventory", delegate (EvaluatorVariables context, string id) {
                    return context.GetSaveGame().Inventory[id];
                }, false);
                EvaluatorFunctions.AddFunction("@InventorySpent", delegate (EvaluatorVariables context, string id) {
                    return context.GetSaveGame().GameDataBase.Inventory.GetSpent(id);
                }, false);
                EvaluatorFunctions.AddFunction("@InventoryEarned", delegate (EvaluatorVariables context, string id) {
                    return context.GetSaveGame().GameDataBase.Inventory.GetEarned(id);
                }, false);
            }
        }

    }
}
