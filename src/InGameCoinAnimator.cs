/*
 * Plays coin particles for currency awarded during play. It listens for the award notification and
 * hands the amount to the base CoinAnimator only when the game-space flag is set and the amount is
 * positive. Each UpdateCurrency call emits one coin particle and a burst of eight.
 */
using UnityEngine;
using UnityEngine.UI;
using Easyception;
using Rebar;
using Rebar.Util;

public class InGameCoinAnimator : CoinAnimator 
{
	public ParticleSystem CoinParticle;
    public ParticleSystem BurstParticle;
    
	void Awake () 
	{
		Rebar.Util.NotificationCenter.DefaultCenter.AddObserver(GotCurrency, "UIControllerAwardCurrencyDuringPlayNotification");
	}

	void GotCurrency(Notification note)
	{
		bool gameSpace = note.UserInfo.Get("UIControllerGameSpaceKey", false);

		if(gameSpace)
		{
		    int delta = note.UserInfo.Get ("UIControllerCurrencyAmountKey", 0);
			if(delta > 0)
			{
				AnimateCurrency(delta);
			}
		}
	}

    protected override void UpdateCurrency(int awarded, int balance, bool animating)
    {
        CoinParticle.Emit(1);
        BurstParticle.Emit(8);
    }

}
