/*
 * Shows premium currency from trust funds that can be withdrawn now, how much remains, and a day
 * range, and lets the player claim it. ShowForGame queues the dialog only when something is
 * withdrawable, then hands it the save game. Setting SaveGame fills the texts from the formats
 * captured in Awake. Claim withdraws everything that can be withdrawn now.
 */
using System;
using System.Collections.Generic;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;

public class MoneyTreeDialog : Dialog
{
    public Text Withdrawal;
    public Text Remaining;
    public Text Days;

    private string withdrawalFormat;
    private string remainingFormat;
    private string daysFormat;
    private SaveGame saveGame;

    public static void ShowForGame(SaveGame saveGame)
    {
        DateTime now = GameTime.Now;
        int withdrawable = saveGame.Transactions.GetWithdrawableCurrency(now, CurrencyType.Premium);
        if (withdrawable > 0)
        {
            MessageQueue.GameMessages.QueueMessage(new ScenePrefabDialogMessage("MoneyTreeDialog", go =>
            {
                var dialog = go.GetComponent<MoneyTreeDialog>();
                // Assigning the property triggers its setter, which fills in all three texts.
                dialog.SaveGame = saveGame;
            }));
        }
    }

    void Awake()
    {
        withdrawalFormat = Withdrawal.text;
        remainingFormat = Remaining.text;
        daysFormat = Days.text;
    }

    public SaveGame SaveGame
    {
        get { return saveGame; }
        set
        {
            saveGame = value;
            var now = GameTime.Now;

            int withdrawable = saveGame.Transactions.GetWithdrawableCurrency(now, CurrencyType.Premium);
            int total = saveGame.Transactions.GetTotalRemainingTrustFundBalance(CurrencyType.Premium);
            // Remaining is the total trust fund balance minus what can be taken now.
            int remaining = total - withdrawable;
            Withdrawal.text = string.Format(withdrawalFormat, withdrawable);
            Remaining.text = string.Format(remainingFormat, remaining);

            List<TransactionData> transactions = saveGame.Transactions.GetTransactionsWithWithdrawableCurrency(now, CurrencyType.Premium);
            int earliestDay = -1;
            int latestDay = 0;
            foreach (TransactionData transaction in transactions)
            {
                AwardEntryTrustFund trustFund = transaction.Contents.GetTrustFund(CurrencyType.Premium);
                if (trustFund != null)
                {
                    int withdrawableInTransaction = trustFund.Amount - trustFund.Withdrawn;
                    // Both days use ceiling division. For example, Amount 100, Withdrawn 40 and
                    // AmountPerDay 20 leave 60 withdrawable, which gives an earliest day of 3 and
                    // a latest day of 5.
                    int transactionEarliestDay = (withdrawableInTransaction + trustFund.AmountPerDay - 1)/trustFund.AmountPerDay;
                    int transactionLatestDay = (trustFund.Amount + trustFund.AmountPerDay - 1)/trustFund.AmountPerDay;
                    // This keeps the transaction with the largest earliest day, and on a tie the
                    // one with the larger latest day.
                    if (((earliestDay < transactionEarliestDay) || ((earliestDay == transactionEarliestDay) && (transactionLatestDay > latestDay))))
                    {
                        earliestDay = transactionEarliestDay;
                        latestDay = transactionLatestDay;
                    }
                }
            }
            // The first value counts the days; for example, 5 - 3 + 1 = 3. With no trust funds the
            // values stay at -1 and 0, which gives 2 and 0.
            Days.text = string.Format(daysFormat, latestDay - earliestDay + 1, latestDay);
        }
    }

    public void Claim()
    {
        DateTime now = GameTime.Now;
        saveGame.Transactions.WithdrawAll(now);
    }
}
